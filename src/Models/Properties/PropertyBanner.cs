/*
 * Keeps a named child entity of a property's scene object in step with a Property: its visibility,
 * tint, attached info script and mission name marker. The constructor finds the child among the
 * given entities and copies its current scene visibility into IsVisible. UpdateState stores the
 * property and returns early unless the entity is visible including its parents. Otherwise it
 * tints the entity by state, initializes any PropertyBannerInfo script with the main property and
 * the nearby volume box, toggles the second child for damage or raid, and replaces the name
 * marker. Each method does nothing or returns a neutral value when the child was not found.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using System;
using System.Collections.Generic;
using SandBox.GauntletUI.Missions;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.Properties
{
    public class PropertyBanner
    {
        /// <summary>
        /// Child name searched for among the entities passed to the constructor.
        /// </summary>
        public const string BANNER_NAME = "gonfalon_banner";

        private readonly GameEntity _gameEntity;

        private Property _property;

        /// <summary>
        /// Holds the last value given to SetBannerEnable; while it is false, GetTransform returns
        /// an empty Transform even if the entity exists.
        /// </summary>
        public bool IsVisible;

        public PropertyBanner(IEnumerable<GameEntity> children)
        {
            // Null when no child has this name, which is why every later use of the entity is
            // null-guarded.
            _gameEntity = GlobalHelper.GetFirstChildByName(BANNER_NAME, children);
            InitVisibility();
        }

        public void InitVisibility()
        {
            // Reads the entity's own flag, ignoring parents, and feeds it back through
            // SetBannerEnable so IsVisible starts out matching the scene.
            var enable = _gameEntity != null && _gameEntity.GetVisibilityExcludeParents();
            SetBannerEnable(enable);
        }

        public Transform GetTransform()
        {
            return _gameEntity != null && IsVisible ? Transform.GetTransformByGameEntity(_gameEntity) : new Transform();
        }

        public void SetGlobalFrame(MatrixFrame frame)
        {
            _gameEntity?.SetGlobalFrame(ref frame);
        }

        public Vec3 GetPosition()
        {
            // Vec3.Invalid acts as the "no banner" result for callers.
            return _gameEntity == null ? Vec3.Invalid : _gameEntity.GlobalPosition;
        }

        public void SetBannerEnable(bool enable)
        {
            IsVisible = enable;
            _gameEntity?.SetVisibilityExcludeParents(enable);
        }

        public void UpdateState(Property property)
        {
            _property = property;
            // The property is stored before this check, so a later call still has it even when
            // this one skipped all scene work.
            if (_gameEntity == null || !_gameEntity.IsVisibleIncludeParents()) return;

            var color = _property.GetColorByState(false);
            _gameEntity.SetFactorColor(color.ToUnsignedInteger());
            var propertyBannerInfo = _gameEntity.GetFirstScriptOfType<PropertyBannerInfo>();
            propertyBannerInfo?.Initialize(_property.PropertyHandler.MainProperty, GetGameEntityBox());
            // The second child is shown only while the property is damaged or raided; GetChild may
            // yield null, hence the conditional call.
            var childEntity = _gameEntity.GetChild(1);
            childEntity?.SetVisibilityExcludeParents(_property.IsDamaged || _property.IsRaided);
            UpdateMissionIcon();
        }

        /// <summary>
        /// Looks for "volume_box_lic" as the root itself or as a direct child of the root, and
        /// returns its GameEntityBox script, or null if either is absent.
        /// </summary>
        private GameEntityBox GetGameEntityBox()
        {
            if (_gameEntity != null && _gameEntity.Root != null)
            {
                var volumeBox = _gameEntity.Root.Name == "volume_box_lic"
                    ? _gameEntity.Root
                    : GlobalHelper.GetFirstChildByName("volume_box_lic", _gameEntity.Root.GetChildren());
                if (volumeBox != null && volumeBox.HasScriptOfType<GameEntityBox>())
                {
                    return volumeBox.GetFirstScriptOfType<GameEntityBox>();
                }
            }

            return null;
        }

        private void UpdateMissionIcon()
        {
            var housingLinked = (_property as PropertyBox)?.HousingLinked ?? string.Empty;
            // Because && binds tighter than ||, the marker shows in two cases: an unlinked
            // property whose location id does not contain "tavern", or a linked box whose link
            // contains "lic". For example, an unlinked property at "house_1" shows, and one at
            // "tavern_a" does not.
            var showMarker = string.IsNullOrEmpty(housingLinked) && _property != null &&
                                  !_property.LocationStringId.Contains("tavern") ||
                                  !string.IsNullOrEmpty(housingLinked) && housingLinked.Contains("lic");
            if (Mission.Current != null && _property != null && showMarker)
            {
                var missionNameMarkerVm = Mission.Current.GetMissionBehavior<MissionGauntletNameMarkerView>();
                var iconName = GetIconMarker(_property);
                if (missionNameMarkerVm != null && _gameEntity != null && !string.IsNullOrEmpty(iconName))
                {
                    // The marker is removed by the entity's guid before it is added, so repeated
                    // UpdateState calls replace it at the current position rather than stacking
                    // copies.
                    var id = _gameEntity.GetGuid();
                    missionNameMarkerVm.RemoveGenericMarker(id);
                    missionNameMarkerVm.AddGenericMarker(id, _gameEntity.GlobalPosition, GetPropertyName(_property),
                        iconName);
                }
            }
        }

        private string GetPropertyName(Property property)
        {
            // For the owner, the label puts the property type on a second line, e.g.
            // "Mill\n(Field)".
            return property.IsPlayerOwner ? $"{property.Name}\n({property.GetTypeName()})" : property.Name;
        }

        private string GetIconMarker(Property property)
        {
            // Damage or raid overrides every type-specific icon.
            if (property.IsRaided || property.IsDamaged)
            {
                return "house_damaged";
            }

            // Boxes, including the subtypes built by PropertyBox.GetPropertyBoxByType, match here
            // and map through their stored int BoxType.
            if (property is PropertyBox propertyBox)
            {
                return GetIconByType(property, (GameEntityBox.EnumBoxType) propertyBox.BoxType);
            }

            if (property is PropertyHouse)
            {
                return GetIconByType(property, GameEntityBox.EnumBoxType.House);
            }

            if (property is PropertyTavern)
            {
                return GetIconByType(property, GameEntityBox.EnumBoxType.Tavern);
            }

            if (property is PropertyBoxAnimalHusbandry)
            {
                return GetIconByType(property, GameEntityBox.EnumBoxType.AnimalHusbandry);
            }

            if (property is PropertyMine)
            {
                return GetIconByType(property, GameEntityBox.EnumBoxType.Mine);
            }

            // An empty name makes UpdateMissionIcon skip adding a marker.
            return string.Empty;
        }

        private string GetIconByType(Property property, GameEntityBox.EnumBoxType enumBox)
        {
            switch (enumBox)
            {
                case GameEntityBox.EnumBoxType.Field:
                    return "wheal";
                case GameEntityBox.EnumBoxType.House:
                case GameEntityBox.EnumBoxType.Tavern:
                    // Houses and taverns pick from three icons: owned by the player, otherwise
                    // purchasable, otherwise unavailable.
                    return property.IsPlayerOwner ? "house_buy" :
                        property.CanBePurchased ? "house_vacant" : "house_unavailable";
                case GameEntityBox.EnumBoxType.AnimalHusbandry:
                    return "horse_lic";
                case GameEntityBox.EnumBoxType.Mine:
                    return "mine_lic";
                case GameEntityBox.EnumBoxType.Forest:
                    return "forest_lic";
                default:
                    // Unmapped types give an empty string, so they get no marker.
                    return "";
            }
        }
    }
}
