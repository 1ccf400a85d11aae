/*
 * Defines serializable settings objects. EVAConfiguration groups the boss, content, location and
 * creature sections with golden miniboss defaults. CreatureConfiguration holds the three
 * creature-group switches that EvaCreatures.Register reads, and CustomAttack describes one
 * attack's ranges, interval and optional damage.
 */
using System;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Jotunn.Entities;

namespace EpicValheimsAdditions
{
    [System.Serializable]
    public class EVAConfiguration
    {
        public string Content_Description { get; set; }
        public BossToggleConfiguration Bosses { get; set; }
        public ContentConfiguration Content { get; set; }
        public LocationConfiguration Locations { get; set; }
        public CreatureConfiguration Creatures { get; set; }

        /// <summary>
        /// Property initializers set these defaults on construction; any value assigned afterward
        /// replaces them.
        /// </summary>
        public int GoldenMinibossCooldownMinutes { get; set; } = 120;

        public float GoldenAuraIntensity { get; set; } = 0.35f;

        public int GoldenGreydwarfTrophyCost { get; set; } = 10;

        public int GoldenTrollTrophyCost { get; set; } = 6;

        public int GoldenWraithTrophyCost { get; set; } = 8;
    }

	[System.Serializable]
	public class CreatureConfiguration
	{
		/// <summary>
		/// All three switches default to true, so a fresh instance enables every group.
		/// </summary>
		public bool DeepNorthCreatures { get; set; } = true;
		public bool AshlandsCreatures { get; set; } = true;
		public bool OceanCreatures { get; set; } = true;
	}



    [System.Serializable]
    public class BossToggleConfiguration
    {
    }

    [System.Serializable]
    public class ContentConfiguration
    {
    }

    [System.Serializable]
    public class LocationConfiguration
    {
    }

    [System.Serializable]
    public class CustomAttack
    {
        public string AttackName { get; set; }
        public string AttackAnimation { get; set; }
        public float AiAttackRange { get; set; }
        public float AiAttackRangeMin { get; set; }
        public float AiAttackInterval { get; set; }
        /// <summary>
        /// Nullable, so "no damage set" can be told apart from a zeroed DamageTypes value.
        /// </summary>
        public HitData.DamageTypes? Damages { get; set; }
    }
}
