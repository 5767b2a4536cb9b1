/*
 * Wraps a scene entity as a placeable, savable object that carries a UUID, tags, a highlight
 * contour and the mission targets nested in its children, along with helpers that rewrite its
 * global frame. DynamicGameEntitySaveable records the prefab name, global frame and UUID, and
 * later re-creates the prefab in a scene and initializes the script from itself. Contour changes
 * are only flagged by SetContourFocus and applied to the engine in OnTick. Cooldown pairs a type
 * and a count as saveable fields.
 */
using LifeInCalradia_Housing.Extensions;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class DynamicGameEntity : UsableMissionObject
    {
        public const string INVALID_PREFAB_NAME = "spr_invalid_object_lic";
        /// <summary>
        /// When true, AddOrRemoveItemFromInventory leaves the player's roster untouched.
        /// </summary>
        public bool IsDebug = false;

        public const string MISSION_TARGET_TAG = "misssion_target_lic";
        public string UUID = string.Empty;

        public bool IsContourEnable = false;

        /// <summary>
        /// Dirty flag read by OnTick, so the engine contour call happens once per change and not
        /// every tick.
        /// </summary>
        public bool IsContourChanged = false;

        public string Prefab = string.Empty;
        public TextObject NameText = TextObject.Empty;

        public string Tags = string.Empty;
        /// <summary>
        /// Set in OnInit from MISSION_TARGET_TAG, and controls whether InitializeFromSaveable lets
        /// the property set up targets.
        /// </summary>
        public bool HasTargets = false;
        public SelectItem BuildPrefabItem = new SelectItem();

        /// <summary>
        /// Reused buffer: GetAllMissionTarget clears and refills this same instance, so a list a
        /// caller got earlier changes on the next call.
        /// </summary>
        public List<MissionTarget> MissionTargets = new List<MissionTarget>();

        public Property Property;

        public DynamicGameEntity() : base(false)
        {
        }

        /// <summary>
        /// Moves the entity to the saved frame and copies the property. The target setup is skipped
        /// when HasTargets is false or the property is null.
        /// </summary>
        public virtual void InitializeFromSaveable(DynamicGameEntitySaveable entitySaveable)
        {
            MatrixFrame frame = entitySaveable.Transform.GetMatrixFrame();
            base.GameEntity.SetGlobalFrame(ref frame);
            Property = entitySaveable.Property;
            if (HasTargets)
            {
                entitySaveable.Property?.OnTargetPrefabInitialize(this);
            }
        }

        public virtual void InitializeFromDynamicGameEntityXml(DynamicGameEntityXml entityXml)
        {
            // UUID and tags are added as entity tags before the frame is set.
            SetUUID(entityXml.UUID);
            SetTags(entityXml.Tag);
            MatrixFrame frame = entityXml.Transform.GetMatrixFrame();
            GameEntity.SetGlobalFrame(ref frame);
        }

        public virtual List<MissionTarget> GetAllMissionTarget()
        {
            MissionTargets.Clear();
            if(GameEntity != null)
            {
                // Walks the whole child tree; an entity with no scene object yields an empty list.
                GetAllMissionTargetChildren(GameEntity.GetChildren(), MissionTargets);
            }
            return MissionTargets;
        }

        /// <summary>
        /// Depth-first: a child's own MissionTarget is added before those of its descendants, and
        /// only the first such script on each child is taken.
        /// </summary>
        public void GetAllMissionTargetChildren(IEnumerable<GameEntity> children, List<MissionTarget> targets)
        {
            foreach(var child in children)
            {
                if (child.HasScriptOfType<MissionTarget>())
                {
                    targets.Add(child.GetFirstScriptOfType<MissionTarget>());
                }                    
                
                var childrenOfChild = child.GetChildren();
                if(childrenOfChild.Count() > 0)
                {
                    GetAllMissionTargetChildren(childrenOfChild, targets);
                }
            }
        }
        /// <summary>
        /// Works only on the list cached by the last GetAllMissionTarget call, so nothing updates
        /// if that was never called.
        /// </summary>
        public void UpdateMissionTargetPosition()
        {
            for (int i = 0; i < MissionTargets.Count; i++)
            {
                MissionTargets[i].UpdateTargetPoint();
            }
        }
        /// <summary>
        /// The base type is always valid; AddOrRemoveInvalidHelperPrefab uses the result to show or
        /// hide the invalid marker.
        /// </summary>
        public virtual bool IsValid()
        {
            return true;
        }
        public override string GetDescriptionText(GameEntity gameEntity = null) => string.Empty;

        public override ScriptComponentBehavior.TickRequirement GetTickRequirement()
        {
            if (!GameNetwork.IsClientOrReplay)
            {
                return ScriptComponentBehavior.TickRequirement.Tick;
            }
            return base.GetTickRequirement();
        }
        protected override void OnInit()
        {
            base.OnInit();
            HasTargets = base.GameEntity.Tags.Contains(MISSION_TARGET_TAG);
            LockUserFrames = false;
            LockUserPositions = false;
            base.SetScriptComponentToTick(ScriptComponentBehavior.TickRequirement.None);
        }

        protected override void OnTick(float dt)
        {
            base.OnTick(dt);
            if (IsContourChanged)
            {
                // Enabled gives the gold colour as a packed uint; null clears the contour.
                uint? color = IsContourEnable ? GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.GOLD).ToUnsignedInteger() : (uint?)null;
                base.GameEntity.SetContourColor(color, true);
                IsContourChanged = false;
            }
        }
        
        public virtual string GetName()
        {
            // Falls back to the prefab name while no display text has been set.
            return NameText == TextObject.Empty ? this.Prefab : NameText.ToString();
        }
        public void SetUUID(string uuid)
        {
            UUID = uuid;
            // The UUID is also stored as a tag on the scene entity; with no entity only the field
            // is set.
            GameEntity?.AddTag(UUID);
        }
        private void SetTags(Tag tag)
        {
            Tags = tag.Names;
            // Tag names are ';'-separated, e.g. "a;b" adds tags "a" and "b", while Tags keeps the
            // raw string.
            foreach (string tagName in tag.Names.Split(';'))
            {
                this.GameEntity.AddTag(tagName);
            }
        }

        public virtual BuildMenuVM.BuildMenuData GetBuildMenuData(BuildMenuVM.BuildMenuData buildMenuData)
        {
            return buildMenuData;
        }

        public virtual GameEntity GetCurrentGameEntity()
        {
            return base.GameEntity;
        }
        public GameEntity GetGameEntityForAction(string childGameEntity = "")
        {
            // An empty name returns the root entity; otherwise the child tree is searched by name.
            return childGameEntity != string.Empty ?
                GlobalHelper.GetSubChildByName(childGameEntity, GameEntity.GetChildren()) :
                GameEntity;
        }
        /// <summary>
        /// Rebuilds the frame from identity, reapplies the current Euler angles and then scales.
        /// The new scale replaces the old one instead of multiplying it: old scale 2 and new scale
        /// 1.5 give 1.5, not 3.
        /// </summary>
        public static MatrixFrame SetScale(GameEntity gameEntity, Vec3 scale)
        {
            MatrixFrame transform = gameEntity.GetGlobalFrame();
            MatrixFrame newFrame = new MatrixFrame(Mat3.Identity, transform.origin);
            newFrame.rotation.ApplyEulerAngles(transform.rotation.GetEulerAngles());
            newFrame.Scale(scale.RoundVec3());
            gameEntity.SetGlobalFrame(ref newFrame);
            return newFrame;
        }
        /// <summary>
        /// Replaces only the origin with the rounded position; rotation and scale stay as they
        /// were.
        /// </summary>
        public static MatrixFrame SetPosition(GameEntity gameEntity, Vec3 position)
        {
            MatrixFrame transform = gameEntity.GetGlobalFrame();
            transform.origin = position.RoundVec3();
            gameEntity.SetGlobalFrame(ref transform);
            return transform;
        }
        public static MatrixFrame SetRotation(GameEntity gameEntity, Vec3 rotation, bool isDegree)
        {
            MatrixFrame transform = gameEntity.GetGlobalFrame();
            // The scale is read before the frame is rebuilt from identity, so it survives the
            // rotation change.
            Vec3 scale = transform.GetScale();
            MatrixFrame newFrame = new MatrixFrame(Mat3.Identity, transform.origin);
           
            if (isDegree)
            {
                // With isDegree, 90 degrees becomes about 1.5708 radians before rounding and
                // applying.
                rotation = new Vec3(rotation.x.ConvertToRadians(), rotation.y.ConvertToRadians(), rotation.z.ConvertToRadians());
            }

            newFrame.rotation.ApplyEulerAngles(rotation.RoundVec3());
            newFrame.Scale(scale);
            gameEntity.SetGlobalFrame(ref newFrame);
            return newFrame;
        }
        public void SetContourFocus(bool enable)
        {
            IsContourEnable = enable;
            IsContourChanged = true;
            // GameEntityScene toggles its own contour at once, on top of the flag that OnTick
            // reads.
            if(this is GameEntityScene scene)
            {
                scene.ToggleContour();
            }
        }
        /// <summary>
        /// Adds the invalid marker as a child only when the object is invalid and has no marker,
        /// and removes it only when the object is valid and has one. Repeated calls therefore never
        /// stack markers.
        /// </summary>
        public void AddOrRemoveInvalidHelperPrefab(Scene scene)
        {
            var invalidObject = GlobalHelper.GetSubChildByName(INVALID_PREFAB_NAME, base.GameEntity.GetChildren());
            if (this.IsValid() && invalidObject != null)
            {
                scene.RemoveEntity(invalidObject, 0);
            }
            else if (!this.IsValid() && invalidObject == null)
            {
                MatrixFrame invalidPrefabFrame = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.25f, 0.5f));
                base.GameEntity.AddChild(GameEntity.Instantiate(scene, INVALID_PREFAB_NAME, invalidPrefabFrame), false);
            }
        }
        public void AddOrRemoveItemFromInventory(int addToCount)
        {
            if(!this.IsDebug && BuildPrefabItem != null)
            {
                // The count goes straight to the roster helper, skipped in debug mode or without a
                // build item.
                GlobalHelper.PlayerRosterAddToCounts(this.BuildPrefabItem.ItemObject, addToCount, true);
            }            
        }

        /// <summary>
        /// The copy gets a fresh GUID so the two never share an identity. The property reference
        /// and global frame are shared, and only the UUID field is set, with no tag added here.
        /// </summary>
        public virtual void Duplicate<T>(T entity) where T : DynamicGameEntity
        {
            entity.UUID = GlobalHelper.GetNewGuid();
            entity.Property = this.Property;
            MatrixFrame frame = this.GameEntity.GetGlobalFrame();
            entity.GameEntity.SetGlobalFrame(ref frame);
        }

        public virtual void OnRemove()
        {
        }

        public virtual DynamicGameEntitySaveable GetDynamicGameEntitySaveable()
        {
            return new DynamicGameEntitySaveable(this);
        }
    }

    /// <summary>
    /// Only Prefab and Transform carry SaveableField ids; UUID and Property do not.
    /// </summary>
    public class DynamicGameEntitySaveable
    {
        [SaveableField(1)]
        public string Prefab = string.Empty;

        [SaveableField(2)]
        public Transform Transform = new Transform();

        public string UUID = string.Empty;

        public Property Property;

        public virtual bool CanBeInstantiate { get; } = true;

        public DynamicGameEntitySaveable()
        {
        }

        public DynamicGameEntitySaveable(DynamicGameEntity dynamicGameEntity)
        {
            this.Prefab = dynamicGameEntity.Prefab;
            this.Transform = new Transform(dynamicGameEntity.GameEntity.GetGlobalFrame(), true);
            this.UUID = dynamicGameEntity.UUID;
        }

        /// <summary>
        /// Returns null when the prefab name is empty, the engine creates nothing, or the entity
        /// has no DynamicGameEntity script. Property is assigned before initialization so
        /// InitializeFromSaveable can copy it.
        /// </summary>
        public virtual GameEntity Instantiate(Scene scene, Property property)
        {
            if (!string.IsNullOrEmpty(this.Prefab))
            {
                GameEntity gameEntity = GameEntity.Instantiate(scene, this.Prefab, this.Transform.GetMatrixFrame());
                if (gameEntity != null)
                {
                    Property = property;
                    if (gameEntity.GetFirstScriptOfType<DynamicGameEntity>() is DynamicGameEntity entity)
                    {                        
                        var item = Handlers.ItemsHandler.GetBuildPrefabItemByPrefabName(this.Prefab, false);
                        // A moveable with a matching build item is initialized from that item;
                        // every other entity is initialized from this record.
                        if (entity is GameEntityMoveable gameEntityMoveable && item != null)
                        {
                            gameEntityMoveable.InitializeFromBuildPrefabItem(item, this, false);
                        }
                        else
                        {
                            entity.InitializeFromSaveable(this);
                        }
                        // A missing UUID gets a new GUID, which is kept on this record so later
                        // saves reuse it.
                        UUID = UUID == string.Empty ? GlobalHelper.GetNewGuid() : UUID;
                        entity.SetUUID(UUID);
                        return gameEntity;
                    }
                }
            }
            return null;
        }

        public virtual void OnRemove()
        {
        }
    }
    public class Cooldown
    {
        [SaveableField(1)]
        public int Type = 0;
        [SaveableField(2)]
        public int Count = 0;

        public Cooldown()
        {

        }
        public Cooldown(int type, int count)
        {
            Type = type;
            Count = count;
        }
    }
}
