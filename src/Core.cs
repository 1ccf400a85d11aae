/*
 * The plug-in class that BepInEx creates. Awake sets the shared log, reads EVAConfiguration from
 * the settings file beside the DLL (defaults when there is none), loads the asset bundle beside it,
 * registers the creatures and the boss prefabs, hooks the boss prefab repair to Jotunn's "prefabs
 * registered" moment and applies this assembly's Harmony patches.
 */
using System.IO;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace EpicValheimsAdditions
{
	[BepInPlugin(Guid, PluginName, Version)]
	public class Core : BaseUnityPlugin
	{
		public const string Guid = "eva.plugin";
		public const string PluginName = "EVA";
		public const string Version = "1.0.0";

		private const string SettingsFile = "EVA.json";
		private const string BundleFile = "evabundle";

		public static ManualLogSource Log;

		private void Awake()
		{
			Log = Logger;
			string directory = Path.GetDirectoryName(typeof(Core).Assembly.Location);
			string settingsPath = Path.Combine(directory, SettingsFile);
			EVAConfiguration config = File.Exists(settingsPath)
				? JsonConvert.DeserializeObject<EVAConfiguration>(File.ReadAllText(settingsPath))
				: new EVAConfiguration();
			AssetBundle bundle = AssetUtils.LoadAssetBundle(Path.Combine(directory, BundleFile));

			void RegisterPrefab(string prefabName)
			{
				GameObject prefab = bundle == null ? null : bundle.LoadAsset<GameObject>(prefabName);
				if (prefab == null)
				{
					Log.LogWarning($"Missing prefab {prefabName}");
					return;
				}

				PrefabManager.Instance.AddPrefab(new CustomPrefab(prefab, true));
			}

			EvaCreatures.Register(bundle, config.Creatures, RegisterPrefab);
			foreach (string prefabName in EvaPrefabSafety.PrefabsToSanitize)
			{
				RegisterPrefab(prefabName);
			}

			PrefabManager.OnPrefabsRegistered += EvaPrefabSafety.Apply;
			new Harmony(Guid).PatchAll(typeof(Core).Assembly);
		}
	}
}
