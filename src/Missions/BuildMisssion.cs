/*
 * Runs in-mission building for the player's properties. Each tick it checks whether building is
 * allowed (debug display, or a current property with build authorization), toggles the build menu
 * on its key, and moves a placeholder entity under the mouse until a left click places it or a
 * right click cancels it. Menu buttons and sub-menus all report back through
 * OnBtnBuildMenuClicked, which reads the focused entity and the pending action held in
 * _currentFocus and _buildActionState. Every placement, edit and gizmo move is persisted through
 * the save callback given to the constructor, and removals must first be approved by the removal
 * predicate. The constructor subscribes to layer openings, AfterStart resolves the agent and
 * controller and spawns the gizmo, and OnEndMission undoes both.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Extensions;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Manager;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using LifeInCalradia_Housing.ViewModels.PrefabVMs;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.MissionViews;

namespace LifeInCalradia_Housing.Missions
{
    public class BuildMisssion : MissionBehavior
    {
        public override MissionBehaviorType BehaviorType => MissionBehaviorType.Other;

        /// <summary>
        /// Save callback; its flag is true only when a freshly added entity is placed (AddNew), and
        /// every other save in this class passes false.
        /// </summary>
        private readonly Action<DynamicGameEntity, bool> _onSaveDynamicGameEntity;
        /// <summary>
        /// Asked before deleting an entity; TryRemove goes on only when it returns true.
        /// </summary>
        private readonly Func<DynamicGameEntity, bool> _isEntityRemoved;

        /// <summary>
        /// Looked up once in AfterStart; while it is null the agent is never ready and no mouse
        /// projection is done.
        /// </summary>
        private MissionMainAgentController _mainAgentController;
        private Agent _mainAgent;

        /// <summary>
        /// Yaw in degrees applied to the placeholder; GetMatrixFrame eases it toward _toZDegree,
        /// which the rotate key lowers by 90 per release.
        /// </summary>
        private float _zDegree = 0f;
        private float _toZDegree = 0f;
        /// <summary>
        /// Height override for the placeholder: 0 means follow the projected ground height, and any
        /// other value pins the frame origin's z.
        /// </summary>
        private float _zHeight = 0f;
        /// <summary>
        /// Smoothed look pitch in degrees, used only by elevation mode to choose the direction of
        /// each height step.
        /// </summary>
        private float _toXDeg = 0f;
        /// <summary>
        /// Rewritten on every GetMatrixFrame call from whether the elevation key is held.
        /// </summary>
        private bool _zLock = false;

        /// <summary>
        /// Entity that every menu action applies to; cleared by ClearFocus and replaced through
        /// SetCurrentFocus.
        /// </summary>
        private DynamicGameEntity _currentFocus;
        /// <summary>
        /// Holds the entity currently being moved or added, and the frame it had before a move.
        /// </summary>
        private readonly BuildPlaceholder _placeholder = new BuildPlaceholder();
        /// <summary>
        /// Pending action; None means idle, and the menu key is ignored while it is anything else.
        /// </summary>
        private BuildAction _buildActionState = BuildAction.None;

        /// <summary>
        /// Stays null when the gizmo prefab has no DummyGizmo script, and every use checks for
        /// that.
        /// </summary>
        private DummyGizmo _dummyGizmo;

        /// <summary>
        /// Entity names that cannot take focus unless debug display is on; IsFocusValid compares
        /// them with GameEntity.Name.
        /// </summary>
        private readonly List<string> _unfocusPrefabs = new List<string>
        {
            "mine_rock_lic",
            "mine_rock_2_lic",
        };

        /// <summary>
        /// Properties that decide build permission, placement areas and which objects the selection
        /// menu lists outside debug.
        /// </summary>
        private readonly List<Property> _currentProperties;

        public BuildMisssion(List<Property> currentProperties, Func<DynamicGameEntity, bool> isEntityRemoved, Action<DynamicGameEntity, bool> onSaveDynamicGameEntity)
        {
            _currentProperties = currentProperties;
            _isEntityRemoved = isEntityRemoved;
            _onSaveDynamicGameEntity = onSaveDynamicGameEntity;
            // Opening any layer while a placement is in progress cancels it; OnEndMission removes
            // this handler.
            HousingBehavior.Instance.LayerManager.OnLayerOpen += OnLayerOpen;
        }

        public override void AfterStart()
        {
            base.AfterStart();

            // May be null, in which case IsMainAgentReady fails and mouse projection is skipped.
            _mainAgentController = Mission.Current.GetMissionBehavior<MissionMainAgentController>();
            // Read once here; the field is not refreshed if the mission's main agent changes
            // later.
            _mainAgent = Mission.MainAgent;

            InitDummyGizmo();
        }

        private void InitDummyGizmo()
        {
            // The gizmo is kept only if the spawned prefab carries a DummyGizmo script; otherwise
            // all gizmo features stay off.
            var dummyGizmoPrefab = GameEntity.Instantiate(Mission.Scene, "dummy_gizmo_lic", true);
            if (dummyGizmoPrefab != null && dummyGizmoPrefab.HasScriptOfType<DummyGizmo>())
            {
                _dummyGizmo = dummyGizmoPrefab.GetFirstScriptOfType<DummyGizmo>();
                // Each move the gizmo reports is saved at once through OnGameEntityChangePosition.
                _dummyGizmo.OnGameEntityChangePosition += OnGameEntityChangePosition;
            }
        }

        public override void OnFocusGained(Agent agent, IFocusable focusableObject, bool isInteractable)
        {
            // Only the main hero's focus on an accepted kind of synched object counts, and the
            // DynamicGameEntity is taken from the root so focusing a child part focuses its owning
            // entity.
            if (IsMainAgentValid(agent) && IsFocusValid(focusableObject) && focusableObject is SynchedMissionObject synchedMissionObject)
            {
                var focus = synchedMissionObject.GameEntity.Root.GetFirstScriptOfType<DynamicGameEntity>();
                // Entities flagged as debug can be focused only while debug display is on.
                if (focus != null && (!focus.IsDebug || (focus.IsDebug && Settings.DisplayMissionDebug)))
                {
                    var worldPos = new WorldPosition(Mission.Scene, agent.Position);
                    var distance = worldPos.DistanceSquaredWithLimit(focus.GameEntity.GlobalPosition, 50f);
                    // Outside debug display a result of 50 or more leaves the focus unchanged;
                    // with debug display the distance check is skipped.
                    if (distance < 50f || Settings.DisplayMissionDebug)
                    {
                        SetCurrentFocus(focus);
                    }
                }
            }
        }

        /// <summary>
        /// Debug display only: prints name, location id, position, rotation and scale; the location
        /// id stays empty unless the entity is a GameEntityLocation with a PropertyHandler.
        /// </summary>
        private void DisplayGameEntityLocationInfo(DynamicGameEntity dynamicGameEntity)
        {
            if (Settings.DisplayMissionDebug)
            {
                var transform = Transform.GetTransformByGameEntity(dynamicGameEntity.GameEntity);
                var locationStringId = string.Empty;
                if (dynamicGameEntity is GameEntityLocation location && location.PropertyHandler != null)
                {
                    locationStringId = location.PropertyHandler.MainProperty.LocationStringId;
                }
                TextHelper.DisplayMessage($"Name = {dynamicGameEntity.GameEntity?.Name}; Location_ID = {locationStringId}; Position = {transform.PositionString}; Rotation = {transform.RotationString}; Scale = {transform.ScaleString}");
            }
        }

        /// <summary>
        /// Clears the focus for any accepted object, though SetCurrentFocus ignores this while a
        /// placeholder is moving or a layer is open.
        /// </summary>
        public override void OnFocusLost(Agent agent, IFocusable focusableObject)
        {
            if (IsMainAgentValid(agent) && IsFocusValid(focusableObject))
            {
                SetCurrentFocus(null);
            }
        }

        /// <summary>
        /// With debug display off and no authorized property, including an empty list, this returns
        /// false and the tick only answers the menu key with a message.
        /// </summary>
        private bool CanBuild()
        {
            return Settings.DisplayMissionDebug || _currentProperties.Any(o => o.IsBuildAuthorized);
        }

        public override void OnMissionTick(float dt)
        {
            if (CanBuild())
            {
                if (IsMainAgentReady())
                {
                    // The menu toggle is tested before movement and gizmo work, and it only passes
                    // when no action is pending, so it never runs alongside a move.
                    if (CanOpenBuildModeMenu())
                    {
                        ToggleBuildMenu();
                    }

                    if (_placeholder.IsMoving())
                    {
                        ProcessMoveDynamicGameEntity(dt);
                    }

                    // Gizmo interaction runs only while the transform menu layer is open and a
                    // gizmo exists.
                    if (HousingBehavior.Instance.LayerManager.IsLayerTypeOpen(LayerManager.LayerType.TransformMenu) && _dummyGizmo != null)
                    {
                        var isClicked = HousingBehavior.Instance.LayerManager.IsCurrentLayerClicked();
                        // When the current layer reports a click, the gizmo is not ticked and no
                        // world selection or drag happens that frame.
                        if (!isClicked)
                        {
                            _dummyGizmo.OnMissionTick(dt);

                            if (Input.IsKeyPressed(InputKey.LeftMouseButton))
                            {
                                TrySelectMoveable();
                            }

                            // Dragging moves the focused entity along the gizmo's selected axis
                            // only in mouse-control mode; with no focus a null entity is passed.
                            if (MenuHandler.TransformMenu.IsMouseControl && _dummyGizmo.IsDragging)
                            {
                                _dummyGizmo?.HandleGameEntityPositionByCurrentAxis(_currentFocus?.GameEntity, dt);
                            }
                        }
                    }
                }
                else
                {
                    // The agent is not ready when mounted outside debug or when the controller is
                    // missing; either way a pending placement is cancelled at once.
                    if (_placeholder.HasGameEntity())
                    {
                        CancelPlacement();
                    }
                
                    // The horse message is shown only for the mounted case, not when the
                    // controller is missing.
                    if (CanOpenBuildModeMenu() && IsMainAgentOnHorse())
                    {
                        TextHelper.DisplayMessage("Can't open menu on horse.");
                    }
                }
            }
            else if (CanOpenBuildModeMenu())
            {
                TextHelper.DisplayMessage("Can't place any objects. No properties belongs to you here.");
            }
        }

        private bool IsMainAgentOnHorse()
        {
            return _mainAgent?.MountAgent != null;
        }

        private bool IsMainAgentReady()
        {
            // Debug display lets a mounted agent build, but a missing controller always blocks.
            return (!IsMainAgentOnHorse() || Settings.DisplayMissionDebug) && _mainAgentController != null;
        }

        private bool IsMainAgentValid(Agent agent)
        {
            // An agent with no character is never valid; otherwise the character's StringId must
            // match the main hero.
            return agent.Character != null && GlobalHelper.IsMainHero(null, agent.Character.StringId);
        }

        public bool IsMainAgentWeaponEquiped()
        {
            return _mainAgent != null && _mainAgent.WieldedWeapon.Item != null;
        }

        public bool IsMainAgenHasWeaponEquiped(string weaponStringId)
        {
            // Substring match: any wielded item whose StringId contains the given text counts.
            return _mainAgent != null && IsMainAgentWeaponEquiped() && _mainAgent.WieldedWeapon.Item.StringId.Contains(weaponStringId);
        }

        public Agent GetPlayerAgent()
        {
            return _mainAgent;
        }

        /// <summary>
        /// The menu toggles only when the key is released, no action is pending, no layer but the
        /// build menu is open and no one-to-one conversation is running. This keeps the key from
        /// toggling the menu in the middle of a placement, another panel or a dialogue.
        /// </summary>
        private bool CanOpenBuildModeMenu()
        {
            return _buildActionState == BuildAction.None && Input.IsKeyReleased(Settings.GetInputKeyByEnum(Settings.EnumKey.OPEN_MENU)) && (!HousingBehavior.Instance.LayerManager.IsLayerOpen || HousingBehavior.Instance.LayerManager.IsLayerTypeOpen(LayerManager.LayerType.BuildMenu)) && CharacterObject.OneToOneConversationCharacter == null;
        }

        private bool CanPlaceInProperty(Vec3 postion, DynamicGameEntity dynamicGameEntity)
        {
            // At least one player-owned property must accept both the position and the entity; an
            // empty list gives false.
            return _currentProperties.Any(p => p.IsPlayerOwner && p.CanPlaceGameEntity(postion, dynamicGameEntity));
        }

        private bool CanPlaceGameEntity()
        {
            // The DynamicGameEntity is read from the placeholder's root, so an empty placeholder
            // or a root without that script means placement is refused.
            var currentDynamicGameEntity = _placeholder.CurrentGameEntity?.Root.GetFirstScriptOfType<DynamicGameEntity>();
            if (currentDynamicGameEntity != null)
            {
                // Free-placement debug or a debug entity skips the property check; otherwise the
                // current mouse-projected origin is tested, and this GetMatrixFrame call also
                // repeats the elevation bookkeeping for the frame.
                return (Settings.FreePlacementDebug || currentDynamicGameEntity.IsDebug) || CanPlaceInProperty(GetMatrixFrame().origin, currentDynamicGameEntity);
            }
            return false;
        }

        private bool CanPlaceAnotherGameEntity(DynamicGameEntity dynamicGameEntity, bool forceToPlace = false)
        {
            // A null BuildPrefabItem always refuses; otherwise force, free-placement debug or
            // owning the prefab's item in inventory allows another copy.
            return dynamicGameEntity.BuildPrefabItem != null && (forceToPlace || Settings.FreePlacementDebug || GlobalHelper.PlayerHaveItem(dynamicGameEntity.BuildPrefabItem.ItemObject));
        }

        private bool CanProcessPlaceGameEntity()
        {
            // Placement needs a move or add in progress, a left click this frame and a valid spot,
            // all three together.
            return (_buildActionState == BuildAction.Move || _buildActionState == BuildAction.AddNew) && Input.IsKeyPressed(InputKey.LeftMouseButton) && CanPlaceGameEntity();
        }

        private void SetPlacementContourColor()
        {
            if (_placeholder.CurrentGameEntity != null)
            {
                // Re-evaluated every moving tick, so the contour turns green or red as the mouse
                // crosses property limits.
                var color = GlobalHelper.GetColorByEnum(CanPlaceGameEntity() ? GlobalHelper.EnumColor.GREEN : GlobalHelper.EnumColor.RED, 0.08f);
                _placeholder.CurrentGameEntity.SetContourColor(color.ToUnsignedInteger());
            }
        }

        private void SetFocusContour(DynamicGameEntity dynamicGameEntity, bool forceUnfocus, bool forceColorFocus)
        {
            // A null entity means remove the contour from the current focus rather than add one.
            var getUnfocus = (dynamicGameEntity == null) || forceUnfocus;
            var focus = dynamicGameEntity == null ? _currentFocus : dynamicGameEntity;
            // Entities with their own contour enabled are left as they are unless a gold highlight
            // is forced.
            if (focus != null && (!focus.IsContourEnable || forceColorFocus))
            {
                uint? color = null;
                if (!getUnfocus)
                {
                    // Gold marks a forced highlight, white a normal hover; a null color clears the
                    // contour.
                    color = (forceColorFocus ? GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.GOLD) : GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.WHITE, 0.025f)).ToUnsignedInteger();
                }
                focus.GameEntity?.SetContourColor(color);
            }
        }

        public void SetCurrentFocus(DynamicGameEntity dynamicGameEntity, bool forceFocus = false, bool forceUnFocus = false, bool forceColorFocus = false)
        {
            // Focus changes are ignored while the placeholder moves or any layer is open, unless
            // forced.
            if (forceFocus || !(_placeholder.IsMoving() || HousingBehavior.Instance.LayerManager.IsLayerOpen))
            {
                // The contour is drawn only with focus mode on or when forced, but the focus field
                // below is updated either way.
                if (forceFocus || MenuHandler.IsFocusEnable)
                {
                    SetFocusContour(dynamicGameEntity, forceUnFocus, forceColorFocus);
                }
                _currentFocus = dynamicGameEntity;
            }
        }

        private void TrySelectMoveable()
        {
            if (_mainAgentController != null)
            {
                // Projects the mouse onto the ground with common collision exclusions to get the
                // click point used for both axis and entity picking.
                _mainAgentController.MissionScreen.GetProjectedMousePositionOnGround(out var position, out var _, BodyFlags.CommonCollisionExcludeFlags, true);

                // The gizmo gets first chance at the click; only when no axis is hit does the
                // click reselect the focused entity.
                _dummyGizmo?.HandleSelectAxis(position);

                if (_dummyGizmo != null && !_dummyGizmo.IsAxisSelect && HousingBehavior.Instance.CurrentSettlementHousing != null)
                {
                    // Forced so the old focus is dropped even though the transform layer is open.
                    SetCurrentFocus(null, true);

                    // The first moveable in cache order whose collider box contains the point
                    // wins, so overlapping boxes resolve by that order.
                    foreach (var moveable in HousingBehavior.Instance.CurrentSettlementHousing.MoveablesCache.Values)
                    {
                        var target = moveable.GetFirstEntityWithCollider();
                        // Moveables without a collider entity and those carrying a LightCycle
                        // script cannot be picked this way.
                        if (target == null || target.HasScriptOfType<LightCycle>())
                        {
                            continue; // ignore this moveable
                        }

                        var max = target.GlobalBoxMax;
                        var min = target.GlobalBoxMin;

                        if (position.x.IsBetween(min.x, max.x) && position.y.IsBetween(min.y, max.y) && position.z.IsBetween(min.z, max.z))
                        {
                            // forceUnFocus is also true here, so the picked entity's contour is
                            // cleared while it becomes the focus.
                            SetCurrentFocus(moveable, true, true);
                            break;
                        }
                    }
                    
                    // Receives null when nothing was hit, so the gizmo follows the new selection
                    // or its absence.
                    _dummyGizmo?.SetPositionAndVisibility(_currentFocus?.GameEntity);
                }
            }
        }

        private void TrySaveFocus()
        {
            // Saves with the create flag false, as an update of an existing entity.
            if (_currentFocus != null)
                _onSaveDynamicGameEntity(_currentFocus, false);
        }

        private bool IsFocusValid(IFocusable focusableObject)
        {
            // Outside debug display, names in _unfocusPrefabs are refused before the type check.
            if (!Settings.DisplayMissionDebug && focusableObject is DynamicGameEntity dynamicGameEntity && dynamicGameEntity.GameEntity != null && _unfocusPrefabs.Contains(dynamicGameEntity.GameEntity.Name))
            {
                return false;
            }
            // Only these four object kinds are accepted; anything else never changes focus.
            return (focusableObject is UsableMachine || focusableObject is StandingPoint || focusableObject is UsablePrefab || focusableObject is DynamicGameEntity);
        }

        private void OnGameEntityChangePosition(GameEntity gameEntity)
        {
            // The script is looked up on the moved entity itself, not its root, so a child without
            // DynamicGameEntity is not saved.
            if (gameEntity.HasScriptOfType<DynamicGameEntity>())
            {
                _onSaveDynamicGameEntity(gameEntity.GetFirstScriptOfType<DynamicGameEntity>(), false);
            }
        }

        /// <summary>
        /// Builds the base menu: add, selection menu and focus toggle always, plus save-scenes and
        /// toggle-areas in debug display; the focused entity may extend it later.
        /// </summary>
        private BuildMenuVM.BuildMenuData GetDefaultBuildMenuData()
        {
            var menuTitle = new TextObject("{=NVYIuDsP}Build Menu");

            var addNewText = new TextObject("{=!}{ACTION} {ENTITY_NAME}");
            addNewText.SetTextVariable("ACTION", GameTexts.FindText("w_add"));
            addNewText.SetTextVariable("ENTITY_NAME", new TextObject("{=YWphxLpp}Element"));

            // Each button carries only a BuildAction with empty child names, and every click goes
            // to OnBtnBuildMenuClicked.
            var buildMenuButtonAddNew = new BuildMenuButtonVM(addNewText.ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.AddNew, string.Empty, string.Empty), OnBtnBuildMenuClicked);
            buildMenuButtonAddNew.SetSprite("General\\Icons\\add_icon");

            var selectionMenuText = new TextObject("{=!}{ACTION} {ENTITY_NAME}");
            selectionMenuText.SetTextVariable("ACTION", GameTexts.FindText("w_open"));
            selectionMenuText.SetTextVariable("ENTITY_NAME", new TextObject("{=egZomYwu}selection menu"));

            var buildMenuButtonPrefabSelection = new BuildMenuButtonVM(selectionMenuText.ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.OpenGameEntitySaveableMenu, string.Empty, string.Empty), OnBtnBuildMenuClicked);
            buildMenuButtonPrefabSelection.SetSprite("SPGeneral\\GameMenu\\submenu_icon");

            var focusText = new TextObject("{=!}{ACTION} {STATE}");
            focusText.SetTextVariable("ACTION", $"{new TextObject("{=gfMUfZLu}Switch")} {GameTexts.FindText("w_focus_mode")}");
            // The label shows the state the button switches to, so with focus mode on it reads
            // OFF.
            focusText.SetTextVariable("STATE", !MenuHandler.IsFocusEnable ? "ON" : "OFF");

            var buildMenuButtonFocusMode = new BuildMenuButtonVM(focusText.ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.ToggleFocusMode, string.Empty, string.Empty), OnBtnBuildMenuClicked);
            buildMenuButtonFocusMode.SetSprite("SPGeneral\\GameMenu\\manage_town_icon");
            
            var buildMenuButtonDataList = new List<BuildMenuButtonVM>
            {
                buildMenuButtonAddNew,
                buildMenuButtonPrefabSelection,
                buildMenuButtonFocusMode
            };

            if (Settings.DisplayMissionDebug)
            {
                buildMenuButtonDataList.Add(new BuildMenuButtonVM(new TextObject("{=xokj4qDi}Save all scenes").ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.SaveDynamicScene, string.Empty, string.Empty), OnBtnBuildMenuClicked));
                buildMenuButtonDataList.Add(new BuildMenuButtonVM(new TextObject("Toggle Areas").ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.ToggleLocationBox, string.Empty, string.Empty), OnBtnBuildMenuClicked));
            }
            
            return new BuildMenuVM.BuildMenuData(menuTitle.ToString(), OnBtnBuildMenuClicked, buildMenuButtonDataList);
        }

        private void ToggleBuildMenu()
        {
            // The default data is built every time so that the debug buttons and focus label
            // reflect current settings.
            var buildMenuData = GetDefaultBuildMenuData();
            if (_currentFocus != null)
            {
                // The focused entity may replace or extend the data; if it returns null, the menu
                // is not toggled at all.
                buildMenuData = _currentFocus.GetBuildMenuData(buildMenuData);
            }
            if (buildMenuData != null)
            {
                HousingBehavior.Instance.LayerManager.ToogleBuildMenuLayer(buildMenuData);
            }
        }

        private bool CanUndo()
        {
            // A right click in the frame cancels the current placement.
            return Input.IsKeyPressed(InputKey.RightMouseButton);
        }

        private void ClearFocus()
        {
            // Makes any agent using the entity stop, then drops the reference without touching its
            // contour.
            if (_currentFocus != null)
            {
                if (_currentFocus.HasUser)
                {
                    _currentFocus.UserAgent.StopUsingGameObject();
                }
                _currentFocus = null;
            }
        }

        private void ClearAndRemoveGameEntity(GameEntity gameEntity)
        {
            if (gameEntity != null)
            {
                // Entity components are cleared before the entity is removed from the scene.
                gameEntity.ClearEntityComponents(true, true, true);
                Mission.Scene.RemoveEntity(gameEntity, 0);
            }
            // The state is reset even when the entity is null.
            _buildActionState = BuildAction.None;
        }

        private void CancelPlacement()
        {
            // Focus is cleared before the placeholder is touched, so no agent keeps using an
            // entity being restored or deleted.
            ClearFocus();
            switch (_buildActionState)
            {
                case BuildAction.Move:
                    // A moved entity goes back to the frame stored when the move began.
                    _placeholder.RestoreGlobalFrameAndRelease();
                    break;
                case BuildAction.AddNew:
                    // A newly added entity has nothing to go back to, so it is deleted from the
                    // scene.
                    ClearAndRemoveGameEntity(_placeholder.CurrentGameEntity);
                    break;
            }
            // Resets yaw, height and the action state to None.
            SetPlaceholder(null);
        }

        private void OnLayerOpen(LayerManager.LayerType layerType)
        {
            // Only an active placement is cancelled; opening a layer otherwise leaves the state as
            // it is.
            if (_placeholder.IsMoving())
            {
                CancelPlacement();
            }
        }

        private bool OnRotate()
        {
            // Fires on release, so one key press gives exactly one 90-degree step.
            return Input.IsKeyReleased(Settings.GetInputKeyByEnum(Settings.EnumKey.ROTATE));
        }

        public Vec3 GetMainAgentPosition()
        {
            // Returns Vec3.Invalid when there is no main agent.
            return _mainAgent == null ? Vec3.Invalid : _mainAgent.Position;
        }

        /// <summary>
        /// Builds the placeholder frame at the mouse's ground point using the agent's rotation,
        /// then applies the eased yaw, the placeholder's rounded scale and elevation mode; it also
        /// updates _zDegree, _zHeight, _toXDeg and _zLock.
        /// </summary>
        public MatrixFrame GetMatrixFrame(float dt = 0f)
        {
            if (_mainAgent != null && _mainAgentController != null)
            {
                // BodyOwnerFlora is passed here, unlike the collision flags used for click
                // selection.
                _mainAgentController.MissionScreen.GetProjectedMousePositionOnGround(out var position, out var _, BodyFlags.BodyOwnerFlora, true);

                var rotation = _mainAgent.Frame.rotation;
                var matrixFrame = new MatrixFrame(rotation, position);
                // With _zHeight at 0 the frame sits on the projected ground; a height kept from
                // elevation or a chained placement overrides it.
                matrixFrame.origin.z = _zHeight == 0f ? matrixFrame.origin.Z : _zHeight;

                if (_zDegree != _toZDegree)
                {
                    // Eases by 5 times dt per call; with dt 0, as from CanPlaceGameEntity, the
                    // factor is 0.
                    _zDegree = MBMath.Lerp(_zDegree, _toZDegree, 5f * dt, 0.005f);
                }
                // Yaw is converted to radians and applied around the Z axis only.
                matrixFrame.rotation.ApplyEulerAngles(new Vec3(0f, 0, GlobalHelper.ConvertToRadians(_zDegree), -1f));

                var currentScale = _placeholder.CurrentGameEntity != null ? _placeholder.CurrentGameEntity.GetGlobalScale() : Vec3.One;
                // The placeholder's own global scale is reused, rounded, so following the mouse
                // does not rescale it.
                matrixFrame.Scale(GlobalHelper.RoundVec3(currentScale));

                _zLock = Input.IsKeyDown(Settings.GetInputKeyByEnum(Settings.EnumKey.ELEVATION));
                // While the elevation key is held, x and y freeze at the placeholder's current
                // position and only the height changes.
                if (_zLock && _placeholder.CurrentGameEntity != null)
                {
                    var degree = GlobalHelper.ConvertToDegree(_mainAgent.LookRotation.GetEulerAngles().X);
                    var heightStep = 0f;
                    if (_toXDeg != degree)
                    {
                        // Each call moves height by 0.01 in the direction the pitch moved; with
                        // pitch unchanged the step is 0.
                        heightStep = _toXDeg < degree ? 0.01f : -0.01f;
                        _toXDeg = MBMath.Lerp(_toXDeg, degree, 10f * dt, 1f);
                    }

                    var getCurrentPosiiton = _placeholder.CurrentGameEntity.GlobalPosition;
                    // Keeping the new height in _zHeight lets later frames and a chained placement
                    // keep it after the key is let go.
                    _zHeight = getCurrentPosiiton.Z + heightStep;
                    matrixFrame.origin = new Vec3(getCurrentPosiiton.X, getCurrentPosiiton.Y, _zHeight);
                }
                else
                {
                    // Tracking pitch while the key is up means the first elevation frame starts
                    // with a step of 0.
                    _toXDeg = GlobalHelper.ConvertToDegree(_mainAgent.LookRotation.GetEulerAngles().X);
                }
                return matrixFrame;
            }
            // Without an agent or controller, returns a default Mat3 at origin Vec3.One.
            return new MatrixFrame(new Mat3(), Vec3.One);
        }

        /// <summary>
        /// Resets yaw to 0 and sets the target yaw and height, so a chained copy eases toward the
        /// previous rotation; a null entity always sets the state to None.
        /// </summary>
        private void SetPlaceholder(GameEntity gameEntity, BuildAction buildAction = BuildAction.None, float customHeight = 0f, float customRotate = 0f, bool applyScale = false)
        {
            _zDegree = 0f;
            _toZDegree = customRotate;
            _zHeight = customHeight;

            _placeholder.SetGameEntity(gameEntity);
            _buildActionState = gameEntity == null ? BuildAction.None : buildAction;
            if (gameEntity != null)
            {
                if (applyScale)
                {
                    // Reapplies the entity's current global scale, used when duplicating so the
                    // copy keeps the scale it was given.
                    DynamicGameEntity.SetScale(gameEntity, gameEntity.GetGlobalScale());
                }
                if (_buildActionState == BuildAction.Move)
                {
                    // Move stores the frame so CancelPlacement can restore it; AddNew has no
                    // earlier frame to store.
                    _placeholder.StoreGlobalFrame();
                }
            }
        }

        private void PlaceDynamicGameEntity()
        {
            // Focus is cleared first so SetCurrentFocus below is not blocked by a stale user.
            ClearFocus();
            var dynamicGameEntity = _placeholder.CurrentGameEntity?.Root.GetFirstScriptOfType<DynamicGameEntity>();

            var isDuplicateState = false;
            if (dynamicGameEntity != null)
            {
                var canCreateNew = _buildActionState == BuildAction.AddNew;
                // The create flag is true only for AddNew; Move saves as an update.
                _onSaveDynamicGameEntity(dynamicGameEntity, canCreateNew);

                SetCurrentFocus(dynamicGameEntity, true);

                // After an add, another copy is chained only if the player still qualifies, e.g.
                // still owns the prefab's item or free placement is on.
                isDuplicateState = canCreateNew && CanPlaceAnotherGameEntity(dynamicGameEntity);

                // Registering the entity as a moveable makes it pickable by TrySelectMoveable.
                HousingBehavior.Instance.CurrentSettlementHousing?.TryAddMoveable(dynamicGameEntity);
            }

            // A group that is about to be chained is released with the keepIndexGroup flag. It
            // is passed to ReleaseGameEntity only in that case.
            var keepIndexGroup = isDuplicateState && dynamicGameEntity is GameEntityGroup;
            _placeholder.ReleaseGameEntity(keepIndexGroup);
            // Set to None after release so a chained copy below starts from a clean state.
            _buildActionState = BuildAction.None;

            if (isDuplicateState && dynamicGameEntity != null)
            {
                // The new copy is created with the last height and yaw, so a row of items can be
                // laid at the same elevation and rotation.
                InstantiateBuildPrefab(dynamicGameEntity.BuildPrefabItem, _zHeight, _zDegree);
            }
        }

        private void ProcessMoveDynamicGameEntity(float dt)
        {
            // Tick order: contour color, rotation, position, group cycling, then placement and
            // finally undo.
            SetPlacementContourColor();

            if (OnRotate())
            {
                _toZDegree -= 90f;
            }

            // The placeholder follows the frame every tick, smoothed with this frame's dt.
            _placeholder.SetPosition(GetMatrixFrame(dt));

            if ((Input.IsKeyReleased(Settings.GetInputKeyByEnum(Settings.EnumKey.NEXT_PREFAB)) || Input.IsKeyReleased(Settings.GetInputKeyByEnum(Settings.EnumKey.PREVIOUS_PREFAB))) && _placeholder.CanChangeGameEntityGroup())
            {
                // NEXT_PREFAB released moves forward; otherwise the previous-prefab key moved it
                // back.
                _placeholder.ChangeGameEntityGroup(Input.IsKeyReleased(Settings.GetInputKeyByEnum(Settings.EnumKey.NEXT_PREFAB)));
            }

            if (CanProcessPlaceGameEntity())
            {
                PlaceDynamicGameEntity();
            }

            if (CanUndo())
            {
                CancelPlacement();
            }
        }

        private MBBindingList<PropertyVM> GetPropertyVMs()
        {
            var propertyVMs = new MBBindingList<PropertyVM>();

            var finalList = new List<(Property, List<(string groupName, List<GameEntityMoveable> list)>)>();

            if (HousingBehavior.Instance.CurrentSettlementHousing != null)
            {
                // Debug display lists every property in the settlement, otherwise only those
                // passed to the constructor.
                var properties = Settings.DisplayMissionDebug ? HousingBehavior.Instance.CurrentSettlementHousing.Properties : _currentProperties;
                foreach (var property in properties)
                {
                    var subStructureList = new List<(string groupName, List<GameEntityMoveable> list)>();

                    var propertyObjectList = new List<GameEntityMoveable>();
                    foreach (var gameEntitySaveable in property.GameEntitySaveables)
                    {
                        // Each saveable's UUID is used as the tag to find its entity in the scene.
                        var propertyObjectEntity = Mission.Scene.FindEntityWithTag(gameEntitySaveable.UUID);
                        if (propertyObjectEntity != null
                            && propertyObjectEntity.HasScriptOfType<GameEntityMoveable>()
                            && !propertyObjectEntity.HasScriptOfType<GameEntityScene>())
                        {
                            propertyObjectList.Add(propertyObjectEntity.GetFirstScriptOfType<GameEntityMoveable>());
                        }
                    }
                    subStructureList.Add(("Property Objects", propertyObjectList));

                    var sceneObjectList = new List<GameEntityMoveable>();
                    // Scene objects come only from a PropertyBox that has an EntityBox; otherwise
                    // this group stays empty.
                    if (property is PropertyBox propertyBox && propertyBox.EntityBox != null)
                    {
                        sceneObjectList.AddRange(propertyBox.EntityBox.SceneMoveableEntities);
                    }
                    subStructureList.Add(("Scene Objects", sceneObjectList));

                    var debugObjectList = new List<GameEntityMoveable>();
                    if (Settings.DisplayMissionDebug)
                    {
                        // Debug objects are a location's passages or a box property's EntityBox.
                        if (property is PropertyLocation propertyLocation)
                        {
                            debugObjectList.AddRange(propertyLocation.EntityPassages);
                        }
                        else if (property is PropertyBox propertyBoxDebug && propertyBoxDebug.EntityBox != null)
                        {
                            debugObjectList.Add(propertyBoxDebug.EntityBox);
                        }

                        subStructureList.Add(("Debug Objects", debugObjectList));
                    }

                    // Outside debug display only properties the player owns are listed.
                    if ((Settings.DisplayMissionDebug || property.IsPlayerOwner) && subStructureList.Count > 0)
                    {
                        finalList.Add((property, subStructureList));
                    }
                }
            }

            finalList.Sort((x, y) => string.Compare(x.Item1.LocationStringId, y.Item1.LocationStringId));

            foreach (var tuple in finalList)
            {
                var propertyVM = new PropertyVM(this, tuple.Item1);
                propertyVM.InitGameEntitySaveableVMs(tuple.Item2);
                propertyVMs.Add(propertyVM);
            }

            return propertyVMs;
        }

        /// <summary>
        /// Central dispatcher for every menu button: the action is stored first, most cases reset
        /// it to None at once, and only add, duplicate and custom edits leave it pending until
        /// their own callbacks finish.
        /// </summary>
        public void OnBtnBuildMenuClicked(BuildMenuButtonVM.BuildMenuButtonActionData actionData, bool closeLayer = true)
        {
            // Callers can keep the current layer open by passing false.
            if (closeLayer)
            {
                HousingBehavior.Instance.LayerManager.Close();
            }
            _buildActionState = actionData.BuildAction;
            switch (_buildActionState)
            {
                case BuildAction.AddNew:
                    // The state stays AddNew while the item menu is open, which blocks the
                    // build-menu key until OnPrefabMenuCompleted.
                    HousingBehavior.Instance.LayerManager.OpenSelectItemMenuLayer(OnPrefabMenuCompleted);
                    break;
                case BuildAction.AddToLocation:
                    if (_currentFocus is GameEntityLocation entityLocation)
                    {
                        InstantiateForLocation(entityLocation, actionData.ChildName);
                    }
                    break;
                case BuildAction.ToggleFocusMode:
                    MenuHandler.IsFocusEnable = !MenuHandler.IsFocusEnable;
                    // Forced so the contour updates even with a layer open; turning focus off also
                    // clears the current contour.
                    SetCurrentFocus(_currentFocus, true, !MenuHandler.IsFocusEnable);
                    TextHelper.DisplayMessage($"{GameTexts.FindText("w_focus_mode")} = {(MenuHandler.IsFocusEnable ? "ON" : "OFF")}");
                    _buildActionState = BuildAction.None;
                    break;
                case BuildAction.Move:
                    // Reset first; SetPlaceholder then sets Move only if the entity returned for
                    // the child is non-null.
                    _buildActionState = BuildAction.None;
                    if (_currentFocus is GameEntityMoveable)
                    {
                        SetPlaceholder(_currentFocus?.GetGameEntityForAction(actionData.ChildName), BuildAction.Move);
                    }
                    break;
                case BuildAction.Remove:
                    if (_currentFocus != null)
                    {
                        TryRemove(_currentFocus);
                    }
                    _buildActionState = BuildAction.None;
                    break;
                case BuildAction.Duplicate:
                    // A focused entity whose prefab item is a debug item may be duplicated without
                    // owning the item.
                    if (_currentFocus != null && CanPlaceAnotherGameEntity(_currentFocus, _currentFocus.BuildPrefabItem.IsDebug))
                    {
                        Duplicate(_currentFocus);
                    }
                    else
                    {
                        TextHelper.DisplayMessage(new TextObject("{=7dbN8Lui}No item in inventory").ToString());
                        _buildActionState = BuildAction.None;
                    }
                    break;
                case BuildAction.Focus:
                    // Toggles the entity's own contour flag, which SetFocusContour then leaves
                    // alone.
                    _currentFocus?.SetContourFocus(!_currentFocus.IsContourEnable);
                    _buildActionState = BuildAction.None;
                    break;
                case BuildAction.OpenGameEntitySaveableMenu:
                    var propertyVMs = GetPropertyVMs();
                    if (propertyVMs.Count > 0)
                    {
                        HousingBehavior.Instance.LayerManager.OpenDynamicGameEntitySaveableMenu(propertyVMs, OnBtnBuildMenuClicked);
                    }
                    else
                    {
                        TextHelper.DisplayMessage(new TextObject("{=tChCw8lq}No object here.").ToString());
                    }
                    _buildActionState = BuildAction.None;
                    break;
                case BuildAction.OpenTransformMenu:
                    // Orbit photo mode is turned off before the transform menu opens.
                    Mission.Scene.SetPhotoModeOrbit(false);

                    // Boxes edit their volume box with its visibility turned on; other moveables
                    // edit the whole entity or the named child.
                    if (_currentFocus is GameEntityBox gameEntityBox)
                    {
                        gameEntityBox.SetVolumeBoxVisibility(true);
                        HousingBehavior.Instance.LayerManager.OpenTransformMenu(gameEntityBox.GetGameEntityVolumeBox(), _dummyGizmo, true, false, OnTransformClose);
                    }
                    else if (_currentFocus is GameEntityMoveable gameEntityMoveable)
                    {
                        var getGameEntity = actionData.ChildName == string.Empty ? gameEntityMoveable.GameEntity : GlobalHelper.GetSubChildByName(actionData.ChildName, gameEntityMoveable.GameEntity.GetChildren());
                        if (getGameEntity != null)
                        {
                            // The fourth argument is true only when the whole entity, not a named
                            // child, is transformed.
                            HousingBehavior.Instance.LayerManager.OpenTransformMenu(getGameEntity, _dummyGizmo, Settings.DisplayMissionDebug, actionData.ChildName == string.Empty, OnTransformClose);
                        }
                    }
                    _buildActionState = BuildAction.None;
                    break;
                case BuildAction.EditCustomValue:
                    if (_currentFocus is GameEntityEditable gameEntityEditable)
                    {
                        // The state stays EditCustomValue until AfterEditDone resets it.
                        gameEntityEditable.Edit(actionData, AfterEditDone);
                    }
                    else
                    {
                        _buildActionState = BuildAction.None;
                    }
                    break;
                case BuildAction.EditTags:
                    if (_currentFocus is GameEntityMoveable focusEditTags && focusEditTags.IsDebug)
                    {
                        // Tag editing is offered only for debug moveables; in every other case the
                        // state is reset at once.
                        focusEditTags.EditTags(actionData, AfterEditDone);
                    }
                    else
                    {
                        _buildActionState = BuildAction.None;
                    }
                    break;
                case BuildAction.SaveDynamicScene:
                    // Shows the message returned by saving all exterior scenes.
                    TextHelper.DisplayMessage(HousingBehavior.Instance.DynamicSceneHandler.SaveAllExteriorSceneToXml(Settings.SaveScenesInUserFolder), true);
                    _buildActionState = BuildAction.None;
                    break;
                case BuildAction.OpenEditData:
                    if (_currentFocus is GameEntityEditable focusEditData)
                    {
                        TextHelper.DisplayMessage($"Prefab = {focusEditData.Prefab}", true);
                        HousingBehavior.Instance.LayerManager.OpenEditDataLayer(focusEditData.GetEditDataItem(), AfterEditDataConfirm, "");
                    }
                    _buildActionState = BuildAction.None;
                    break;
                case BuildAction.Buy:
                case BuildAction.Sell:
                    // Buy and Sell share one path; the box receives which of the two was chosen.
                    if (_currentFocus is GameEntityBox gameEntityBoxTransaction)
                    {
                        gameEntityBoxTransaction.ForceToBuyOrSell(_buildActionState);
                    }
                    _buildActionState = BuildAction.None;
                    break;
                case BuildAction.ToggleLocationBox:
                    ToggleAllLocationBox();
                    _buildActionState = BuildAction.None;
                    break;
                default:
                    _buildActionState = BuildAction.None;
                    break;
            }
        }

        private void InstantiateBuildPrefab(SelectItem buildPrefab, float customHeight = 0f, float customRotate = 0f, bool applyScale = false)
        {
            // If instantiation returns null, SetPlaceholder receives null and the state stays
            // None.
            var buildPrefabEntity = GameEntityMoveable.InstantiateByBuildPrefab(Mission.Scene, buildPrefab, true);
            SetPlaceholder(buildPrefabEntity?.GameEntity, BuildAction.AddNew, customHeight, customRotate, applyScale);
        }

        private void InstantiateForLocation(GameEntityLocation entityLocation, string prefabName)
        {
            // The location creates the child prefab by name and it is placed as a new entity.
            SetPlaceholder(entityLocation.InstantiateGameEntity(Mission.Scene, prefabName), BuildAction.AddNew);
        }

        private void TryRemove(DynamicGameEntity dynamicGameEntity)
        {
            // An entity in use can never be removed, whatever the predicate says.
            var isGameEntityUsed = GlobalHelper.IsGameEntityUsed(dynamicGameEntity.GameEntity);

            if (dynamicGameEntity is GameEntityMoveable && !isGameEntityUsed && _isEntityRemoved(dynamicGameEntity))
            {
                // Scene entities stay in the scene and the moveable cache; only other moveables
                // are deleted, but all approved removals drop the focus.
                if (dynamicGameEntity is not GameEntityScene)
                {
                    HousingBehavior.Instance.CurrentSettlementHousing?.TryRemoveMoveable(dynamicGameEntity);
                    ClearAndRemoveGameEntity(dynamicGameEntity.GameEntity);
                }
                ClearFocus();
            }
            else
            {
                // The message tells an object in use apart from any other refusal.
                var messageDisplayed = isGameEntityUsed ? new TextObject("{=}Can't remove, this object is used") : new TextObject("{=}Can't remove");
                TextHelper.DisplayMessage(messageDisplayed.ToString());
            }
        }

        private void Duplicate(DynamicGameEntity dynamicGameEntity)
        {
            var newDynamicGameEntity = GameEntityMoveable.InstantiateByBuildPrefab(Mission.Scene, dynamicGameEntity.BuildPrefabItem, true);
            if (newDynamicGameEntity != null)
            {
                // The source copies its data onto the new instance before it becomes the
                // placeholder.
                dynamicGameEntity.Duplicate(newDynamicGameEntity);
            }
            // Placed as AddNew with applyScale so the copy keeps its scale; a failed instantiation
            // gives a null placeholder and state None.
            SetPlaceholder(newDynamicGameEntity?.GameEntity, BuildAction.AddNew, 0f, 0f, true);
        }

        public void OnPrefabMenuCompleted(BuildAction buildAction, SelectItem buildPrefab)
        {
            // The menu reports which action it ran, and a placeholder is made only when a prefab
            // was chosen.
            HousingBehavior.Instance.LayerManager.Close();
            _buildActionState = buildAction;
            if (buildPrefab != null)
            {
                InstantiateBuildPrefab(buildPrefab);
            }
        }

        private void AfterEditDone()
        {
            // Custom and tag edits end here, clearing the pending action before saving.
            _buildActionState = BuildAction.None;
            TrySaveFocus();
        }

        private void AfterEditDataConfirm(MBBindingList<EditDataItemVM> editDataItems)
        {
            HousingBehavior.Instance.LayerManager.Close();
            // The layer is closed first, and the edited data is saved only for an editable focus.
            if (_currentFocus != null && _currentFocus is GameEntityEditable gameEntityEditable)
            {
                gameEntityEditable.AfterEditDataConfirm(editDataItems);
                TrySaveFocus();
            }
        }

        private void ToggleAllLocationBox()
        {
            // Every entity tagged GameEntityLocation toggles all its volume boxes; tagged entities
            // without the script are skipped.
            var locations = Mission.Scene.FindEntitiesWithTag("GameEntityLocation").ToList();
            foreach (var gameEntity in locations)
            {
                var location = gameEntity.GetFirstScriptOfType<GameEntityLocation>();
                location?.ToggleAllVolumeBoxVisibility();
            }
        }

        private void OnTransformClose()
        {
            // Closing the transform menu saves the focused entity once more.
            HousingBehavior.Instance.LayerManager.Close();
            TrySaveFocus();
        }

        protected override void OnEndMission()
        {
            // Drops agent references, unsubscribes both events, closes any layer and clears focus
            // so nothing holds onto the ended mission.
            _mainAgent = null;
            _mainAgentController = null;
            HousingBehavior.Instance.LayerManager.OnLayerOpen -= OnLayerOpen;
            HousingBehavior.Instance.LayerManager.Close();
            if (_dummyGizmo != null)
            {
                _dummyGizmo.OnGameEntityChangePosition -= OnGameEntityChangePosition;
            }
            ClearFocus();
            // Spawned items and missiles are removed from the mission.
            Mission.Current.RemoveSpawnedItemsAndMissiles();
        }

        public enum BuildAction
        {
            None,
            ToggleFocusMode,
            AddNew,
            AddToLocation,
            Move,
            Duplicate,
            Remove,
            Focus,
            ChangeName,
            EditCustomValue,
            EditTags,
            SaveDynamicScene,
            OpenEditData,
            OpenGameEntitySaveableMenu,
            Buy,
            Sell,
            ManageAnimalHusbandry,
            BuyAccess,
            OpenTransformMenu,
            ToggleLocationBox,
        }
    }
}
