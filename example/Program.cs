/*
 * The host's part and no more: loads the game's placeholder prefabs, creates Core as BepInEx does,
 * raises "prefabs registered" as Jotunn does and prints the creatures added. Then each name on the
 * command line is used: an altar summons its boss, any other prefab is instantiated.
 */
using System;
using System.IO;
using System.Linq;
using EpicValheimsAdditions;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			// GetPrefab falls back to GamePrefabs, so these game prefabs can be found by name. A
			// later prefab with the same name overwrites an earlier one.
			AssetBundle game = AssetBundle.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "game_prefabs"));
			foreach (GameObject prefab in game.LoadAllAssets<GameObject>())
			{
				PrefabManager.Instance.GamePrefabs[prefab.name] = prefab;
			}

			// AddComponent runs Core's Awake at once, so registration and Harmony patching finish
			// within this line.
			new GameObject("BepInEx").AddComponent<Core>();
			// This must follow Core's Awake, which subscribes EvaPrefabSafety.Apply. Raised any
			// earlier, it would invoke nothing.
			PrefabManager.RaisePrefabsRegistered();

			Console.WriteLine("Creatures:");
			foreach (CustomCreature creature in CreatureManager.Instance.Creatures)
			{
				// Only the first spawn config is printed, so each creature is expected to carry at
				// least one.
				SpawnConfig spawn = creature.Config.SpawnConfigs[0];
				Console.WriteLine($"  {creature.Prefab.name} ({creature.Config.Name}): {creature.Config.Faction}, {spawn.Biome}, " +
					$"chance {spawn.SpawnChance}, distance {spawn.SpawnDistance}, group radius {spawn.GroupRadius}, " +
					$"altitude {spawn.MinAltitude}..{spawn.MaxAltitude}, day {spawn.SpawnAtDay}, night {spawn.SpawnAtNight}, " +
					$"key {spawn.RequiredGlobalKey ?? "none"}");
			}

			foreach (string name in args)
			{
				// Plug-in prefabs are checked before game prefabs, so a plug-in prefab shadows a
				// game prefab with the same name.
				GameObject prefab = PrefabManager.Instance.GetPrefab(name);
				if (prefab == null)
				{
					Console.WriteLine($"No prefab named {name}.");
					continue;
				}

				// The copy is named "name(Clone)" and every behaviour gets Awake and then Start,
				// so anything hooked to those messages runs here.
				GameObject instance = Object.Instantiate(prefab);
				// Inactive children are searched too. The first bowl found makes the object an
				// altar.
				OfferingBowl bowl = instance.GetComponentsInChildren<OfferingBowl>(true).FirstOrDefault();
				if (bowl == null)
				{
					Print(instance);
					continue;
				}

				// The boss is asked for at the altar's own position. m_spawnedBoss stays null when
				// nothing spawns.
				bowl.InitiateSpawnBoss(instance.transform.position, true);
				Console.WriteLine($"{instance.name} summoned: {(bowl.m_spawnedBoss == null ? "nothing" : bowl.m_spawnedBoss.name)}");
				if (bowl.m_spawnedBoss != null)
				{
					Print(bowl.m_spawnedBoss);
				}
			}
		}

		/// <summary>
		/// Every search includes inactive children, so parts that were disabled or deactivated
		/// still appear with their state.
		/// </summary>
		private static void Print(GameObject gameObject)
		{
			Console.WriteLine($"{gameObject.name} at {gameObject.transform.position}:");
			foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
			{
				// A null material prints "none", and a renderer without materials prints an empty
				// shader list.
				string shaders = string.Join(", ", renderer.sharedMaterials.Select(m => m == null ? "none" : m.shader.name));
				Console.WriteLine($"  {renderer.GetType().Name} on {renderer.gameObject.name}: enabled {renderer.enabled}, shader {shaders}");
			}

			foreach (ParticleSystem particles in gameObject.GetComponentsInChildren<ParticleSystem>(true))
			{
				// activeSelf is the particle object's own flag and ignores its parents.
				Console.WriteLine($"  particles on {particles.gameObject.name}: active {particles.gameObject.activeSelf}");
			}

			foreach (Light light in gameObject.GetComponentsInChildren<Light>(true))
			{
				Console.WriteLine($"  light on {light.gameObject.name}: enabled {light.enabled}");
			}

			Console.WriteLine($"  cloth: {gameObject.GetComponentsInChildren<Cloth>(true).Length > 0}");
			// Only the root object is checked for a Character.
			Character character = gameObject.GetComponent<Character>();
			if (character != null)
			{
				Console.WriteLine($"  boss: {character.m_boss}");
			}

			// A null character fails the pattern, so objects without one skip this.
			if (character is Humanoid humanoid)
			{
				// LoadAsset returns null for an unknown item name, so such entries print as
				// "null".
				string items = string.Join(", ", humanoid.m_defaultItems.Select(i => i == null ? "null" : i.name));
				Console.WriteLine($"  default items: {(items.Length == 0 ? "none" : items)}");
			}
		}
	}
}
