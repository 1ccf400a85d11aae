/*
 * Tests for boss prefab repair and altar binding. Each test starts Core through Host with the
 * shipped settings, then inspects prefabs, woken instances, altars and the captured log. Tests
 * that need EvaPrefabSafety.Apply raise "prefabs registered" themselves. Tests that skip it show
 * what happens when an object wakes.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class BossTests
	{
		/// <summary>
		/// Order matters: Core subscribes Apply while waking in Host.Start, so raising the event
		/// first would run nothing.
		/// </summary>
		private static void StartAndRegister()
		{
			Host.Start(Host.ShippedSettings);
			PrefabManager.RaisePrefabsRegistered();
		}

		/// <summary>
		/// Single throws when an altar holds no bowl or more than one, so each test also checks
		/// that there is exactly one.
		/// </summary>
		private static OfferingBowl Bowl(GameObject altar) => altar.GetComponentsInChildren<OfferingBowl>(true).Single();

		/// <summary>
		/// A live object with a light and a Character, which wakes as it is added.
		/// </summary>
		private static Light WakeWithLight(string name)
		{
			var gameObject = new GameObject(name);
			Light light = gameObject.AddComponent<Light>();
			// The Character is added after the Light, so anything that runs as the Character wakes
			// already finds the light.
			gameObject.AddComponent<Character>();
			return light;
		}

		[Fact]
		public void ApplyRepairsBossPrefabsAndBindsAltars()
		{
			StartAndRegister();

			GameObject helDemon = Host.Prefab("HelDemon");
			// The log text is matched exactly, repair count included, so changing what Apply
			// counts breaks this line.
			Assert.Contains("Sanitized HelDemon (visual repairs 5).", Host.Log.ToString());
			Assert.Equal("Custom/Creature", helDemon.GetComponent<SkinnedMeshRenderer>().sharedMaterial.shader.name);
			// Only the skinned body keeps rendering, with its new shader. Every other renderer, at
			// any depth, must be disabled.
			Assert.All(helDemon.GetComponentsInChildren<Renderer>(true).Where(r => !(r is SkinnedMeshRenderer)),
				r => Assert.False(r.enabled));
			Assert.False(helDemon.GetComponentsInChildren<ParticleSystem>(true).Single().gameObject.activeSelf);
			Assert.False(helDemon.GetComponentsInChildren<Light>(true).Single().enabled);
			Humanoid queen = Host.Prefab("SvartalfarQueen").GetComponent<Humanoid>();
			Assert.Null(queen.gameObject.GetComponent<Cloth>());
			Assert.Equal(new[] { "SvartalfarQueenGreatSword", "SvartalfarQueenBow" }, queen.m_defaultItems.Select(i => i.name));
			Assert.True(queen.m_boss);
			// Assert.Same holds only if the bowl keeps the registered Jotunn prefab object itself.
			Assert.Same(Host.Prefab("Jotunn"), Bowl(Host.Prefab("JotunnAltar")).m_bossPrefab);
		}

		[Fact]
		public void BossInstanceIsRepairedAsItWakes()
		{
			// The event is never raised here, so the instance is repaired while it wakes in
			// Instantiate, not by Apply.
			Host.Start(Host.ShippedSettings);
			GameObject prefab = Host.Prefab("HelDemon");

			GameObject boss = Object.Instantiate(prefab);

			Assert.False(boss.GetComponentsInChildren<Light>(true).Single().enabled);
			Assert.True(boss.GetComponent<Humanoid>().m_boss);
			// Copy clones components, so disabling the instance's light leaves the prefab's light
			// enabled.
			Assert.True(prefab.GetComponentsInChildren<Light>(true).Single().enabled);
		}

		/// <summary>
		/// A name only counts as a boss instance as a whole: "JotunnAltar(Clone)" and
		/// "VEGVISIR_Jotunn" both contain "Jotunn" and still stay untouched.
		/// </summary>
		[Theory]
		[InlineData("Jotunn(Clone)", true)]
		[InlineData("SvartalfarQueen(Clone)", true)]
		[InlineData("JotunnAltar(Clone)", false)]
		[InlineData("VEGVISIR_Jotunn", false)]
		[InlineData("Troll(Clone)", false)]
		public void OnlyBossInstancesAreRepairedAsTheyWake(string name, bool repaired)
		{
			Host.Start(Host.ShippedSettings);

			// A light disabled by the time the Character has woken is the sign that the object was
			// repaired.
			Assert.Equal(repaired, !WakeWithLight(name).enabled);
		}

		[Fact]
		public void JotunnTakesTheGiantTemplateWithRelaxedScaleAndFlatLighting()
		{
			StartAndRegister();
			Material body = Host.Prefab("Jotunn").GetComponentsInChildren<SkinnedMeshRenderer>(true).Single().sharedMaterial;

			Assert.Equal("body_MainTex", body.GetTexture("_MainTex").name);
			Assert.Equal(0.92f, body.GetTextureScale("_MainTex").x, 3);
			Assert.Equal(0.94f, body.GetTextureScale("_MainTex").y, 3);
			Assert.Equal("Yagluth_EmissionMap", body.GetTexture("_EmissionMap").name);
			Assert.Null(body.GetTexture("_BumpMap"));
			// Copy uses MemberwiseClone, so the instance's renderer shares the prefab's material
			// array and therefore the same material.
			Assert.Same(body, Object.Instantiate(Host.Prefab("Jotunn")).GetComponentsInChildren<SkinnedMeshRenderer>(true).Single().sharedMaterial);

			// A copied material with scale 0.1 has its scale raised to 0.15 when a boss-named
			// object wakes with it.
			var tiny = new Material(body);
			tiny.SetTextureScale("_MainTex", new Vector2(0.1f, 0.1f));
			var live = new GameObject("Jotunn(Clone)");
			live.AddComponent<SkinnedMeshRenderer>().sharedMaterial = tiny;
			live.AddComponent<Character>();
			Assert.Equal(0.15f, live.GetComponent<SkinnedMeshRenderer>().sharedMaterial.GetTextureScale("_MainTex").x, 3);
		}

		[Fact]
		public void AltarWithoutNetworkViewSummonsItsBossAtThePoint()
		{
			StartAndRegister();
			// The instance has no ZNetView, so the local spawn path runs and logs.
			OfferingBowl bowl = Bowl(Object.Instantiate(Host.Prefab("JotunnAltar")));

			bowl.InitiateSpawnBoss(new Vector3(1f, 2f, 3f), true);

			Assert.Contains("Running local boss spawn", Host.Log.ToString());
			Assert.Equal("Jotunn(Clone)", bowl.m_spawnedBoss.name);
			Assert.Equal(3f, bowl.m_spawnedBoss.transform.position.z);
		}

		[Fact]
		public void AltarMadeBeforeApplyIsBoundWhenSummoning()
		{
			Host.Start(Host.ShippedSettings);
			// The altar is copied before Apply binds its prefab, so the copy's bowl has no boss
			// until summoning binds it from "BlazingDamnedOneAltar", its root name without
			// "(Clone)".
			OfferingBowl bowl = Bowl(Object.Instantiate(Host.Prefab("BlazingDamnedOneAltar")));
			PrefabManager.RaisePrefabsRegistered();

			bowl.InitiateSpawnBoss(new Vector3(), true);

			Assert.Same(Host.Prefab("HelDemon"), bowl.m_bossPrefab);
			Assert.Equal("HelDemon(Clone)", bowl.m_spawnedBoss.name);
		}

		[Fact]
		public void AltarWithValidNetworkViewKeepsTheGamePath()
		{
			StartAndRegister();
			GameObject altar = Object.Instantiate(Host.Prefab("JotunnAltar"));
			// A valid ZNetView on the root selects the game's own spawn path, which still yields
			// the boss.
			altar.AddComponent<ZNetView>().m_valid = true;

			Bowl(altar).InitiateSpawnBoss(new Vector3(), true);

			Assert.DoesNotContain("Running local boss spawn", Host.Log.ToString());
			Assert.Equal("Jotunn(Clone)", Bowl(altar).m_spawnedBoss.name);
		}

		[Theory]
		[InlineData(false, "EVA altar cannot spawn boss: missing m_bossPrefab.")]
		[InlineData(true, "Blocked boss spawn: altar 'offering' has no m_bossPrefab.")]
		public void AltarWhoseBossCannotBeBoundSpawnsNothing(bool validView, string error)
		{
			StartAndRegister();
			// No prefab has this name, so binding finds nothing and both paths must refuse and log
			// their own error.
			var altar = new GameObject("UnknownAltar");
			altar.AddComponent<ZNetView>().m_valid = validView;
			var offering = new GameObject("offering");
			OfferingBowl bowl = offering.AddComponent<OfferingBowl>();
			// Parenting makes "UnknownAltar" the bowl's root, the name that binding looks up.
			offering.transform.SetParent(altar.transform);

			bowl.InitiateSpawnBoss(new Vector3(), true);

			Assert.Contains("[Error: Core] " + error, Host.Log.ToString());
			Assert.Null(bowl.m_spawnedBoss);
		}
	}
}
