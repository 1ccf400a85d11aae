/*
 * Binds an altar instance that lacks its boss, such as one made before EvaPrefabSafety.Apply bound
 * the altar's prefab: the bowl takes the boss and clearing radius of the OfferingBowl on the
 * prefab named like its root object. A bowl that has its boss, or finds none to take, is left as
 * it is, and the caller decides what follows.
 */
using Jotunn.Managers;
using UnityEngine;

namespace EpicValheimsAdditions
{
	internal static class GoldenMinibossTuning
	{
		internal static void EnsureBossAltarInstanceBindings(OfferingBowl bowl)
		{
			if (bowl == null || bowl.m_bossPrefab != null)
			{
				return;
			}

			string altarName = bowl.transform.root.name.Replace("(Clone)", string.Empty);
			GameObject altar = PrefabManager.Instance.GetPrefab(altarName);
			if (altar == null)
			{
				return;
			}

			OfferingBowl[] bowls = altar.GetComponentsInChildren<OfferingBowl>(true);
			if (bowls.Length == 0 || bowls[0].m_bossPrefab == null)
			{
				return;
			}

			bowl.m_bossPrefab = bowls[0].m_bossPrefab;
			bowl.m_spawnPointClearingRadius = bowls[0].m_spawnPointClearingRadius;
		}
	}
}
