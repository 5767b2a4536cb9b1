/*
 * A Property backed by a box-shaped scene volume, whose kind (field, house, tavern, animal
 * husbandry, forest and others) is stored as an int BoxType taken from XML data or from the live
 * GameEntityBox. GetPropertyBoxByType chooses the subclass from the XML box type. During a
 * mission, Sync attaches the live entity box and copies its type, link, size and lord-sale flag;
 * OnEndMission drops that reference again. While a box is attached, changes to owner, name or
 * state are pushed back to it. The class also adds placement checks, bookkeeping for removed scene
 * entities, and daily plant cooldowns for fields.
 */
using System.Collections.Generic;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models.Properties
{
    public class PropertyBox : Property
    {
        /// <summary>
        /// Set only in Sync and cleared in OnEndMission, so it is null outside a mission; each use
        /// here either follows its assignment or is null-checked.
        /// </summary>
        public GameEntityBox EntityBox { get; private set; }

        /// <summary>
        /// Only BoxType carries a save attribute here; HousingLinked and Size are refilled from XML
        /// or from Sync.
        /// </summary>
        [SaveableField(1)] public int BoxType;

        /// <summary>
        /// Location string id of another property; CheckOwner resolves it through
        /// SettlementHousing, and a non-empty value disables OwnerAccepted.
        /// </summary>
        public string HousingLinked = string.Empty;

        public string Size = string.Empty;

        public override bool OwnerAccepted => string.IsNullOrEmpty(HousingLinked);

        public bool IsHouseAreaOrTavernArea => BoxType == (int) GameEntityBox.EnumBoxType.House ||
                                               BoxType == (int) GameEntityBox.EnumBoxType.Tavern;

        public bool IsAreaRelated => BoxType == (int) GameEntityBox.EnumBoxType.Field ||
                                     BoxType == (int) GameEntityBox.EnumBoxType.AnimalHusbandry;

        public bool HasEmployees => Employees.Count > 0;

        public PropertyBox(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler,
            DynamicBoxXml entityBoxXml) : base(location, settlementHousing, propertyHandler)
        {
            UUID = entityBoxXml.UUID;
            BoxType = entityBoxXml.BoxType;
            HousingLinked = entityBoxXml.HousingLinked;
        }


        public static PropertyBox GetPropertyBoxByType(Location location, SettlementHousing settlementHousing,
            PropertyHandler propertyHandler,
            DynamicBoxXml entityBoxXml)
        {
            // Animal husbandry and forest boxes get their own subclasses; every other type,
            // including field, house and tavern, becomes a plain PropertyBox.
            return entityBoxXml.BoxType switch
            {
                (int) GameEntityBox.EnumBoxType.AnimalHusbandry => new PropertyBoxAnimalHusbandry(location, settlementHousing,
                    propertyHandler, entityBoxXml),
                (int) GameEntityBox.EnumBoxType.Forest => new PropertyForest(location, settlementHousing, propertyHandler,
                    entityBoxXml),
                _ => new PropertyBox(location, settlementHousing, propertyHandler, entityBoxXml)
            };
        }

        public override void OwnerChange(Hero owner, bool forceToWaitForOwner = false)
        {
            // The base update runs first so the entity box reads the new owner when it is
            // refreshed.
            base.OwnerChange(owner, forceToWaitForOwner);
            EntityBox?.UpdatePropertyBox(this);
            // Passes true whenever the new owner is anyone other than the player's hero.
            EntityBox?.SetAllDeleteGameEntitiesSceneVisibility(owner != Hero.MainHero);
            EntityBox?.UpdateAllGameEntityScene();
            EntityBox?.RemoveAllAgentUnauthorized();
        }

        public void Sync(GameEntityBox entityBox, bool syncOwner = false)
        {
            EntityBox = entityBox;
            BoxType = (int) EntityBox.BoxType;
            HousingLinked = EntityBox.HousingLinked;
            // With syncOwner, data from the linked property is copied through SyncProperty when
            // the link resolves; an unresolved link changes nothing.
            if (syncOwner)
                CheckOwner();
            var scale = entityBox.GetScale();
            // Size keeps its previous text when the scale is invalid; a scale of (4, 6, 1) gives
            // "4 x 6".
            if (scale != Vec3.Invalid)
                Size = $"{scale.X} x {scale.Y}";
            SetIsLordProperty(EntityBox.IsSaleByLord);
            EntityBox.UpdatePropertyBox(this);
        }

        /// <summary>
        /// Fills the same fields as Sync from XML data, but reads the scale from the XML transform
        /// with no validity check.
        /// </summary>
        public virtual void SetDynamicGameEntityBoxXml(DynamicBoxXml entityBoxXml)
        {
            HousingLinked = entityBoxXml.HousingLinked;
            BoxType = entityBoxXml.BoxType;
            var scale = entityBoxXml.BoxTransform.GetScale();
            Size = $"{scale.X} x {scale.Y}";
            SetIsLordProperty(entityBoxXml.IsSaleByLord);
        }

        private void CheckOwner()
        {
            if (!string.IsNullOrEmpty(HousingLinked))
            {
                var property = SettlementHousing.GetPropertyByLocationId(HousingLinked);
                if (property != null)
                    SyncProperty(property);
            }
        }

        public override void UpdateName(string newName)
        {
            base.UpdateName(newName);
            EntityBox?.UpdatePropertyBox(this);
        }

        public override TextObject GetTypeName()
        {
            return BoxType switch
            {
                (int) GameEntityBox.EnumBoxType.Field => TextHelper.FieldText,
                (int) GameEntityBox.EnumBoxType.House => TextHelper.HouseText,
                (int) GameEntityBox.EnumBoxType.Tavern => TextHelper.TavernText,
                (int) GameEntityBox.EnumBoxType.AnimalHusbandry => TextHelper.AnimalHusbandryText,
                (int) GameEntityBox.EnumBoxType.Forest => TextHelper.Forest,
                _ => TextObject.Empty
            };
        }

        public override string GetIconSpriteName(bool useState)
        {
            // Only when useState is true and the damaged icon name is non-empty does it replace
            // the type icon.
            if (useState && GetDamagedIconSpriteName() != string.Empty)
            {
                return GetDamagedIconSpriteName();
            }

            // House, forest and unknown types fall back to the base icon.
            return BoxType switch
            {
                (int) GameEntityBox.EnumBoxType.Field => "SPGeneral\\TownManagement\\VillageIcons\\grain",
                (int) GameEntityBox.EnumBoxType.Tavern => "General\\Mission\\tavern",
                (int) GameEntityBox.EnumBoxType.AnimalHusbandry => "General\\Icons\\Production\\horse",
                _ => base.GetIconSpriteName(useState),
            };
        }

        public override Vec3 GetPositionForEscort()
        {
            return EntityBox == null ? Vec3.Invalid : EntityBox.GetBannerPosition();
        }

        public override void OnStateChange()
        {
            base.OnStateChange();
            EntityBox?.UpdatePropertyBox(this);
        }

        public override int GetBasePrice()
        {
            // A field adds Settings.FieldPrice to the base price, and animal husbandry adds its
            // own setting; every other type adds 0.
            var price = BoxType switch
            {
                (int) GameEntityBox.EnumBoxType.Field => Settings.FieldPrice,
                (int) GameEntityBox.EnumBoxType.AnimalHusbandry => Settings.AnimalHusbandryPrice,
                _ => 0,
            };
            return base.GetBasePrice() + price;
        }

        #region Extra Game Entity

        public override bool CanPlaceGameEntity(Vec3 position, DynamicGameEntity dynamicGameEntity)
        {
            // Needs both the base rules and a position inside the box, so it is false whenever no
            // entity box is attached.
            return base.CanPlaceGameEntity(position, dynamicGameEntity) && CanPlaceGameEntityAtPosition(position);
        }

        public bool CanPlaceGameEntityAtPosition(Vec3 position)
        {
            return EntityBox != null && EntityBox.CanPlaceGameEntityInBox(position);
        }

        public List<Employee> GetEmployees(Employee.EnumRole role = Employee.EnumRole.None)
        {
            // Employee.EnumRole.None acts as a wildcard that returns all employees.
            return Employees.FindAll(e => role == Employee.EnumRole.None || e.Role == role);
        }

        #endregion

        public void SetUnauthorizedAgents(IReadOnlyList<Agent> agents)
        {
            // Agents are forwarded only for animal husbandry boxes the player does not own.
            if (IsAnimalHusbandry && !IsPlayerOwner)
                EntityBox?.SetUnauthorizedAgents(agents);
        }

        public override bool RemoveGameEntitySaveable(DynamicGameEntity dynamicGameEntity)
        {
            // For scene entities that belong to the attached box, this call toggles: if no
            // saveable exists, it adds one flagged RemoveFromScene; if one already exists, it
            // deletes it and restores the entity. The saved list therefore holds only the removed
            // scene entities. Any other entity goes to the base implementation.
            if (dynamicGameEntity is GameEntityScene gameEntityScene && EntityBox != null &&
                EntityBox.SceneMoveableEntities.Count > 0)
            {
                var indexGameEntity =
                    EntityBox.SceneMoveableEntities.FindIndex(s => s.UUID == gameEntityScene.UUID);
                if (indexGameEntity != -1)
                {
                    var indexInSaveables =
                        GameEntitySaveables.FindIndex(g => g.UUID == dynamicGameEntity.UUID);
                    if (indexInSaveables == -1)
                    {
                        var entitySceneSaveable =
                            (GameEntitySceneSaveable) gameEntityScene.GetDynamicGameEntitySaveable();
                        entitySceneSaveable.RemoveFromScene = true;
                        gameEntityScene.SetRemoveFromScene(true);
                        GameEntitySaveables.Add(entitySceneSaveable);
                    }
                    else
                    {
                        gameEntityScene.SetRemoveFromScene(false);
                        GameEntitySaveables.RemoveAt(indexInSaveables);
                    }

                    // Writes the updated instance back into the box's list at the index that was
                    // found.
                    EntityBox.SceneMoveableEntities[indexGameEntity] = gameEntityScene;
                    return true;
                }
            }

            return base.RemoveGameEntitySaveable(dynamicGameEntity);
        }

        public override void OnEndMission()
        {
            base.OnEndMission();
            if (IsField)
            {
                // Iterating from the end keeps RemoveAt from shifting items that have not been
                // checked yet.
                for (var index = GameEntitySaveables.Count - 1; index >= 0; index--)
                {
                    if (!(GameEntitySaveables[index] is GameEntityPlantSaveable plantSaveable)) continue;
                    // At mission end, field plant saveables without a seed id are discarded.
                    if (string.IsNullOrEmpty(plantSaveable.SeedStringId))
                        GameEntitySaveables.RemoveAt(index);
                }
            }
            EntityBox = null;
        }

        public override bool HasApplyDailyCooldown()
        {
            // The result is always the base value; plant cooldowns run as an extra step only for
            // fields that are not damaged or under renovation, and only when the base returns
            // false.
            var repairStateChange = base.HasApplyDailyCooldown();
            if (!repairStateChange && !IsDamagedOrRenovation && IsField)
            {
                var settlementName = GetSettlementName();
                foreach (var plantSaveable in GetEntitySaveable<GameEntityPlantSaveable>())
                {
                    plantSaveable.ApplyDailyCooldown(settlementName);
                }
            }

            return repairStateChange;
        }


    }
}
