/*
 * Runs the mod's startup through the Host test helper with a settings JSON string, or with none.
 * It then checks the shared CreatureManager and PrefabManager singletons, Harmony patch owners and
 * Host.Log. Every test calls Host.Start before it asserts anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EpicValheimsAdditions;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		/// <summary>
		/// Names of the registered creature prefabs, used to check that a group's prefabs are gone.
		/// </summary>
		private static IEnumerable<string> CreatureNames =>
			CreatureManager.Instance.Creatures.Select(c => c.Prefab.name);

		[Fact]
		public void StartRegistersCreaturesAndBossPrefabsHooksRepairAndPatches()
		{
			Host.Start(Host.ShippedSettings);

			Assert.Equal(6, CreatureManager.Instance.Creatures.Count);
			Assert.NotNull(Host.Prefab("FrostBear_Ragdoll"));
			Assert.All(EvaPrefabSafety.PrefabsToSanitize, name => Assert.True(PrefabManager.Instance.Prefabs.ContainsKey(name)));
			// The OfferingBowl.InitiateSpawnBoss patch must list this mod's Harmony id among its
			// owners.
			Assert.Contains(Core.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(OfferingBowl), "InitiateSpawnBoss")).Owners);
			// The sanitize log line is asserted only after this event is raised, so this call must
			// come first.
			PrefabManager.RaisePrefabsRegistered();
			Assert.Contains("Sanitized HelDemon", Host.Log.ToString());
		}

		[Fact]
		public void SettingsSwitchTurnsItsGroupOffWithItsRagdolls()
		{
			Host.Start("{ \"Creatures\": { \"DeepNorthCreatures\": false } }");

			Assert.Contains("EVA Deep North creatures are turned off", Host.Log.ToString());
			Assert.Empty(CreatureNames.Intersect(EvaCreatures.DeepNorthPrefabs));
			Assert.Null(Host.Prefab("FrostBear_Ragdoll"));
			Assert.NotNull(Host.Prefab("Minotaur_Ragdoll"));
			// Six creatures with every group on, minus this group, leaves three.
			Assert.Equal(3, CreatureManager.Instance.Creatures.Count);
		}

		[Theory]
		[InlineData(null)]
		[InlineData("{}")]
		public void NoSettingsFileOrSectionMeansEveryGroupOn(string settings)
		{
			Host.Start(settings);

			Assert.DoesNotContain("turned off", Host.Log.ToString());
			Assert.Equal(6, CreatureManager.Instance.Creatures.Count);
		}

		[Fact]
		public void DraugrMarinerGetsTheOceanRuleAndTheOthersTheLandRule()
		{
			Host.Start(Host.ShippedSettings);

			foreach (var creature in CreatureManager.Instance.Creatures)
			{
				// Each creature must carry exactly one spawn config.
				SpawnConfig spawn = Assert.Single(creature.Config.SpawnConfigs);
				bool ocean = creature.Prefab.name == "DraugrMariner";
				Assert.Equal(ocean ? 50f : 30f, spawn.SpawnDistance);
				Assert.Equal(ocean ? 3f : 10f, spawn.GroupRadius);
				Assert.Equal(ocean ? -100f : -1000f, spawn.MinAltitude);
				Assert.Equal(!ocean, spawn.SpawnAtDay);
			}

			Assert.Equal(Character.Faction.SeaMonsters,
				CreatureManager.Instance.Creatures.Single(c => c.Prefab.name == "DraugrMariner").Config.Faction);
		}

		[Fact]
		public void CreatureMissingFromBundleIsLoggedAndSkipped()
		{
			Host.Start(Host.ShippedSettings);
			// Cleared so the count below reflects only the Register call.
			CreatureManager.Instance.Creatures.Clear();
			string path = Path.GetTempFileName();
			// The list leaves out CrystalhideUrsar_Cub, which the log is expected to report as
			// missing.
			File.WriteAllLines(path, new[] { "CrystalhideUrsar", "FrostwingFae", "MagmaSkarab", "InfernalMinotaur", "DraugrMariner" });
			var ragdolls = new List<string>();

			EvaCreatures.Register(AssetBundle.LoadFromFile(path), null, ragdolls.Add);

			Assert.Contains("Missing creature prefab CrystalhideUrsar_Cub", Host.Log.ToString());
			Assert.Equal(5, CreatureManager.Instance.Creatures.Count);
			// The sequence comparison is order-sensitive, so registration order matters.
			Assert.Equal(new[] { "FrostBear_Ragdoll", "FrostBear_Ragdoll_Cub", "Minotaur_Ragdoll", "Skarab_Ragdoll" }, ragdolls);
			File.Delete(path);
		}
	}
}
