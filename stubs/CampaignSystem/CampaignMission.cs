// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the current campaign mission and the indoor mission opening (Harmony target), map events and raids.
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public partial interface ICampaignMission
    {
        Location Location { get; }
    }

    // Host side: a campaign mission as opened: its scene, upgrade level, location and the character to talk to.
    public class OpenedCampaignMission : ICampaignMission
    {
        public OpenedCampaignMission(string sceneName, int upgradeLevel, Location location, CharacterObject talkToChar)
        {
            SceneName = sceneName;
            UpgradeLevel = upgradeLevel;
            Location = location;
            TalkToChar = talkToChar;
        }

        public string SceneName { get; }
        public int UpgradeLevel { get; }
        public Location Location { get; set; }
        public CharacterObject TalkToChar { get; }
    }

    public static partial class CampaignMission
    {
        public static ICampaignMission Current { get; set; }

        // Builds and opens the mission with the scene and level it receives (after any patch rewrote them).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission OpenIndoorMission(string scene, int upgradeLevel, Location location, CharacterObject talkToChar) =>
            OpenSettlementMission(scene, upgradeLevel, location, talkToChar);
    }
}

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public partial class RaidEventComponent
    {
        public RaidEventComponent(Settlement mapEventSettlement) => MapEventSettlement = mapEventSettlement;

        public Settlement MapEventSettlement { get; }
    }
}
