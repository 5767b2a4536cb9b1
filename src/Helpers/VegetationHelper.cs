/*
 * Holds fixed catalogs of scene prefab names, grouped by tree or plant kind, with each entry
 * flagged as harvestable or not. GetVegetationsByCulture assembles these catalogs per culture. It
 * copies the groups a culture uses into a new list in a fixed order, so callers work on their own
 * list rather than the shared static ones. Because Vegetation is a struct, AddRange copies each
 * entry's value into the result.
 */
using System.Collections.Generic;

namespace LifeInCalradia_Housing.Helpers
{
    public class VegetationHelper
    {
        /// <summary>
        /// One placeable prefab. Prefab is the scene prefab name, and CanBeHarvest marks whether
        /// that prefab counts as harvestable.
        /// </summary>
        public struct Vegetation
        {
            public string Prefab;
            public bool CanBeHarvest;
        }

        /// <summary>
        /// Five entries, all harvestable.
        /// </summary>
        public static readonly List<Vegetation> OakTrees = new List<Vegetation>()
        {
            new Vegetation()
            {
                Prefab = "flora_tree_forest_beech_d",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_a",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_b",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_c",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_d",
                CanBeHarvest = true
            }
        };

        /// <summary>
        /// Seven aspen and poplar entries, all harvestable. This group is shared by Battania,
        /// Empire and Khuzait.
        /// </summary>
        public static readonly List<Vegetation> AspenTrees = new List<Vegetation>()
        {
            new Vegetation()
            {
                Prefab = "flora_tree_high_e_aspen",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_f_aspen",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_g_aspen",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_i_poplar_forest",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_j_poplar_forest",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_l_poplar",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_m_poplar",
                CanBeHarvest = true
            }
        };

        /// <summary>
        /// Seven entries: the five high pines are harvestable and the two ruinous pines are not.
        /// Consumers must therefore check CanBeHarvest per entry rather than per group.
        /// </summary>
        public static readonly List<Vegetation> PineTrees = new List<Vegetation>()
        {
            new Vegetation()
            {
                Prefab = "flora_tree_high_o_pine",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_q_pine",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_r_pine",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_t_pine",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_u_pine",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "forest_ruinous_pine_b",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "forest_ruinous_pine_c",
                CanBeHarvest = false
            }
        };

        /// <summary>
        /// Five date palms. The first, variant e, is not harvestable, while variants a to d are.
        /// </summary>
        public static readonly List<Vegetation> PalmTrees = new List<Vegetation>()
        {
            new Vegetation()
            {
                Prefab = "flora_tree_high_v_palm_date_e",
                CanBeHarvest = false
            },  
            new Vegetation()
            {
                Prefab = "flora_tree_high_v_palm_date_a",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_v_palm_date_b",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_v_palm_date_c",
                CanBeHarvest = true
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_v_palm_date_d",
                CanBeHarvest = true
            }
        };

        /// <summary>
        /// Young trees, sprouts and shrubs, none of them harvestable. They are added to the
        /// Battania, Empire, Sturgia and Vlandia lists.
        /// </summary>
        public static readonly List<Vegetation> GreenVegetations = new List<Vegetation>()
        {
            new Vegetation()
            {
                Prefab = "flora_tree_forest_beech_young_c",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_n_sprout_a",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "flora_tree_high_n_sprout_b",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "shrub_a",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "shrub_b",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "shrub_c",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "shrub_d",
                CanBeHarvest = false
            }
        };

        /// <summary>
        /// Four desert bushes, none of them harvestable. They are added to the Aserai and Khuzait
        /// lists.
        /// </summary>
        public static readonly List<Vegetation> DryVegetations = new List<Vegetation>()
        {
            new Vegetation()
            {
                Prefab = "flora_desert_bush_a",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "flora_desert_bush_b",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "flora_desert_bush_c",
                CanBeHarvest = false
            },
            new Vegetation()
            {
                Prefab = "flora_desert_bush_c2",
                CanBeHarvest = false
            }
        };

        /// <summary>
        /// Returns the concatenation of the groups listed under the culture, in the order they are
        /// added. Aserai gets 5 palms plus 4 bushes, 9 entries with 4 harvestable. Battania gets 7
        /// pine, 7 aspen and 7 green, 21 entries with 12 harvestable. Empire gets 19 entries with
        /// 12 harvestable, Khuzait 16 with 11, Sturgia 14 with 5, and Vlandia 19 with 10.
        /// </summary>
        public static List<Vegetation> GetVegetationsByCulture(
            GlobalHelper.EnumCulture culture)
        {
            // A fresh list is built on each call, so callers may add, remove or shuffle entries
            // without changing the static catalogs.
            List<Vegetation> vegetationsByCulture = new List<Vegetation>();
            // No group is added twice within a case, and prefab names do not repeat across groups,
            // so a result holds no duplicate prefab. A culture value not listed here matches no
            // case and gets an empty list, so any pick from the result must allow for zero
            // entries.
            switch (culture)
            {
                case GlobalHelper.EnumCulture.Aserai:
                    vegetationsByCulture.AddRange(VegetationHelper.PalmTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.DryVegetations);
                    break;
                case GlobalHelper.EnumCulture.Battania:
                    vegetationsByCulture.AddRange(VegetationHelper.PineTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.AspenTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.GreenVegetations);
                    break;
                case GlobalHelper.EnumCulture.Empire:
                    vegetationsByCulture.AddRange(VegetationHelper.OakTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.AspenTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.GreenVegetations);
                    break;
                case GlobalHelper.EnumCulture.Khuzait:
                    vegetationsByCulture.AddRange(VegetationHelper.PalmTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.AspenTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.DryVegetations);
                    break;
                case GlobalHelper.EnumCulture.Sturgia:
                    vegetationsByCulture.AddRange(VegetationHelper.PineTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.GreenVegetations);
                    break;
                case GlobalHelper.EnumCulture.Vlandia:
                    vegetationsByCulture.AddRange(VegetationHelper.OakTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.PineTrees);
                    vegetationsByCulture.AddRange(VegetationHelper.GreenVegetations);
                    break;
            }
            return vegetationsByCulture;
        }
    }
}
