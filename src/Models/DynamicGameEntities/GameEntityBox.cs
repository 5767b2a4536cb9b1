/*
 * Models a property area inside a mission as a box entity that owns a volume box child and a
 * banner child. It tests containment through the volume box and links the area to a PropertyBox
 * supplied later through UpdatePropertyBox. InitializeFromDynamicGameEntityXml loads the box type,
 * linked housing and the child frames. Initialize and SetMoveableGameEntities each take scene
 * entities lying inside the volume out of the caller's lists, hiding or re-posing them from saved
 * data when the player owns the property. Each tick it refreshes the outline and, on field boxes,
 * plants a crop where a pitchfork swing ends on flat ground. It also feeds the build menu and edit
 * widgets, and writes itself back as DynamicBoxXml.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Dialogs;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using static LifeInCalradia_Housing.Missions.BuildMisssion;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityBox : GameEntityEditable
    {
        public const string PREFAB_NAME = "volume_box_lic";
        /// <summary>
        /// Child name that InitVolumeBox searches for among this entity's children.
        /// </summary>
        private const string VOLUME_BOX_NAME = "volume_box";
        private const string MATERIAL_PURPLE = "light_radius_visualizer";
        private const string MATERIAL_DEBUG = "vertex_color_blend_mat";
        /// <summary>
        /// Item id checked in CheckPlayerActionInBox; swings with any other weapon never plant
        /// anything.
        /// </summary>
        public const string WEAPON_AUTORIZED = "peasant_pitchfork";
        /// <summary>
        /// Filled from XML and copied by Duplicate, but GetNewDynamicGameEntityBoxXml writes the id
        /// of the Location it is given instead of this field.
        /// </summary>
        public string LocationStringId = string.Empty;

        // Serialization
        public bool IsInstantiateByLocation = false;
        /// <summary>
        /// Saved to XML as an int and cast back on load, so reordering or inserting EnumBoxType
        /// members changes what existing saved boxes mean.
        /// </summary>
        public EnumBoxType BoxType = EnumBoxType.Field;
        public AnimalSaveable.EnumAnimalType AnimalType;
        /// <summary>
        /// When non-empty, this value is also added to the entity as a tag on load.
        /// </summary>
        public string HousingLinked = string.Empty;
        /// <summary>
        /// Passed to SettlementHousing.GetNewOwner when a sale is forced.
        /// </summary>
        public bool IsSaleByLord = false;

        // Game base
        private VolumeBox _volumeBox;
        private PropertyBanner _banner;
        private BuildMisssion _buildMission;
        public PropertyBox PropertyBox { get; private set; }
        public PropertyHandler PropertyHandler;
        public enum EnumBoxType { Field, House, Tavern, AnimalHusbandry, Mine, Forest }

        /// <summary>
        /// Scene entities claimed by this box because they lie inside the volume;
        /// SetAllDeleteGameEntitiesSceneVisibility shows or hides them as a group.
        /// </summary>
        private readonly List<GameEntity> _deleteEntities = new List<GameEntity>();
        /// <summary>
        /// Replaced with a new list on every SetMoveableGameEntities call, so references to the old
        /// list go stale.
        /// </summary>
        public List<GameEntityScene> SceneMoveableEntities = new List<GameEntityScene>();
        /// <summary>
        /// Non-human agents found inside the volume. Entries accumulate across
        /// SetUnauthorizedAgents calls and are cleared only in OnEndMission.
        /// </summary>
        private readonly List<Agent> _removeableAgents = new List<Agent>();
        private bool _isVisible = false;
        /// <summary>
        /// Faint white by default; InitVolumeBox switches it to red when mission debug display is
        /// on.
        /// </summary>
        private Color _color = GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.WHITE, 0.025f);
        /// <summary>
        /// Set to ReleaseMelee when a downward swing is seen, so a later tick can recognise the
        /// return to guard as the end of that swing.
        /// </summary>
        private Agent.ActionCodeType _lastAction;

        public GameEntityBox() { }

        /// <summary>
        /// Turns on ticking, builds the banner from the children, then locates and styles the
        /// volume box.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            SetScriptComponentToTick(GetTickRequirement());
            IsDebug = true;
            _banner = new PropertyBanner(GameEntity.GetChildren());
            InitVolumeBox();
        }

        private void InitVolumeBox()
        {
            // If no child has this name, or that child carries no VolumeBox script, _volumeBox
            // stays null. IsPositionValid then returns false for every point, so the box claims no
            // entities, agents or plants.
            _volumeBox = GlobalHelper.GetSubChildByName(VOLUME_BOX_NAME, GameEntity.GetChildren())?.GetFirstScriptOfType<VolumeBox>();
            SetVolumeBoxVisibility(Settings.DisplayMissionDebug);
            // In debug, the box gets a red tint and a vertex colour material. The colour is
            // applied afterwards so it lands on the new material.
            if (Settings.DisplayMissionDebug)
            {
                _color = GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.RED, 0.05f);
                Material material = TaleWorlds.Engine.Material.GetFromResource(MATERIAL_DEBUG);
                if (material != null)
                {
                    _volumeBox?.GameEntity.SetMaterialForAllMeshes(material);
                }
            }
            SetVolumeBoxColor(_color);
        }

        public override void InitializeFromDynamicGameEntityXml(DynamicGameEntityXml entityXml)
        {
            base.InitializeFromDynamicGameEntityXml(entityXml);
            // Only DynamicBoxXml carries box fields; any other XML type leaves them at their
            // defaults.
            if (entityXml is DynamicBoxXml boxXml)
            {
                LocationStringId = boxXml.LocationId;
                // These int casts are not range-checked. An out-of-range BoxType falls to the
                // default branch of GetIconMarker and yields an empty marker.
                BoxType = (EnumBoxType)boxXml.BoxType;
                AnimalType = (AnimalSaveable.EnumAnimalType)boxXml.AnimalType;
                IsSaleByLord = boxXml.IsSaleByLord;
                HousingLinked = boxXml.HousingLinked;
                // Tagging only when non-empty keeps an empty string from ever becoming a tag.
                if (HousingLinked != string.Empty)
                {
                    GameEntity.AddTag(HousingLinked);
                }
                // Empty transforms are skipped, so the prefab's own frames for the volume box and
                // banner stay in place.
                if (!boxXml.BoxTransform.IsEmpty())
                {
                    SetVolumeBoxMatrixFrame(boxXml.BoxTransform.GetMatrixFrame());
                }
                if (!boxXml.BannerTransform.IsEmpty())
                {
                    SetBannerMatrixFrame(boxXml.BannerTransform.GetMatrixFrame());
                }
            }
        }

        /// <summary>
        /// Stores the mission first, then claims the scene entities inside the volume from
        /// deleteEntities, shrinking the caller's list in place.
        /// </summary>
        public virtual void Initialize(BuildMisssion buildMisssion, ref List<GameEntity> deleteEntities)
        {
            SetBuildMission(buildMisssion);
            HandleDeleteGameEntitiesScene(ref deleteEntities);
        }

        public void SetBuildMission(BuildMisssion buildMisssion)
        {
            _buildMission = buildMisssion;
        }

        public void SetBannerMatrixFrame(MatrixFrame matrixFrame)
        {
            _banner?.SetGlobalFrame(matrixFrame);
        }

        /// <summary>
        /// Clears its own list first, so a repeated call replaces the claimed set instead of adding
        /// to it.
        /// </summary>
        public void HandleDeleteGameEntitiesScene(ref List<GameEntity> gameEntities)
        {
            _deleteEntities.Clear();
            // Walks backwards so RemoveAt(i) never shifts an item that has not been visited yet.
            // For example, with [A, B, C] and only B inside, C is kept at i=2, B is removed at
            // i=1, and A is checked at i=0. Because a claimed entity leaves the shared list, a
            // later box cannot claim it too.
            for (int i = gameEntities.Count - 1; i >= 0; i--)
            {
                GameEntity gameEntity = gameEntities[i];
                if (IsPositionValid(gameEntity.GlobalPosition))
                {
                    _deleteEntities.Add(gameEntity);
                    gameEntities.RemoveAt(i);
                    // Hide if player owner
                    if (PropertyBox != null && PropertyBox.IsPlayerOwner)
                    {
                        gameEntity.SetVisibilityExcludeParents(false);
                    }
                }
            }
        }

        public void SetAllDeleteGameEntitiesSceneVisibility(bool isVisible)
        {
            foreach (GameEntity gameEntity in _deleteEntities)
            {
                gameEntity.SetVisibilityExcludeParents(isVisible);
            }
        }

        /// <summary>
        /// Reassigns the current PropertyBox to every scene entity, so this should follow
        /// UpdatePropertyBox. Mission targets are registered only for player-owned properties.
        /// </summary>
        public void UpdateAllGameEntityScene()
        {
            foreach (GameEntityScene gameEntity in SceneMoveableEntities)
            {
                gameEntity.Property = PropertyBox;
                if (gameEntity.HasTargets && PropertyBox != null && PropertyBox.IsPlayerOwner)
                {
                    PropertyBox.ControllerHandler.AddMissionTargets(gameEntity.GetAllMissionTarget());
                }
            }
        }

        /// <summary>
        /// Builds a fresh list. When PropertyBox is null nothing is claimed and the caller's list
        /// is left untouched.
        /// </summary>
        public void SetMoveableGameEntities(ref List<GameEntity> gameEntities)
        {
            SceneMoveableEntities = new List<GameEntityScene>();
            if (PropertyBox != null)
            {
                for (int i = gameEntities.Count - 1; i >= 0; i--)
                {
                    // Only entities that are visible and lie inside the volume are taken. Each one
                    // is removed from the caller's list even when no GameEntityScene comes back
                    // for it.
                    if (gameEntities[i].IsVisibleIncludeParents() && IsPositionValid(gameEntities[i].GlobalPosition))
                    {
                        GameEntityScene g = GetGameEntitySceneMoveable(gameEntities[i]);
                        if (g != null)
                        {
                            SceneMoveableEntities.Add(g);
                        }
                        gameEntities.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches a GameEntityScene script to the entity, restoring saved state when the player
        /// owns the property.
        /// </summary>
        private GameEntityScene GetGameEntitySceneMoveable(GameEntity gameEntity)
        {
            MatrixFrame matrixFrame = gameEntity.GetGlobalFrame();
            GameEntitySceneSaveable gameEntitySceneSaver = null;

            // Skip if not initialized yet
            if (PropertyBox != null && PropertyBox.IsPlayerOwner)
            {
                // A saved entry matches only when its origin position equals the entity's current
                // global position under Vec3 ==. An entity whose position differs from the saved
                // origin gets no saved data.
                gameEntitySceneSaver = PropertyBox.GameEntitySaveables.Find(delegate (DynamicGameEntitySaveable g)
                {
                    return g is GameEntitySceneSaveable s && s.Origin.GetPosition(false) == gameEntity.GlobalPosition;
                }) as GameEntitySceneSaveable;

                if (gameEntitySceneSaver != null)
                {
                    // Entries flagged RemoveFromScene are made translucent and hidden. Otherwise
                    // the saved transform replaces the entity's current frame.
                    if (gameEntitySceneSaver.RemoveFromScene)
                    {
                        gameEntity.SetAlpha(0.25f);
                        gameEntity.SetVisibilityExcludeParents(false);
                    }
                    else
                    {
                        matrixFrame = gameEntitySceneSaver.Transform.GetMatrixFrame();
                    }
                }
            }
            // The frame is written back even when unchanged, since the owned-saved-entry branch is
            // the only one that alters it.
            gameEntity.SetGlobalFrame(ref matrixFrame);
            gameEntity.CreateAndAddScriptComponent("GameEntityScene");
            GameEntityScene gameEntityScene = gameEntity.GetFirstScriptOfType<GameEntityScene>();
            // If the script cannot be fetched after creation, null is returned and the caller
            // still drops the entity from its list.
            if (gameEntityScene != null)
            {
                gameEntityScene.Initialize(gameEntitySceneSaver);
                gameEntityScene.Property = PropertyBox;
                return gameEntityScene;
            }
            return null;
        }

        /// <summary>
        /// Humans are never collected; only non-human agents standing inside the volume are added.
        /// </summary>
        public virtual void SetUnauthorizedAgents(IReadOnlyList<Agent> agents)
        {
            foreach (Agent agent in agents)
            {
                if (!agent.IsHuman && IsPositionValid(agent.Position))
                {
                    _removeableAgents.Add(agent);
                }
            }
        }

        public void RemoveAllAgentUnauthorized()
        {
            // Agents are faded out only on a player-owned animal husbandry property. In every
            // other case the collected list is left as it is.
            if (PropertyBox != null && PropertyBox.IsPlayerOwner && PropertyBox.IsAnimalHusbandry)
            {
                foreach (Agent agent in _removeableAgents)
                {
                    agent.FadeOut(false, true);
                }
            }
        }

        protected override void OnTick(float dt)
        {
            // Outline visibility is pushed to the volume box only on ticks where the contour state
            // changed.
            if (IsContourChanged)
            {
                SetVolumeBoxVisibility(IsContourEnable);
            }
            base.OnTick(dt);
            CheckPlayerActionInBox(dt);
        }
        /// <summary>
        /// Detects, across ticks, the end of a downward swing by the player on action channel 1.
        /// For example: tick 1 sees ReleaseMelee down, arms the flag and returns false; tick 2
        /// still sees the release and returns false; tick 3 sees Guard, disarms the flag and
        /// returns true; tick 4 sees Guard again and returns false.
        /// </summary>
        private bool IsMainAgentFinishAttack()
        {
            Agent player = _buildMission?.GetPlayerAgent();
            if(player != null)
            {
                Agent.ActionCodeType actionType = player.GetCurrentActionType(1);
                Agent.UsageDirection actionDirection = player.GetCurrentActionDirection(1);
    
                // Player attack, save last attack
                if(actionType == Agent.ActionCodeType.ReleaseMelee &&
                    actionDirection == Agent.UsageDirection.AttackDown)
                {
                    _lastAction = actionType;
                }
                // Attack finished, reset.
                else if(actionType == Agent.ActionCodeType.Guard && 
                    _lastAction == Agent.ActionCodeType.ReleaseMelee)
                {
                    _lastAction = Agent.ActionCodeType.Idle;
                    return true;
                }
            }
            return false;
        }

        private void CheckPlayerActionInBox(float dt)
        {
            if (_buildMission != null)
            {
                // The && order matters. IsMainAgentFinishAttack updates _lastAction, and it runs
                // only on field boxes while the pitchfork is equipped, so swings made otherwise
                // never arm it.
                if (BoxType == EnumBoxType.Field && _buildMission.IsMainAgenHasWeaponEquiped(WEAPON_AUTORIZED) && IsMainAgentFinishAttack())
                {
                    MatrixFrame matrixFrame = _buildMission.GetMatrixFrame(dt);
                    if (CanPlaceGameEntityInBox(matrixFrame.origin))
                    {
                        float z = _buildMission.Mission.Scene.GetTerrainHeight(new Vec2(matrixFrame.origin.X, matrixFrame.origin.Y), true);
                        // The ground height must lie within 0.2 of the target height. For example,
                        // terrain at 10.0 with the origin at 10.15 gives -0.15, and the plant is
                        // placed at z 10.0. An origin at 10.3 gives -0.3, and nothing is placed.
                        float criteria = z - matrixFrame.origin.Z;

                        if (criteria > -0.2f && criteria < 0.2f)
                        {
                            matrixFrame.origin.z = z;
                            PlacePlant(matrixFrame);
                        }
                    }
                }
            }
        }

        private void PlacePlant(MatrixFrame matrixFrame)
        {
            if (PropertyBox != null)
            {
                // The plant entry is saved on the property only when instantiation returns a
                // result.
                GameEntityPlantSaveable g = GameEntityPlantSaveable.InstantiatePlant(Scene, matrixFrame, PropertyBox);
                if (g != null)
                {
                    PropertyBox.GameEntitySaveables.Add(g);
                }
            }
        }

        public override string GetName()
        {
            // An owned property shows its name with its type name in parentheses on a second line.
            // Anything else falls back to the base name.
            return PropertyBox != null && PropertyBox.IsPlayerOwner ?
                $"{PropertyBox.Name}\n({PropertyBox.GetTypeName()})" :
                base.GetName();
        }

        public void UpdatePropertyBox(PropertyBox propertyBox)
        {
            PropertyBox = propertyBox;
            _banner?.UpdateState(propertyBox);
            if (Settings.DisplayMissionDebug)
            {
                // In debug, the box turns green when IsValid holds and light orange otherwise.
                SetVolumeBoxColor(GlobalHelper.GetColorByEnum(IsValid() ? GlobalHelper.EnumColor.GREEN : GlobalHelper.EnumColor.LIGHT_ORANGE, 0.25f));
            }
        }

        public void SetVolumeBoxMatrixFrame(MatrixFrame matrixFrame)
        {
            _volumeBox?.GameEntity.SetGlobalFrame(ref matrixFrame);
        }

        public void SetVolumeBoxVisibility(bool isVisible)
        {
            _isVisible = isVisible;
            _volumeBox?.GameEntity.SetVisibilityExcludeParents(isVisible);
        }

        public void ToggleVolumeBoxVisibility()
        {
            // Toggles from the last value passed to SetVolumeBoxVisibility, not from the entity's
            // actual visibility.
            SetVolumeBoxVisibility(!_isVisible);
        }

        public void SetVolumeBoxColor(Color color)
        {
            _color = color;
            _volumeBox?.GameEntity.SetFactorColor(color.ToUnsignedInteger());
        }

        public Vec3 GetScale()
        {
            // Returns Vec3.Invalid without a volume box, otherwise the rounded global scale.
            return _volumeBox == null ?
                Vec3.Invalid :
                GlobalHelper.RoundVec3(_volumeBox.GameEntity.GetGlobalScale());
        }

        public GameEntity GetGameEntityVolumeBox()
        {
            return _volumeBox?.GameEntity;
        }

        public Vec3 GetBannerPosition()
        {
            return _banner == null ?
                Vec3.Invalid :
                _banner.GetPosition();
        }
        private string GetIconMarker()
        {
            // Raided or damaged takes priority over the box type. Houses and taverns pick bought,
            // vacant or unavailable from ownership and purchasability. A missing property or an
            // unknown type yields an empty string.
            if (PropertyBox != null && (PropertyBox.IsRaided || PropertyBox.IsDamaged))
            {
                return "house_damaged";
            }
            else
            {
                switch (BoxType)
                {
                    case EnumBoxType.Field:
                        return "wheal";
                    case EnumBoxType.House:
                    case EnumBoxType.Tavern:
                        if (PropertyBox != null)
                        {
                            if (PropertyBox.IsPlayerOwner)
                            {
                                return "house_buy";
                            }
                            else if (PropertyBox.CanBePurchased)
                            {
                                return "house_vacant";
                            }
                            else
                            {
                                return "house_unavailable";
                            }
                        }
                        else
                        {
                            return "";
                        }
                    case EnumBoxType.AnimalHusbandry:
                        return "horse_lic";
                    case EnumBoxType.Mine:
                        return "mine_lic";
                    case EnumBoxType.Forest:
                        return "forest_lic";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// With a property, the title becomes its type name, and outside debug any existing buttons
        /// are removed so no actions show. In debug, the debug buttons are appended to whatever
        /// buttons remain.
        /// </summary>
        public override BuildMenuVM.BuildMenuData GetBuildMenuData(BuildMenuVM.BuildMenuData buildMenuData)
        {
            if (PropertyBox != null)
            {
                buildMenuData.Title = PropertyBox.GetTypeName().ToString();
                if (!Settings.DisplayMissionDebug)
                {
                    buildMenuData.MenuButtonVMs.Clear();
                }
                buildMenuData.Property = PropertyBox;
            }
            if (Settings.DisplayMissionDebug)
            {
                buildMenuData.MenuButtonVMs.AddRange(GetBuildMenuButtonList(buildMenuData.OnBtnClicked));
            }
            return buildMenuData;
        }

        /// <summary>
        /// Appends custom value editing, forced Buy, forced Sell and a Move action aimed at the
        /// child named gonfalon_banner to the base buttons.
        /// </summary>
        public override List<BuildMenuButtonVM> GetBuildMenuButtonList(Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnClicked)
        {
            List<BuildMenuButtonVM> buildMenuButtonVMs = base.GetBuildMenuButtonList(onBtnClicked);
            buildMenuButtonVMs.AddRange(GetEditCustomValueBuildMenuButtonList(onBtnClicked));

            var textBuy = GameTexts.FindText("w_buy");
            BuildMenuButtonVM btnForceBuy = new BuildMenuButtonVM(textBuy.ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.Buy, string.Empty), onBtnClicked);
            buildMenuButtonVMs.Add(btnForceBuy);
            
            var textSell = GameTexts.FindText("w_sell");
            BuildMenuButtonVM btnForceSell = new BuildMenuButtonVM(textSell.ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.Sell, string.Empty), onBtnClicked);
            buildMenuButtonVMs.Add(btnForceSell);

            var text = new TextObject("{=QWCL4q6l}Move Banner");
            BuildMenuButtonVM btnMoveBanner = new BuildMenuButtonVM(text.ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.Move, "gonfalon_banner"), onBtnClicked);
            buildMenuButtonVMs.Add(btnMoveBanner);

            return buildMenuButtonVMs;
        }

        public override MBBindingList<EditDataItemVM> GetEditDataItem()
        {
            MBBindingList<EditDataItemVM> editDataItems = new MBBindingList<EditDataItemVM>();
            // Outside debug this returns an empty list, so nothing is editable.
            if (Settings.DisplayMissionDebug)
            {
                editDataItems = base.GetEditDataItem();
                editDataItems.Add(new EditDataItemSelectVM("Box Type", "BoxType", GlobalHelper.GetEnumValuesToStrings<EnumBoxType>(), (int)BoxType));
                editDataItems.Add(new EditDataItemSelectVM("Animal Type", "AnimalType", GlobalHelper.GetEnumValuesToStrings<AnimalSaveable.EnumAnimalType>(), (int)AnimalType));
            }

            return editDataItems;
        }

        public override void SetSelectData(EditDataItemSelectVM select, System.Reflection.FieldInfo fieldInfo)
        {
            // The selected item's index becomes the enum value by position: index 2 of BoxType
            // gives Tavern. If nothing is selected, FindIndex returns -1 and that is cast to the
            // enum.
            if (select.FieldName == "BoxType")
            {
                fieldInfo.SetValue(this, (EnumBoxType)select.Selector.ItemList.FindIndex(i => i.IsSelected));
            }
            else if (select.FieldName == "AnimalType")
            {
                fieldInfo.SetValue(this, (AnimalSaveable.EnumAnimalType)select.Selector.ItemList.FindIndex(i => i.IsSelected));

            }
            else
            {
                fieldInfo.SetValue(this, select.Value);
            }
        }

        public override void AfterAllEditData()
        {
            base.AfterAllEditData();
            // Once edits are applied, the linked property is resynchronised from this box.
            PropertyBox?.Sync(this);
        }

        public bool CanPlaceGameEntityInBox(Vec3 position)
        {
            // Placement needs a player-owned property and a point inside the volume.
            return PropertyBox != null && PropertyBox.IsPlayerOwner && IsPositionValid(position);
        }

        public bool IsPositionValid(Vec3 position)
        {
            return _volumeBox != null && _volumeBox.IsPointIn(position);
        }

        public void ForceToBuyOrSell(BuildAction action)
        {
            // Buying is refused when already owner. Selling needs ownership and a new owner hero
            // found by the settlement housing; every other case only shows a message.
            if (PropertyBox != null)
            {
                if (action == BuildAction.Buy)
                {
                    if (PropertyBox.IsPlayerOwner)
                    {
                        TextHelper.DisplayMessage("Already owner!");
                    }
                    else
                    {
                        PropertyBox.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Buy);
                    }
                }
                else if (PropertyBox.IsPlayerOwner)
                {
                    var hero = PropertyBox.SettlementHousing.GetNewOwner(PropertyBox.IsSaleByLord);
                    if (hero != null)
                    {
                        PropertyBox.PropertyHandler.HandleChangeState(PropertyDialogsOption.EnumOption.Sell, hero);
                    }
                    else
                    {
                        TextHelper.DisplayMessage("Can't find new owner");
                    }
                }
                else
                {
                    TextHelper.DisplayMessage("Can't sell, this property is not yours!");
                }
            }
        }

        public override void Duplicate<T>(T entity)
        {
            base.Duplicate(entity);
            // Box-specific fields are copied only when the target is a GameEntityBox; other
            // targets receive just the base copy.
            if (entity is GameEntityBox g)
            {
                g.LocationStringId = LocationStringId;
                g.BoxType = BoxType;
                g.AnimalType = AnimalType;
                g.IsSaleByLord = IsSaleByLord;
                g.HousingLinked = HousingLinked;
            }
        }
        public void ClearEntityBox()
        {
            GameEntity?.ClearEntityComponents(true, true, true);
        }

        /// <summary>
        /// Drops the collected agents and the scene entity wrappers when the mission ends.
        /// </summary>
        public override void OnEndMission()
        {
            base.OnEndMission();
            _removeableAgents.Clear();
            SceneMoveableEntities.Clear();
        }

        /// <summary>
        /// A missing UUID gets a fresh GUID. A missing banner is saved as an empty Transform, and
        /// the location id comes from the argument.
        /// </summary>
        public virtual DynamicBoxXml GetNewDynamicGameEntityBoxXml(Location location, bool isUserData = false)
        {
            return new DynamicBoxXml(isUserData)
            {
                UUID = UUID == string.Empty ? GlobalHelper.GetNewGuid() : UUID,
                Transform = Transform.GetTransformByGameEntity(GameEntity),
                LocationId = location.StringId,
                HousingLinked = HousingLinked,
                IsSaleByLord = IsSaleByLord,
                BoxType = (int)BoxType,
                AnimalType = (int)AnimalType,
                BoxTransform = Transform.GetTransformByGameEntity(_volumeBox?.GameEntity),
                BannerTransform = _banner?.GetTransform() ?? new Transform(),
                Instantiate = IsInstantiateByLocation
            };
        }
    }
}
