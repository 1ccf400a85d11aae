using System;
using System.IO;
using EpicValheimsAdditions;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Does the host's part as the example does, on fresh singletons, and keeps what is logged.
	/// </summary>
	internal static class Host
	{
		internal static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "EVA.json");
		internal static readonly string ShippedSettings = File.ReadAllText(SettingsPath);
		internal static StringWriter Log = new StringWriter();

		/// <summary>
		/// Starts Core with these settings in its file (null: no file), then restores the file.
		/// </summary>
		internal static void Start(string settings)
		{
			new Harmony(Core.Guid).UnpatchAll(Core.Guid);
			PrefabManager.OnPrefabsRegistered -= EvaPrefabSafety.Apply;
			PrefabManager.Instance.Prefabs.Clear();
			PrefabManager.Instance.GamePrefabs.Clear();
			CreatureManager.Instance.Creatures.Clear();
			AssetBundle game = AssetBundle.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "game_prefabs"));
			foreach (GameObject prefab in game.LoadAllAssets<GameObject>())
			{
				PrefabManager.Instance.GamePrefabs[prefab.name] = prefab;
			}

			Log = new StringWriter();
			Console.SetOut(Log);
			File.Delete(SettingsPath);
			if (settings != null)
			{
				File.WriteAllText(SettingsPath, settings);
			}

			try
			{
				new GameObject("BepInEx").AddComponent<Core>();
			}
			finally
			{
				File.WriteAllText(SettingsPath, ShippedSettings);
			}
		}

		internal static GameObject Prefab(string name) => PrefabManager.Instance.GetPrefab(name);
	}
}
