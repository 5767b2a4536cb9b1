/*
 * Holds the housing state of one settlement: the saved list of Property objects, the
 * PropertyHandler groups built from the exterior scene's dynamic locations, trader item rosters
 * and a cache of moveable scene entities keyed by UUID. Sync rebinds the settlement and scene, and
 * when asked to initialize it rebuilds the handlers, the cache and the rosters. Initialize builds
 * a handler for each dynamic location, dropping the ones that fail to initialize and flagging the
 * scene as changed, then prunes properties that are null or not initialized.
 * GetOrCreatePropertyLocation and GetOrCreatePropertyBox reuse a matching property or create one
 * and add it to Properties. The remaining methods filter Properties and PropertyHandlers by owner,
 * type or location id, and derive prices and the map icon from prosperity and property state.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Crafting;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using SandBox.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Engine;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models
{
    public class SettlementHousing
    {
        // Global
        public static int TownProsperityAverange;
        public static int VillageProsperityAverange;
        public static int CastleProsperityAverange;
        /// <summary>
        /// Replaced on every Sync, so it always refers to the scene passed in last.
        /// </summary>
        private ExteriorScene _exteriorScene;

        /// <summary>
        /// Recomputed on each access, so every read builds a new filtered list.
        /// </summary>
        public List<PropertyHandler> PlayerProperties => GetPlayerPropertyHandlers();

        public Settlement Settlement { get; private set; }

        public bool HasPropertiesForSale => Properties.Any(p => p.IsSalable);

        /// <summary>
        /// Properties is the only field here marked for the save system. Handlers, rosters and the
        /// moveables cache are rebuilt by Initialize rather than loaded.
        /// </summary>
        [SaveableField(1)] public List<Property> Properties = new List<Property>();
        public List<PropertyHandler> PropertyHandlers = new List<PropertyHandler>();
        public ItemRoster TraderFoodRoster { get; private set; } = new ItemRoster();
        public ItemRoster TraderFarmingRoster { get; private set; } = new ItemRoster();
        public ItemRoster TraderFurnitureRoster { get; private set; } = new ItemRoster();
        
        /// <summary>
        /// Keyed by the moveable's UUID. CanAddMoveable rejects empty and already present keys, so
        /// Add never hits a duplicate.
        /// </summary>
        public Dictionary<string, GameEntityMoveable> MoveablesCache = new Dictionary<string, GameEntityMoveable>();

        public SettlementHousing(Settlement settlement, ExteriorScene exteriorScene)
        {
            Settlement = settlement;
            _exteriorScene = exteriorScene;
        }

        public ExteriorScene GetExteriorScene()
        {
            return _exteriorScene;
        }

        /// <summary>
        /// Villages use the "village_center" location and towns and castles use "center". Callers
        /// pattern-match the result, so a missing location yields null and the work that depends on
        /// it is skipped.
        /// </summary>
        public Location GetLocationCenter()
        {
            return Settlement.LocationComplex.GetLocationWithId(Settlement.IsVillage ? "village_center" : "center");
        }

        /// <summary>
        /// Any culture id outside the six listed maps to Invalide.
        /// </summary>
        public GlobalHelper.EnumCulture GetEnumCulture()
        {
            return Settlement.Culture.StringId switch
            {
                "aserai" => GlobalHelper.EnumCulture.Aserai,
                "battania" => GlobalHelper.EnumCulture.Battania,
                "empire" => GlobalHelper.EnumCulture.Empire,
                "khuzait" => GlobalHelper.EnumCulture.Khuzait,
                "sturgia" => GlobalHelper.EnumCulture.Sturgia,
                "vlandia" => GlobalHelper.EnumCulture.Vlandia,
                _ => GlobalHelper.EnumCulture.Invalide,
            };
        }

        /// <summary>
        /// With initialize false, only the references change and the existing handlers, cache and
        /// rosters are kept.
        /// </summary>
        public void Sync(Settlement settlement, ExteriorScene exteriorScene, bool initialize)
        {
            Settlement = settlement;
            _exteriorScene = exteriorScene;
            if (initialize)
            {
                Initialize();
            }
        }
        
        /// <summary>
        /// Handlers and cache are replaced rather than cleared before rebuilding, so a repeated
        /// call never keeps entries from an earlier run.
        /// </summary>
        private void Initialize()
        {
            PropertyHandlers = new List<PropertyHandler>();
            MoveablesCache = new Dictionary<string, GameEntityMoveable>();
            InitTraderRosters();
            InitDynamicLocations();
            RemoveInvalidProperties();
        }

        private void InitTraderRosters()
        {
            TraderFoodRoster = ItemsHandler.GetItemRosterFood();
            TraderFarmingRoster = ItemsHandler.GetItemRosterFarming();
            // The furniture roster is drawn from items of the wood workbench type.
            TraderFurnitureRoster = ItemsHandler.GetItemRosterByWorkbenchType(Recipe.EnumWorkbenchType.WorkbenchWood);
        }

        /// <summary>
        /// If the settlement has no center location, no handler is built and PropertyHandlers stays
        /// empty.
        /// </summary>
        private void InitDynamicLocations()
        {
            if (GetLocationCenter() is Location center)
            {
                // Walks backwards so that RemoveAt does not shift entries that are still to be
                // visited. As a result, handlers end up in reverse order of the XML list.
                for (int i = _exteriorScene.DynamicLocations.Count - 1; i >= 0; i--)
                {
                    DynamicLocationXml dynamicLocationXml = _exteriorScene.DynamicLocations[i];
                    PropertyHandler propertyHandler = new PropertyHandler(this, center, dynamicLocationXml);
                    if (propertyHandler.IsInit)
                    {
                        PropertyHandlers.Add(propertyHandler);
                    }
                    else
                    {
                        // A location whose handler failed to initialize is dropped from the scene
                        // data, and IsUpdate records that the scene was modified.
                        _exteriorScene.DynamicLocations.RemoveAt(i);
                        _exteriorScene.IsUpdate = true;
                    }
                }
            }
        }

        private void RemoveInvalidProperties()
        {
            // Iterates backwards for the same reason as the dynamic-location loop. Null entries
            // and properties whose IsInit is false are dropped.
            for (int i = this.Properties.Count - 1; i >= 0; i--)
            {
                Property property = this.Properties[i];
                if (property == null || !property.IsInit)
                {
                    this.Properties.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Expects property.PropertyHandler to be set. When the removed property is the handler's
        /// main one, the whole handler leaves the settlement. The property always leaves the saved
        /// list.
        /// </summary>
        public void RemoveProperty(Property property)
        {
            property.PropertyHandler.RemoveProperty(property);
            if (property.PropertyHandler.MainProperty == property)
            {
                PropertyHandlers.Remove(property.PropertyHandler);
            }
            Properties.Remove(property);
        }

        public void RemovePropertyHandler(PropertyHandler propertyHandler)
        {
            // Remove returns whether the handler was present, and that choice selects which
            // message is shown.
            TextHelper.DisplayMessage(PropertyHandlers.Remove(propertyHandler) ? "PropertyHandler remove from settlement" : "Error: No PropertyHandler removed", false);
        }
        
        public void RandomizePropertyState()
        {
            foreach (var item in PropertyHandlers)
            {
                item.HandleRandomizePropertyState();
            }
        }

        /// <summary>
        /// Returns current prosperity minus the reference average, because both branches of the
        /// final line reduce to that. Villages use the prosperity of their bound settlement. Towns,
        /// castles and villages bound to a town compare against the town average, and other
        /// villages compare against the village average. Example: an average of 5000 and a current
        /// value of 6200 give impact -1200, which returns 1200. A current value of 4000 gives
        /// impact 1000, which returns -1000.
        /// </summary>
        public int GetProsperityImpactPrice()
        {
            int currentProsperity = (Settlement.IsVillage ? (int)Settlement.Village.Bound.Prosperity : (int)Settlement.Prosperity);
            // The || operators short-circuit, so Settlement.Village is only read for villages.
            int impactProsperity = Settlement.IsTown || Settlement.IsCastle || Settlement.Village.Bound.IsTown ? TownProsperityAverange - currentProsperity : VillageProsperityAverange - currentProsperity;
            return impactProsperity < 0 ? Math.Abs(impactProsperity) : -impactProsperity;
        }

        /// <summary>
        /// Every handler must have a MainProperty, since it is dereferenced without a null check.
        /// </summary>
        public List<PropertyHandler> GetPlayerPropertyHandlers()
        {
            return PropertyHandlers.FindAll(p => p.MainProperty.IsPlayerOwner);
        }

        /// <summary>
        /// Gathers the distinct occupant ids of player-owned houses, in order of first appearance.
        /// </summary>
        public List<string> GetAllOccupantsStringId()
        {
            List<string> stringIds = new List<string>();
            foreach (PropertyHouse house in GetAllPropertiesByType<PropertyHouse>().FindAll(p => p.IsPlayerOwner && p.OccupantsStringId.Count > 0))
            {
                foreach (string occupantStringId in house.OccupantsStringId)
                {
                    if (!stringIds.Contains(occupantStringId))
                    {
                        stringIds.Add(occupantStringId);
                    }
                }
            }
            return stringIds;
        }
        
        public List<T> GetAllPropertiesByType<T>()
        {
            // OfType filters by runtime type, so subclasses of T are included and null entries are
            // skipped.
            return Properties.OfType<T>().ToList();
        }

        public List<PropertyHandler> GetPropertyHandlersByOwner(Hero hero)
        {
            // Handlers with an empty owner id never match, even for a hero whose StringId is
            // empty.
            return PropertyHandlers.FindAll(p => !string.IsNullOrEmpty(p.MainProperty.OwnerStringId) && p.MainProperty.OwnerStringId == hero.StringId);
        }

        public Property GetPropertyByLocationId(string locationStringId)
        {
            // Returns only the first match. GetAllPropertyByLocationId returns every property that
            // shares the id.
            return Properties.Find(p => p.LocationStringId == locationStringId);
        }

        public PropertyHandler GetPropertyHandlerByLocationId(string locationId)
        {
            return PropertyHandlers.Find(p => p.MainProperty.LocationStringId == locationId);
        }

        public List<Property> GetAllPropertyByLocationId(string locationStringId)
        {
            return Properties.FindAll(p => p.LocationStringId == locationStringId);
        }

        // Check if the new owner is notable or the lord (important for calculating the price of the transaction)
        public Hero GetNewOwner(bool isSaleByLord)
        {
            return isSaleByLord ? Settlement.Owner : GetNotableInSettlement();
        }

        public List<Hero> GetNotableByPower()
        {
            return Settlement.Notables.OrderByDescending(notable => notable.Power).ToList();
        }

        /// <summary>
        /// Prefers the most powerful notable who owns no property here. When every notable already
        /// owns one, a random notable is chosen. At least one notable is expected, because the
        /// final line indexes the list directly.
        /// </summary>
        public Hero GetNotableInSettlement()
        {
            List<Hero> notables = GetNotableByPower();
            for (int i = 0; i < notables.Count; i++)
            {
                Property owner = Properties.Find(o => o.OwnerStringId == notables[i].StringId);
                if (owner == null)
                {
                    return notables[i];
                }
            }
            return notables[GlobalHelper.Instance.Random.Next(notables.Count)];
        }

        public List<Employee> GetAllEmployees()
        {
            // Only PropertyBox entries contribute employees. Other property types are skipped.
            List<Employee> employees = new List<Employee>();
            for (int i = 0; i < Properties.Count; i++)
            {
                if (Properties[i] is PropertyBox box)
                {
                    employees.AddRange(box.Employees);
                }
            }
            return employees;
        }

        /// <summary>
        /// Chooses the culture's civilian template by settlement type and gender: villager or
        /// village woman in villages, townsman or townswoman elsewhere.
        /// </summary>
        public CharacterObject GetCivilianCharacterObject(bool isFemale)
        {
            if (Settlement.IsVillage) return isFemale ? Settlement.Culture.VillageWoman : Settlement.Culture.Villager;
            else return isFemale ? Settlement.Culture.Townswoman : Settlement.Culture.Townsman;
        }

        public bool CanPlayerEnter(Location location)
        {
            // A location with no matching property is refused, and otherwise the property decides.
            Property property = GetPropertyByLocationId(location.StringId);
            if (property != null)
            {
                return property.CanPlayerEnter(location);
            }
            return false;
        }
        /// <summary>
        /// Returns the distinct location ids of all properties plus every settlement location whose
        /// id contains "tavern" or "house".
        /// </summary>
        public List<string> GetAllPropertyLocationId()
        {
            List<string> locationIds = new List<string>();
            foreach (Property property in Properties)
            {
                if (!locationIds.Contains(property.LocationStringId))
                {
                    locationIds.Add(property.LocationStringId);
                }
            }

            foreach (Location item in Settlement.LocationComplex.GetListOfLocations())
            {
                if (!locationIds.Contains(item.StringId) && (item.StringId.Contains("tavern") || item.StringId.Contains("house")))
                {
                    locationIds.Add(item.StringId);
                }
            }
            return locationIds;
        }
        /// <summary>
        /// Reuses the passage from the center to the XML's location id when one exists. Otherwise
        /// it creates the location and links it to the center as a passage.
        /// </summary>
        private Location GetLocationOfDynamicPassage(LocationXml locationXml, Location center)
        {
            Location location = center.GetPassageToLocation(locationXml.StringId);
            if (location == null)
            {
                // The player and AI entry conditions are given as strings built from
                // HousingBehavior's full type name plus a method name. The occupant limit and
                // scene names come from the XML's scene data.
                location = new Location(locationXml.StringId, TextObject.Empty, TextObject.Empty, locationXml.LocationScene.MaxOccupant, true, true, typeof(HousingBehavior).FullName + ".CanPlayerEnter", "CanAlways", typeof(HousingBehavior).FullName + ".CanAiEnter", typeof(HousingBehavior).FullName + ".CanAiEnter", locationXml.LocationScene.GetScenesName(), Settlement.LocationComplex);
                Settlement.LocationComplex.AddPassage(location, center);
            }
            else
            {
                // For an existing location, CanBeReserved is switched on through reflection when
                // it is false. If the property cannot be found, the location is left unchanged.
                PropertyInfo propertyInfo = typeof(Location).GetProperty("CanBeReserved");
                if (!location.CanBeReserved && propertyInfo != null)
                {
                    propertyInfo.SetValue(location, true);
                }
            }
            return location;
        }
        /// <summary>
        /// Matches an existing PropertyLocation by the XML's string id. The passage is resolved
        /// even when the property already exists, so the location is present either way. A new
        /// property is created through the type factory and added to Properties. Only when
        /// initialize is true is it initialized and given the XML data, so with false a new
        /// property is added without this setup.
        /// </summary>
        public PropertyLocation GetOrCreatePropertyLocation(LocationXml locationXml, Location center, PropertyHandler propertyHandler, bool initialize = true)
        {
            PropertyLocation propertyLocation = Properties.Find(delegate (Property p)
            {
                PropertyLocation candidate = p as PropertyLocation;
                return candidate != null && p.LocationStringId == locationXml.StringId;
            }) as PropertyLocation;
            bool addNewProperty = propertyLocation == null;
            Location locationOfDynamicPassage = GetLocationOfDynamicPassage(locationXml, center);
            if (propertyLocation == null)
            {
                propertyLocation = PropertyLocation.GetPropertyLocationByType(locationOfDynamicPassage, this, propertyHandler, locationXml);
            }
            if (addNewProperty)
            {
                Properties.Add(propertyLocation);
            }
            if (initialize)
            {
                propertyLocation.Initialize(locationOfDynamicPassage, this, propertyHandler);
                propertyLocation.SetLocationData(locationXml);
            }
            return propertyLocation;
        }

        public PropertyBox GetOrCreatePropertyBox(DynamicBoxXml entityBoxXml, Location location, PropertyHandler propertyHandler, bool initialise = true)
        {
            // Boxes are matched by the XML's UUID rather than by location id. Otherwise the flow
            // is the same as GetOrCreatePropertyLocation.
            PropertyBox propertyBox = Properties.Find(p => p is PropertyBox && p.UUID == entityBoxXml.UUID) as PropertyBox;
            bool addNewProperty = propertyBox == null;
            if (propertyBox == null)
            {
                propertyBox = PropertyBox.GetPropertyBoxByType(location, this, propertyHandler, entityBoxXml);
            }
            if (addNewProperty)
            {
                Properties.Add(propertyBox);
            }
            if (initialise)
            {
                propertyBox.Initialize(location, this, propertyHandler);
                propertyBox.SetDynamicGameEntityBoxXml(entityBoxXml);
            }
            return propertyBox;
        }

        /// <summary>
        /// Returns the existing handler for the location id if there is one. Otherwise it builds a
        /// new handler when XML is given and the center exists, but that handler is not added to
        /// PropertyHandlers here. It returns null in every other case.
        /// </summary>
        public PropertyHandler GetOrCreatePropertyHandler(string locationStringID, DynamicLocationXml dynamicLocationXml = null)
        {
            PropertyHandler propertyHandler = PropertyHandlers.Find(p => p.MainProperty.LocationStringId == locationStringID);
            if (propertyHandler != null) return propertyHandler;
            if (dynamicLocationXml != null)
            {
                if (GetLocationCenter() is Location location)
                {
                    return new PropertyHandler(this, location, dynamicLocationXml);
                }
            }
            return null;
        }

        private bool CanAddMoveable(GameEntityMoveable entityMoveable)
        {
            // With the mission debug setting on, any moveable qualifies. Otherwise the moveable
            // must belong to a player-owned property. In both cases it also needs a non-empty UUID
            // that is not already cached.
            bool result = Settings.DisplayMissionDebug || (entityMoveable.Property != null && entityMoveable.Property.IsPlayerOwner);
            return result && !string.IsNullOrEmpty(entityMoveable.UUID) && !MoveablesCache.ContainsKey(entityMoveable.UUID);
        }

        public void TryAddMoveable(GameEntity entity)
        {
            // Takes the first GameEntityMoveable script on the entity. A null entity or an entity
            // without such a script adds nothing.
            GameEntityMoveable movable = entity?.GetFirstScriptOfType<GameEntityMoveable>();
            if (movable != null && CanAddMoveable(movable))
            {
                MoveablesCache.Add(movable.UUID, movable);
            }
        }

        public void TryAddMoveable(DynamicGameEntity dynamicGameEntity)
        {
            if (dynamicGameEntity is GameEntityMoveable movable && CanAddMoveable(movable))
            {
                MoveablesCache.Add(movable.UUID, movable);
            }
        }

        public void TryRemoveMoveable(DynamicGameEntity dynamicGameEntity)
        {
            // A UUID that is not cached is ignored.
            if (MoveablesCache.ContainsKey(dynamicGameEntity.UUID))
            {
                MoveablesCache.Remove(dynamicGameEntity.UUID);
            }
        }

        /// <summary>
        /// Icons are chosen in priority order. A player property that is damaged or raided gives
        /// "house_damaged", any other player ownership gives "house_buy", any purchasable handler
        /// gives "house_vacant", and everything else gives "house_unavailable".
        /// </summary>
        public string GetMapIconName()
        {
            // If player owner
            if (PlayerProperties.Count > 0)
            {
                // If damage
                if (PlayerProperties.Any(p => p.MainProperty.IsDamaged || p.MainProperty.IsRaided))
                {
                    return "house_damaged";
                }
                else return "house_buy";
            }
            else if (PropertyHandlers.Any(p => p.MainProperty.CanBePurchased))
            {
                return "house_vacant";
            }
            else
            {
                return "house_unavailable";
            }
        }

        public void RandomizeDamageState(bool isRaided)
        { 
            // Each handler rolls independently against the damage chance. Raid is only applied
            // after damage, so a raided handler has always been damaged first.
            foreach (PropertyHandler handler in PropertyHandlers)
            {
                bool randomRuinShot = GlobalHelper.Instance.GetRandomBool(Settings.PropertyDamagePercentChance);
                if (randomRuinShot)
                {
                    handler.ApplyState(PropertyHandler.EnumApplyState.Damage);
                    if (isRaided)
                    {
                        handler.ApplyState(PropertyHandler.EnumApplyState.Raid);
                    }
                }
            }
        }
    }
}
