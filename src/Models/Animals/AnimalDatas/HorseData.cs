/*
 * Maps horse item string ids to a culture, a display tier and the id of the next tier up, and sums
 * the stats of a horse item. The culture is read from substrings of the id. GetBaseStringId and
 * GetT4Tier turn that culture into the expected tier-one and tier-four ids. GetTier and
 * GetNextTier compare the given id with these and with the tier, tournament, sumpter and saddle
 * markers in a fixed order, and ids that fit no pattern give an empty string.
 */
using LifeInCalradia_Housing.Helpers;
using System;
using System.Linq;
using TaleWorlds.Core;

namespace LifeInCalradia_Housing.Models.Animals.AnimalDatas
{
    public class HorseData
    {
        /// <summary>
        /// The shared suffix of every base id and the infix of every tier-four id built below.
        /// </summary>
        public static readonly string HORSE = "horse";

        public HorseData() { }

        private static GlobalHelper.EnumCulture GetEnumCultureByStringId(string stringId)
        {
            // The first matching branch wins, so an id with two culture words takes the earlier
            // one; stringId must not be null because Contains is called on it.
            if (stringId.Contains("aserai") || stringId.Contains("southern"))
            {
                return GlobalHelper.EnumCulture.Aserai;
            }
            else if (stringId.Contains("battania"))
            {
                return GlobalHelper.EnumCulture.Battania;
            }
            else if (stringId.Contains("empire") || stringId.Contains("imperial"))
            {
                return GlobalHelper.EnumCulture.Empire;
            }
            else if (stringId.Contains("khuzait") || stringId.Contains("eastern"))
            {
                return GlobalHelper.EnumCulture.Khuzait;
            }
            else if (stringId.Contains("sturgia") || stringId.Contains("northern"))
            {
                return GlobalHelper.EnumCulture.Sturgia;
            }
            else if (stringId.Contains("vlandia") || stringId.Contains("western"))
            {
                return GlobalHelper.EnumCulture.Vlandia;
            }
            else
            {
                return GlobalHelper.EnumCulture.Invalide;
            }
        }

        private static string GetBaseStringId(GlobalHelper.EnumCulture culture)
        {
            // For example, Empire gives "empire_horse".
            return $"{Enum.GetName(typeof(GlobalHelper.EnumCulture), culture).ToLower()}_{HORSE}";
        }

        private static string GetT4Tier(GlobalHelper.EnumCulture culture)
        {
            string str = $"noble_{HORSE}";
            // Tier-four ids use the regional word rather than the culture name, so Aserai becomes
            // "noble_horse_southern".
            return culture switch
            {
                GlobalHelper.EnumCulture.Aserai => $"{str}_southern",
                GlobalHelper.EnumCulture.Battania => $"{str}_battania",
                GlobalHelper.EnumCulture.Empire => $"{str}_imperial",
                GlobalHelper.EnumCulture.Khuzait => $"{str}_eastern",
                GlobalHelper.EnumCulture.Sturgia => $"{str}_northern",
                GlobalHelper.EnumCulture.Vlandia => $"{str}_western",
                _ => string.Empty,
            };
        }

        public static string GetTier(string stringId)
        {
            GlobalHelper.EnumCulture culture = GetEnumCultureByStringId(stringId);
            string baseStringId = GetBaseStringId(culture);
            
            // Tournament, sumpter and saddle horses are tested first, so such an id reads "0" even
            // if it also carries "t2_".
            if (stringId.Contains("_tournament") || stringId.Contains("sumpter_") || stringId.Contains("saddle_"))
            {
                return "0";
            }
            else if (stringId == baseStringId)
            {
                return "1";
            }
            else if(stringId.Contains("t2_") || stringId.Contains("charger") || stringId.Contains("hunter"))
            {
                return "2";
            }
            else if (stringId.Contains("t3_"))
            {
                return "3";
            }
            else if (stringId == GetT4Tier(culture))
            {
                return "4";
            }
            else if (stringId.Contains("war_horse"))
            {
                // Tested last, so a war horse id that also holds an earlier marker gets that tier
                // instead.
                return "War horse";
            }

            return string.Empty;
        }

        public static string GetNextTier(string stringId)
        {
            if (stringId.Contains("sumpter_") || stringId.Contains("saddle_"))
            {
                // Sumpter and saddle horses step to "war_horse" even when the id holds no culture
                // word.
                return "war_horse";
            }

            GlobalHelper.EnumCulture culture = GetEnumCultureByStringId(stringId);
            // Every later step is built from the culture's base id, so without a culture there is
            // no next tier.
            if(culture == GlobalHelper.EnumCulture.Invalide || culture == GlobalHelper.EnumCulture.All)
            {
                return string.Empty;
            }

            string baseStringId = GetBaseStringId(culture);

            // Each call climbs one step: tournament to base, base to "t2_" base, "t2_" to "t3_",
            // and "t3_" to tier four; for example, "t2_empire_horse" gives "t3_empire_horse".
            if (stringId.Contains("_tournament"))
            {
                return baseStringId;
            }
            else if (stringId == baseStringId)
            {
                return $"t2_{baseStringId}";
            }
            else if (stringId.Contains("t2_"))
            {
                return $"t3_{baseStringId}";
            }
            else if (stringId.Contains("t3_"))
            {
                return GetT4Tier(culture);
            }

            // Tier-four ids and any id not matched above end here with an empty string.
            return string.Empty;
        }

        /// <summary>
        ///     Es gibt die Parameter 
        ///     
        ///     <list type="bullet">
        ///     <item>BodyLength</item>
        ///     <item>ChargeDamage</item>
        ///     <item>HitPoints</item>
        ///     <item>HitPointBonus</item>
        ///     <item>Maneuver</item>
        ///     <item>Speed</item>
        ///     </list>
        /// </summary>
        public static int GetHorseComponentSum(ItemObject item)
        {
            // A null item or an item without a HorseComponent counts as 0.
            if(item != null && item.HorseComponent != null)
            {
                return item.HorseComponent.BodyLength + item.HorseComponent.ChargeDamage + item.HorseComponent.HitPoints 
                    + item.HorseComponent.HitPointBonus + item.HorseComponent.Maneuver + item.HorseComponent.Speed;
            }
            return 0;
        }
    }
}
