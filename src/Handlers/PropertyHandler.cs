/*
 * Treats all the Property objects built from one DynamicLocationXml of a settlement as a single
 * unit for pricing, ownership, state changes and dialog checks. The constructor gets the
 * properties from SettlementHousing, picks the main property and syncs the others to it. Most
 * decisions read only MainProperty: its owner, type, level and damage. When a mission starts,
 * OnMissionInit places or reuses the scene entities (location entity, volume boxes, passages) and
 * links them back to this handler and its properties. Dialog code calls
 * GetChangeStateTextExplanation to find out whether an option is blocked, then HandleChangeState
 * to apply the option and move the gold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Dialogs;
using LifeInCalradia_Housing.Extensions;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Handlers
{
    public class PropertyHandler
    {
        /// <summary>
        /// Actions that ApplyState forwards to every property in turn. DailyTick and WeeklyTick go
        /// to the properties' cooldown methods rather than to a state change.
        /// </summary>
        public enum EnumApplyState : int
        {
            RemoveTemporaryAccess,
            Repair,
            Damage,
            Raid,
            TemporaryAccess,
            DailyTick,
            WeeklyTick
        }

        private readonly SettlementHousing _settlementHousing;
        private readonly Location _center;
        /// <summary>
        /// Not readonly because SetDynamicLocationXml can swap it. The Has* properties and mission
        /// setup read whatever value is current.
        /// </summary>
        private DynamicLocationXml _dynamicLocationXml;
        /// <summary>
        /// Filled only by Initialize. GetAllProperty() hands out this same list, so a change a
        /// caller makes to that list changes the handler too.
        /// </summary>
        private readonly List<Property> _properties = new List<Property>();

        /// <summary>
        /// Set once in the constructor. It is null when no property reports IsMainProperty, and
        /// many members below dereference it without a check.
        /// </summary>
        public Property MainProperty { get; private set; }
        /// <summary>
        /// Given by the second constructor or assigned in OnMissionInit. It stays null when no
        /// scene entity is found or instantiated.
        /// </summary>
        public GameEntityLocation EntityLocation;
        /// <summary>
        /// True when Initialize added at least one property.
        /// </summary>
        public bool IsInit;
        public bool HasGameEntityLocationInScene => HasVolumeBoxInScene || HasPassagesInScene;
        public bool HasVolumeBoxInScene => _dynamicLocationXml.DynamicBoxXmls.Count > 0;

        /// <summary>
        /// Counts either passage XML entries or passage numbers, so a location that only has
        /// passage numbers still reports passages.
        /// </summary>
        public bool HasPassagesInScene => _dynamicLocationXml.Location != null &&
                                          (_dynamicLocationXml.Location.DynamicPassageXmls.Count > 0 ||
                                           _dynamicLocationXml.Location.PassagesNumber.Count > 0);

        /// <summary>
        /// The order matters: Initialize fills _properties before GetMainProperty searches it, and
        /// InitHeroes runs only when something was added.
        /// </summary>
        public PropertyHandler(SettlementHousing settlementHousing, Location center, DynamicLocationXml dynamicLocationXml)
        {
            _settlementHousing = settlementHousing;
            _center = center;
            _dynamicLocationXml = dynamicLocationXml;
            IsInit = Initialize();
            MainProperty = GetMainProperty();
            if (IsInit) InitHeroes();
        }

        /// <summary>
        /// Same as the first constructor, except that EntityLocation is assigned before Initialize
        /// runs, so it is already set when this handler is passed to SettlementHousing.
        /// </summary>
        public PropertyHandler(SettlementHousing settlementHousing, Location center, DynamicLocationXml dynamicLocationXml, GameEntityLocation entityLocation)
        {
            _settlementHousing = settlementHousing;
            _center = center;
            _dynamicLocationXml = dynamicLocationXml;
            EntityLocation = entityLocation;
            IsInit = Initialize();
            MainProperty = GetMainProperty();
            if (IsInit) InitHeroes();
        }

        /// <summary>
        /// Adds a PropertyLocation when the XML has a Location, then one PropertyBox for each box
        /// XML that is valid and whose LocationId resolves. A center id maps to _center; any other
        /// id is looked up as a passage from the center. Boxes that fail either test are skipped
        /// with no message. Returns whether anything was added.
        /// </summary>
        private bool Initialize()
        {
            var result = false;
            if (_dynamicLocationXml.Location != null)
            {
                result = true;
                _properties.Add(_settlementHousing.GetOrCreatePropertyLocation(_dynamicLocationXml.Location, _center, this));
            }

            foreach (var d in _dynamicLocationXml.DynamicBoxXmls)
            {
                var location = d.LocationId.IsLocationCenter() ? _center : _center.GetPassageToLocation(d.LocationId);
                if (d.IsValid() && location != null)
                {
                    result = true;
                    _properties.Add(_settlementHousing.GetOrCreatePropertyBox(d, location, this));
                }
            }

            return result;
        }

        /// <summary>
        /// MainProperty sets up its heroes first. Then every property gets the lord-sale flag from
        /// the XML, and every property other than the main one copies the main one's state through
        /// SyncProperty.
        /// </summary>
        private void InitHeroes()
        {
            MainProperty.InitHeroes();
            foreach (var property in _properties)
            {
                property.SetIsLordProperty(_dynamicLocationXml.IsSaleByLord);
                if (property != MainProperty)
                    property.SyncProperty(MainProperty);
            }
        }

        /// <summary>
        /// Only the XML is replaced. _properties is not rebuilt, so properties created from the old
        /// XML remain.
        /// </summary>
        public void SetDynamicLocationXml(DynamicLocationXml dynamicLocationXml) => _dynamicLocationXml = dynamicLocationXml;

        /// <summary>
        /// Returns the first property flagged as main, or null.
        /// </summary>
        private Property GetMainProperty()=>
            _properties.Find(p => p.IsMainProperty);

        public List<Property> GetAllProperty() => _properties;

        /// <summary>
        /// Builds a new filtered list on each call. For example,
        /// GetAllProperty&lt;PropertyBox&gt;() returns only the boxes.
        /// </summary>
        public List<T> GetAllProperty<T>() => _properties.OfType<T>().ToList();

        /// <summary>
        /// Returns the first property of type T, or null when there is none.
        /// </summary>
        public T GetProperty<T>() where T : class => _properties.Find(p => p is T) as T;

        public bool HasProperty<T>() => GetAllProperty<T>().Count > 0;

        /// <summary>
        /// Removes the property only from this handler's list, not from the settlement's. A
        /// property that is not in the list is ignored.
        /// </summary>
        public void RemoveProperty(Property property)
        {
            var index = _properties.IndexOf(property);
            if (index == -1)
                return;

            _properties.RemoveAt(index);
        }
        
        /// <summary>
        /// Takes each of this handler's properties out of the settlement-wide list and skips any
        /// that are already absent, then unregisters the handler. The handler's own _properties
        /// list is left as it was.
        /// </summary>
        public void RemoveFromSettlement()
        {
            foreach (var property in _properties)
            {
                var index = _settlementHousing.Properties.IndexOf(property);
                if (index == -1)
                    continue;

                _settlementHousing.Properties.RemoveAt(index);
            }

            _settlementHousing.RemovePropertyHandler(this);
        }

        /// <summary>
        /// Only PropertyBox entries can match. Their stored int BoxType is compared with the enum
        /// value cast to int.
        /// </summary>
        public int GetPropertyBoxCount(GameEntityBox.EnumBoxType boxType) => 
            _properties.FindAll(p => p is PropertyBox && ((PropertyBox)p).BoxType == (int)boxType).Count;

        public bool HasPropertyBox(GameEntityBox.EnumBoxType boxType) => GetPropertyBoxCount(boxType) > 0;

        /// <summary>
        /// Callers use ?. on the result, so no mission may be active.
        /// </summary>
        public PropertyMission GetPropertyMission() => 
            HousingBehavior.Instance.MissionHandler.GetPropertyMission();

        /// <summary>
        /// Volume boxes are spawned before the location entity is resolved. Passages are set up
        /// only when MainProperty is a PropertyLocation and the location XML is valid. When a
        /// location entity exists, the new boxes are appended to its EntityBoxes, and the whole
        /// list, including boxes it already held, is initialized. Otherwise only the newly spawned
        /// boxes are. Each box may add entities to deleteEntities, and every processed box is
        /// appended to allEntityBoxInScene.
        /// </summary>
        public void OnMissionInit(Mission mission, BuildMisssion buildMisssion, ref List<GameEntityBox> allEntityBoxInScene, ref List<GameEntity> deleteEntities,
            List<GameEntityLocation> existingEntitiesLocation)
        {
            var availableBoxes = GetInstantiateVolumeBoxes(mission.Scene);
            EntityLocation = GetOrCreateGameEntityLocation(mission.Scene, existingEntitiesLocation);
            
            if (MainProperty is PropertyLocation propertyLocation && _dynamicLocationXml.Location != null &&
                _dynamicLocationXml.Location.IsValid())
            {
                InitializePassages(mission.Scene, propertyLocation);
            }

            if (EntityLocation != null)
            {
                EntityLocation.EntityBoxes.AddRange(availableBoxes);
                availableBoxes = EntityLocation.EntityBoxes;
                
                EntityLocation.UpdatePropertyHandler(this);
            }

            foreach (var box in availableBoxes)
            {
                box.Initialize(buildMisssion, ref deleteEntities);
                allEntityBoxInScene.Add(box);
            }
        }

        /// <summary>
        /// Reuses an existing location entity whose global position exactly equals the XML
        /// transform position. A match is removed from the shared list so that no later handler can
        /// claim it. With no match, XML flagged as scene-instantiated only produces an on-screen
        /// message and yields null. Other XML is instantiated from the build prefab found by name,
        /// and yields null if no prefab item exists or the entity is not a GameEntityLocation.
        /// Whatever entity results is initialized from the XML.
        /// </summary>
        private GameEntityLocation GetOrCreateGameEntityLocation(Scene scene, List<GameEntityLocation> gameEntitiesLocation)
        {
            GameEntityLocation newEntity = null;
            // Exact Vec3 equality, so an entity even slightly off the stored position is not
            // matched.
            var index =
                gameEntitiesLocation.FindIndex(l =>
                    l.GameEntity.GlobalPosition == _dynamicLocationXml.Transform.GetPosition());
            if (index == -1)
            {
                if (_dynamicLocationXml.IsInstantiateByScene)
                {
                    var locationName = _dynamicLocationXml.Location == null ? string.Empty : _dynamicLocationXml.Location.StringId;
                    TextHelper.DisplayMessage($"Can't find GameEntityLocation in Scene;\nLocationId = {locationName};\nPosition = {_dynamicLocationXml.Transform.PositionString}");
                }
                else
                {
                    var buildInfo = ItemsHandler.GetBuildPrefabItemByPrefabName(_dynamicLocationXml.Prefab, false);
                    if (buildInfo != null)
                        newEntity = GameEntityMoveable.InstantiateByBuildPrefab(scene, buildInfo, false) as GameEntityLocation;
                }
            }
            else
            {
                newEntity = gameEntitiesLocation[index];
                gameEntitiesLocation.RemoveAt(index);
            }

            newEntity?.InitializeFromDynamicGameEntityXml(_dynamicLocationXml);
            return newEntity;
        }

        private void InitializePassages(Scene scene, PropertyLocation propertyLocation)
        {
            // Newly spawned passages are merged into the location entity's own passage list when
            // there is one, and that full list is processed.
            var availablePassages = GetInstantiatePassages(scene);
            if (EntityLocation != null)
            {
                EntityLocation.Passages.AddRange(availablePassages);
                availablePassages = EntityLocation.Passages;
            }

            // Every passage gets the location data and the property link, but only active passages
            // register their location id and number on the property. In debug mode they also
            // register the entity itself.
            foreach (var passage in availablePassages)
            {
                passage.SetLocationData(_dynamicLocationXml, MainProperty.Name);
                passage.UpdatePropertyLocation(propertyLocation);
                if (!passage.Active)
                    continue;
                if (Settings.DisplayMissionDebug)
                    propertyLocation.AddDynamicPassage(passage);
                propertyLocation.AddPassageData(passage.LocationStringId, passage.PassageNumber);
            }
        }

        /// <summary>
        /// Spawns one entity per passage XML, using the debug prefab when mission debug display is
        /// on. An entity without a GameEntityPassage script is left out of the result.
        /// </summary>
        private List<GameEntityPassage> GetInstantiatePassages(Scene scene)
        {
            var availablePassages = new List<GameEntityPassage>();
            foreach (var p in _dynamicLocationXml.GetPassagesXml())
            {
                string passagePrefab = Settings.DisplayMissionDebug ? "passage_location_debug_lic" : "passage_location_lic";
                GameEntity entity = GameEntity.Instantiate(scene, passagePrefab, true);
                if (entity?.GetFirstScriptOfType<GameEntityPassage>() is GameEntityPassage passage)
                {
                    passage.InitializeFromDynamicGameEntityXml(p);
                    availablePassages.Add(passage);
                }
            }

            return availablePassages;
        }

        /// <summary>
        /// Only box XMLs with Instantiate false are spawned here. An empty Prefab falls back to
        /// GameEntityBox.PREFAB_NAME. Each box is tied to this handler and, when a property with
        /// the same UUID exists, linked to that PropertyBox in both directions.
        /// </summary>
        private List<GameEntityBox> GetInstantiateVolumeBoxes(Scene scene)
        {
            var availableBoxes = new List<GameEntityBox>();

            if (_dynamicLocationXml.DynamicBoxXmls.Count > 0)
            {
                var boxXmls = _dynamicLocationXml.DynamicBoxXmls.FindAll(b => !b.Instantiate);
                foreach (var b in boxXmls)
                {
                    var entity = GameEntity.Instantiate(scene, b.Prefab == string.Empty ? GameEntityBox.PREFAB_NAME : b.Prefab, b.Transform.GetMatrixFrame());
                    var entityBox = entity?.GetFirstScriptOfType<GameEntityBox>();
                    if (entityBox == null)
                        continue;

                    entityBox.InitializeFromDynamicGameEntityXml(b);
                    entityBox.PropertyHandler = this;
                    var matchProperty = GetAllProperty().Find(p => p.UUID == entityBox.UUID) as PropertyBox;
                    if (matchProperty != null)
                    {
                        entityBox.UpdatePropertyBox(matchProperty);
                        matchProperty.Sync(entityBox, false);
                    }
                    availableBoxes.Add(entityBox);
                }
            }

            return availableBoxes;
        }

        /// <summary>
        /// Buy and any option not listed fall to the default GetPrice with the hero. BuyAccess is
        /// free when the player owns the settlement; otherwise it is the sum of every property's
        /// access price.
        /// </summary>
        public int GetPriceByOption(PropertyDialogsOption.EnumOption enumOption, Hero hero = null) =>
            enumOption switch
            {
                PropertyDialogsOption.EnumOption.BuyWithRelation => GetBuyWithRelationPrice(hero),
                PropertyDialogsOption.EnumOption.Sell => GetSalePrice(hero),
                PropertyDialogsOption.EnumOption.Upgrade => GetUpgradePrice(hero),
                PropertyDialogsOption.EnumOption.Rented => GetIncomePrice(),
                PropertyDialogsOption.EnumOption.Repair => GetRepairPrice(hero),
                PropertyDialogsOption.EnumOption.BuyAccess => _settlementHousing.Settlement.Owner ==
                                                              Hero.MainHero
                    ? 0
                    : _properties.Sum(p => p.GetAccessPrice()),
                _ => GetPrice(0, hero),
            };

        /// <summary>
        /// Sums over all properties, so boxes add to the location's own base price.
        /// </summary>
        private int GetBasePrice() => _properties.Sum(p => p.GetBasePrice());

        /// <summary>
        /// A price argument of 0 means "use the summed base price". Example: base 1000, owner power
        /// 50, relation price -40, prosperity 100, multiplier 1.5 gives (1000+50-40+100)*1.5 =
        /// 1665. Math.Round with no mode rounds midpoints to the even number.
        /// </summary>
        public int GetPrice(int price = 0, Hero hero = null, bool useRelation = true)
        {
            price = price == 0 ? GetBasePrice() : price;
            var additionalPrice = GetOwnerPower();
            var relationPrice = useRelation ? GetRelationPrice(price, hero) : 0;
            var prosperity = _settlementHousing.GetProsperityImpactPrice();
            var locationMultiplier = GetLocationMultiplier();
            price = (int) Math.Round((price + additionalPrice + relationPrice + prosperity) * locationMultiplier);
            return price;
        }

        /// <summary>
        /// A settlement that is neither a town nor a village gets the castle multiplier.
        /// </summary>
        private double GetLocationMultiplier() =>
            _settlementHousing.Settlement.IsTown ? Settings.HousingTownPriceMultiplier : 
                _settlementHousing.Settlement.IsVillage ? Settings.HousingVillagePriceMultiplier : Settings.HousingCastlePriceMultiplier;

        /// <summary>
        /// Taverns are checked before houses. Every other main property gets the field malus.
        /// </summary>
        private int GetMalusPrice()
        {
            if (MainProperty.IsTavern)
                return Settings.TaverneResaleMalus;
            if (MainProperty is PropertyHouse)
                return Settings.HouseResaleMalus;

            return Settings.FieldResaleMalus;
        }

        /// <summary>
        /// An unowned or player-owned property adds nothing. Otherwise the owner's Power is
        /// truncated to int.
        /// </summary>
        private int GetOwnerPower()
        {
            if (MainProperty.Owner is null || MainProperty.IsPlayerOwner) return 0;
            return (int)MainProperty.Owner.Power;
        }

        /// <summary>
        /// Positive relation gives a discount and negative relation a surcharge. A null hero or the
        /// main hero gives 0.
        /// </summary>
        public static int GetRelationPrice(int price, Hero hero)
        {
            if (hero != null && !hero.IsMainHero())
            {
                var relation = Hero.MainHero.GetRelation(hero);
                // round up
                var relationPrice = price * (int) Math.Ceiling(relation / (decimal) 5) / 100;
                return relationPrice > 0 ? -relationPrice : Math.Abs(relationPrice);
            }

            return 0;
        }

        /// <summary>
        /// Starts from the price without the relation term, then adds (100 - relation) percent of
        /// it. The relation is capped at 99, so at least 1% is added. Price 1000 at relation 40
        /// gives 1000+600=1600; at relation -20 it gives 1000+1200=2200. A null hero leaves the
        /// plain price.
        /// </summary>
        private int GetBuyWithRelationPrice(Hero hero)
        {
            var price = GetPrice(0, hero, false);
            if (hero is not null)
            {
                var percent = hero.GetRelationWithPlayer();
                if (percent >= 100)
                    percent = 99;
                percent = 100 - percent;
                var toPay = (int) Math.Ceiling((decimal) percent * price / 100);
                price += toPay;
            }

            return price;
        }

        /// <summary>
        /// Uses GetPrice with no hero, so no relation term. The double cast makes the division
        /// fractional and midpoints round up, for example 1665/10 = 166.5 becomes 167.
        /// </summary>
        public int GetIncomePrice()
        {
            return (int) Math.Round((double) GetPrice() / Settings.HousingIncomeDivider, MidpointRounding.AwayFromZero);
        }

        public int GetUpgradePrice(Hero hero = null)
        {
            // When MainProperty is not a PropertyLocation the base is 0, which GetPrice treats as
            // "use GetBasePrice".
            var baseUpgradePrice = MainProperty is PropertyLocation propertyLocation ? propertyLocation.GetLevelPrice(propertyLocation.Level + 1) : 0;
           
            return GetPrice(baseUpgradePrice, hero);
        }

        /// <summary>
        /// Same rounding as GetIncomePrice, but the hero's relation term is included.
        /// </summary>
        public int GetRepairPrice(Hero hero = null)
        {
            return (int) Math.Round((double) GetPrice(0, hero) / Settings.PropertyDamagePriceDivider,
                MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The relation term is applied in reverse of a purchase: good relation raises what the
        /// player receives, then the resale malus is subtracted. Base 1665 at relation 12:
        /// 1665*3/100 = 49, so 1665+49 = 1714 before the malus.
        /// </summary>
        public int GetSalePrice(Hero hero)
        {
            var basePrice = GetPrice();
            var relationPrice = GetRelationPrice(basePrice, hero);
            return (relationPrice < 0 ? basePrice + Math.Abs(relationPrice) : basePrice - Math.Abs(relationPrice)) -
                   GetMalusPrice();
        }

        /// <summary>
        /// Only houses earn income; anything else returns 0. The hero argument overrides the
        /// current tenant. When a companion's wage, or another tenant's gold, is at most the full
        /// income, that amount minus 5 is returned, which can be 0 or negative. For example, income
        /// 167 with wage 100 gives 95.
        /// </summary>
        public int GetTenantIncome(Hero hero)
        {
            var income = 0;
            if (MainProperty is PropertyHouse propertyHouse)
            {
                const int incomeMalus = 5;
                income = GetIncomePrice();
                var tenant = hero ?? propertyHouse.Tenant;
                if (tenant is not null)
                {
                    if (tenant.IsPlayerCompanion && tenant.CharacterObject.TroopWage <= income)
                        return tenant.CharacterObject.TroopWage - incomeMalus;

                    if (!tenant.IsPlayerCompanion && tenant.Gold <= income)
                        return tenant.Gold - incomeMalus;
                }
            }

            return income;
        }

        public int GetResaleDifference()
        {
            // Both sides use no hero, so the relation term is 0 and the difference equals
            // GetMalusPrice().
            return GetPrice() - GetSalePrice(null);
        }

        /// <summary>
        /// Each property takes the new owner. Only the properties that end up owned by the player
        /// are renamed, using MainProperty.Name as it stands at that point.
        /// </summary>
        public void UpdateOwner(Hero hero, bool forceToWaitForOwner)
        {
            foreach (var property in _properties)
            {
                property.OwnerChange(hero, forceToWaitForOwner);
                if (property.IsPlayerOwner)
                    property.UpdateName(MainProperty.Name);
            }
        }

        /// <summary>
        /// A property is renamed when its owner has accepted it, when it is a PropertyLocation, or
        /// when it is a box covering a house or tavern area.
        /// </summary>
        public void UpdatePropertiesName(string name)
        {
            foreach (var property in _properties)
            {
                if (!property.OwnerAccepted && !(property is PropertyLocation) && !(property is PropertyBox { IsHouseAreaOrTavernArea: true }))
                    continue;
                property.UpdateName(name);
            }
        }

        /// <summary>
        /// The price is read before HasChangeState runs, because the change alters the owner or
        /// level that the price depends on; Upgrade, for example, prices Level + 1. Nothing happens
        /// when the change is rejected.
        /// </summary>
        public void HandleChangeState(PropertyDialogsOption.EnumOption option, Hero heroTalkingWith = null)
        {
            var price = GetPriceByOption(option, heroTalkingWith);
            var result = HasChangeState(option, heroTalkingWith);

            if (result)
            {
                if (MainProperty is PropertyLocation)
                    GetPropertyMission()?.UpdatePassageAndMarker(MainProperty.LocationStringId, MainProperty.Name);

                if (IsChangeStateNeedGoldTransaction(option, true))
                {
                    // Evaluated after the ownership change: after Buy the owner is the player, so
                    // the player pays. After Sell the owner is the other hero, so the amount is
                    // negated and flows to the player.
                    var mainHeroIsBuying = MainProperty.Owner.IsMainHero() || option == PropertyDialogsOption.EnumOption.BuyAccess;
                    var giveGoldToSettlement = mainHeroIsBuying &&
                                            (_settlementHousing.Settlement.Owner.IsMainHero() ||
                                                     heroTalkingWith is null);
                    // For lord-sale properties the settlement owner is the trading party, whoever
                    // the player is talking to.
                    var heroTraded = MainProperty.IsSaleByLord ? _settlementHousing.Settlement.Owner : heroTalkingWith;
                    var goldToTransfer = mainHeroIsBuying ? price : -price;
                    GlobalHelper.GiveGold(giveGoldToSettlement, heroTraded, goldToTransfer);
                }

                HousingBehavior.Instance.SyncAllProperties();
            }
        }

        /// <summary>
        /// Applies the option and reports whether anything changed. Only options that return true
        /// lead to gold movement and a resync.
        /// </summary>
        private bool HasChangeState(PropertyDialogsOption.EnumOption enumOption, Hero hero)
        {
            switch (enumOption)
            {
                case PropertyDialogsOption.EnumOption.Buy:
                case PropertyDialogsOption.EnumOption.BuyWithRelation:
                    UpdateOwner(Hero.MainHero, false);
                    return true;
                case PropertyDialogsOption.EnumOption.Sell:
                    // Runs before UpdateOwner because ClearProperties acts only while the player
                    // is still the owner.
                    ClearProperties();
                    UpdateOwner(hero, true);
                    HousingBehavior.Instance.RemovePlayerProperty(this);
                    return true;
                case PropertyDialogsOption.EnumOption.Rented:
                case PropertyDialogsOption.EnumOption.Recover:
                    // The hero is first passed to AddOrRemoveOccupant on the house that lists it
                    // as an occupant. Rented then makes it the tenant and Recover clears the
                    // tenant. A main property that is not a house returns false after the occupant
                    // step.
                    if (hero is null)
                        return false;
                    var currentHousing =
                        HousingBehavior.Instance.GetPropertyHouseByOccupant(hero);
                    currentHousing?.AddOrRemoveOccupant(hero);

                    if (MainProperty is PropertyHouse property)
                    {
                        property.SetTenant(enumOption == PropertyDialogsOption.EnumOption.Rented ? hero : null);
                        return true;
                    }

                    break;
                case PropertyDialogsOption.EnumOption.Upgrade:
                    if (MainProperty is PropertyLocation location)
                    {
                        location.Upgrade();
                        return true;
                    }

                    break;
                // Nothing changes here; returning true still triggers the marker update and resync
                // in HandleChangeState.
                case PropertyDialogsOption.EnumOption.ChangeName:
                    return true;
                case PropertyDialogsOption.EnumOption.Repair:
                    ApplyState(EnumApplyState.Repair);
                    return true;
                case PropertyDialogsOption.EnumOption.BuyAccess:
                    ApplyState(EnumApplyState.TemporaryAccess);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// HandleChangeState passes includeSell true so that selling moves gold. The explanation
        /// check passes false, so the player's own gold is not tested for a sale. BuyAccess needs
        /// no gold when the player owns the settlement, matching its zero price.
        /// </summary>
        public bool IsChangeStateNeedGoldTransaction(PropertyDialogsOption.EnumOption option, bool includeSell)
        {
            switch (option)
            {
                case PropertyDialogsOption.EnumOption.Buy:
                case PropertyDialogsOption.EnumOption.BuyWithRelation:
                case PropertyDialogsOption.EnumOption.Upgrade:
                case PropertyDialogsOption.EnumOption.Repair:
                    return true;
                case PropertyDialogsOption.EnumOption.Sell:
                    return includeSell;
                case PropertyDialogsOption.EnumOption.BuyAccess:
                    return _settlementHousing.Settlement.Owner != Hero.MainHero;
            }

            return false;
        }

        /// <summary>
        /// Assigns a new owner first when needed. For properties the player does not own, a damaged
        /// or raided one keeps its state unless the repair roll succeeds; that early return also
        /// skips the temporary-access step below. One vacancy roll is applied to every property
        /// alike.
        /// </summary>
        public void HandleRandomizePropertyState()
        {
            if (MainProperty.NeedNewOwner)
            {
                var newOwner = _settlementHousing.GetNewOwner(MainProperty.IsSaleByLord);
                UpdateOwner(newOwner, false);
            }

            if (!MainProperty.IsPlayerOwner && MainProperty.IsSalable)
            {
                var repair = GlobalHelper.Instance.GetRandomBool(Settings.HousingRepairePercentChance);
                if ((MainProperty.IsDamaged || MainProperty.IsRaided) && !repair)
                    return;

                var vacant = GlobalHelper.Instance.GetRandomBool(Settings.HousingVacantPercentChance);
                for (var i = 0; i < _properties.Count; i++)
                {
                    _properties[i].ChangeVaccantState(vacant);
                }
            }

            // Temporary access ends here, and the property may also be damaged at the configured
            // chance.
            if (MainProperty.HasTemporaryAccess)
            {
                ApplyState(EnumApplyState.RemoveTemporaryAccess);
                if (GlobalHelper.Instance.GetRandomBool(Settings.HarvestablePropertyDamagedPercentChance))
                    ApplyState(EnumApplyState.Damage);
            }
        }

        /// <summary>
        /// The state goes to every property first. The damage or raid message is shown once
        /// afterwards, not once per property.
        /// </summary>
        public void ApplyState(EnumApplyState state)
        {
            for (var i = 0; i < _properties.Count; i++)
            {
                var property = _properties[i];
                switch (state)
                {
                    case EnumApplyState.RemoveTemporaryAccess:
                        property.ApplyRemoveTemporaryAccess();
                        break;
                    case EnumApplyState.Repair:
                        property.ApplyRepairState();
                        break;
                    case EnumApplyState.Damage:
                        property.ApplyDamageState();
                        break;
                    case EnumApplyState.Raid:
                        property.ApplyRaidedState();
                        break;
                    case EnumApplyState.TemporaryAccess:
                        property.ApplyTemporaryAccessState();
                        break;
                    case EnumApplyState.DailyTick:
                        property.HasApplyDailyCooldown();
                        break;
                    case EnumApplyState.WeeklyTick:
                        property.ApplyWeeklyCooldown();
                        break;
                }
            }

            if (state == EnumApplyState.Damage || state == EnumApplyState.Raid)
                DisplayMessageDamaged(state == EnumApplyState.Raid);
        }

        /// <summary>
        /// Only the player is told about damage, using localized templates filled with the property
        /// and settlement names.
        /// </summary>
        private void DisplayMessageDamaged(bool isRaided)
        {
            if (MainProperty.IsPlayerOwner)
            {
                var msg = GameTexts.FindText(isRaided ? "l_property_name_raided" : "l_property_name_damaged");
                msg.SetTextVariable("PROPERTY_NAME", MainProperty.Name);
                msg.SetTextVariable("SETTLEMENT_NAME", MainProperty.GetSettlementName());
                TextHelper.DisplayMessage(msg.ToString());
            }
        }

        public void TryRemoveHero(Hero hero)
        {
            for (var i = 0; i < _properties.Count; i++)
            {
                _properties[i].TryRemoveHero(hero);
            }
        }

        /// <summary>
        /// Acts only while the player owns the main property. It gathers the entity ids each
        /// property gives up and removes them from the active mission scene, if any.
        /// </summary>
        public void ClearProperties()
        {
            if (MainProperty.IsPlayerOwner)
            {
                var removedEntityIds = new List<string>();
                foreach (var p in _properties)
                {
                    removedEntityIds.AddRange(p.OnClearProperty());
                }

                GetPropertyMission()?.RemoveFromScene(removedEntityIds);
            }
        }

        /// <summary>
        /// Returns TextObject.Empty when the option is allowed, otherwise the reason. Checks run in
        /// order: damage or ownership, then option-specific rules, then whether the player has
        /// enough gold. The gold check applies only to options that need gold, with selling
        /// excluded.
        /// </summary>
        public TextObject GetChangeStateTextExplanation(PropertyDialogsOption.EnumOption enumOption, Hero heroTalkingWith, PropertyDialogsOption.EnumHeroStatus heroStatus = PropertyDialogsOption.EnumHeroStatus.NONE)
        {
            var damageOrUnavailableMessage = GetDamageOrUnavailableTextExplanation(enumOption);
            if (damageOrUnavailableMessage != TextObject.Empty)
                return damageOrUnavailableMessage;

            var propertyHouse = MainProperty as PropertyHouse;

            var message = TextObject.Empty;
            switch (enumOption)
            {
                case PropertyDialogsOption.EnumOption.Buy:
                    message = GetBuyTextExplanation(heroTalkingWith, true);
                    break;
                case PropertyDialogsOption.EnumOption.BuyWithRelation:
                    message = GetBuyWithRelationTextExplanation(heroTalkingWith);
                    break;
                case PropertyDialogsOption.EnumOption.Sell:
                    message = GetSellTextExplanation(heroTalkingWith, heroStatus);
                    break;
                case PropertyDialogsOption.EnumOption.Upgrade:
                    message = GetUpgradeTextExplanation();
                    break;
                case PropertyDialogsOption.EnumOption.AddOccupant:
                case PropertyDialogsOption.EnumOption.ChangeOccupantHousing:
                    message = GetAddOrChangeOccupantTextExplanantion(propertyHouse, heroTalkingWith);
                    break;
                case PropertyDialogsOption.EnumOption.Rented:
                    message = GetRentedTextExplanation(propertyHouse, heroTalkingWith);
                    break;
                case PropertyDialogsOption.EnumOption.EscortToPosition:
                    // Escort is refused when the property has no valid escort position.
                    if (MainProperty.GetPositionForEscort() == Vec3.Invalid)
                        message = new TextObject("{=pUtZ4spz}Can't go there.");
                    break;
                case PropertyDialogsOption.EnumOption.BuyAccess:
                    message = GetBuyAccessExplanation();
                    break;
            }
            
            if (message != TextObject.Empty)
                return message;
            
            var price = GetPriceByOption(enumOption, heroTalkingWith);
            var needGoldTransaction = IsChangeStateNeedGoldTransaction(enumOption, false);
            return Hero.MainHero.Gold < price && needGoldTransaction
                ? GameTexts.FindText("mh_property_no_money")
                : TextObject.Empty;
        }

        /// <summary>
        /// Any option except Repair is blocked while a damage explanation exists. Options other
        /// than the three buy options are blocked on properties the player does not own. The cause
        /// comes from the damage explanation, or else from the state description. Repair, Upgrade
        /// and ChangeName also require the player to be in this settlement or in no settlement.
        /// </summary>
        private TextObject GetDamageOrUnavailableTextExplanation(PropertyDialogsOption.EnumOption enumOption)
        {
            var currentDescription = MainProperty.GetDamageExplanation();
            var cannotUseDamageProperty = currentDescription != string.Empty &&
                                          enumOption != PropertyDialogsOption.EnumOption.Repair;
            var cannotBuyOrSellOtherProperty = !MainProperty.IsPlayerOwner &&
                                               enumOption != PropertyDialogsOption.EnumOption.Buy &&
                                               enumOption != PropertyDialogsOption.EnumOption.BuyAccess &&
                                               enumOption != PropertyDialogsOption.EnumOption.BuyWithRelation;
            if (cannotUseDamageProperty || cannotBuyOrSellOtherProperty)
            {
                var message = GameTexts.FindText("mh_property_not_available");
                message.SetTextVariable("PROPERTY_TYPE", MainProperty.GetTypeName().ToString().ToLower());
                if (string.IsNullOrEmpty(currentDescription))
                    currentDescription = MainProperty.GetStateDescription();
                message.SetTextVariable("CAUSE", currentDescription.ToLower() ?? "");
                return message;
            }

            if (enumOption == PropertyDialogsOption.EnumOption.Repair ||
                enumOption == PropertyDialogsOption.EnumOption.Upgrade || 
                enumOption == PropertyDialogsOption.EnumOption.ChangeName)
            {
                if (Settlement.CurrentSettlement is not null && Settlement.CurrentSettlement.StringId !=
                    _settlementHousing.Settlement.StringId)
                {
                    var message = new TextObject("{=sMxMkziz}Your property does not belong to this town. You have to go at {SETTLEMENT_NAME}.");
                    message.SetTextVariable("SETTLEMENT_NAME", _settlementHousing.Settlement.Name);
                    return message;
                }
            }
            
            return TextObject.Empty;
        }

        private TextObject GetBuyTextExplanation(Hero heroTalkingWith, bool checkRented)
        {
            // The limit is reached at the maximum or above it, for example after the setting is
            // lowered.
            var isMaxPropertiesReached = 
                HousingBehavior.Instance.PlayerProperties.Count >= Settings.MaxPlayerHousingCount;
            if (isMaxPropertiesReached)
                return GameTexts.FindText("mh_property_max");

            // A property that is damaged, or waiting for an owner, cannot be bought.
            var isPropertyInvalid = MainProperty.CurrentState == Property.EnumState.Damaged ||
                                    MainProperty.HasState(Property.EnumState.WaitingForOwner);
            if (isPropertyInvalid)
            {
                var message = new TextObject("{=rSpsWWki}This {PROPERTY_TYPE} is currently unavailable.");
                message.SetTextVariable("PROPERTY_TYPE", MainProperty.GetTypeName());
                return message;
            }

            var notSaleMessage = GameTexts.FindText("mh_property_option_no_sell");
            // The enemy check is made only when the property is not rented.
            if (!MainProperty.IsRented && heroTalkingWith is not null &&
                heroTalkingWith.IsEnemy(Hero.MainHero))
            {
                notSaleMessage.SetTextVariable("CAUSE", "{=Y4axF3e8}Enemy");
                return notSaleMessage;
            }

            // checkRented is false for BuyWithRelation, so a rented property can still be bought
            // that way.
            if (MainProperty.IsRented && !MainProperty.IsPlayerOwner && checkRented)
            {
                notSaleMessage.SetTextVariable("CAUSE", "{=jfmnhtJG}Rented");
                return notSaleMessage;
            }

            return TextObject.Empty;
        }

        /// <summary>
        /// Adds one rule to the plain buy checks: a negative relation blocks the purchase, and 0 is
        /// allowed.
        /// </summary>
        private TextObject GetBuyWithRelationTextExplanation(Hero heroTalkingWith)
        {
            var message = GetBuyTextExplanation(heroTalkingWith, false);
            if (message == TextObject.Empty && heroTalkingWith is not null)
            {
                var relation = heroTalkingWith.GetRelationWithPlayer();
                if (relation < 0)
                {
                    message = new TextObject("{=m1lIlRwE}You have not enough relation with {HERO_NAME}.");
                    message.SetTextVariable("HERO_NAME", heroTalkingWith.Name);
                }
            }

            return message;
        }

        private TextObject GetSellTextExplanation(Hero heroTalkingWith, PropertyDialogsOption.EnumHeroStatus heroStatus)
        {
            // The price checked is GetPrice with no hero, not the sale price from GetSalePrice.
            var price = GetPrice();
            
            // A tavern keeper sells on behalf of the settlement, so the settlement's gold is
            // checked. When SettlementComponent is null, the lifted comparison is false and
            // nothing is blocked.
            if (heroStatus == PropertyDialogsOption.EnumHeroStatus.TAVERN_KEEPER &&
                (_settlementHousing.Settlement.SettlementComponent?.Gold < price))
            {
                var message = GameTexts.FindText("mh_property_sell_settlement_no_gold");
                message.SetTextVariable("SETTLEMENT_NAME", _settlementHousing.Settlement.Name);
                return message;
            }

            if (heroTalkingWith is not null && !heroTalkingWith.IsMainHero())
            {
                // Notables may buy only properties not sold by a lord, and lords only lord-sale
                // ones. A lord must also have a clan leader who owns the settlement.
                if (!heroTalkingWith.IsLord && MainProperty.IsSaleByLord)
                    return new TextObject("{=veCROo9x}Can't sell this property to a notable.");

                if (heroTalkingWith.IsLord && !MainProperty.IsSaleByLord)
                    return new TextObject("{=TAZ6K7sT}Can't sell this property to a lord.");

                if (heroTalkingWith.IsLord && MainProperty.IsSaleByLord &&
                    heroTalkingWith.HasValidClanLeader() &&
                    heroTalkingWith.Clan.Leader != _settlementHousing.Settlement.Owner)
                {
                    var message = new TextObject("{=KYY8zScq}Only clan members of {CLAN_NAME} can buy this property.");
                    message.SetTextVariable("CLAN_NAME", heroTalkingWith.Clan.Name);
                    return message;
                }

                if (heroTalkingWith.Gold < price)
                {
                    var message = GameTexts.FindText("mh_property_sell_notable_no_gold");
                    message.SetTextVariable("HERO_NAME", heroTalkingWith.Name);
                    message.SetTextVariable("HELP", _settlementHousing.Settlement.IsTown ? GameTexts.FindText("mh_property_sell_no_gold_help") : TextObject.Empty);
                    return message;
                }
            }

            return TextObject.Empty;
        }

        /// <summary>
        /// Blocks a location already at MAX_LEVEL and any main property that is a box.
        /// </summary>
        private TextObject GetUpgradeTextExplanation()
        {
            if (MainProperty is PropertyLocation propertyLocation && propertyLocation.Level == Property.MAX_LEVEL)
            {
                var message = GameTexts.FindText("mh_property_no_more_upgrade");
                message.SetTextVariable("PROPERTY_TYPE", MainProperty.GetTypeName());
                return message;
            }
            if (MainProperty is PropertyBox)
            {
                var message = new TextObject("{=GLZANlZu}This {PROPERTY_TYPE} can't be upgraded.");
                message.SetTextVariable("PROPERTY_TYPE", MainProperty.GetTypeName());
                return message;
            }
            return TextObject.Empty;
        }

        private TextObject GetAddOrChangeOccupantTextExplanantion(PropertyHouse propertyHouse, Hero heroTalkingWith)
        {
            // Equality test: a house counts as full exactly at its scene's occupant limit.
            if (propertyHouse != null && propertyHouse.Occupants.Count == propertyHouse.LocationScene.MaxOccupant)
                return GameTexts.FindText("mh_property_max_companion");

            // Occupants need at least one player house that is neither damaged nor under
            // renovation.
            if (HousingBehavior.Instance.PlayerProperties.FindAll(p =>
                    p.MainProperty is PropertyHouse && p.MainProperty.IsDamagedOrRenovation == false).Count ==
                0)
                return GameTexts.FindText("mh_property_no_propertys_available");

            if (heroTalkingWith is null || propertyHouse is null) 
                return TextObject.Empty;
            
            var messageRequirement = propertyHouse.GetRequirementExplanation(heroTalkingWith);
            if (messageRequirement != TextObject.Empty) 
                return messageRequirement;

            return TextObject.Empty;
        }

        /// <summary>
        /// Taverns, fields and animal husbandry are never rentable. For a house, the hero's
        /// requirements are checked with the second argument true, then whether the hero can pay a
        /// positive rent.
        /// </summary>
        private TextObject GetRentedTextExplanation(PropertyHouse propertyHouse, Hero heroTalkingWith)
        {
            if (MainProperty is PropertyTavern || MainProperty.IsField || MainProperty.IsAnimalHusbandry)
                return new TextObject("{=mlNs3u4F}Cannot be rented.");

            if (heroTalkingWith is not null && propertyHouse != null)
            {
                var message = propertyHouse.GetRequirementExplanation(heroTalkingWith, true);
                if (message == TextObject.Empty)
                {
                    var tenantIncome = GetTenantIncome(heroTalkingWith);
                    if (tenantIncome <= 0)
                    {
                        message = new TextObject("{=lig7hqq7}{HERO_NAME} doesn't have enough gold.");
                        message.SetTextVariable("HERO_NAME", heroTalkingWith.Name);
                    }
                }

                return message;
            }

            return TextObject.Empty;
        }

        /// <summary>
        /// When access is already possible, the non-empty message reports the days left in the week
        /// and, like any message, blocks buying access again. A damaged or renovating property
        /// returns the collapse message.
        /// </summary>
        private TextObject GetBuyAccessExplanation()
        {
            if (MainProperty.CanTemporaryAccess)
            {
                var message = new TextObject("{=uHgdMrqv}You have access to {PROPERTY_TYPE} for {DAY_COUNT}");
                message.SetTextVariable("PROPERTY_TYPE", MainProperty.GetTypeName());
                var dayCount = GlobalHelper.GetDaysBeforEndOfWeek();
                message.SetTextVariable("DAY_COUNT", $"{dayCount} {dayCount.GetTextDayByValue()}");
                return message;
            }

            if (MainProperty.IsDamagedOrRenovation) 
                return new TextObject("{=2vSGu6VG}The mine was closed due to a collapse");
                
            return TextObject.Empty;
        }
    }
}
