// Plays the game's part for the module: loads it as the launcher does, starts a campaign, lets a day pass, puts the
// main hero in the town and prints the town menu's options.
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.MountAndBlade;

Module module = Module.Load("LifeInCalradia_Housing");
module.SetInitialModuleScreenAsRoot();
module.StartCampaign();
Campaign.PassDay();

Settlement town = Settlement.All.First(s => s.IsTown);
PlayerEncounter.EnterSettlement(town);
Console.WriteLine($"{town.Name} menu:");
foreach (var option in Campaign.Current.GameMenuManager.GetShownOptions())
{
    Console.WriteLine($"- {option.Value}");
}
