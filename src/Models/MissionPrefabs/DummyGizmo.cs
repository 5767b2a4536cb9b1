/*
 * Runs an in-mission transform gizmo that moves or rotates a chosen scene entity along or around
 * the axis handles held in DictAxis, by mouse drag or by keyboard. A caller places it on an entity
 * with SetPositionAndVisibility, which also turns off that entity's physics and fades it.
 * OnMissionTick then reads input each frame while the gizmo is visible and an axis is selected,
 * and HandleGameEntityPositionByCurrentAxis applies mouse drags. Translations move the gizmo frame
 * first and derive the entity root's frame from it. OnGameEntityChangePosition fires when a drag
 * or key movement ends and whenever the gizmo is placed on an entity.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.TwoDimension;

namespace LifeInCalradia_Housing.Models.MissionPrefabs
{
    public class DummyGizmo : AxisEntity
    {
        private MissionMainAgentController _mainAgentController;
        private Agent _mainAgent;

        /// <summary>
        /// Number of drag ticks the axis handles keep physics after a release; see HandleDragging
        /// for the countdown.
        /// </summary>
        private const int HOLD_TIME = 5;
        /// <summary>
        /// Serves three roles: the per-tick keyboard step, the lerp factor for mouse drags and
        /// rotations, and the padding added around handle boxes when picking an axis.
        /// </summary>
        private const float KEYBOARD_MOVE_GAP = 0.1f;

        /// <summary>
        /// Counts down while dragging with handle physics on; starts at 0, so the very first drag
        /// turns physics off after one tick.
        /// </summary>
        private int _holdCount;

        /// <summary>
        /// Set from the left mouse button each tick in mouse mode; the true-to-false edge ends a
        /// drag.
        /// </summary>
        public bool IsDragging;
        /// <summary>
        /// Holds whether any move key was down last tick, so HandleKeyboardControl can detect
        /// release and MoveGameEntityByCurrentAxis only acts while keys are held.
        /// </summary>
        public bool IsMovingWithKeyboard;

        /// <summary>
        /// Mirrors the last SetPhysics call on the axis handles; HandleDragging only counts down
        /// while this is true.
        /// </summary>
        private bool _isPhysicsEnable;
        /// <summary>
        /// OnMissionTick does nothing unless both this and IsAxisSelect are true; SetCurrentAxis
        /// keeps IsAxisSelect in step with CurrentAxis.
        /// </summary>
        public bool IsVisible;
        public bool IsAxisSelect;

        /// <summary>
        /// Marker child that shows the mouse target in mouse mode; every use checks it for null.
        /// </summary>
        private GameEntity _entityMousePose;
        private AxisPlan _axisPlan;

        /// <summary>
        /// Built once in OnInit and passed to the ray casts and ground projection.
        /// </summary>
        private BodyFlags _excludeFlags;

        public event Action<GameEntity> OnGameEntityChangePosition;

        public DummyGizmo()
        {
        }

        protected override void OnInit()
        {
            base.OnInit();

            // Both children are looked up once here; if a name is missing the field stays null and
            // later calls skip it.
            _entityMousePose = GlobalHelper.GetFirstChildByName("mousePos", base.GameEntity.GetChildren());
            _axisPlan = GetAxisPlan();
            _excludeFlags = GetExcludeFlags();
        }

        private AxisPlan GetAxisPlan()
        {
            var axisPlan = GlobalHelper.GetFirstChildByName("axisPlans", base.GameEntity.GetChildren());
            return axisPlan != null && axisPlan.HasScriptOfType<AxisPlan>() ? axisPlan.GetFirstScriptOfType<AxisPlan>() : null;
        }

        private BodyFlags GetExcludeFlags()
        {
            // Starts from every defined BodyFlags value combined, then clears this fixed mask from
            // the result.
            BodyFlags rmFlags = (BodyFlags)37748736;
            BodyFlags flags = 0;
            foreach (var flag in Enum.GetValues(typeof(BodyFlags)))
            {
                flags |= (BodyFlags) flag;
            }
            return flags & ~rmFlags;
        }

        public override void AfterMissionStart()
        {
            base.AfterMissionStart();

            // Null-conditional lookups leave both fields null when there is no current mission;
            // the drag and raycast methods then return early or give defaults.
            _mainAgentController = Mission.Current?.GetMissionBehavior<MissionMainAgentController>();
            _mainAgent = Mission.Current?.MainAgent;
        }

        public void OnMissionTick(float dt)
        {
            // Axis cycling below also sits behind this check, so it cannot pick an axis once none
            // is selected.
            if (!IsVisible || !IsAxisSelect) return;
            if (MenuHandler.TransformMenu.IsMouseControl)
            {
                HandleDragging();
            }
            else
            {
                HandleKeyboardControl();
            }
            HandleKeyboardSelectAxis();
        }

        private void HandleDragging()
        {
            bool currentIsDown = Input.IsKeyDown(InputKey.LeftMouseButton);
            // Release edge of a drag: the handle hold countdown restarts, the axis is cleared,
            // handle physics come back so they can be clicked, and the marker returns to the gizmo
            // origin before listeners get the moved entity.
            if (!currentIsDown && IsDragging && CurrentEntity != null)
            {
                _holdCount = HOLD_TIME;
                SetCurrentAxis();
                SetPhysics(true);
                SetMousePos(base.GameEntity.GetGlobalFrame().origin);
                OnGameEntityChangePosition?.Invoke(CurrentEntity);
            }
            IsDragging = currentIsDown;
            // While the button is held with physics on, the count drops each tick; after a release
            // it goes 5, 4, 3, 2, 1, 0, -1, so handle physics turn off on the sixth drag tick and
            // the countdown then stops.
            if (IsDragging && _isPhysicsEnable)
            {
                _holdCount--;
                if (_holdCount < 0)
                {
                    SetPhysics(false);
                }
            }
        }

        private bool IsValidKeyboardKey()
        {
            return Input.IsKeyDown((InputKey)Settings.InputPrefabLeft) || Input.IsKeyDown((InputKey)Settings.InputPrefabRight) ||
                Input.IsKeyDown((InputKey)Settings.InputPrefabUp) || Input.IsKeyDown((InputKey)Settings.InputPrefabDown);
        }

        private void HandleKeyboardControl()
        {
            bool valid = IsValidKeyboardKey();
            // Fires the change event once, on the tick when all move keys are released after a
            // keyboard move.
            if (!valid && IsMovingWithKeyboard && CurrentEntity != null)
            {
                OnGameEntityChangePosition?.Invoke(CurrentEntity);
            }
            // Must be set before the moves below, because MoveGameEntityByCurrentAxis returns
            // early unless it is true.
            IsMovingWithKeyboard = valid;
            if (valid)
            {
                // Each held key is applied in turn, so two keys down at once move on two axes in
                // the same tick.
                if (Input.IsKeyDown((InputKey)Settings.InputPrefabLeft))
                {
                    MoveGameEntityByCurrentAxis(EnumKeyboardKey.LEFT);
                }
                if (Input.IsKeyDown((InputKey)Settings.InputPrefabRight))
                {
                    MoveGameEntityByCurrentAxis(EnumKeyboardKey.RIGHT);
                }
                if (Input.IsKeyDown((InputKey)Settings.InputPrefabUp))
                {
                    MoveGameEntityByCurrentAxis(EnumKeyboardKey.UP);
                }
                if (Input.IsKeyDown((InputKey)Settings.InputPrefabDown))
                {
                    MoveGameEntityByCurrentAxis(EnumKeyboardKey.DOWN);
                }
            }
        }

        private void HandleKeyboardSelectAxis()
        {
            bool isNextPrefab = Input.IsKeyPressed((InputKey)Settings.InputNextPrefab);
            bool isPreviousPrefab = Input.IsKeyPressed((InputKey)Settings.InputPreviousPrefab);
            // If both keys are pressed in one tick, the next key takes priority.
            if (isNextPrefab | isPreviousPrefab)
            {
                List<KeyValuePair<EnumAxis, GameEntity>> axisEntities = GetCurrentAxisEntities(false);
                int index = axisEntities.FindIndex((kvp) => kvp.Key == CurrentAxis);
                if (index == GlobalHelper.IDX_NOT_FOUND)
                {
                    // With no current axis in the list, next picks the first entry and previous
                    // the last.
                    SetCurrentAxis(isNextPrefab ? axisEntities[0].Key : axisEntities[axisEntities.Count - 1].Key);
                    return;
                }
                if (isNextPrefab)
                {
                    // Wraps around: with three entries and index 2, next goes to index 0; with
                    // index 0, previous goes to index 2.
                    SetCurrentAxis(index == axisEntities.Count - 1 ? axisEntities[0].Key : axisEntities[index + 1].Key);
                }
                else
                {
                    SetCurrentAxis(index == 0 ? axisEntities[axisEntities.Count - 1].Key : axisEntities[index - 1].Key);
                }
            }
        }

        private List<KeyValuePair<EnumAxis, GameEntity>> GetCurrentAxisEntities(bool sorted)
        {
            // In keyboard mode the single-axis handles X, Y and Z are left out, so only plane and
            // rotation handles can be cycled or picked.
            List<KeyValuePair<EnumAxis, GameEntity>> axisEntities = DictAxis.ToList().
                FindAll((kvp) => MenuHandler.TransformMenu.IsMouseControl || (kvp.Key != EnumAxis.X && kvp.Key != EnumAxis.Y && kvp.Key != EnumAxis.Z));
            if (sorted)
            {
                // Orders by descending name length, so rotation handles such as R_X_Y (five
                // characters) are tried before planes like X_Y (three) and single axes (one);
                // order among names of equal length is not fixed.
                axisEntities.Sort((a, b) => b.Key.ToString().Length.CompareTo(a.Key.ToString().Length));
            }
            return axisEntities;
        }

        public void HandleSelectAxis(Vec3 position)
        {
            // Clears the current selection and its gold contour first, so a position that hits no
            // box leaves no axis selected.
            if (CurrentAxis != EnumAxis.NONE) SetCurrentAxis();
            foreach (var item in GetCurrentAxisEntities(true))
            {
                //Utils = distance between two nearly points with 'Z' difference => because RayCast is hiting second item between them
                var utils = KEYBOARD_MOVE_GAP;
                var currentMin = item.Value.GlobalBoxMin;
                var currentMax = item.Value.GlobalBoxMax;
                // Plane handles are tested against their exact box; single-axis and rotation
                // handles are widened by 0.1 on every side, so a box from x 1.0 to 1.2 accepts x
                // 0.9 to 1.3.
                if (item.Key != EnumAxis.X_Y && item.Key != EnumAxis.X_Z && item.Key != EnumAxis.Y_Z)
                {
                    currentMin -= new Vec3(utils, utils, utils);
                    currentMax += new Vec3(utils, utils, utils);
                }
                // The first box in sorted order that contains the point wins, and the method
                // returns at once.
                if (MBMath.IsBetweenInclusive(position.x, currentMin.x, currentMax.x) &&
                    MBMath.IsBetweenInclusive(position.y, currentMin.y, currentMax.y) &&
                    MBMath.IsBetweenInclusive(position.z, currentMin.z, currentMax.z))
                {
                    SetCurrentAxis(item.Key);
                    return;
                }
            }
        }

        public void OnUseKeyboardChange()
        {
            // Switching to keyboard mode preselects the X_Y plane; switching back to mouse mode
            // clears the axis.
            SetCurrentAxis(MenuHandler.TransformMenu.IsKeyboardControl ? EnumAxis.X_Y : EnumAxis.NONE);
            HandleVisibilityByControl();
        }

        private void HandleVisibilityByControl()
        {
            // The mouse marker and the X, Y and Z handles are only shown in mouse mode, matching
            // the handles GetCurrentAxisEntities offers.
            _entityMousePose?.SetVisibilityExcludeParents(MenuHandler.TransformMenu.IsMouseControl);
            foreach (var item in DictAxis)
            {
                switch (item.Key)
                {
                    case EnumAxis.X:
                    case EnumAxis.Y:
                    case EnumAxis.Z:
                        item.Value.SetVisibilityExcludeParents(MenuHandler.TransformMenu.IsMouseControl);
                        break;
                }
            }
        }

        private GameEntity GetGameEntityByPosition(Vec3 position)
        {
            if (_mainAgentController != null)
            {
                // Casts a ray from the camera through the mouse point and returns the closest hit
                // entity, or null when there is no controller.
                Vec2 mousePosition = _mainAgentController.Input.GetMousePositionRanged();
                _mainAgentController.MissionScreen.ScreenPointToWorldRay(mousePosition, out Vec3 rayBegin, out Vec3 rayEnd);
                float meshCollisionDistance = 0.001f;
                _mainAgentController.Mission.Scene.RayCastForClosestEntityOrTerrain(rayBegin, rayEnd, out meshCollisionDistance, out GameEntity entity, 0.3f, _excludeFlags);
                return entity;
            }
            return null;
        }

        private void SetCurrentAxis(EnumAxis enumAxis = EnumAxis.NONE)
        {
            // The first call runs against the old axis; since the new axis differs from it, the
            // old handle's contour is cleared. The second call runs after the field changes, so
            // the new handle gets the gold contour unless it is NONE.
            HandleCurrentContour(enumAxis);
            CurrentAxis = enumAxis;
            IsAxisSelect = CurrentAxis != EnumAxis.NONE;
            HandleCurrentContour(enumAxis);
            // The axis plan child, when present, is told about the same axis.
            _axisPlan?.SetCurrentAxis(CurrentAxis);
            if (IsAxisSelect)
            {
                TextHelper.DisplayMessage($"Axis Select: {CurrentAxis}", false);
            }
        }

        private void SetPhysics(bool enabled)
        {
            // Only the axis handle entities are changed here; the moved entity's physics go
            // through SetCurrentEntityPhysics.
            _isPhysicsEnable = enabled;
            foreach (var gameEntity in DictAxis.Values)
            {
                gameEntity.SetPhysicsState(enabled, false);
            }
        }

        private GameEntity GetGameEntity()
        {
            // The entity whose physics are toggled is taken from the GameEntityMoveable script on
            // CurrentEntity; without that script the result is null and the physics helpers do
            // nothing.
            return CurrentEntity == null || !CurrentEntity.HasScriptOfType<GameEntityMoveable>() ? null : CurrentEntity.GetFirstScriptOfType<GameEntityMoveable>().GetCurrentGameEntity();
        }

        private void SetCurrentEntityPhysics(bool enabled)
        {
            var entity = GetGameEntity();
            if (entity == null) return;
            entity.SetPhysicsState(enabled, true);
            // Physics off goes with half alpha on the entity's first-level children, so an entity
            // being edited shows faded; full alpha returns with physics.
            GlobalHelper.ForceAllFirstChildrenAlpha(entity, enabled ? 1f : 0.5f);
        }

        private bool GameEntityHasPhysics()
        {
            var entity = GetGameEntity();
            return entity != null && entity.GetPhysicsState();
        }

        private void HandleCurrentContour(EnumAxis enumAxis)
        {
            if (CurrentAxis != EnumAxis.NONE)
            {
                // Gold contour when the passed axis equals the stored one and is not NONE;
                // otherwise the contour color is cleared.
                bool enabled = enumAxis != EnumAxis.NONE && enumAxis == CurrentAxis;
                DictAxis.TryGetValue(CurrentAxis, out GameEntity entity);
                if (entity == null) return;
                entity.SetContourColor(enabled ? GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.GOLD, 1f).ToUnsignedInteger() : (uint?)null, true);
            }
        }

        public void SetPositionAndVisibility(GameEntity entity)
        {
            // A null entity hides the gizmo and returns physics to the last entity, though
            // CurrentEntity itself keeps its old value.
            IsVisible = entity != null;
            if (entity != null)
            {
                // Only a change to a different entity in keyboard mode resets the axis to X_Y;
                // placing again on the same entity keeps the current axis.
                if (CurrentEntity != entity && MenuHandler.TransformMenu.IsKeyboardControl)
                {
                    SetCurrentAxis(EnumAxis.X_Y);
                }
                SetGizmoPosition(entity);
                OnGameEntityChangePosition?.Invoke(entity);
            }
            else
            {
                SetCurrentEntityPhysics(true);
            }
            // Axis handle physics follow visibility, so hidden handles cannot be hit.
            SetPhysics(IsVisible);
            base.GameEntity.SetVisibilityExcludeParents(IsVisible);
        }

        public void ChangeGizmoPosition()
        {
            if (CurrentEntity == null) return;
            SetGizmoPosition(CurrentEntity);
        }

        private void SetGizmoPosition(GameEntity entity)
        {
            // Runs first so the previous entity gets its physics back before the new one is faded.
            SetCurrentEntity(entity);
            var entityFrame = entity.GetGlobalFrame();
            var globalFrame = base.GameEntity.GetGlobalFrame();
            globalFrame.origin = entityFrame.origin;
            // Vertical placement per menu setting: TOP uses the box top; MIDDLE adds half of box
            // top minus position to the origin, so origin z 10 with box top 14 gives 12; any other
            // value keeps the origin z.
            float origin = MenuHandler.TransformMenu.GizmoPosition switch
            {
                TransformMenu.EnumGizmoPosition.TOP => entity.GlobalBoxMax.z,
                TransformMenu.EnumGizmoPosition.MIDDLE => entityFrame.origin.z + ((entity.GlobalBoxMax.z - entity.GlobalPosition.z) / 2),
                _ => entityFrame.origin.z,
            };
            globalFrame.origin.z = origin;
            base.GameEntity.SetGlobalFrame(ref globalFrame);
        }

        private void SetCurrentEntity(GameEntity entity)
        {
            // Physics are turned off for the entity even when it is already current, but only a
            // different previous entity gets its physics back.
            if (CurrentEntity != null && CurrentEntity != entity)
            {
                SetCurrentEntityPhysics(true);
            }
            CurrentEntity = entity;
            SetCurrentEntityPhysics(false);
        }

        private float GetLerp(float from, float to, float amount = 0.1f)
        {
            // Moves the given fraction from one value to the other; with the 0.1 default, 0 to 1
            // gives 0.1.
            return MBMath.Lerp(from, to, amount);
        }

        public void UpdateAxisPlanAlpha()
        {
            _axisPlan?.UpdateAlpha();
        }

        private enum EnumKeyboardKey
        {
            LEFT,
            RIGHT,
            UP,
            DOWN,
        }

        private void MoveGameEntityByCurrentAxis(EnumKeyboardKey keyboardKey)
        {
            // Each call moves by KEYBOARD_MOVE_GAP lerped at 0.25, so 0.1 times 0.25 gives 0.025
            // units per key per tick; rotations step by 0.1 times 0.1, which is 0.01 per tick.
            if (CurrentEntity == null || CurrentAxis == EnumAxis.NONE || !IsMovingWithKeyboard) return;
            var entityFrame = CurrentEntity.Root.GetGlobalFrame();
            var gizmoFrame = base.GameEntity.GetGlobalFrame();
            switch (keyboardKey)
            {
                case EnumKeyboardKey.LEFT:
                case EnumKeyboardKey.RIGHT:
                    var horizontal = keyboardKey == EnumKeyboardKey.LEFT ? -KEYBOARD_MOVE_GAP : KEYBOARD_MOVE_GAP;
                    // Left and right move along x on the X_Y and X_Z planes and along y on Y_Z;
                    // R_X_Y and R_Y_Z turn about up and R_X_Z about forward.
                    if (CurrentAxis == EnumAxis.X_Y || CurrentAxis == EnumAxis.X_Z)
                    {
                        var newGizmoFrameOriginX = gizmoFrame.origin.x + horizontal;
                        gizmoFrame.origin.x = GetLerp(gizmoFrame.origin.x, newGizmoFrameOriginX, 0.25f);
                    }
                    else if (CurrentAxis == EnumAxis.Y_Z)
                    {
                        var newGizmoFrameOriginY = gizmoFrame.origin.y + horizontal;
                        gizmoFrame.origin.y = GetLerp(gizmoFrame.origin.y, newGizmoFrameOriginY, 0.25f);
                    }
                    else if (CurrentAxis == EnumAxis.R_X_Y || CurrentAxis == EnumAxis.R_Y_Z)
                    {
                        entityFrame.rotation.RotateAboutUp(GetLerp(0f, horizontal, KEYBOARD_MOVE_GAP));
                        // Rotations are written to the root right away; SetGizmoAndEntityPosition
                        // reads the root frame again, so it keeps them and only changes the
                        // position.
                        CurrentEntity.Root.SetGlobalFrame(ref entityFrame);
                    }
                    else if (CurrentAxis == EnumAxis.R_X_Z)
                    {
                        entityFrame.rotation.RotateAboutForward(GetLerp(0f, horizontal, KEYBOARD_MOVE_GAP));
                        CurrentEntity.Root.SetGlobalFrame(ref entityFrame);
                    }
                    break;
                case EnumKeyboardKey.UP:
                case EnumKeyboardKey.DOWN:
                    var vertical = keyboardKey == EnumKeyboardKey.DOWN ? -KEYBOARD_MOVE_GAP : KEYBOARD_MOVE_GAP;
                    // Up and down move z on the X_Z and Y_Z planes and y on X_Y, so on the ground
                    // plane up pushes forward along y; every rotation axis turns about side, with
                    // down giving a positive angle.
                    if (CurrentAxis == EnumAxis.X_Z || CurrentAxis == EnumAxis.Y_Z)
                    {
                        var newGizmoFrameOriginZ = gizmoFrame.origin.z + vertical;
                        gizmoFrame.origin.z = GetLerp(gizmoFrame.origin.z, newGizmoFrameOriginZ, 0.25f);
                    }
                    else if (CurrentAxis == EnumAxis.X_Y)
                    {
                        var newGizmoFrameOriginY = gizmoFrame.origin.y + vertical;
                        gizmoFrame.origin.y = GetLerp(gizmoFrame.origin.y, newGizmoFrameOriginY, 0.25f);
                    }
                    else if (CurrentAxis == EnumAxis.R_X_Y || CurrentAxis == EnumAxis.R_X_Z || CurrentAxis == EnumAxis.R_Y_Z)
                    {
                        entityFrame.rotation.RotateAboutSide(GetLerp(0f, -vertical, KEYBOARD_MOVE_GAP));
                        CurrentEntity.Root.SetGlobalFrame(ref entityFrame);
                    }
                    break;
            }
            // Reached for rotations too, where the gizmo frame is unchanged and the root is only
            // placed again at its current offset.
            SetGizmoAndEntityPosition(CurrentEntity, gizmoFrame);
        }

        public void HandleGameEntityPositionByCurrentAxis(GameEntity entity, float dt)
        {
            // Expected each tick during a mouse drag; does nothing unless the mission controller,
            // main agent and entity exist, a drag is active and an axis is selected.
            if (_mainAgentController == null || entity == null || _mainAgent == null || !IsDragging)
                return;
            if (CurrentAxis == EnumAxis.NONE) return;
            // Assigns the field directly rather than through SetCurrentEntity, so no other
            // entity's physics are restored here.
            CurrentEntity = entity;
            if (GameEntityHasPhysics())
            {
                SetCurrentEntityPhysics(false);
            }
            var selfPos = base.GameEntity.GlobalPosition;
            Vec3 mousePos = GetMouseOnGround();
            SetMousePos(mousePos);
            // Only the components of the selected axis move, each 10 percent of the way toward the
            // mouse ground point per call: with gizmo x 0 and mouse x 5, x becomes 0.5, then 0.95.
            Vec3 newPosition = new Vec3(selfPos.x, selfPos.y, selfPos.z);
            switch (CurrentAxis)
            {
                case EnumAxis.X: newPosition.x = GetLerp(selfPos.x, mousePos.x, KEYBOARD_MOVE_GAP); break;
                case EnumAxis.Y: newPosition.y = GetLerp(selfPos.y, mousePos.y, KEYBOARD_MOVE_GAP); break;
                case EnumAxis.Z: newPosition.z = GetLerp(selfPos.z, mousePos.z, KEYBOARD_MOVE_GAP); break;
                case EnumAxis.X_Y:
                    newPosition.x = GetLerp(selfPos.x, mousePos.x, KEYBOARD_MOVE_GAP);
                    newPosition.y = GetLerp(selfPos.y, mousePos.y, KEYBOARD_MOVE_GAP);
                    break;
                case EnumAxis.X_Z:
                    newPosition.x = GetLerp(selfPos.x, mousePos.x, KEYBOARD_MOVE_GAP);
                    newPosition.z = GetLerp(selfPos.z, mousePos.z, KEYBOARD_MOVE_GAP);
                    break;
                case EnumAxis.Y_Z:
                    newPosition.y = GetLerp(selfPos.y, mousePos.y, KEYBOARD_MOVE_GAP);
                    newPosition.z = GetLerp(selfPos.z, mousePos.z, KEYBOARD_MOVE_GAP);
                    break;
                case EnumAxis.R_X_Y:
                case EnumAxis.R_X_Z:
                case EnumAxis.R_Y_Z:
                    // Rotation handles turn the entity and return before any move, so the gizmo
                    // stays where it is.
                    SetEntityRotationByAxis(entity, CurrentAxis, selfPos, mousePos);
                    return;
            }
            SetGizmoAndEntityPosition(entity, new MatrixFrame(base.GameEntity.GetGlobalFrame().rotation, newPosition));
        }

        private Vec3 GetMouseOnGround()
        {
            // Falls back to the world origin when there is no controller or the projection leaves
            // the value unchanged.
            Vec3 position = Vec3.Zero;
            _mainAgentController?.MissionScreen.GetProjectedMousePositionOnGround(out position, out Vec3 spanReal, _excludeFlags, true);
            return position;
        }

        private Vec3 GetMousePos()
        {
            if (_mainAgentController != null)
            {
                Vec2 mousePosition = _mainAgentController.Input.GetMousePositionRanged();
                _mainAgentController.MissionScreen.ScreenPointToWorldRay(mousePosition, out Vec3 rayBegin, out Vec3 rayEnd);
                // Uses its own fixed body flag mask rather than _excludeFlags and only reports the
                // hit entity and ray ends as a message; the returned vector is zero.
                _mainAgentController.Mission.Scene.RayCastForClosestEntityOrTerrain(rayBegin, rayEnd,
                    out var distance, out var entity, 0.3f, (BodyFlags)67188481);
                if (entity != null)
                {
                    TextHelper.DisplayMessage($"entity= {entity.Name}; sourcePoint= {rayBegin}; targetPoint= {rayEnd};", false);
                }
            }
            return Vec3.Zero;
        }

        private void SetGizmoAndEntityPosition(GameEntity entity, MatrixFrame gizmoFrame)
        {
            var entityFrame = entity.Root.GetGlobalFrame();
            var position = gizmoFrame.origin;
            float diffZ;
            // For TOP and MIDDLE the root keeps its vertical offset from the gizmo: gizmo z 12
            // over root z 10 with a new gizmo z of 12.025 puts the root at 10.025. Any other
            // setting puts the root at the gizmo's z.
            switch (MenuHandler.TransformMenu.GizmoPosition)
            {
                case TransformMenu.EnumGizmoPosition.TOP:
                case TransformMenu.EnumGizmoPosition.MIDDLE:
                    // Taken before the gizmo frame is written below, so the offset is measured
                    // against the old gizmo height.
                    diffZ = base.GameEntity.GetGlobalFrame().origin.z - entityFrame.origin.z;
                    var newPositionZ = gizmoFrame.origin.z - diffZ;
                    position.z = newPositionZ;
                    break;
            }
            base.GameEntity.SetGlobalFrame(ref gizmoFrame);
            // The root keeps its rotation and takes only the new position.
            var newEntityFrame = new MatrixFrame(entityFrame.rotation, position);
            entity.Root.SetGlobalFrame(ref newEntityFrame);
        }

        private float GetDegreeByAxis(EnumAxis enumAxis, Vec3 selfPos, Vec3 mousePos)
        {
            // Atan2 gives the mouse direction in radians within the handle's plane; 57.295776
            // scales it to degrees, and the 45-degree offsets follow the existing notes. For R_X_Y
            // a vector of (1, 1) gives 45 plus 45, which is 90.
            var vecToMouse = mousePos - selfPos;
            switch (enumAxis)
            {
                case EnumAxis.R_X_Y: //Top View
                    return Mathf.Atan2(vecToMouse.y, vecToMouse.x) * 57.295776f + 45; //horizontal-middle
                case EnumAxis.R_X_Z: //Front View
                    return Mathf.Atan2(vecToMouse.z, vecToMouse.x) * 57.295776f - 45; //horizontal-middle
                case EnumAxis.R_Y_Z: //Side View
                    // The side view measures from mouse to gizmo, the opposite direction from the
                    // other two cases.
                    vecToMouse = selfPos - mousePos;
                    return Mathf.Atan2(vecToMouse.z, vecToMouse.y) * 57.295776f + 45; //horizontal-middle
            }
            return 0f;
        }

        private void SetEntityRotationByAxis(GameEntity entity, EnumAxis enumAxis, Vec3 selfPos, Vec3 mousePos)
        {
            var degree = GetDegreeByAxis(enumAxis, selfPos, mousePos);
            // Scaled to a small per-call step: 90 degrees gives 9 times 0.005, which is 0.045;
            // anything that rounds to zero at three decimals, under about one degree, is treated
            // as no turn. The step is applied again on every call, so the turn keeps building
            // while the drag holds the mouse off center.
            var lerp = GetLerp(0f, degree / 10, 0.005f);
            if (Math.Round(lerp, 3) == 0) lerp = 0f;
            var entityFrame = entity.Root.GetGlobalFrame();
            var entityRot = entityFrame.rotation.GetEulerAngles();
            Vec3 entityEuler = new Vec3(GlobalHelper.ConvertToDegree(entityRot.x), GlobalHelper.ConvertToDegree(entityRot.y), GlobalHelper.ConvertToDegree(entityRot.z));
            if (enumAxis == EnumAxis.R_X_Z)
            {
                //In front of Front View(Fixing rotation inverse of clock-wiese)
                if (MBMath.IsBetween(entityEuler.z, -90f, 90f)) lerp = -lerp;
            }
            // The step goes into one Euler component per handle: x for R_Y_Z, y for R_X_Z and z
            // for R_X_Y.
            entityFrame.rotation.ApplyEulerAngles(new Vec3(enumAxis == EnumAxis.R_Y_Z ? lerp : 0f, enumAxis == EnumAxis.R_X_Z ? lerp : 0f, enumAxis == EnumAxis.R_X_Y ? lerp : 0f));
            entity.Root.SetGlobalFrame(ref entityFrame);
        }

        private void SetMousePos(Vec3 position)
        {
            if (_entityMousePose != null)
            {
                var globalFrame = _entityMousePose.GetGlobalFrame();
                // Moves the marker to the point and keeps its rotation.
                var newFrame = new MatrixFrame(globalFrame.rotation, position);
                _entityMousePose.SetGlobalFrame(ref newFrame);
            }
        }

        public void SetScale(float scale)
        {
            var globalFrame = base.GameEntity.GetGlobalFrame();
            var currentScale = globalFrame.GetScale();
            var newScale = new Vec3(scale, scale, scale);
            // Writes the scale into the diagonal of the basis, with the forward y entry negated,
            // and skips the write when the scale already matches.
            if (currentScale != newScale)
            {
                globalFrame.rotation.s.x = scale;
                globalFrame.rotation.f.y = -scale;
                globalFrame.rotation.u.z = scale;
                base.GameEntity.SetGlobalFrame(ref globalFrame);
            }
        }
    }
}
