/*
 * Exposes helper statics of GlobalHelper, TextHelper and the library's MBMath as extension
 * methods, so a call reads on its receiver, as hero.IsMainHero() or angle.ConvertToRadians(). Each
 * method forwards its receiver and arguments unchanged and returns the helper's result, so what a
 * null hero, an empty id or an out-of-range value gives is decided by that helper.
 */
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Extensions
{
    /// <summary>
    /// Extension forms of the GlobalHelper and TextHelper statics of the same name.
    /// </summary>
    public static class HelperExtensions
    {
        public static bool IsMainHero(this Hero hero) => GlobalHelper.IsMainHero(hero);

        public static bool HasValidClanLeader(this Hero hero) => GlobalHelper.HasValidClanLeader(hero);

        public static bool IsLocationCenter(this string locationId) => GlobalHelper.IsLocationCenter(locationId);

        public static TextObject GetTextDayByValue(this int value) => TextHelper.GetTextDayByValue(value);

        public static Vec3 RoundVec3(this Vec3 vec3) => GlobalHelper.RoundVec3(vec3);

        public static float ConvertToRadians(this float angle) => GlobalHelper.ConvertToRadians(angle);

        public static float ConvertToDegree(this float radian) => GlobalHelper.ConvertToDegree(radian);

        /// <summary>
        /// The bounds are passed on as given, so whether each end counts as inside is decided by
        /// MBMath.IsBetween.
        /// </summary>
        public static bool IsBetween(this float value, float min, float max) => MBMath.IsBetween(value, min, max);
    }
}
