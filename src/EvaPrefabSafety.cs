/*
 * Repairs the listed boss prefabs and their altars at load, and again when boss instances awake or
 * start. Apply needs the source prefabs to be loaded: it caches a replacement material and shaders
 * taken from vanilla creatures into static fields. It then rewrites each listed prefab through
 * SanitizeGameObjectTree and points each altar's OfferingBowl at its boss. The Character and
 * Humanoid prefixes reuse those cached fields on live boss instances. Two OfferingBowl prefixes
 * either run a boss spawn locally for an altar with no network view or cancel it when no boss
 * prefab is bound.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace EpicValheimsAdditions
{
	/// <summary>
	/// EVA boss prefabs can ship with missing shaders or unsafe components; strip/repair them
	/// at prefab init and when EVA boss instances start.
	/// </summary>
	internal static class EvaPrefabSafety
	{
		/// <summary>
		/// Looked up through PrefabManager during Apply; names it does not know are skipped without
		/// a log.
		/// </summary>
		internal static readonly string[] PrefabsToSanitize =
		{
			"SvartalfarQueen", "SvartalfarQueen_Ragdoll", "SvartalfrQueenAltar_New",
			"Vegvisir_SvartalfrQueen", "SvarTentaRoot",
			"SvartalfarQueenGreatSword", "SvartalfarQueenBow", "SvartalfarQueenBowArrowStorm",
			"SvartalfarQueen_rootspawn", "bow_projectile_svar", "spawn_arrows_svartalfr",
			"HelDemon", "Blazing_ragdoll", "BlazingDamnedOneAltar",
			"Jotunn", "Jotunn_ragdoll", "JotunnAltar"
		};

		/// <summary>
		/// Filled by CacheReplacementShaders; RemapRendererMaterials changes nothing while the
		/// shader it needs is null.
		/// </summary>
		private static Shader creatureShader;
		private static Shader particleShader;
		/// <summary>
		/// Templates copied by RebuildMaterial; jotunnTemplate falls back to bodyTemplate.
		/// </summary>
		private static Material bodyTemplate;
		private static Material jotunnTemplate;
		/// <summary>
		/// Materials made by RebuildMaterial, so that a forced Jotunn remap skips them.
		/// </summary>
		private static readonly HashSet<Material> rebuiltMaterials = new HashSet<Material>();

		/// <summary>
		/// Multiplies Jotunn main-texture tiling, e.g. a scale of (1, 1) becomes (0.92, 0.94).
		/// </summary>
		private static readonly Vector2 JotunnMainTexScaleRelax = new Vector2(0.92f, 0.94f);

		/// <summary>
		/// Resolved once by reflection; when null, the local spawn path below spawns nothing but
		/// still skips the original.
		/// </summary>
		private static readonly System.Reflection.MethodInfo SpawnBossMethod =
			AccessTools.Method(typeof(OfferingBowl), "SpawnBoss");

		[HarmonyPatch(typeof(OfferingBowl), "InitiateSpawnBoss")]
		private static class InitiateSpawnBossPatch
		{
			/// <summary>
			/// An altar with a valid ZNetView keeps the game's normal path. Otherwise bindings are
			/// ensured, a missing boss prefab cancels the spawn, and else SpawnBoss is invoked
			/// directly at the point.
			/// </summary>
			private static bool Prefix(OfferingBowl __instance, Vector3 point, bool removeItemsFromInventory)
			{
				ZNetView nview = __instance.GetComponentInParent<ZNetView>();
				if (nview != null && nview.IsValid())
				{
					return true;
				}

				GoldenMinibossTuning.EnsureBossAltarInstanceBindings(__instance);
				if (__instance.m_bossPrefab == null)
				{
					Core.Log.LogError("EVA altar cannot spawn boss: missing m_bossPrefab.");
					return false;
				}

				Core.Log.LogWarning(
					"EVA altar has no ZNetView (console-spawned piece). Running local boss spawn for testing.");
				if (SpawnBossMethod != null)
				{
					SpawnBossMethod.Invoke(__instance, new object[] { point });
				}

				return false;
			}
		}

		[HarmonyPatch(typeof(OfferingBowl), "DelayedSpawnBoss")]
		private static class DelayedSpawnBossPatch
		{
			private static bool Prefix(OfferingBowl __instance)
			{
				// Binds first, then lets the original run unless the altar still has no boss
				// prefab, in which case the spawn is cancelled and logged.
				GoldenMinibossTuning.EnsureBossAltarInstanceBindings(__instance);
				if (__instance == null || __instance.m_bossPrefab != null)
				{
					return true;
				}

				Core.Log.LogError($"Blocked boss spawn: altar '{__instance.name}' has no m_bossPrefab.");
				return false;
			}
		}

		[HarmonyPatch(typeof(Humanoid), "Start")]
		private static class HumanoidStartPatch
		{
			/// <summary>
			/// Players and non-boss humanoids are left untouched; boss instances get the prefab
			/// repair plus the boss flag.
			/// </summary>
			private static void Prefix(Humanoid __instance)
			{
				if (__instance == null || __instance.IsPlayer())
				{
					return;
				}

				if (!IsEvaBossInstance(__instance.gameObject))
				{
					return;
				}

				SanitizeGameObjectTree(__instance.gameObject, markBoss: true);
			}
		}

		[HarmonyPatch(typeof(Character), "Awake")]
		private static class CharacterAwakePatch
		{
			/// <summary>
			/// Awake comes before Start, so humanoid bosses pass through this repair and again
			/// through HumanoidStartPatch.
			/// </summary>
			private static void Prefix(Character __instance)
			{
				if (__instance == null || !IsEvaBossInstance(__instance.gameObject))
				{
					return;
				}

				SanitizeGameObjectTree(__instance.gameObject, markBoss: true);
			}
		}

		internal static void Apply()
		{
			// Must come first: the sanitizing below reads the cached shaders and templates.
			CacheReplacementShaders();
			foreach (string prefabName in PrefabsToSanitize)
			{
				SanitizePrefabAsset(prefabName);
			}

			BindAltarBoss("SvartalfrQueenAltar_New", "SvartalfarQueen");
			BindAltarBoss("BlazingDamnedOneAltar", "HelDemon");
			BindAltarBoss("JotunnAltar", "Jotunn");
		}

		private static void CacheReplacementShaders()
		{
			bodyTemplate = FirstSafeMaterial("Goblin", "Draugr", "Skeleton", "Greydwarf");
			jotunnTemplate = FirstSafeMaterial("Yagluth", "GoblinKing", "Troll", "StoneGolem") ?? bodyTemplate;
			// Without a body template the shader falls back to a Goblin renderer shader, then to
			// shaders found by name; the particle shader ends as creatureShader if its lookups
			// fail.
			creatureShader = bodyTemplate != null
				? bodyTemplate.shader
				: FirstSafeShader("Goblin") ?? Shader.Find("Custom/Player") ?? Shader.Find("Custom/Creature");
			particleShader = FirstSafeShader("vfx_eikthyr_stomp") ?? Shader.Find("Particles/Standard Unlit") ??
			                 Shader.Find("Legacy Shaders/Particles/Alpha Blended");
			if (particleShader == null)
			{
				particleShader = creatureShader;
			}
		}

		/// <summary>
		/// Checks prefabs in argument order and only their SkinnedMeshRenderers, returning the
		/// first shared material that passes IsBrokenShader, or null.
		/// </summary>
		private static Material FirstSafeMaterial(params string[] prefabNames)
		{
			foreach (string name in prefabNames)
			{
				GameObject prefab = PrefabManagerGet(name);
				if (prefab == null)
				{
					continue;
				}

				foreach (SkinnedMeshRenderer renderer in prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true))
				{
					Material material = renderer.sharedMaterial;
					if (material != null && material.shader != null && !IsBrokenShader(material.shader))
					{
						return material;
					}
				}
			}

			return null;
		}

		private static Shader FirstSafeShader(string prefabName)
		{
			GameObject prefab = PrefabManagerGet(prefabName);
			if (prefab == null)
			{
				return null;
			}

			foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
			{
				Material material = renderer.sharedMaterial;
				if (material != null && material.shader != null && !IsBrokenShader(material.shader))
				{
					return material.shader;
				}
			}

			return null;
		}

		private static void SanitizePrefabAsset(string prefabName)
		{
			GameObject prefab = PrefabManagerGet(prefabName);
			if (prefab == null)
			{
				return;
			}

			// Only the three main bosses get the boss flag; the other listed prefabs are repaired
			// without it.
			int repairs = SanitizeGameObjectTree(prefab, IsMainBossPrefab(prefabName));
			if (repairs > 0)
			{
				Core.Log.LogInfo($"Sanitized {prefabName} (visual repairs {repairs}).");
			}
		}

		private static bool IsMainBossPrefab(string prefabName)
		{
			return prefabName == "SvartalfarQueen" || prefabName == "HelDemon" || prefabName == "Jotunn";
		}

		/// <summary>
		/// Matches by name substring, so clones like "HelDemon(Clone)" match. A name containing
		/// "Jotunn" also needs no "Altar" (case-sensitive) and no "vegvisir" (any case).
		/// </summary>
		private static bool IsEvaBossInstance(GameObject root)
		{
			if (root == null)
			{
				return false;
			}

			string objName = root.name;
			return objName.IndexOf("SvartalfarQueen", StringComparison.Ordinal) >= 0 ||
			       objName.IndexOf("HelDemon", StringComparison.Ordinal) >= 0 ||
			       (objName.IndexOf("Jotunn", StringComparison.Ordinal) >= 0 &&
			        objName.IndexOf("Altar", StringComparison.Ordinal) < 0 &&
			        objName.IndexOf("vegvisir", StringComparison.OrdinalIgnoreCase) < 0);
		}

		/// <summary>
		/// Returns only the visual repair count; cloth removal and item pruning are not counted.
		/// Default items are sanitized recursively without the boss flag.
		/// </summary>
		internal static int SanitizeGameObjectTree(GameObject root, bool markBoss)
		{
			if (root == null)
			{
				return 0;
			}

			int repairs = RepairVisuals(root);
			StripUnsafeComponents(root);
			Humanoid humanoid = root.GetComponent<Humanoid>();
			if (humanoid != null)
			{
				if (markBoss)
				{
					humanoid.m_boss = true;
				}

				PruneAndSanitizeDefaultItems(humanoid);
			}

			return repairs;
		}

		/// <summary>
		/// Drops null entries and rebuilds the array, e.g. [A, null, B] becomes [A, B]; each kept
		/// item is sanitized too.
		/// </summary>
		private static void PruneAndSanitizeDefaultItems(Humanoid humanoid)
		{
			if (humanoid.m_defaultItems == null || humanoid.m_defaultItems.Length == 0)
			{
				return;
			}

			var valid = new List<GameObject>(humanoid.m_defaultItems.Length);
			foreach (GameObject item in humanoid.m_defaultItems)
			{
				if (item == null)
				{
					continue;
				}

				SanitizeGameObjectTree(item, false);
				valid.Add(item);
			}

			humanoid.m_defaultItems = valid.ToArray();
		}

		/// <summary>
		/// Each particle system (stopped, cleared, deactivated), light and particle, trail or line
		/// renderer counts as one repair. Other renderers are remapped if needed and then
		/// force-enabled either way.
		/// </summary>
		private static int RepairVisuals(GameObject prefab)
		{
			int repairs = 0;
			ParticleSystem[] systems = prefab.GetComponentsInChildren<ParticleSystem>(true);
			for (int i = 0; i < systems.Length; i++)
			{
				systems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
				systems[i].gameObject.SetActive(false);
				repairs++;
			}

			foreach (Light light in prefab.GetComponentsInChildren<Light>(true))
			{
				light.enabled = false;
				repairs++;
			}

			foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
			{
				if (renderer is ParticleSystemRenderer || renderer is TrailRenderer || renderer is LineRenderer)
				{
					renderer.enabled = false;
					repairs++;
					continue;
				}

				if (RemapRendererMaterials(prefab, renderer))
				{
					repairs++;
				}

				renderer.enabled = true;
			}

			return repairs;
		}

		/// <summary>
		/// If any one material is missing or broken, every material on the renderer is rebuilt,
		/// e.g. [ok, broken] yields two new materials. Jotunn skinned renderers, or those with
		/// "body", "skin" or "mesh" in the object name, are rebuilt unless RebuildMaterial made all
		/// their materials.
		/// </summary>
		private static bool RemapRendererMaterials(GameObject root, Renderer renderer)
		{
			Shader safeShader = renderer is ParticleSystemRenderer ? particleShader : creatureShader;
			if (safeShader == null)
			{
				return false;
			}

			Material[] materials = renderer.sharedMaterials;
			if (materials == null || materials.Length == 0)
			{
				return false;
			}

			bool changed = false;
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] == null || IsBrokenShader(materials[i].shader))
				{
					changed = true;
					break;
				}
			}

			bool forceJotunnRemap = IsJotunnObject(root) && ShouldForceJotunnMaterialRemap(renderer) &&
			                        !Array.TrueForAll(materials, rebuiltMaterials.Contains);
			if (!changed && !forceJotunnRemap)
			{
				return false;
			}

			bool flattenLighting = IsJotunnObject(root);
			// Jotunn objects use the giant template with flattened lighting; others use
			// bodyTemplate, or a bare shader material if that is null.
			Material template = flattenLighting && jotunnTemplate != null ? jotunnTemplate : bodyTemplate;
			var replacements = new Material[materials.Length];
			for (int i = 0; i < materials.Length; i++)
			{
				replacements[i] = RebuildMaterial(materials[i], safeShader, template, flattenLighting);
			}

			renderer.sharedMaterials = replacements;
			return true;
		}

		private static bool IsJotunnObject(GameObject root)
		{
			return root != null && root.name.IndexOf("Jotunn", StringComparison.Ordinal) >= 0;
		}

		private static bool ShouldForceJotunnMaterialRemap(Renderer renderer)
		{
			if (renderer is SkinnedMeshRenderer)
			{
				return true;
			}

			string meshName = renderer.gameObject.name;
			return meshName.IndexOf("body", StringComparison.OrdinalIgnoreCase) >= 0 ||
			       meshName.IndexOf("skin", StringComparison.OrdinalIgnoreCase) >= 0 ||
			       meshName.IndexOf("mesh", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// A null source yields the plain template copy. Other materials keep main texture, color,
		/// normal maps and emission; Jotunn materials keep only color and relaxed main texture,
		/// then lose lighting detail.
		/// </summary>
		private static Material RebuildMaterial(Material source, Shader shader, Material template,
			bool flattenLighting)
		{
			Material dest = template != null ? new Material(template) : new Material(shader);
			rebuiltMaterials.Add(dest);
			if (source == null)
			{
				return dest;
			}

			if (flattenLighting)
			{
				ApplyJotunnAlbedo(source, dest, template);
				FlattenGiantLighting(dest);
			}
			else
			{
				CopyTexture(source, dest, "_MainTex");
				CopyColor(source, dest, "_Color");
			}
			if (!flattenLighting)
			{
				CopyTexture(source, dest, "_BumpMap");
				CopyTexture(source, dest, "_SkinBumpMap");
				CopyColor(source, dest, "_EmissionColor");
			}

			dest.name = source.name + "_eva";
			return dest;
		}

		private static void ApplyJotunnAlbedo(Material source, Material dest, Material template)
		{
			CopyColor(source, dest, "_Color");
			if (!source.HasProperty("_MainTex") || !dest.HasProperty("_MainTex"))
			{
				return;
			}

			dest.SetTexture("_MainTex", source.GetTexture("_MainTex"));
			Vector2 scale = source.GetTextureScale("_MainTex");
			Vector2 offset = source.GetTextureOffset("_MainTex");
			// A near-zero scale on both axes counts as unset and becomes (1, 1). Each axis is then
			// floored at 0.15, e.g. 0.1 becomes max(0.15, 0.092) = 0.15.
			if (scale.x <= 0.001f && scale.y <= 0.001f)
			{
				scale = Vector2.one;
			}

			scale = RelaxJotunnMainTexScale(scale);
			dest.SetTextureScale("_MainTex", scale);
			dest.SetTextureOffset("_MainTex", offset);
		}

		private static Vector2 RelaxJotunnMainTexScale(Vector2 sourceScale)
		{
			return new Vector2(
				Mathf.Max(0.15f, sourceScale.x * JotunnMainTexScaleRelax.x),
				Mathf.Max(0.15f, sourceScale.y * JotunnMainTexScaleRelax.y));
		}

		/// <summary>
		/// Strips normal, metallic and emission maps and highlight settings so the giant reads as one flat color field.
		/// </summary>
		private static void FlattenGiantLighting(Material dest)
		{
			ClearTexture(dest, "_BumpMap");
			ClearTexture(dest, "_SkinBumpMap");
			ClearTexture(dest, "_DetailNormalMap");
			ClearTexture(dest, "_MetallicGlossMap");
			ClearTexture(dest, "_Cube");
			ClearTexture(dest, "_CubeTex");

			SetFloatIfPresent(dest, "_BumpScale", 0f);
			SetFloatIfPresent(dest, "_Glossiness", 0f);
			SetFloatIfPresent(dest, "_GlossMapScale", 0f);
			SetFloatIfPresent(dest, "_Metallic", 0f);
			SetFloatIfPresent(dest, "_Shininess", 0f);
			SetFloatIfPresent(dest, "_Fresnel", 0f);
			SetFloatIfPresent(dest, "_RimPower", 0f);
			SetFloatIfPresent(dest, "_RimIntensity", 0f);
			SetFloatIfPresent(dest, "_RimMin", 0f);
			SetFloatIfPresent(dest, "_Specular", 0f);
			SetColorIfPresent(dest, "_EmissionColor", Color.black);
			SetColorIfPresent(dest, "_EmisColor", Color.black);
			SetColorIfPresent(dest, "_SpecColor", Color.black);
		}

		private static void ClearTexture(Material dest, string property)
		{
			if (dest.HasProperty(property))
			{
				dest.SetTexture(property, null);
			}
		}

		private static void SetFloatIfPresent(Material dest, string property, float value)
		{
			if (dest.HasProperty(property))
			{
				dest.SetFloat(property, value);
			}
		}

		private static void SetColorIfPresent(Material dest, string property, Color value)
		{
			if (dest.HasProperty(property))
			{
				dest.SetColor(property, value);
			}
		}

		/// <summary>
		/// Copies the texture with its tiling and offset, only when both materials have the
		/// property.
		/// </summary>
		private static void CopyTexture(Material source, Material dest, string property)
		{
			if (!source.HasProperty(property) || !dest.HasProperty(property))
			{
				return;
			}

			dest.SetTexture(property, source.GetTexture(property));
			dest.SetTextureScale(property, source.GetTextureScale(property));
			dest.SetTextureOffset(property, source.GetTextureOffset(property));
		}

		private static void CopyColor(Material source, Material dest, string property)
		{
			if (source.HasProperty(property) && dest.HasProperty(property))
			{
				dest.SetColor(property, source.GetColor(property));
			}
		}

		/// <summary>
		/// Broken means null, unsupported, an error shader, the Standard family or any Legacy
		/// shader; e.g. "Standard (Specular setup)" is broken.
		/// </summary>
		private static bool IsBrokenShader(Shader shader)
		{
			if (shader == null || !shader.isSupported)
			{
				return true;
			}

			string shaderName = shader.name;
			if (shaderName.IndexOf("InternalError", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return true;
			}

			if (shaderName == "Standard" || shaderName.StartsWith("Standard (", StringComparison.Ordinal))
			{
				return true;
			}

			if (shaderName.StartsWith("Legacy ", StringComparison.Ordinal) ||
			    shaderName.StartsWith("Legacy/", StringComparison.Ordinal))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Searches inactive children too. DestroyImmediate removes the component at once, not at
		/// frame end.
		/// </summary>
		private static void StripUnsafeComponents(GameObject prefab)
		{
			foreach (Component component in prefab.GetComponentsInChildren<Component>(true))
			{
				if (component == null)
				{
					continue;
				}

				string typeName = component.GetType().FullName ?? string.Empty;
				if (typeName == "UnityEngine.Cloth" || typeName.StartsWith("MagicaCloth", StringComparison.Ordinal) ||
				    typeName.EndsWith("PlayerClothWindShelter", StringComparison.Ordinal))
				{
					UnityEngine.Object.DestroyImmediate(component);
				}
			}
		}

		/// <summary>
		/// Skips if either prefab is missing; every OfferingBowl under the altar gets the boss and
		/// a zero clearing radius.
		/// </summary>
		private static void BindAltarBoss(string altarPrefab, string bossPrefab)
		{
			GameObject altar = PrefabManagerGet(altarPrefab);
			GameObject boss = PrefabManagerGet(bossPrefab);
			if (altar == null || boss == null)
			{
				return;
			}

			foreach (OfferingBowl bowl in altar.GetComponentsInChildren<OfferingBowl>(true))
			{
				bowl.m_bossPrefab = boss;
				bowl.m_spawnPointClearingRadius = 0f;
			}
		}

		private static GameObject PrefabManagerGet(string name)
		{
			return Jotunn.Managers.PrefabManager.Instance.GetPrefab(name);
		}
	}
}
