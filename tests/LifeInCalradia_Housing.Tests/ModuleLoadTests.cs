/*
 * Loads the module through the host, sets its initial screen as root, and checks that exactly one
 * SubModule loaded and no displayed message mentions an exception. It then starts a campaign,
 * enters town_1 owning a tavern, and expects the clan's gold change to hold a single line equal to
 * that tavern's income.
 */
using System.Linq;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using Xunit;

namespace LifeInCalradia_Housing.Tests
{
    public class ModuleLoadTests
    {
        [Fact]
        public void LoadingTheModulePatchesTheGameOnceAndThePatchedFinanceModelRunsTheModulesPatch()
        {
            var module = GameHost.LoadModule();
            module.SetInitialModuleScreenAsRoot();
            Assert.IsType<SubModule>(Assert.Single(module.SubModules));
            Assert.DoesNotContain(InformationManager.DisplayedMessages, m => m.Information.Contains("Exception"));

            module.StartCampaign();
            // Any extra or doubled income line would lengthen the sequence and fail the
            // comparison.
            PropertyHandler tavern = GameHost.EnterWithOwn<PropertyTavern>("town_1");
            // The screen callback that patches has been raised twice, and the workshop income still adds the tavern's income once.
            Assert.Equal(new[] { (float)tavern.GetIncomePrice() }, Hero.MainHero.Clan.CalculateGoldChange().Lines.Select(l => l.Value));
        }
    }
}
