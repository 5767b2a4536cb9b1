// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: Helpers (random birthdays for an age, XML file loading).
using System.IO;
using System.Xml;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace Helpers
{
    public partial class HeroHelper
    {
        // A birthday that makes the age now fall between age and age + 1 years.
        public static CampaignTime GetRandomBirthDayForAge(float age) =>
            CampaignTime.Days((float)(CampaignTime.Now.ToDays - (age + MBRandom.RandomFloatRanged(0f, 1f)) * CampaignTime.DaysInYear));
    }

    public partial class MiscHelper
    {
        // Null when the file is missing or is not well-formed XML.
        public static XmlDocument LoadXmlFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            var document = new XmlDocument();
            try
            {
                document.Load(path);
            }
            catch (XmlException)
            {
                return null;
            }
            return document;
        }
    }
}
