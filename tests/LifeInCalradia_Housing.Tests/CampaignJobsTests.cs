/*
 * Drives the housing module through whole hosted campaigns and checks what the player meets: the
 * settlement menu option, the HousingInfo movie, nameplate icons, daily and weekly ticks, war
 * outcomes, clan gold, game end and save/load. Each test loads the module, starts a campaign and
 * mostly passes one day first, because properties only get owners on that first daily tick. The
 * private helpers at the end find heroes, a settlement's housing and its main property, buy
 * through the property's own state handler and look up the HousingInfo movie on the top screen.
 * Chance settings are shared statics, so tests change them only inside WithSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Dialogs;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels.InfoVMs;
using SandBox.ViewModelCollection.Nameplate;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.SaveSystem;
using TaleWorlds.ScreenSystem;
using Xunit;
using static LifeInCalradia_Housing.Tests.GameHost;

namespace LifeInCalradia_Housing.Tests
{
    /// <summary>
    /// Every fact starts its own campaign and reads housing through HousingBehavior.Instance, which
    /// belongs to whichever campaign is running at that moment.
    /// </summary>
    public class CampaignJobsTests
    {
        [Fact]
        public void TheHousingOptionShowsEachSettlementsCountsAndOpensTheHousingInfoMovie()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            EnterAfterFirstDay("castle_1");
            Buy(Main<PropertyHouse>("castle_1"));
            // The encounter is left so that each settlement in the loop below is entered on its
            // own.
            PlayerEncounter.LeaveSettlement();

            // Town and village still read none bought and two of two vacant, so the castle
            // purchase shows only in the castle's own counts.
            foreach ((string id, string shown) in new[] { ("town_1", "Properties - 0 bought | 2/2 vacant"), ("village_1", "Properties - 0 bought | 2/2 vacant") })
            {
                PlayerEncounter.EnterSettlement(SettlementOf(id));
                Assert.Equal(shown, ShownHousingOption());
                PlayerEncounter.LeaveSettlement();
            }
            PlayerEncounter.EnterSettlement(SettlementOf("castle_1"));
            // The castle has a single property, so buying it turns the line into 1 bought and 0/1
            // vacant.
            Assert.Equal("Properties - 1 bought | 0/1 vacant", ShownHousingOption());
            Campaign.Current.GameMenuManager.ChooseOption("housing_infos");
            // Choosing the option pushes the HousingInfo movie, whose view model names the
            // settlement being visited.
            var vm = Assert.IsType<HousingInfoVM>(HousingMovie().ViewModel);
            Assert.Equal("Temnon Castle", vm.SettlementName);
        }

        [Fact]
        public void ASettlementWithoutPropertiesForSaleHasNoHousingOptionNorIcon()
        {
            var world = XDocument.Load(WorldLoader.DefaultPath);
            // new XElement makes a deep copy, so the castle_1 entry stays as it was while the copy
            // gets a new id and a scene the module has no properties for.
            var castle = new XElement(world.Descendants("Settlement").Single(s => (string)s.Attribute("id") == "castle_1"));
            castle.SetAttributeValue("id", "castle_2");
            castle.Descendants("Location").First().SetAttributeValue("scene", "empire_castle_unknown");
            world.Descendants("Settlements").Single().Add(castle);
            string path = System.IO.Path.GetTempFileName();
            world.Save(path);
            var module = GameHost.LoadModule();
            module.StartCampaign(path);
            // The temporary file is deleted right after the start, so the campaign must have read
            // the whole world by then.
            System.IO.File.Delete(path);
            Campaign.PassDay();

            Assert.Empty(Housing("castle_2").Properties);
            PlayerEncounter.EnterSettlement(SettlementOf("castle_2"));
            Assert.DoesNotContain(Campaign.Current.GameMenuManager.GetShownOptions(), o => o.Key.OptionId == "housing_infos");
            // The nameplate is forced into range, so an empty icon list can only come from the
            // settlement having no housing.
            var nameplate = new SettlementNameplateVM(SettlementOf("castle_2")) { IsInRange = true };
            nameplate.RefreshBindValues();
            Assert.Empty(Icons(nameplate));
        }

        [Fact]
        public void TheHousingInfoScreenListsFiltersRenamesTalksAndCloses()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            Hero artisan = HeroOf("notable_artisan_1");
            Buy(Main<PropertyHouse>("town_1"));
            HousingInfoVM vm = OpenHousingInfo("town_1");

            // Owners are sorted by name so the check does not depend on the order the view model
            // builds them in.
            Assert.Equal(new[] { "Artimos the Artisan", Hero.MainHero.Name.ToString() }, vm.Owners.Select(o => o.Name).OrderBy(n => n));
            PropertyDescriptionVM tavern = vm.PropertiesDescription.Single(p => Row(p, "Owner") == "Artimos the Artisan");
            PropertyDescriptionVM house = vm.PropertiesDescription.Single(p => Row(p, "Owner") == Hero.MainHero.Name.ToString());
            Assert.Equal(2, vm.PropertiesDescription.Count);
            // A property the player does not own shows its State, Price and Max income; Row
            // returns null for a missing label, so a missing row also fails.
            Assert.All(new[] { "State", "Price", "Max income" }, label => Assert.False(string.IsNullOrEmpty(Row(tavern, label))));
            Assert.Equal("0/2", Row(house, "Occupants"));

            // Selecting an owner filters the list down to that owner's properties and enables the
            // button that shows them all again.
            HousingMovie().Click(vm.Owners.Single(o => o.Hero == artisan), "OnCharacterSelect");
            Assert.Equal(new[] { "Artimos the Artisan" }, vm.PropertiesDescription.Select(p => Row(p, "Owner")));
            Assert.True(vm.IsBtnShowAllPropertiesEnabled);
            // Showing all restores both rows and disables the button again.
            HousingMovie().Click(vm, "ExecuteShowAllProperties");
            Assert.Equal(2, vm.PropertiesDescription.Count);
            Assert.False(vm.IsBtnShowAllPropertiesEnabled);
            HousingMovie().Click(vm, "ExecuteSwitchBookmarkedState");
            Assert.True(Campaign.Current.EncyclopediaManager.ViewDataTracker.IsEncyclopediaBookmarked(SettlementOf("town_1")));

            // Only the player's property can be renamed, which is how the house is told apart from
            // the tavern here.
            house = vm.PropertiesDescription.Single(p => p.CanChangeResidenceName);
            house.ExecuteChangePropertyName();
            // Confirming the text inquiry renames both the row in the view model and the
            // PropertyHouse itself.
            InformationManager.PendingTextInquiry.AffirmativeAction("Villa Lycaron");
            Assert.Equal("Villa Lycaron", house.Name);
            Assert.Equal("Villa Lycaron", Main<PropertyHouse>("town_1").Name);

            tavern = vm.PropertiesDescription.Single(p => !p.CanChangeResidenceName);
            // The tavern's one action button starts a conversation with its owner and closes the
            // HousingInfo movie.
            tavern.ActionButtonVMs.Single().ExecuteClickProcess();
            Assert.True(Campaign.Current.ConversationManager.IsConversationInProgress);
            Assert.Same(artisan.CharacterObject, CharacterObject.OneToOneConversationCharacter);
            Assert.Null(HousingMovie());

            Campaign.Current.ConversationManager.EndConversation();
            // Reopening and closing through the view model removes the movie together with its
            // Gauntlet layer.
            OpenHousingInfo("town_1").ExecuteCloseHousingInfo();
            Assert.Null(HousingMovie());
            Assert.DoesNotContain(ScreenManager.TopScreen.Layers, l => l is GauntletLayer);
        }

        [Fact]
        public void TheRenameInquiryRefusesBadNamesAndTalkingToAnAbsentOwnerSaysWhereHeIsNot()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            Buy(Main<PropertyHouse>("town_1"));
            HousingInfoVM vm = OpenHousingInfo("town_1");

            vm.PropertiesDescription.Single(p => p.CanChangeResidenceName).ExecuteChangePropertyName();
            Func<string, Tuple<bool, string>> check = InformationManager.PendingTextInquiry.TextCondition;
            // The inquiry's condition rejects an empty name, a two-character name, a name holding
            // a pipe and a 26-character name, while "abc" passes.
            Assert.All(new[] { "", "ab", "a|b", new string('x', 26) }, name => Assert.False(check(name).Item1));
            Assert.True(check("abc").Item1);
            // Confirming an empty name anyway leaves the property with a non-empty name.
            InformationManager.PendingTextInquiry.AffirmativeAction("");
            Assert.NotEqual("", Main<PropertyHouse>("town_1").Name);

            // With the owner moved to castle_1, the talk button only reports that he is not in the
            // town; no conversation starts and the movie stays open.
            HeroOf("notable_artisan_1").CurrentSettlement = SettlementOf("castle_1");
            vm.PropertiesDescription.Single(p => !p.CanChangeResidenceName).ActionButtonVMs.Single().ExecuteClickProcess();
            Assert.Equal("Artimos the Artisan is not in Lycaron.", MBInformationManager.QuickInformations.Last().ToString());
            Assert.False(Campaign.Current.ConversationManager.IsConversationInProgress);
            Assert.NotNull(HousingMovie());
        }

        [Fact]
        public void DailyTicksGiveOwnersThenFinishRenovationsAndTheWeeklyTickRerollsTheStates()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            // IsNewStart holds until the first daily tick has handed out owners.
            Assert.True(HousingBehavior.Instance.IsNewStart);
            Assert.All(Housing("town_1").Properties, p => Assert.Null(p.Owner));
            // At a vacant chance of 100 every town_1 property gets an owner, and the first tick
            // posts the announcement message.
            WithSettings(() =>
            {
                Settings.HousingVacantPercentChance = 100;
                Campaign.PassDay();
            });
            Assert.False(HousingBehavior.Instance.IsNewStart);
            Assert.All(Housing("town_1").Properties, p => Assert.NotNull(p.Owner));
            Assert.Equal("Houses and taverns are available in Calradia.", MBInformationManager.QuickInformations.Last().ToString());

            PropertyHouse house = Main<PropertyHouse>("town_1");
            PropertyTavern tavern = Main<PropertyTavern>("town_1");
            Buy(house);
            Buy(tavern);
            house.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Upgrade);
            tavern.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Repair);
            // An upgrade sets a six-day cooldown and a repair a three-day one.
            Assert.Equal((6, 3), (house.Cooldown, tavern.Cooldown));
            // After three days the repair is done while the upgrade is still running at level 1.
            PassDays(3);
            Assert.False(tavern.IsRepair);
            Assert.True(house.IsUpgrade);
            Assert.Equal(1, house.Level);

            // Three more days take the clock from 4 to 7, which finishes the six-day upgrade and
            // also crosses the weekly tick.
            WithSettings(() =>
            {
                Settings.HousingVacantPercentChance = 100;
                Settings.HousingRepairePercentChance = 100;
                PassDays(3);
            });
            // 1 + 3 + 3 days passed since the start make day 7.
            Assert.Equal(7, CampaignTime.Now.ToDays);
            Assert.False(house.IsUpgrade);
            Assert.Equal(2, house.Level);
            // With vacant and repair chances at 100, no salable property outside the player's
            // hands is rented after the week, while the player keeps both of his.
            Assert.All(HousingBehavior.Instance.GetAllPropertiesByType<Property>().FindAll(p => p.IsSalable && !p.IsPlayerOwner), p => Assert.False(p.IsRented));
            Assert.True(house.IsPlayerOwner && tavern.IsPlayerOwner);
        }

        [Fact]
        public void WarDamagesPropertiesHandsThemToTheNewOwnerAndForgetsKilledHeroes()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            Hero lord = HeroOf("lord_1"), spouse = HeroOf("spouse_1");
            PropertyHouse house = Main<PropertyHouse>("town_1");
            Buy(house);
            // The house is rented to companion_1 so the tenant can be checked after that hero
            // dies.
            house.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Rented, HeroOf("companion_1"));

            WithSettings(() =>
            {
                Settings.PropertyRaidPercentChance = 100;
                Settings.PropertyDamagePercentChance = 100;
                // spouse_1 wins the siege of castle_1 and the attacker wins the raid of village_1,
                // both with raid and damage chances at 100.
                MapEvent.CompleteSiege(SettlementOf("castle_1"), new MobileParty { LeaderHero = spouse }, true);
                MapEvent.CompleteRaid(SettlementOf("village_1"), BattleSideEnum.Attacker);
            });
            Assert.All(Housing("castle_1").Properties, p => Assert.True(p.IsDamaged && p.IsRaided));
            // In the village only salable properties are checked for damage.
            Assert.All(Housing("village_1").Properties.FindAll(p => p.IsSalable), p => Assert.True(p.IsDamaged && p.IsRaided));
            // Every castle property passes to the winning party's leader, and none stays with
            // lord_1.
            Assert.All(Housing("castle_1").Properties, p => Assert.Same(spouse, p.Owner));
            Assert.DoesNotContain(Housing("castle_1").Properties, p => p.Owner == lord);

            // Killing the tenant clears both the tenant and the rented flag on the house.
            KillCharacterAction.Apply(HeroOf("companion_1"), null, KillCharacterAction.KillCharacterActionDetail.DiedInBattle);
            Assert.Null(house.Tenant);
            Assert.False(house.IsRented);
        }

        [Fact]
        public void OnlyAWonSiegeOrRaidOfSomeoneElseMayDamageAndTheOwnerChangeLeavesThePlayersProperty()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            PropertyHouse house = Main<PropertyHouse>("town_1");
            Buy(house);
            WithSettings(() =>
            {
                Settings.PropertyRaidPercentChance = 100;
                Settings.PropertyDamagePercentChance = 100;
                // A siege won by the player's own party, a lost siege and a raid won by the
                // defender must all leave every salable property untouched.
                MapEvent.CompleteSiege(SettlementOf("town_1"), MobileParty.MainParty, true);
                MapEvent.CompleteSiege(SettlementOf("castle_1"), new MobileParty { LeaderHero = HeroOf("spouse_1") }, false);
                MapEvent.CompleteRaid(SettlementOf("village_1"), BattleSideEnum.Defender);
                Assert.DoesNotContain(HousingBehavior.Instance.GetAllPropertiesByType<Property>(), p => p.IsSalable && (p.IsDamaged || p.IsRaided));

                // With the damage chance at -1 even a won siege by another hero damages nothing.
                Settings.PropertyDamagePercentChance = -1;
                MapEvent.CompleteSiege(SettlementOf("castle_1"), new MobileParty { LeaderHero = HeroOf("spouse_1") }, true);
                Assert.DoesNotContain(HousingBehavior.Instance.GetAllPropertiesByType<Property>(), p => p.IsSalable && (p.IsDamaged || p.IsRaided));
                // The player, lord of the town since the first siege, loses it.
                MapEvent.CompleteSiege(SettlementOf("town_1"), new MobileParty { LeaderHero = HeroOf("lord_1") }, true);
            });
            // When lord_1 takes the town, the player's house keeps its owner and stays in
            // PlayerProperties.
            Assert.Same(Hero.MainHero, house.Owner);
            Assert.True(house.IsPlayerOwner);
            Assert.Contains(HousingBehavior.Instance.PlayerProperties, h => h.MainProperty == house);
        }

        [Fact]
        public void TheClanGoldChangeAddsRentAndTavernIncomeAndOneWageLine()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            PropertyHouse house = Main<PropertyHouse>("town_1");
            PropertyTavern tavern = Main<PropertyTavern>("town_1");
            Buy(house);
            Buy(tavern);
            // With the house not rented, the tavern's income is the only line in the player's clan
            // gold change, and lord_1's clan gets no line at all.
            Assert.Equal(new[] { (float)tavern.PropertyHandler.GetIncomePrice() }, Hero.MainHero.Clan.CalculateGoldChange().Lines.Select(l => l.Value));
            Assert.Empty(HeroOf("lord_1").Clan.CalculateGoldChange().Lines);

            house.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Rented, HeroOf("companion_1"));
            // Two employees are added so their wages can be seen to share one line.
            tavern.AddEmployee("townsman_empire", Employee.EnumRole.Guard);
            tavern.AddEmployee("townsman_empire", Employee.EnumRole.Peasant);
            ExplainedNumber goldChange = Hero.MainHero.Clan.CalculateGoldChange();
            // The lines are the rent, the tavern income and a single employee line of -13.
            Assert.Equal(3, goldChange.Lines.Count);
            Assert.Equal(-13f, goldChange.Lines.Last().Value);
            // The total is the tenant's troop wage less five, plus the tavern income, less the
            // thirteen in wages.
            Assert.Equal(HeroOf("companion_1").CharacterObject.TroopWage - 5 + tavern.PropertyHandler.GetIncomePrice() - 13, goldChange.ResultNumber);
            Assert.StartsWith("Employee", goldChange.Lines.Last().Key.ToString());
        }

        [Fact]
        public void TheNameplateShowsTheHousingIconOnlyInRange()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            var nameplate = new SettlementNameplateVM(SettlementOf("town_1")) { IsInRange = true };
            // A tournament event is added so the test can see where the housing icon is placed
            // among other events.
            nameplate.SettlementEvents.EventsList.Add(new SettlementNameplateEventItemVM("tournament"));
            nameplate.RefreshBindValues();
            // Refreshing twice must not add the housing icon a second time.
            nameplate.RefreshBindValues();
            // The housing icon comes first, ahead of the tournament.
            Assert.Equal(new[] { Housing("town_1").GetMapIconName(), "tournament" }, Icons(nameplate));

            Buy(Main<PropertyHouse>("town_1"));
            nameplate.RefreshBindValues();
            // After buying, the icon switches to the bought house.
            Assert.Equal(new[] { "house_buy", "tournament" }, Icons(nameplate));
            WithSettings(() =>
            {
                Settings.PropertyDamagePercentChance = 100;
                MapEvent.CompleteRaid(SettlementOf("town_1"), BattleSideEnum.Attacker);
            });
            nameplate.RefreshBindValues();
            // A raid with damage chance 100 turns it into the damaged-house icon.
            Assert.Equal(new[] { "house_damaged", "tournament" }, Icons(nameplate));

            // Out of range the housing icon is removed while the tournament stays.
            nameplate.IsInRange = false;
            nameplate.RefreshBindValues();
            Assert.Equal(new[] { "tournament" }, Icons(nameplate));
        }

        [Fact]
        public void TheGameEndClearsTheScenesSoANewCampaignStartsFromTheData()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            Buy(Main<PropertyHouse>("town_1"));
            // The ended instance is kept so its scene handler can still be inspected once the game
            // is over.
            HousingBehavior ended = HousingBehavior.Instance;
            module.EndGame();
            // Ending the game empties the dynamic locations of the town's exterior scene.
            Assert.Empty(ended.DynamicSceneHandler.GetExteriorSceneBySettlement(SettlementOf("town_1")).DynamicLocations);

            module.StartCampaign();
            Campaign.PassDay();
            // A new campaign builds the locations again from the data, and the earlier purchase
            // does not carry over.
            Assert.NotEmpty(HousingBehavior.Instance.DynamicSceneHandler.GetExteriorSceneBySettlement(SettlementOf("town_1")).DynamicLocations);
            Assert.False(Main<PropertyHouse>("town_1").IsPlayerOwner);
        }

        [Fact]
        public void ALoadedGameKeepsThePlayersPropertyWithItsTenantNameAndLevel()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            Campaign.PassDay();
            PropertyHouse house = Main<PropertyHouse>("town_1");
            Buy(house);
            // Six days on an upgrade raise the house from level 1 to 2 before it is rented and
            // renamed.
            house.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Upgrade);
            PassDays(6);
            house.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Rented, HeroOf("companion_1"));
            house.PropertyHandler.UpdatePropertiesName("Villa Lycaron");

            var save = SaveDataStore.Save(Campaign.Current);
            // Every saved member key must have the form of two numbers joined by a dot.
            Assert.All(save.Descendants("Member"), m => Assert.Matches(@"^\d+\.\d+$", (string)m.Attribute("key")));
            module.StartCampaign(save: save);

            PropertyHouse loaded = Main<PropertyHouse>("town_1");
            // Loading creates new property objects, so owner, tenant, name and level must all have
            // come from the save.
            Assert.NotSame(house, loaded);
            Assert.True(loaded.IsPlayerOwner);
            Assert.Same(Hero.MainHero, loaded.Owner);
            Assert.Same(HeroOf("companion_1"), loaded.Tenant);
            Assert.Equal(("Villa Lycaron", 2), (loaded.Name, loaded.Level));
            Assert.Contains(HousingBehavior.Instance.PlayerProperties, h => h.MainProperty == loaded);
        }

        private static Hero HeroOf(string id) => Hero.FindFirst(h => h.StringId == id);

        private static SettlementHousing Housing(string settlementId) => HousingBehavior.Instance.GetSettlementHousing(settlementId);

        /// <summary>
        /// First throws when the settlement has no main property of type T.
        /// </summary>
        private static T Main<T>(string settlementId) where T : Property => Housing(settlementId).Properties.OfType<T>().First(p => p.IsMainProperty);

        /// <summary>
        /// The property's current owner is passed as the hero for the purchase.
        /// </summary>
        private static void Buy(Property property) => property.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Buy, property.Owner);

        private static string ShownHousingOption() =>
            Campaign.Current.GameMenuManager.GetShownOptions().Single(o => o.Key.OptionId == "housing_infos").Value;

        private static HousingInfoVM OpenHousingInfo(string settlementId)
        {
            PlayerEncounter.EnterSettlement(SettlementOf(settlementId));
            Campaign.Current.GameMenuManager.ChooseOption("housing_infos");
            // The cast assumes the movie opened; HousingMovie returns null once it is closed,
            // which other tests check.
            return (HousingInfoVM)HousingMovie().ViewModel;
        }

        private static IGauntletMovie HousingMovie() =>
            ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().SelectMany(l => l.Movies).FirstOrDefault(m => m.MovieName == "HousingInfo");

        /// <summary>
        /// Returns null when the description has no row with that label.
        /// </summary>
        private static string Row(PropertyDescriptionVM description, string label) => description.InfoList.FirstOrDefault(r => r.Label == label)?.Value;

        /// <summary>
        /// Each nameplate event keeps its icon name in AdditionalParameters.
        /// </summary>
        private static IEnumerable<string> Icons(SettlementNameplateVM nameplate) => nameplate.SettlementEvents.EventsList.Select(e => e.AdditionalParameters);

        // The chances are the module's static settings: each test restores them.
        private static void WithSettings(Action act)
        {
            // The order of this array must match the tuple assigned back in the finally block.
            int[] saved = { Settings.HousingVacantPercentChance, Settings.HousingRepairePercentChance, Settings.PropertyRaidPercentChance, Settings.PropertyDamagePercentChance };
            // Restoring in finally puts the chances back even when an assertion inside the action
            // throws.
            try
            {
                act();
            }
            finally
            {
                (Settings.HousingVacantPercentChance, Settings.HousingRepairePercentChance, Settings.PropertyRaidPercentChance, Settings.PropertyDamagePercentChance) = (saved[0], saved[1], saved[2], saved[3]);
            }
        }
    }
}
