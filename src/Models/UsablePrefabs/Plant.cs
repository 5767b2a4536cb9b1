/*
 * Grows a crop from a saved plant record at a child named "spawn_point". Depending on the saved
 * state, using it offers seed selection, shows a growing model, or harvests. Initialize binds the
 * record, finds the spawn point, unlocks the standing points and looks up the seed by item string
 * id in ItemsHandler.Seeds. UpdatePlant then switches the prefab on or off and places a stage
 * model. Seeds harvested with a tool get a HarvestablePlant script bound on their model, and the
 * prefab is switched off for them. Other ready plants are harvested directly through use.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Farming;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using System;
using System.Collections.Generic;
using System.Reflection;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.UsablePrefabs
{
    public class Plant : UsablePrefab
    {
        private const string SPAWN_POINT_NAME = "spawn_point";
        private GameEntityPlantSaveable _entityPlant;
        private GameEntity _spawnPoint;
        private GameEntity _currentPlantEntity;
        private Seed _seed;
        public bool IsValid => _entityPlant != null && _seed != null;
        public enum EnumState
        {
            None = 0,
            Growing = 1,
            Harvest = 2,
            WaitingNextHarvest = 3
        }
        public Plant()
        {

        }
        public bool Initialize(GameEntityPlantSaveable entityPlant)
        {
            _entityPlant = entityPlant;
            _spawnPoint = GlobalHelper.GetFirstChildByName(SPAWN_POINT_NAME, GameEntity.GetChildren());
            UnlockStandingPoints();
            _seed = GetSeed();
            if (_seed != null)
            {
                UpdatePlant();
            }


            // The result reports only whether the spawn point was found; a missing seed still
            // leaves the plant initialized, just without a model.
            return _spawnPoint != null;
        }
        private void UnlockStandingPoints()
        {
            foreach (StandingPoint standingPoint in StandingPoints)
            {
                // LockUserFrames is a non-public StandingPoint property reached by reflection. If
                // it cannot be found, the ?. skips the write and the point is left as it was.
                PropertyInfo propertyInfo = typeof(StandingPoint).GetProperty("LockUserFrames", BindingFlags.NonPublic | BindingFlags.Instance);
                propertyInfo?.SetValue(standingPoint, false);
            }
        }
        private Seed GetSeed()
        {
            if (!string.IsNullOrEmpty(_entityPlant?.SeedStringId))
            {
                // Returns null as well when no seed in the list carries that id.
                return ItemsHandler.Seeds.Find(s => s.ItemStringId == _entityPlant?.SeedStringId);
            }
            else
                return null;
        }
        private bool IsPrefabDeactivate()
        {
            if (_entityPlant == null)
            {
                return true;
            }
            // The prefab is switched off while the plant is growing or waiting, at Harvest for a
            // tool-harvested seed, and when no record is bound; every other case switches it on.
            return _entityPlant.IsGrowing() || _entityPlant.IsWaitingNextHarvest() || (_entityPlant.IsHarvest() && _seed != null && _seed.UseTool());
        }
        public int GetSizeByGrowingCooldownRemain()
        {
            if (_entityPlant == null || _seed == null)
            {
                return 1;
            }
            // Progress counts up from zero as the record's Cooldown falls, and a plant waiting for
            // its next harvest counts as fully grown. The cap of GrowingCooldown - 1 keeps a fully
            // grown plant on the last stage: with a cooldown of 10, a waiting plant gives 10,
            // which becomes 9, and with 4 stages 9 * 4 / 10 gives index 3.
            int remain = _entityPlant.IsWaitingNextHarvest() ? _seed.GrowingCooldown : _seed.GrowingCooldown - _entityPlant.Cooldown;
            return remain < _seed.GrowingCooldown ? remain : _seed.GrowingCooldown - 1;
        }
        public int GetCurrentStageIndex()
        {
            if (_seed == null)
            {
                return 0;
            }
            float remain = GetSizeByGrowingCooldownRemain();
            // Progress is scaled to the stage count and rounded down, so the index stays below
            // it: with 4 stages, a cooldown of 10 and progress 6, 6 * 4 / 10 = 2.4 gives index 2.
            return (int)(remain * _seed.Stages.Count / _seed.GrowingCooldown);
        }

        private MatrixFrame GetGlobalFrameBySeedStage(MatrixFrame gameEntityMatrixFrame)
        {
            if (_entityPlant == null || _seed == null)
            {
                return MatrixFrame.Identity;
            }
            MatrixFrame matrixFrame = _entityPlant.Transform.GetMatrixFrame();
            // Rotation comes from the saved transform and position from the spawn point, so the
            // model stands at the spawn point with the saved orientation.
            MatrixFrame frame = new MatrixFrame(matrixFrame.rotation, gameEntityMatrixFrame.origin);
            Vec3 scale = _seed.GetSeedStage(GetCurrentStageIndex(), _entityPlant.State).Size;
            // The stage size is scaled by progress: at 6 of 10, a stage size of (1, 1, 2) becomes
            // (0.6, 0.6, 1.2).
            float factor = GetSizeByGrowingCooldownRemain() / (float)_seed.GrowingCooldown;
            frame.Scale(scale * factor);
            return frame;
        }
        public GameEntity CreateGameEntityByStage()
        {
            if (_seed != null && _entityPlant != null)
            {
                Stage currentStage = _seed.GetSeedStage(GetCurrentStageIndex(), _entityPlant.State);
                // A stage without a prefab name yields no model, and the method returns null.
                if (!string.IsNullOrEmpty(currentStage.Prefab))
                {
                    GameEntity entity = GameEntity.Instantiate(GameEntity.Scene, currentStage.Prefab, true);

                    // Only tool-harvested seeds get their HarvestablePlant script bound to the
                    // record and seed, since OnUsePrefab does not harvest them.
                    if (entity != null && _seed.UseTool())
                    {
                        HarvestablePlant harvestablePlant = entity.GetFirstScriptOfType<HarvestablePlant>();
                        harvestablePlant?.Initialize(_entityPlant, _seed);
                    }
                    return entity;
                }
            }
            return null;
        }
        public void UpdatePlant()
        {
            if (IsPrefabDeactivate())
            {
                Deactivate();
            }
            else
            {
                Activate();
            }
            // No model is placed in the None state. In every other state a new model is created
            // and attached under the spawn point on each call; Harvest removes the current one
            // from the scene before calling here.
            if (_spawnPoint != null && _entityPlant?.State != (int)EnumState.None)
            {
                _currentPlantEntity = CreateGameEntityByStage();
                if (_currentPlantEntity != null)
                {
                    _currentPlantEntity.SetGlobalFrame(GetGlobalFrameBySeedStage(_spawnPoint.GetGlobalFrame()));
                    _spawnPoint.AddChild(_currentPlantEntity);
                }
            }
        }
        private List<InquiryElement> GetInquiryElements()
        {
            List<InquiryElement> inquiryElements = new List<InquiryElement>();
            foreach (ItemRosterElement itemRoster in MobileParty.MainParty.ItemRoster)
            {
                // Only goods whose string id contains "seed_" are offered. A listed item with no
                // matching entry in ItemsHandler.Seeds is ignored when chosen.
                if (itemRoster.EquipmentElement.Item.StringId.Contains("seed_") && itemRoster.EquipmentElement.Item.Type == ItemObject.ItemTypeEnum.Goods)
                {
                    inquiryElements.Add(new InquiryElement(itemRoster, itemRoster.EquipmentElement.Item.Name.ToString(), new ImageIdentifier(itemRoster.EquipmentElement.Item)));
                }
            }
            return inquiryElements;
        }
        private void OnSeedChooseOrCancel(List<InquiryElement> inquiryElements)
        {
            // The same handler serves both the choose and the cancel buttons. A choice is acted on
            // only when the list has an entry, and the prefab is released in every case.
            if (inquiryElements.Count > 0)
            {
                ItemRosterElement itemRosterElement = (ItemRosterElement)inquiryElements[0].Identifier;
                Seed seed = ItemsHandler.Seeds.Find(s => s.ItemStringId == itemRosterElement.EquipmentElement.Item.StringId);
                if (seed != null)
                {
                    // One seed item is taken from the player's inventory before the record moves
                    // to Growing. UpdatePlant then switches the prefab off and places the stage
                    // model.
                    GlobalHelper.PlayerRosterAddToCounts(itemRosterElement.EquipmentElement, -1);
                    _seed = seed;
                    _entityPlant?.UpdateState(EnumState.Growing, seed);
                    UpdatePlant();
                }
            }
            StopUsingPrefab();
        }

        private void Harvest()
        {
            if (_seed != null)
            {
                // The harvest count and the optional extra seed go to the player, then the record
                // returns to None. After UpdatePlant the plot is empty and can take a new seed.
                GlobalHelper.PlayerRosterAddToCounts(_seed.ItemHarvest, _seed.GetHarvestCount(), true);
                if (_seed.GiveSeed())
                {
                    GlobalHelper.PlayerRosterAddToCounts(_seed.ItemSeed, 1, true);
                }
                _entityPlant?.UpdateState(EnumState.None, _seed);
            }
            _seed = null;

            _currentPlantEntity?.Scene.RemoveEntity(_currentPlantEntity, 0);
            UpdatePlant();
            StopUsingPrefab();
        }

        public override void OnUsePrefab()
        {
            switch (_entityPlant?.State)
            {
                case (int)EnumState.None:
                    MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=MDKeL6qR}Select seed").ToString(), "", GetInquiryElements(), true, 1, GameTexts.FindText("w_choose").ToString(), GameTexts.FindText("w_cancel").ToString(), new Action<List<InquiryElement>>(OnSeedChooseOrCancel), new Action<List<InquiryElement>>(OnSeedChooseOrCancel), ""));
                    break;
                case (int)EnumState.Harvest:
                    // Ready plants harvested with a tool, and trees, are not harvested by using
                    // the prefab.
                    if (_seed != null && !_seed.UseTool() && !_seed.IsTree)
                    {
                        Harvest();
                    }
                    break;
            }
        }
        private string GetActionText()
        {
            return "";
        }
        public override TextObject GetActionTextForStandingPoint(UsableMissionObject usableGameObject)
        {
            switch (_entityPlant?.State)
            {
                case (int)EnumState.None:
                    return TextHelper.GetUsableTextObject(new TextObject("{=GHtG4DKZ}Plant seed").ToString());
                case (int)EnumState.Growing:
                case (int)EnumState.WaitingNextHarvest:
                    TextObject growingTextObj = new TextObject("{=aTA3CHiz}{NAME} (Growing)");
                    growingTextObj.SetTextVariable("NAME", _seed?.Name);
                    return growingTextObj;
                case (int)EnumState.Harvest:
                    TextObject harvestTextObj = new TextObject("{=K4HTLytw}{KEY} Harvest {NAME}");
                    harvestTextObj.SetTextVariable("NAME", _seed?.Name);
                    return TextHelper.GetUsableTextObject(harvestTextObj.ToString(), false);
            }
            // Reached when no record is bound or its state is outside the enum.
            return _seed == null ? TextObject.Empty : _seed.NameText;
        }
        private TextObject GetToolText()
        {
            if (_seed != null)
            {
                // A tool list containing both "hand" and "axe" shows Punch, since "hand" is
                // checked first.
                if (_seed.HarvestTools.Contains("hand"))
                {
                    return new TextObject("{=cCapVf4R}Punch");
                }
                if (_seed.HarvestTools.Contains("axe"))
                {
                    return new TextObject("{=48WAsWU4}Axe");
                }
            }
            return TextObject.Empty;
        }
        public override string GetDescriptionText(GameEntity gameEntity = null)
        {
            switch (_entityPlant?.State)
            {
                case (int)EnumState.None:
                    return TextHelper.GetUsableTextObject(new TextObject("{=GHtG4DKZ}Plant seed").ToString(), false).ToString();
                case (int)EnumState.Growing:
                case (int)EnumState.WaitingNextHarvest:
                    TextObject growingTextObj = new TextObject("{=aTA3CHiz}{NAME} (Growing)");
                    growingTextObj.SetTextVariable("NAME", _seed?.Name);
                    return growingTextObj.ToString();
                case (int)EnumState.Harvest:
                    // For tool harvests the description names the tool; other harvests fall
                    // through to the plain harvest text.
                    if (_seed != null && _seed.UseTool())
                    {
                        TextObject TobjHarvest = new TextObject("{=oFhfwTPi}Harvest {NAME} ({TOOL})");
                        TobjHarvest.SetTextVariable("TOOL", GetToolText());
                        TobjHarvest.SetTextVariable("NAME", _seed.Name);
                        return TobjHarvest.ToString();
                    }
                    TextObject TobjCanHarvest = new TextObject("{=JhkhQQs4}Harvest {NAME}");
                    TobjCanHarvest.SetTextVariable("NAME", _seed?.Name);
                    return TobjCanHarvest.ToString();
            }

            return TextObject.Empty.ToString();
        }
    }
}
