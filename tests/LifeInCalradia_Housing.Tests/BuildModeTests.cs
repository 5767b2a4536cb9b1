/*
 * Tests the housing module end to end by acting as the player through GameHost. Each test loads
 * the module, starts a campaign, enters or buys a property in town_1 and opens its center mission.
 * It then feeds the player's inputs (menu key, mouse position, clicks, ticks) and asserts on scene
 * entities, party item counts, menus and written files. Most tests end the mission and reopen the
 * center, to check that what was placed, moved or typed survives the mission's end. The private
 * helpers at the bottom combine these inputs: opening the center with a laid-out scene, buying the
 * first house, aiming at an object and clicking a build-menu button, and dragging gizmo handles.
 * Every test ends its mission and scenes in a finally block, so a failed assertion still reaches
 * that cleanup.
 */
using System;
using System.IO;
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Dialogs;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using LifeInCalradia_Housing.ViewModels.PrefabVMs;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;
using BuildAction = LifeInCalradia_Housing.Missions.BuildMisssion.BuildAction;
using static LifeInCalradia_Housing.Tests.GameHost;

namespace LifeInCalradia_Housing.Tests
{
    /// <summary>
    /// All tests work on shared static game state, so each builds its own campaign and tears its
    /// mission down in finally.
    /// </summary>
    public class BuildModeTests
    {
        [Fact]
        public void TheBuildMenuKeyOpensTheMenuOnlyInAnOwnedPropertyAndOnFootAndItOrEscapeClosesIt()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                // At this point the player owns no property in town_1, so the menu key must refuse
                // and show the message checked below.
                PlayerEncounter.EnterSettlement(SettlementOf("town_1"));
                OpenCenter();
                Press(MenuKey);
                Assert.Null(Movie<BuildMenuVM>("BuildMenu"));
                Assert.Contains(InformationManager.DisplayedMessages, m => m.Information == "Can't place any objects. No properties belongs to you here.");
                // Ending this mission lets OpenCenter start a fresh one after the purchase.
                Mission.Current.EndMission();

                BuyHouse();
                OpenCenter();
                Press(MenuKey);
                Assert.NotNull(Movie<BuildMenuVM>("BuildMenu"));
                // A second press of the same key closes the menu that the first press opened.
                Press(MenuKey);
                Assert.Null(Movie<BuildMenuVM>("BuildMenu"));
                // The menu is reopened so that Escape, and not the key, is what closes it this
                // time.
                Press(MenuKey);
                Press(InputKey.Escape);
                Assert.Null(Movie<BuildMenuVM>("BuildMenu"));

                // Mounting a non-human agent puts the player on horseback, where the key must show
                // a message instead of the menu.
                Agent.Main.Mount(Mission.Current.AddAgent(new Agent(null, isHuman: false)));
                Press(MenuKey);
                Assert.Null(Movie<BuildMenuVM>("BuildMenu"));
                Assert.Contains(InformationManager.DisplayedMessages, m => m.Information == "Can't open menu on horse.");
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void ThePlayerPlacesACarriedChestInTheYardAndFindsItAgainAfterReturning()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                PropertyHandler house = BuyHouse();
                OpenCenter();
                // The chest items carried in the party are counted first, because placing a chest
                // takes one from this count.
                int carried = Count("lic_chest");

                ChoosePrefab("lic_chest");
                MoveMouse(100, 100);
                // The test expects a click at (100,100) to place nothing and leave the count
                // unchanged, while the click at (22,18) places the chest and uses one item.
                Click();
                Assert.Equal(carried, Count("lic_chest"));
                MoveMouse(22, 18);
                Click();
                Assert.Equal(carried - 1, Count("lic_chest"));
                // The right click ends placement, after which exactly one chest entity must be in
                // the scene.
                Tick(InputKey.RightMouseButton);
                Assert.Single(Mission.Current.Scene.AllEntities(), e => e.HasScriptOfType<GameEntityChest>());
                Mission.Current.EndMission();

