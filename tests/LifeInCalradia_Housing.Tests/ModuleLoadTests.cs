using System.Linq;
using HarmonyLib;
using LifeInCalradia_Housing.Behaviors;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using Xunit;

namespace LifeInCalradia_Housing.Tests
{
    public class ModuleLoadTests
    {
        [Fact]
        public void LoadingTheModuleAppliesEveryPatchOnceAndThePatchesRun()
        {
            var module = GameHost.LoadModule();
            module.SetInitialModuleScreenAsRoot();

            Assert.IsType<SubModule>(Assert.Single(module.SubModules));
            var patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains("Bannerlord.LifeInCalradia_Housing")).ToList();
            Assert.Equal(9, patched.Count);
            Assert.All(patched, m =>
            {
                var info = Harmony.GetPatchInfo(m);
                Assert.Equal(1, info.Prefixes.Count + info.Postfixes.Count);
            });
            Assert.DoesNotContain(InformationManager.DisplayedMessages, m => m.Information.Contains("Exception"));

            // The inventory prefix turns a chest's screen into a stash.
            HousingBehavior.IsPlayerUsingChest = true;
            try
            {
                InventoryManager.OpenScreenAsReceiveItems(new ItemRoster(), new TextObject("chest"));
                Assert.Equal(InventoryMode.Stash, InventoryManager.Instance.CurrentMode);
            }
            finally
            {
                HousingBehavior.IsPlayerUsingChest = false;
                InventoryManager.Instance.CloseScreen();
            }
        }
    }
}
