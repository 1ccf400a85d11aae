/*
 * Registers the mod's new creatures with Jotunn's CreatureManager, one biome group at a time.
 * Register does nothing without an asset bundle and treats null settings as all groups on. For
 * each enabled group it first hands that group's ragdoll prefab names to the caller's
 * registerPrefab callback, then loads and adds each creature. AddCreature builds the
 * CreatureConfig on a shared BuildBaseSpawn rule. It adds ocean altitude, tilt and night-only
 * settings for DraugrMariner and a wider spawn distance for land creatures. A prefab missing from
 * the bundle is logged and skipped, and the remaining creatures are still added.
 */
using System;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace EpicValheimsAdditions
{
	internal static class EvaCreatures
	{
		/// <summary>
		/// Each group's creature prefab names, matching the names passed to AddCreature below.
		/// </summary>
		internal static readonly string[] DeepNorthPrefabs = new[]
		{
			"CrystalhideUrsar",
			"CrystalhideUrsar_Cub",
			"FrostwingFae"
		};

		internal static readonly string[] AshlandsPrefabs = new[] { "MagmaSkarab", "InfernalMinotaur" };

		internal static readonly string[] OceanPrefabs = new[] { "DraugrMariner" };

		internal static void Register(AssetBundle assetBundle, CreatureConfiguration creatures,
			Action<string> registerPrefab)
		{
			if (assetBundle == null)
			{
				return;
			}

			if (creatures == null)
			{
				creatures = new CreatureConfiguration();
			}

			// Ragdoll names go to the callback before this group's creatures are added; the ocean
			// group passes no ragdoll.
			if (creatures.DeepNorthCreatures)
			{
				registerPrefab("FrostBear_Ragdoll");
				registerPrefab("FrostBear_Ragdoll_Cub");
				AddDeepNorth(assetBundle);
			}
			else
			{
				Core.Log.LogInfo("EVA Deep North creatures are turned off");
			}

			if (creatures.AshlandsCreatures)
			{
				registerPrefab("Minotaur_Ragdoll");
				registerPrefab("Skarab_Ragdoll");
				AddAshlands(assetBundle);
			}
			else
			{
				Core.Log.LogInfo("EVA Ashlands creatures are turned off");
			}

			if (creatures.OceanCreatures)
			{
				AddOcean(assetBundle);
			}
			else
			{
				Core.Log.LogInfo("EVA Ocean creatures are turned off");
			}

			Core.Log.LogInfo("Loaded EVA creatures.");
		}

		private static void AddDeepNorth(AssetBundle assetBundle)
		{
			// Arguments after the biome are spawn chance, max spawned, min level, max level, spawn
			// interval, display name and required global key; null leaves the key unset.
			AddCreature(assetBundle, "CrystalhideUrsar", Character.Faction.MountainMonsters, Heightmap.Biome.DeepNorth, 33f, 5, 1, 3, 330,
				"Crystalhide Ursar", null);
			AddCreature(assetBundle, "CrystalhideUrsar_Cub", Character.Faction.MountainMonsters, Heightmap.Biome.DeepNorth, 5f, 1, 1, 1, 60,
				"Crystalhide Ursar Cub", null);
			AddCreature(assetBundle, "FrostwingFae", Character.Faction.MountainMonsters, Heightmap.Biome.DeepNorth, 15f, 3, 1, 1, 500, "Frostwing Fae",
				null);
		}

		private static void AddAshlands(AssetBundle assetBundle)
		{
			AddCreature(assetBundle, "MagmaSkarab", Character.Faction.Demon, Heightmap.Biome.AshLands, 15f, 3, 1, 2, 250, "Magma Skarab", null);
			AddCreature(assetBundle, "InfernalMinotaur", Character.Faction.Demon, Heightmap.Biome.AshLands, 33f, 5, 1, 3, 400,
				"Infernal Minotaur", null);
		}

		private static void AddOcean(AssetBundle assetBundle)
		{
			// This is the only creature given a required global key, so it spawns only in worlds
			// where that key is set.
			AddCreature(assetBundle, "DraugrMariner", Character.Faction.SeaMonsters, Heightmap.Biome.Ocean, 10f, 3, 1, 1, 500, "Draugr Mariner",
				"Killed_Jotunn");
		}

		private static void AddCreature(AssetBundle assetBundle, string prefabName, Character.Faction faction,
			Heightmap.Biome biome, float spawnChance, int maxSpawned, int minLevel, int maxLevel, int spawnInterval,
			string creatureName, string requiredGlobalKey)
		{
			GameObject prefab = assetBundle.LoadAsset<GameObject>(prefabName);
			if (prefab == null)
			{
				Core.Log.LogWarning($"Missing creature prefab {prefabName}");
				return;
			}

			CreatureConfig config = new CreatureConfig
			{
				Name = creatureName,
				Faction = faction
			};

			// The ocean rule is chosen by prefab name, not biome, so any other creature gets the
			// land rule.
			if (prefabName == "DraugrMariner")
			{
				SpawnConfig ocean = BuildBaseSpawn(prefabName, spawnChance, maxSpawned, biome, requiredGlobalKey, minLevel, maxLevel,
					spawnInterval);
				// Both altitudes are negative, so spawning is limited to between 5 and 100 units
				// below sea level.
				ocean.MaxAltitude = -5f;
				ocean.MinAltitude = -100f;
				ocean.SpawnDistance = 50f;
				ocean.GroupRadius = 3f;
				ocean.MinGroupSize = 1;
				ocean.MaxGroupSize = 1;
				ocean.MinTilt = 0f;
				ocean.MaxTilt = 35f;
				ocean.SpawnInForest = true;
				ocean.SpawnOutsideForest = true;
				ocean.BiomeArea = Heightmap.BiomeArea.Median;
				ocean.GroundOffset = 0.5f;
				ocean.SpawnAtDay = false;
				ocean.SpawnAtNight = true;
				config.AddSpawnConfig(ocean);
			}
			else
			{
				SpawnConfig land = BuildBaseSpawn(prefabName, spawnChance, maxSpawned, biome, requiredGlobalKey, minLevel, maxLevel,
					spawnInterval);
				land.SpawnDistance = 30f;
				land.GroupRadius = 10f;
				config.AddSpawnConfig(land);
			}

			CreatureManager.Instance.AddCreature(new CustomCreature(prefab, true, config));
		}

		/// <summary>
		/// Holds the fields both spawn kinds share; callers set distance and group radius
		/// afterwards.
		/// </summary>
		private static SpawnConfig BuildBaseSpawn(
			string prefabName,
			float spawnChance,
			int maxSpawned,
			Heightmap.Biome biome,
			string requiredGlobalKey,
			int minLevel,
			int maxLevel,
			int spawnInterval)
		{
			return new SpawnConfig
			{
				Name = prefabName,
				SpawnChance = spawnChance,
				MaxSpawned = maxSpawned,
				Biome = biome,
				RequiredGlobalKey = requiredGlobalKey,
				MinLevel = minLevel,
				MaxLevel = maxLevel,
				SpawnInterval = spawnInterval
			};
		}
	}
}