                // Reopening the center builds the scene again, so a chest found at (22,18) shows
                // that its position was kept with the property.
                OpenCenter();
                GameEntity chest = Mission.Current.Scene.AllEntities().Single(e => e.HasScriptOfType<GameEntityChest>());
                Assert.Equal(new Vec3(22, 18, 0), chest.GlobalPosition);
                Mission.Current.EndMission();

                // Saved with the index -1, the chest shows none of its variants and has no current one.
                house.GetAllProperty().SelectMany(p => p.GameEntitySaveables).OfType<GameEntityChestSaveable>().Single().IndexGroup = -1;
                OpenCenter();
                GameEntityChest hidden = Chests().Single();
                Assert.False(hidden.GameEntity.GetChild(0).GetVisibilityExcludeParents());
                Assert.Null(hidden.GetCurrentGameEntity());
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void ThePlayerMovesDuplicatesAndRemovesAChestAndGetsItsItemAndContentsBack()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                BuyHouse();
                OpenCenter();
                ItemObject grain = MBObjectManager.Instance.GetObject<ItemObject>("grain");
                int carried = Count("lic_chest");
                ChoosePrefab("lic_chest");
                MoveMouse(22, 18);
                Click();
                Tick(InputKey.RightMouseButton);
                GameEntityChest chest = Chests().Single();
                // Three grain go into the chest so that removing the chest can later be checked to
                // return them to the party.
                chest.GetItemRoster().AddToCounts(grain, 3);

                // Move picks the chest up, and the next click sets it down at the mouse position.
                ClickFocusButton(chest, BuildAction.Move);
                MoveMouse(18, 14);
                Click();
                Assert.Equal(new Vec3(18, 14, 0), chest.GameEntity.GlobalPosition);

                // Duplicate places a second chest and uses another carried chest item, so the
                // party now has two fewer than before.
                ClickFocusButton(chest, BuildAction.Duplicate);
                MoveMouse(24, 20);
                Click();
                Assert.Equal(2, Chests().Count);
                Assert.Equal(carried - 2, Count("lic_chest"));

                int grainCarried = Count("grain");
                // Removing the first chest leaves only the copy at (24,20), returns one chest item
                // (carried - 2 + 1) and puts the three grain back in the party.
                ClickFocusButton(chest, BuildAction.Remove);
                Assert.Equal(new[] { new Vec3(24, 20, 0) }, Chests().Select(c => c.GameEntity.GlobalPosition));
                Assert.Equal(carried - 1, Count("lic_chest"));
                Assert.Equal(grainCarried + 3, Count("grain"));
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void APlacedDoorOpensAndClosesAndAChestKeepsWhatIsStashedInIt()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                BuyHouse();
                OpenCenter();
                Place("lic_door", 18, 14);
                Door door = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<Door>()).Single(d => d != null);
                GameEntity doorLeaf = door.GameEntity.GetChildren().Single(c => c.Name == "door");
                // Using the door toggles it and the following tick lets it act; the child named
                // door turns about Z when open and comes back to zero, within three decimals, when
                // closed.
                Use(door);
                Tick();
                Assert.True(door.IsOpen);
                Assert.NotEqual(0f, doorLeaf.GetFrame().rotation.GetEulerAngles().Z);
                Use(door);
                Tick();
                Assert.False(door.IsOpen);
                Assert.Equal(0f, doorLeaf.GetFrame().rotation.GetEulerAngles().Z, 3);

