/*
 * Stand-in for the game's own types that the plug-in uses: only the called members, with the
 * boss spawn path of an offering bowl reduced to what runs without the network. The methods that
 * the plug-in's Harmony patches name are kept from inlining so that the patches take.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
	public enum Faction
	{
		MountainMonsters,
		Demon,
		SeaMonsters
	}

	public bool m_boss;

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected virtual void Awake()
	{
	}

	public virtual bool IsPlayer() => false;
}

public class Humanoid : Character
{
	public GameObject[] m_defaultItems;

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void Start()
	{
	}
}

public class OfferingBowl : MonoBehaviour
{
	public GameObject m_bossPrefab;
	public float m_spawnPointClearingRadius;

	/// <summary>
	/// The boss that SpawnBoss made last, so that the host can see it.
	/// </summary>
	public GameObject m_spawnedBoss;

	private Vector3 m_bossSpawnPoint;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void InitiateSpawnBoss(Vector3 point, bool removeItemsFromInventory)
	{
		m_bossSpawnPoint = point;
		DelayedSpawnBoss();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void DelayedSpawnBoss()
	{
		SpawnBoss(m_bossSpawnPoint);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void SpawnBoss(Vector3 point)
	{
		m_spawnedBoss = Instantiate(m_bossPrefab);
		m_spawnedBoss.transform.position = point;
	}
}

public class ZNetView : MonoBehaviour
{
	public bool m_valid;

	public bool IsValid() => m_valid;
}

public class HitData
{
	public struct DamageTypes
	{
	}
}

public class Heightmap
{
	public enum Biome
	{
		DeepNorth,
		AshLands,
		Ocean
	}

	public enum BiomeArea
	{
		Median
	}
}
