using System;
using UnityEngine;

namespace UltimateProceduralCaves
{
    /// <summary>
    /// One independently-toggleable group of decorative surface prefabs inside a
    /// <see cref="BiomeProfile"/> — e.g. a <c>Mushrooms</c> group, a <c>Crystals</c> group and a
    /// <c>Debris</c> group. Each group has its own frequency, count budget, spacing, surface
    /// targeting and list of prefabs to pick between, so a biome can scatter several unrelated
    /// prop families side by side instead of mixing them into one undifferentiated pool.
    ///
    /// Groups are placed by <see cref="PropField"/>: probe rays at cave surfaces pick a
    /// floor/ceiling/wall spot, the spot's <b>zone biome</b> (<c>BiomeModule.GetBiomeAt</c>) decides
    /// which profile's groups are eligible there, and each eligible group draws from its own hard cap
    /// (<see cref="maxCount"/>) and its own separation window (<see cref="spacing"/>).
    ///
    /// Each spawned prefab is pushed along the surface normal just far enough that its lowest
    /// collider/renderer bound clears the contact point, then sunk back by a small random embed and
    /// moved by <see cref="surfaceOffset"/>, so any prefab is accepted without knowing where its pivot is.
    /// </summary>
    [Serializable]
    public struct PropGroup
    {
        [Tooltip("Label for this group, shown in the inspector (e.g. 'Mushrooms', 'Crystals'). Cosmetic only.")]
        public string name;                                                              // Human-readable group name; ignored by generation.

        [Tooltip("Scatter this group in the biome.")]
        public bool enabled;                                                             // False = skip the whole group.

        [Range(0f, 1f)]
        [Tooltip("Chance a valid surface spot becomes a prop from this group (0 = never, 1 = as dense as the spacing allows). Multiplied by the biome's Prop Density and the module's global density.")]
        public float frequency;                                                          // 0..1 chance a valid surface spot becomes a prop of this group.

        [Tooltip("Hard cap on how many props this group places in the biome, so busy groups stay cheap.")]
        [Min(0)]
        public int maxCount;                                                             // Per-group hard cap; 0 means no cap.

        [Tooltip("Smallest gap kept between two props while scattering, in metres.")]
        [Min(0.05f)]
        public float spacing;                                                            // Scatter separation, metres.

        [Tooltip("Which cave surfaces this group's props may sit on (floors, ceilings and/or walls).")]
        public PropSurface surfaces;                                                    // Which surface types this group may use.

        [Tooltip("Rotate each prop so its up axis follows the surface normal (props grow straight out of the rock). Off = keep them world-upright with only a random spin — best for floor props.")]
        public bool alignToSurface;                                                       // Rotate the prop so its up follows the surface normal.

        [Tooltip("Push each prop along the surface normal, in metres (negative = sink into the rock so the base is buried, positive = lift it off the surface).")]
        public float surfaceOffset;                                                       // Metres to nudge along the surface normal.

        [Tooltip("The prefabs in this group, each with its own pick weight and size range.")]
        public BiomePropPrefab[] prefabs;                                                 // Prefabs the group picks from.

        /// <summary>True when the group is on and has at least one prefab worth spawning.</summary>
        public bool IsUsable
        {
            get
            {
                // Disabled groups, zero-frequency groups, groups with no target surface and groups
                // with a null prefab array never spawn. Scatter checks this before spending a
                // random roll on the group.
                if (!enabled || frequency <= 0f || surfaces == PropSurface.None || prefabs == null)
                    return false;

                // A non-empty array whose entries all have null prefabs still counts as unusable,
                // because only a non-null prefab can be instantiated.
                for (int i = 0; i < prefabs.Length; i++)
                {
                    if (prefabs[i].prefab != null)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Picks a prefab from this group, weighted by each prefab's <see cref="BiomePropPrefab.weight"/>.
        /// Returns false when the group has no usable prefabs.
        /// </summary>
        public bool TryPickPrefab(System.Random rng, out BiomePropPrefab picked)
        {
            // On every false return, picked is left as default with a null prefab.
            picked = default;

            if (prefabs == null || prefabs.Length == 0)
                return false;

            float totalWeight = 0f;
            int usable = 0;

            for (int i = 0; i < prefabs.Length; i++)
            {
                if (prefabs[i].prefab == null)
                    continue;

                usable++;
                // Negative weights count as zero. They never shrink the total, so every
                // positive-weight entry stays reachable by the roll.
                totalWeight += Mathf.Max(0f, prefabs[i].weight);
            }

            if (usable == 0)
                return false;

            // When every usable weight is zero or negative, the pick is uniform over non-null
            // entries. With 3 usable entries and NextDouble 0.7, pick = 2, which selects the third
            // non-null entry.
            if (totalWeight <= 0.00001f)
            {
                long pick = (long)(rng.NextDouble() * usable);
                // This clamp keeps pick below usable even if the product rounds up to usable.
                if (pick >= usable)
                    pick = usable - 1;
                long skip = pick;

                for (int i = 0; i < prefabs.Length; i++)
                {
                    if (prefabs[i].prefab == null)
                        continue;

                    // The post-decrement compares before counting down, and null entries are
                    // skipped above, so skip only counts non-null prefabs.
                    if (skip-- == 0)
                    {
                        picked = prefabs[i];
                        return true;
                    }
                }

                return false;
            }

            // The roll lies in [0, totalWeight). With weights 1 and 3 and a roll of 2.5, it
            // becomes 1.5 after the first entry and -1.5 after the second, so the second entry is
            // picked.
            double roll = rng.NextDouble() * totalWeight;

            for (int i = 0; i < prefabs.Length; i++)
            {
                if (prefabs[i].prefab == null)
                    continue;

                roll -= Mathf.Max(0f, prefabs[i].weight);
                // A roll of exactly 0 selects the first non-null entry, even one whose weight is
                // zero.
                if (roll <= 0.0)
                {
                    picked = prefabs[i];
                    return true;
                }
            }

            // Float rounding can leave roll just above zero after all weights are subtracted. In
            // that case the last non-null entry is returned instead of failing.
            for (int i = prefabs.Length - 1; i >= 0; i--)
            {
                if (prefabs[i].prefab != null)
                {
                    picked = prefabs[i];
                    return true;
                }
            }

            return false;
        }
    }
}