                Place("lic_chest", 22, 18);
                ItemObject grain = MBObjectManager.Instance.GetObject<ItemObject>("grain");
                int grainCarried = Count("grain");
                // Using a chest must open the inventory in stash mode, with the chest's roster as
                // the opened one.
                Use(Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<Chest>()).Single(c => c != null));
                Assert.Equal(InventoryMode.Stash, InventoryManager.Instance.CurrentMode);
                // Moves two grain from the party into the chest before the screen is closed.
                InventoryManager.Instance.TransferToOpenedRoster(grain, 2);
                InventoryManager.Instance.CloseScreen();
                // Closing the inventory screen must clear the flag that marks the player as using
                // a chest.
                Assert.False(HousingBehavior.IsPlayerUsingChest);
                Mission.Current.EndMission();

                OpenCenter();
                // After the reload the two grain must still be in the chest and still be missing
                // from the party.
                Use(Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<Chest>()).Single(c => c != null));
                Assert.Equal(2, InventoryManager.Instance.OpenedRoster.Single(e => e.EquipmentElement.Item == grain).Amount);
                Assert.Equal(grainCarried - 2, Count("grain"));
                InventoryManager.Instance.CloseScreen();
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void ThePlayerTypesAFrameDragsEachGizmoHandleUndoesAndTheChestKeepsItsFrame()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                BuyHouse();
                OpenCenter();
                Place("lic_chest", 22, 18);
                GameEntityChest chest = Chests().Single();
                // Opening the transform menu also adds a gizmo entity to the scene, whose children
                // are the handles dragged below.
                ClickFocusButton(chest, BuildAction.OpenTransformMenu);
                TransformMenuVM menu = Movie<TransformMenuVM>("TransformMenu");
                GameEntity gizmo = Mission.Current.Scene.AllEntities().Single(e => e.HasScriptOfType<DummyGizmo>());
                // Dragging the r_x_y handle must rotate the chest about Z, and reset must undo the
                // rotation.
                Drag(gizmo.GetChildren().Single(c => c.Name == "r_x_y").GlobalPosition);
                Assert.NotEqual(0f, chest.GameEntity.GetGlobalFrame().rotation.GetEulerAngles().z);
                menu.ExecuteResetProcess();
                Assert.Equal(0f, chest.GameEntity.GetGlobalFrame().rotation.GetEulerAngles().z, 3);
                // Each axis handle must move the chest along its own axis only; for x the nonzero
                // pattern of the offset must be (true, false, false), and reset must put the chest
                // back exactly.
                foreach (string axis in new[] { "x", "y", "z" })
                {
                    Vec3 before = chest.GameEntity.GlobalPosition;
                    Drag(gizmo.GetChildren().Single(c => c.Name == axis).GlobalPosition);
                    Vec3 moved = chest.GameEntity.GlobalPosition - before;
                    Assert.Equal(new[] { axis == "x", axis == "y", axis == "z" }, new[] { moved.x != 0, moved.y != 0, moved.z != 0 });
                    menu.ExecuteResetProcess();
                    Assert.Equal(before, chest.GameEntity.GlobalPosition);
                }
                // With the advanced options shown, row 0 takes the position and row 1 the rotation
                // in degrees, so typing 90 for z must give a Z angle of about pi/2, checked in
                // degrees to one decimal.
                menu.IsAdvancedOptionsVisible = true;
                TypeVec(menu, 0, 19, 15, 0);
                TypeVec(menu, 1, 0, 0, 90);
                Assert.Equal(2, menu.TransformItemVMs.Count);
                MatrixFrame typed = chest.GameEntity.GetGlobalFrame();
                Assert.Equal(new Vec3(19, 15, 0), typed.origin);
                Assert.Equal(90f, typed.rotation.GetEulerAngles().z * 180f / MathF.PI, 1);

                // The menu is closed before the mission ends; the reloaded chest must then keep
                // the typed origin and Z angle, the angle compared to three decimals.
                menu.ExecuteCloseProcess();
                Mission.Current.EndMission();

                OpenCenter();
                MatrixFrame loaded = Chests().Single().GameEntity.GetGlobalFrame();
                Assert.Equal(typed.origin, loaded.origin);
                Assert.Equal(typed.rotation.GetEulerAngles().z, loaded.rotation.GetEulerAngles().z, 3);
            }
            finally
            {
                // The advanced options are turned back off, so later tests don't start with them
                // shown.
                MenuHandler.TransformMenu.IsAdvancedOptionsVisible = false;
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void TheObjectsListShowsTheYardsObjectsAndItsButtonsMoveAChestIntoTheTavernYardAndRemoveIt()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                BuyHouse();
                // A tavern in town_1 is taken as well; its yard is where the chest is moved to at
                // (-20,18).
                PropertyHandler tavern = EnterWithOwn<PropertyTavern>("town_1");
                // The center gets a barrel that comes from the scene, which the list must show
                // under Scene Objects, apart from the placed chest.
                OpenCenter(SceneBarrel);
                Place("lic_chest", 22, 18);
                // Move from the objects list acts like Move from the build menu: the next click
                // sets the chest down.
                ClickPlacedObjectButton(OpenObjectsList(), BuildAction.Move);
                MoveMouse(-20, 18);
                Click();
                Mission.Current.EndMission();

                OpenCenter(SceneBarrel);
                Assert.Equal(new Vec3(-20, 18, 0), Chests().Single().GameEntity.GlobalPosition);
                GameEntitySaveableMenuVM list = OpenObjectsList();
                // Exactly one property may have a non-empty Property Objects group, and it must be
                // one of the tavern's, so the moved chest now belongs to the tavern's property.
                PropertyVM yard = Assert.Single(list.PropertyVMs, p => p.GameEntitySaveableGroupVMs.Any(g => g.GroupName == "Property Objects" && g.GameEntitySaveableVMs.Count > 0));
                Assert.Contains(yard._property, tavern.GetAllProperty());
                Assert.Equal(new[] { "Chest" }, yard.GameEntitySaveableGroupVMs.Where(g => g.GroupName == "Property Objects").SelectMany(g => g.GameEntitySaveableVMs).Select(e => e.EntityName));
                Assert.Equal(new[] { "barrel" }, list.PropertyVMs.SelectMany(p => p.GameEntitySaveableGroupVMs).Where(g => g.GroupName == "Scene Objects").SelectMany(g => g.GameEntitySaveableVMs).Select(e => e.EntityName));
                // Remove from the list must delete the chest from the scene.
                ClickPlacedObjectButton(list, BuildAction.Remove);
                Assert.Empty(Chests());
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void AMovedSceneObjectKeepsItsSavedOriginAndIsFoundAgainAfterASecondMove()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            try
            {
                BuyHouse();
                OpenCenter(SceneBarrel);
                // The barrel comes from the scene at (18,18), not from a placed item, so that
                // position is what it keeps as its origin.
                ClickFocusButton(Barrel(), BuildAction.Move);
                MoveMouse(23, 19);
                Click();
                Mission.Current.EndMission();
                OpenCenter(SceneBarrel);
                Assert.Equal(new Vec3(23, 19, 0), Barrel().GameEntity.GlobalPosition);
                ClickFocusButton(Barrel(), BuildAction.Move);
                MoveMouse(24, 20);
                Click();
                Mission.Current.EndMission();

                OpenCenter(SceneBarrel);
                Assert.Equal(new Vec3(24, 20, 0), Barrel().GameEntity.GlobalPosition);
                // After two moves the origin must still be the scene position (18,18), not the
                // first move's target (23,19).
                Assert.Equal(new Vec3(18, 18, 0), Barrel().Origin.GetPosition());

                ClickFocusButton(Barrel(), BuildAction.Remove); // a moved scene object goes back to its origin first
                // The second Remove hides the barrel, and the test expects the Move and click that
                // follow not to bring it back after the reload.
                ClickFocusButton(Barrel(), BuildAction.Remove);
                ClickFocusButton(Barrel(), BuildAction.Move);
                MoveMouse(25, 21);
                Click();
                Mission.Current.EndMission();
                OpenCenter(SceneBarrel);
                Assert.False(Barrel().GameEntity.GetVisibilityExcludeParents());
            }
            finally
            {
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void InDebugModeADuplicatedPassageTakesTheNextNumber()
        {
            var module = GameHost.LoadModule();
            InDebugMode(userData =>
            {
                PlaceDebugItemAt40(module, "Passages");
                GameEntityPassage passage = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<GameEntityPassage>()).Single(p => p?.GameEntity.GlobalPosition == new Vec3(40, 40, 0));
                ClickFocusButton(passage, BuildAction.OpenEditData);
                // Escape must close the edit-data popup without confirming it.
                Press(InputKey.Escape);
                Assert.Null(Movie<EditDataVM>("PopupEditData"));
                ClickFocusButton(passage, BuildAction.OpenEditData);
                EditDataVM edit = Movie<EditDataVM>("PopupEditData");
                // The passage is given number 1, so its duplicate must take 2.
                Item<EditDataItemInputVM>(edit, "PassageNumber").Value = "1";
                edit.ExecuteCommand("ExecuteConfirm");
                ClickFocusButton(passage, BuildAction.Duplicate);
                MoveMouse(44, 40);
                Click();
                GameEntityPassage copy = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<GameEntityPassage>()).Single(p => p?.GameEntity.GlobalPosition == new Vec3(44, 40, 0));
                Assert.Equal("2", copy.PassageNumber);
            });
        }

        [Fact]
        public void ThePlayerBuysRenamesHighlightsAndSellsTheHouseThroughItsBanner()
        {
            var module = GameHost.LoadModule();
            module.StartCampaign();
            // The chance is a shared setting, so its value is kept and restored in finally.
            int vacant = Settings.HousingVacantPercentChance;
            try
            {
                Settings.HousingVacantPercentChance = 100; // the first day leaves the house for sale, not rented
                Campaign.PassDay();
                PlayerEncounter.EnterSettlement(SettlementOf("town_1"));
                PropertyHandler house = HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.First(h => h.MainProperty is PropertyHouse);
                Hero notable = house.MainProperty.Owner;
                // The prices and both sides' gold are read before buying, so the gold can be
                // checked to move by exactly the price.
                int gold = Hero.MainHero.Gold, notableGold = notable.Gold, price = house.GetPrice(0, notable);
                OpenCenter();
                // The house's banner is the one at (15,11), and its parent entity carries the box
                // that outlines the house.
                PropertyBannerInfo banner = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<PropertyBannerInfo>()).Single(b => b != null && b.GameEntity.GlobalPosition == new Vec3(15, 11, 0));
                GameEntityBox box = banner.GameEntity.Parent.GetFirstScriptOfType<GameEntityBox>();

                UseBanner(banner, BuildAction.Buy);
                // Buying asks first for a confirmation and then for the new name.
                InformationManager.PendingInquiry.AffirmativeAction();
                InformationManager.PendingTextInquiry.AffirmativeAction("Villa");
                Assert.True(house.MainProperty.IsPlayerOwner);
                Assert.Equal("Villa", house.MainProperty.Name);
                Assert.Equal(gold - price, Hero.MainHero.Gold);
                Assert.Equal(notableGold + price, notable.Gold);

                UseBanner(banner, BuildAction.ChangeName);
                InformationManager.PendingTextInquiry.AffirmativeAction("Casa");
                Assert.Equal("Casa", house.MainProperty.Name);
                // Focus must turn on the box's contour and show its volume_box child.
                UseBanner(banner, BuildAction.Focus);
                Assert.True(box.IsContourEnable);
                Assert.True(box.GameEntity.GetChildren().Single(c => c.Name == "volume_box").GetVisibilityExcludeParents());

                gold = Hero.MainHero.Gold;
                notableGold = notable.Gold;
                // The sale price is read before selling; selling asks for a confirmation and then
                // for a buyer from a list, here the notable who sold the house.
                int salePrice = house.GetSalePrice(notable);
                UseBanner(banner, BuildAction.Sell);
                InformationManager.PendingInquiry.AffirmativeAction();
                MultiSelectionInquiryData owners = MBInformationManager.PendingMultiSelectionInquiry;
                owners.AffirmativeAction(owners.InquiryElements.Where(e => e.Identifier == notable).ToList());
                Assert.False(house.MainProperty.IsPlayerOwner);
                Assert.Equal(notable, house.MainProperty.Owner);
                Assert.Equal(gold + salePrice, Hero.MainHero.Gold);
                Assert.Equal(notableGold - salePrice, notable.Gold);
            }
            finally
            {
                Settings.HousingVacantPercentChance = vacant;
                EndMissionAndScenes();
            }
        }

        [Fact]
        public void InDebugModeAPlacedLocationIsGivenItsDataSavedToUserDataAndFoundOnTheNextLoad()
        {
            var module = GameHost.LoadModule();
            InDebugMode(userData =>
            {
                PlaceDebugItemAt40(module, null);
                GameEntityLocation location = Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<GameEntityLocation>()).Single(l => l != null && l.GameEntity.GlobalPosition == new Vec3(40, 40, 0));

                ClickFocusButton(location, BuildAction.OpenEditData);
                EditDataVM edit = Movie<EditDataVM>("PopupEditData");
                // The new location is marked active, typed as a House with id lic_town_house_2 and
                // given a house interior scene; confirming must add a property handler for it at
                // once.
                Item<EditDataItemBooleanVM>(edit, "Active").ValueAsBoolean = true;
                // The enum value is used directly as the selector's index.
                Item<EditDataItemSelectVM>(edit, "LocationType").Selector.SelectedIndex = (int)Property.EnumLocationType.House;
                Item<EditDataItemInputVM>(edit, "LocationStringId").Value = "lic_town_house_2";
                var scenes = Item<EditDataItemSelectVM>(edit, "LocationSceneName").Selector;
                // The scene is chosen by its text in the selector's list, not by a fixed index.
                scenes.SelectedIndex = scenes.ItemList.FindIndex(i => i.StringItem == "empire_house_a_interior_lic");
                edit.ExecuteCommand("ExecuteConfirm");
                Assert.Contains(HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers, h => h.MainProperty.LocationStringId == "lic_town_house_2");
                Press(MenuKey);
                // Saving must write the scene, including the new location's id, to the user data's
                // Scenes/Town/exterior_scenes.xml.
                ClickButton(Movie<BuildMenuVM>("BuildMenu"), BuildAction.SaveDynamicScene);
                Mission.Current.EndMission();
                Assert.Contains("lic_town_house_2", File.ReadAllText(Path.Combine(userData, "Scenes/Town/exterior_scenes.xml")));

                // A new campaign must read the saved scene back, so both the handler and the
                // entity at (40,40) return.
                module.StartCampaign();
                PlayerEncounter.EnterSettlement(SettlementOf("town_1"));
                Assert.Contains(HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers, h => h.MainProperty.LocationStringId == "lic_town_house_2");
                OpenCenter();
                Assert.Single(Mission.Current.Scene.AllEntities(), e => e.HasScriptOfType<GameEntityLocation>() && e.GlobalPosition == new Vec3(40, 40, 0));
            });
        }

        [Fact]
        public void InDebugModeAPlacedDecorationIsGivenTagsSavedToUserDataAndStandsThereWithThemOnTheNextLoad()
        {
            var module = GameHost.LoadModule();
            InDebugMode(userData =>
            {
                PlaceDebugItemAt40(module, "Decorations");
                GameEntityMoveable decoration = Mission.Current.Scene.AllEntities().Single(e => e.Name == "lic_scene_decoration").GetFirstScriptOfType<GameEntityMoveable>();

                Agent.Main.LookAt(decoration); // still looking at it while typing its tags
                Press(MenuKey);
                ClickButton(Movie<BuildMenuVM>("BuildMenu"), BuildAction.EditTags);
                // The tags are typed as one text separated by semicolons and must be written as is
                // into the tag element.
                InformationManager.PendingTextInquiry.AffirmativeAction("spawn_lic;guard_lic");
                Agent.Main.LookAt(null);
                Press(MenuKey);
                ClickButton(Movie<BuildMenuVM>("BuildMenu"), BuildAction.SaveDynamicScene);
                Mission.Current.EndMission();
                Assert.Contains("<tag names=\"spawn_lic;guard_lic\"", File.ReadAllText(Path.Combine(userData, "Scenes/Town/exterior_scenes.xml")));

                module.StartCampaign();
                PlayerEncounter.EnterSettlement(SettlementOf("town_1"));
                OpenCenter();
                // After the reload the decoration must stand at (40,40) with each of the two tags
                // separate.
                GameEntity loaded = Mission.Current.Scene.AllEntities().Single(e => e.Name == "lic_scene_decoration");
                Assert.Equal(new Vec3(40, 40, 0), loaded.GlobalPosition);
                Assert.Contains("spawn_lic", loaded.Tags);
                Assert.Contains("guard_lic", loaded.Tags);
            });
        }

        // Runs the body with DisplayMissionDebug on in the module's settings file; restores it and the prefab menu's remembered choice, and deletes the user data after.
        private static void InDebugMode(Action<string> body)
        {
            string userData = GlobalHelper.GetModuleDataFilePath("UserData"), settingsFile = GlobalHelper.GetModuleDataFilePath("lic_settings.xml");
            string settings = File.ReadAllText(settingsFile);
            // The prefab menu's remembered choice is kept because placing a debug item selects the
            // debug category in it.
            MenuHandler.MenuSelectItem prefabMenu = MenuHandler.GetMenuSelectByType(MenuHandler.MenuSelectType.Prefab);
            try
            {
                // The flag is switched by replacing text, so this works only while the file writes
                // the element as <DisplayMissionDebug>false.
                File.WriteAllText(settingsFile, settings.Replace("<DisplayMissionDebug>false", "<DisplayMissionDebug>true"));
                body(userData);
            }
            finally
            {
                MenuHandler.SetMenuSelectByType(MenuHandler.MenuSelectType.Prefab, prefabMenu);
                File.WriteAllText(settingsFile, settings);
                // The setting is also set back in memory, besides the file text being restored.
                Settings.DisplayMissionDebug = false;
                EndMissionAndScenes();
                // The user data is deleted last, so the next test starts with no saved scenes.
                if (Directory.Exists(userData))
                    Directory.Delete(userData, true);
            }
        }

        // The player uses the banner and clicks one of its menu's buttons.
        private static void UseBanner(PropertyBannerInfo banner, BuildAction action)
        {
            Agent.Main.UseGameObject(banner.StandingPoints[0]);
            // The tick lets the banner act on its use before its build menu is clicked.
            Tick();
            ClickButton(Movie<BuildMenuVM>("BuildMenu"), action);
        }

        /// <summary>
        /// Picks the one edit field with this name and casts it; a missing or repeated name, or a
        /// field of another type, throws.
        /// </summary>
        private static T Item<T>(EditDataVM edit, string field) where T : EditDataItemVM => (T)edit.EditDataItemVMs.Single(i => i.FieldName == field);

        /// <summary>
        /// Adds a barrel at (18,18) tagged moveable_prefab_lic to the scene; that position is the
        /// origin the move test checks.
        /// </summary>
        private static void SceneBarrel(Scene scene)
        {
            var barrel = new GameEntity("barrel");
            barrel.AddTag("moveable_prefab_lic");
            var frame = new MatrixFrame(Mat3.Identity, new Vec3(18, 18, 0));
            barrel.SetFrame(ref frame);
            scene.AddEntity(barrel);
        }

        private static GameEntityScene Barrel() => Mission.Current.Scene.GetFirstEntityWithName("barrel").GetFirstScriptOfType<GameEntityScene>();

        // Presses the mouse on the gizmo's handle at the point, drags it 2 further along each axis and releases it.
        private static void Drag(Vec3 point)
        {
            Mission.Current.Screen.MouseGroundPosition = point;
            Tick(InputKey.LeftMouseButton);
            Mission.Current.Screen.MouseGroundPosition = point + new Vec3(2, 2, 2);
            // Five ticks hold the button with the mouse at the offset point, and the last tick,
            // with nothing pressed, releases it.
            for (int i = 0; i < 5; i++)
                Tick(InputKey.LeftMouseButton);
            Tick();
        }

        /// <summary>
        /// Fills the three inputs of the given row with x, y and z, in that order.
        /// </summary>
        private static void TypeVec(TransformMenuVM menu, int row, float x, float y, float z)
        {
            var inputs = menu.TransformItemVMs[row].EditDataItemInputTransformVMs;
            inputs[0].Value = x.ToString();
            inputs[1].Value = y.ToString();
            inputs[2].Value = z.ToString();
        }

        // Walks to the machine's standing point and uses it; the machine acts on its next tick.
        private static void Use(UsableMachine machine)
        {
            Agent.Main.TeleportToPosition(machine.StandingPoints[0].GameEntity.GlobalPosition);
            Agent.Main.UseGameObject(machine.StandingPoints[0]);
            // Twenty ticks give the machine time to act after the use starts.
            for (int i = 0; i < 20; i++)
                Tick();
        }

        /// <summary>
        /// Opens the build menu and its list of placed objects, and returns the view model of that
        /// list.
        /// </summary>
        private static GameEntitySaveableMenuVM OpenObjectsList()
        {
            Press(MenuKey);
            ClickButton(Movie<BuildMenuVM>("BuildMenu"), BuildAction.OpenGameEntitySaveableMenu);
            return Movie<GameEntitySaveableMenuVM>("SaveableMenu");
        }

        // Clicks a button of the one object that the list shows as placed in a property.
        private static void ClickPlacedObjectButton(GameEntitySaveableMenuVM list, BuildAction action) =>
            list.PropertyVMs.SelectMany(p => p.GameEntitySaveableGroupVMs).Single(g => g.GroupName == "Property Objects" && g.GameEntitySaveableVMs.Count > 0)
                .GameEntitySaveableVMs.Single().ButtonSpriteList.Single(b => b.ButtonActionData.BuildAction == action).ExecuteClickProcess();

        /// <summary>
        /// The chest scripts now in the scene, as a list that is empty when none are placed.
        /// </summary>
        private static System.Collections.Generic.List<GameEntityChest> Chests() =>
            Mission.Current.Scene.AllEntities().Select(e => e.GetFirstScriptOfType<GameEntityChest>()).Where(c => c != null).ToList();

        /// <summary>
        /// Stands one unit short of the object on x and y and looks at it while the build menu is
        /// used, then looks away again.
        /// </summary>
        private static void ClickFocusButton(DynamicGameEntity focus, BuildAction action)
        {
            Agent.Main.TeleportToPosition(focus.GameEntity.GlobalPosition - new Vec3(1, 1, 0));
            Agent.Main.LookAt(focus);
            Press(MenuKey);
            ClickButton(Movie<BuildMenuVM>("BuildMenu"), action);
            Agent.Main.LookAt(null);
        }

        // In town_1's center, places the chosen item of the debug category "Settlement editing" (of its first
        // sub-category when none is named) at (40,40), then stops placing.
        private static void PlaceDebugItemAt40(Module module, string subCategory)
        {
            module.StartCampaign();
            PlayerEncounter.EnterSettlement(SettlementOf("town_1"));
            OpenCenter();
            Press(MenuKey);
            ClickButton(Movie<BuildMenuVM>("BuildMenu"), BuildAction.AddNew);
            PrefabMenuVM menu = Movie<PrefabMenuVM>("PrefabMenu");
            menu.SelectCategoryVMs.Single(c => c.CategoryTitle == "Settlement editing").ExecuteChooseCategory();
            if (subCategory != null)
                menu.SelectSubCategoryVMs.Single(c => c.CategoryTitle == subCategory).ExecuteChooseCategory();
            // Confirming the prefab menu starts placement; the click at (40,40) places the item
            // and the right click ends placing.
            menu.ExecuteCommand("ExecuteConfirm");
            MoveMouse(40, 40);
            Click();
            Tick(InputKey.RightMouseButton);
        }

        /// <summary>
        /// Enters town_1 and buys its first house through the handler's Buy option, with no dialog,
        /// and returns that handler.
        /// </summary>
        private static PropertyHandler BuyHouse()
        {
            PlayerEncounter.EnterSettlement(SettlementOf("town_1"));
            PropertyHandler house = HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.First(h => h.MainProperty is PropertyHouse);
            house.HandleChangeState(PropertyDialogsOption.EnumOption.Buy);
            return house;
        }

        /// <summary>
        /// Sets what the empire_town_a scene holds before the mission opens: a player spawn tagged
        /// sp_player plus whatever layOut adds; a later call replaces it, so one test's layout
        /// never carries over to the next call.
        /// </summary>
        private static void OpenCenter(Action<Scene> layOut = null)
        {
            Scene.Contents["empire_town_a"] = scene =>
            {
                var spawn = new GameEntity("sp");
                spawn.AddTag("sp_player");
                scene.AddEntity(spawn);
                layOut?.Invoke(scene);
            };
            // Opens the center of the current settlement, so a settlement must already have been
            // entered.
            PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("center"));
            Tick();
        }
    }
}
