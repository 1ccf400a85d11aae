/*
 * Stand-in for Jotunn, the modding library: the prefab and creature managers with the prefab and
 * creature entities and configs that the plug-in hands them, and asset bundle loading.
 */
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
	public class PrefabManager
	{
		public static PrefabManager Instance { get; } = new PrefabManager();

		public static event Action OnPrefabsRegistered;

		/// <summary>
		/// The prefabs that the plug-in added, by name.
		/// </summary>
		public readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

		/// <summary>
		/// The game's own prefabs, by name, as the host loaded them.
		/// </summary>
		public readonly Dictionary<string, GameObject> GamePrefabs = new Dictionary<string, GameObject>();

		/// <summary>
		/// Raised by the host once every prefab is registered.
		/// </summary>
		public static void RaisePrefabsRegistered() => OnPrefabsRegistered?.Invoke();

		public GameObject GetPrefab(string name)
		{
			if (Prefabs.TryGetValue(name, out GameObject prefab) || GamePrefabs.TryGetValue(name, out prefab))
			{
				return prefab;
			}

			return null;
		}

		public void AddPrefab(CustomPrefab customPrefab)
		{
			if (!Prefabs.ContainsKey(customPrefab.Prefab.name))
			{
				Prefabs.Add(customPrefab.Prefab.name, customPrefab.Prefab);
			}
		}
	}

	public class CreatureManager
	{
		public static CreatureManager Instance { get; } = new CreatureManager();

		public readonly List<CustomCreature> Creatures = new List<CustomCreature>();

		public void AddCreature(CustomCreature creature) => Creatures.Add(creature);
	}
}

namespace Jotunn.Entities
{
	public class CustomPrefab
	{
		public CustomPrefab(GameObject prefab, bool fixReference)
		{
			Prefab = prefab;
		}

		public GameObject Prefab { get; }
	}

	public class CustomCreature
	{
		public CustomCreature(GameObject prefab, bool fixReference, CreatureConfig config)
		{
			Prefab = prefab;
			Config = config;
		}

		public GameObject Prefab { get; }

		public CreatureConfig Config { get; }
	}
}

namespace Jotunn.Configs
{
	public class CreatureConfig
	{
		public string Name { get; set; }

		public Character.Faction Faction { get; set; }

		public readonly List<SpawnConfig> SpawnConfigs = new List<SpawnConfig>();

		public void AddSpawnConfig(SpawnConfig spawnConfig) => SpawnConfigs.Add(spawnConfig);
	}

	public class SpawnConfig
	{
		public string Name { get; set; }
		public float SpawnChance { get; set; }
		public int MaxSpawned { get; set; }
		public Heightmap.Biome Biome { get; set; }
		public string RequiredGlobalKey { get; set; }
		public int MinLevel { get; set; }
		public int MaxLevel { get; set; }
		public float SpawnInterval { get; set; }
		public float MaxAltitude { get; set; } = 1000f;
		public float MinAltitude { get; set; } = -1000f;
		public float SpawnDistance { get; set; }
		public float GroupRadius { get; set; }
		public int MinGroupSize { get; set; }
		public int MaxGroupSize { get; set; }
		public float MinTilt { get; set; }
		public float MaxTilt { get; set; }
		public bool SpawnInForest { get; set; }
		public bool SpawnOutsideForest { get; set; }
		public Heightmap.BiomeArea BiomeArea { get; set; }
		public float GroundOffset { get; set; }
		public bool SpawnAtDay { get; set; } = true;
		public bool SpawnAtNight { get; set; } = true;
	}
}

namespace Jotunn.Utils
{
	public static class AssetUtils
	{
		/// <summary>
		/// Loads an asset bundle file; logs an error and returns null when it cannot.
		/// </summary>
		public static AssetBundle LoadAssetBundle(string bundlePath)
		{
			AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);
			if (bundle == null)
			{
				Console.WriteLine($"[Error: Jotunn] Failed to load asset bundle at {bundlePath}");
			}

			return bundle;
		}
	}
}
