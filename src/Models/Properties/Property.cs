/*
 * Models one housing property in a settlement. It tracks the owner, a bit-flag state word, a
 * renovation cooldown, hired employees and the saved records of entities placed inside. Ownership
 * changes go through OwnerChange, which rewrites the owner flags and refreshes the location label.
 * Damage, raid, repair, access and vacancy changes each end in OnStateChange, which rebuilds the
 * display name through UpdateNameAndGetTextByState. During a mission, placed entities are recorded
 * as saveables and reported to ControllerHandler, and OnEndMission clears the controllers. The
 * daily cooldown counts a repair down until the Repair flag is dropped.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Controllers;
using LifeInCalradia_Housing.Dialogs;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using System;
using System.Collections.Generic;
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
    /// <summary>
    /// Base type for all property kinds; subclasses such as PropertyHouse, PropertyTavern,
    /// PropertyBox, PropertyMine and PropertyForest override the virtual hooks, prices and type
    /// name.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Each member is a distinct bit, so several can be combined in State at once. Unavailable
        /// is zero and cannot be tested with HasState, because Enum.HasFlag with a zero value is
        /// always true; IsUnavailable compares for equality instead.
        /// </summary>
        public enum EnumState
        {
            Unavailable = 0b_0000_0000,
            PlayerOwner = 0b_0000_0001,
            NpcOwner = 0b_0000_0010,
            IsLordProperty = 0b_0000_0100,
            Rented = 0b_0000_1000,
            WaitingForOwner = 0b_0001_0000,
            Damaged = 0b_0010_0000,
            Raided = 0b_0100_0000,
            Upgrade = 0b_1000_0000,
            Repair = 0b_0000_0001_0000_0000,
            TemporaryAccess = 0b_0000_0010_0000_0000,
        }

        public enum EnumType
        {
            All,
            House,
            Taverne,
            Box,
            Field,
            Breeding,
        }

        public enum EnumLocationType
        {
            None,
            House,
            Tavern,
            Mine,
            Area,
            Forest,
        }

        /// <summary>
        /// Small starts at 0 because None takes -1, so Small, Medium, Large and Palace are 0 to 3.
        /// </summary>
        public enum EnumSize
        {
            None = -1,
            Small,
            Medium,
            Large,
            Palace,
        }

        /// <summary>
        /// Raw integer form of the EnumState flags, kept as an int for saving; CurrentState reads
        /// and writes it as the enum.
        /// </summary>
        [SaveableField(6)]
        public int State;

        /// <summary>
        /// Days of renovation left. It is counted down only while Repair is set, set by
        /// ApplyRepairState, and extended by damage or raids that happen during renovation.
        /// </summary>
        [SaveableField(7)]
        public int Cooldown;

        [SaveableField(1)] // For Fields etc..
        public List<DynamicGameEntitySaveable> GameEntitySaveables = new List<DynamicGameEntitySaveable>();

        [SaveableField(2)] public string UUID = string.Empty;

        [SaveableField(3)] public string Name = string.Empty;

        [SaveableField(4)] public string LocationStringId = string.Empty;

        /// <summary>
        /// Persisted identity of the owner; InitHeroes resolves Owner from it after loading.
        /// </summary>
        [SaveableField(5)]
        public string OwnerStringId = string.Empty;

        /// <summary>
        /// Not saved; rebuilt from OwnerStringId, and kept in step with it by SetOwner.
        /// </summary>
        public Hero Owner;

        [SaveableField(8)]
        public List<Employee> Employees = new List<Employee>();

        [SaveableField(9)]
        public SaveableProperties SaveableProperties = new SaveableProperties();


        public const int MAX_LEVEL = 3;
        /// <summary>
        /// Typed view over State; every flag helper below goes through this cast.
        /// </summary>
        public EnumState CurrentState
        {
            get { return (EnumState)State; }
            set { State = (int)value; }
        }

        public bool IsInit;
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when the state is exactly zero,
        /// or exactly WaitingForOwner with no owner; any extra flag, such as WaitingForOwner plus
        /// Damaged, makes it false.
        /// </summary>
        public bool IsUnavailable => CurrentState == EnumState.Unavailable ||
                                     CurrentState == EnumState.WaitingForOwner && Owner == null;
        public bool IsPlayerOwner => HasState(EnumState.PlayerOwner);

        public bool IsRented => HasState(EnumState.Rented);

        public bool IsUpgrade => HasState(EnumState.Upgrade);

        public bool IsRepair => HasState(EnumState.Repair);

        /// <summary>
        /// Access needs the TemporaryAccess flag and no damage or renovation in progress.
        /// </summary>
        public bool CanTemporaryAccess => HasState(EnumState.TemporaryAccess) && !IsDamagedOrRenovation;
        /// <summary>
        /// Decided by subclass type alone, not by state.
        /// </summary>
        public bool HasTemporaryAccess => this is PropertyMine || this is PropertyForest;
        public bool IsRaided => HasState(EnumState.Raided);

        public bool IsDamaged => HasState(EnumState.Damaged);

        public bool IsSaleByLord => HasState(EnumState.IsLordProperty);

        public bool IsBuildAuthorized => IsPlayerOwner && !IsRented && !IsDamagedOrRenovation;

        public bool IsTavern => this is PropertyTavern;

        /// <summary>
        /// Compares the box's stored int type against the Field member of the box type enum.
        /// </summary>
        public bool IsField => this is PropertyBox box && box.BoxType == (int)DynamicGameEntities.GameEntityBox.EnumBoxType.Field;
        /// <summary>
        /// Asks the property handler whether any field box exists, so it can be true on a property
        /// that is not itself a field.
        /// </summary>
        public bool HasField => PropertyHandler.HasPropertyBox(DynamicGameEntities.GameEntityBox.EnumBoxType.Field);

        public bool IsAnimalHusbandry => this is PropertyBox box && box.BoxType == (int)DynamicGameEntities.GameEntityBox.EnumBoxType.AnimalHusbandry;
        public bool HasAnimalHusbandry => PropertyHandler.HasPropertyBox(DynamicGameEntities.GameEntityBox.EnumBoxType.AnimalHusbandry);

        public virtual bool CanDisplayBoxVisibilityButton => true;

        public virtual bool OwnerAccepted => true;
        public virtual bool IsMainProperty => OwnerAccepted;
        /// <summary>
        /// True when the owner is missing or dead, or when a non-player owner no longer matches the
        /// lord-sale flag. For example, a property marked IsLordProperty whose NPC owner is not a
        /// lord needs a new owner. The null check comes first, so Owner.IsLord is never read on
        /// null.
        /// </summary>
        public bool NeedNewOwner => OwnerAccepted && ((Owner == null || !Owner.IsAlive) || (!IsPlayerOwner && 
                                        ((IsSaleByLord && !Owner.IsLord) || (!IsSaleByLord && Owner.IsLord))));
        public virtual bool IsSalable => true;
        /// <summary>
        /// Purchase requires an NPC owner who is present, not waiting, not renting out, no damage
        /// or renovation, and a salable subtype.
        /// </summary>
        public bool CanBePurchased => Owner != null && HasState(EnumState.NpcOwner) && !HasState(EnumState.WaitingForOwner) &&
                                      !IsRented && !IsDamagedOrRenovation && IsSalable;

        public virtual bool CanChangeLevel => false;

        public bool IsDamagedOrRenovation => IsDamaged || IsRaided || IsUpgrade || IsRepair;

        /// <summary>
        /// Vanilla means a non-empty location id that does not contain the substring "lic"; the
        /// Contains check is case-sensitive.
        /// </summary>
        public bool IsVanillaLocation => !string.IsNullOrEmpty(LocationStringId) && !LocationStringId.Contains("lic");

        public SettlementHousing SettlementHousing;
        public Location Location;
        /// <summary>
        /// Replaced with a new instance in Initialize, so controllers from an earlier session are
        /// not carried over.
        /// </summary>
        public ControllerHandler ControllerHandler = new ControllerHandler();

        public PropertyHandler PropertyHandler;

        /// <summary>
        /// Used for a newly created property. Location must be non-null, since its StringId is read
        /// at once. OwnerChange(null) leaves the property in WaitingForOwner and writes the initial
        /// location label.
        /// </summary>
        public Property(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler)
        {
            IsInit = true;
            Location = location;
            LocationStringId = Location.StringId;
            SettlementHousing = settlementHousing;
            PropertyHandler = propertyHandler;

            OwnerChange(null);
        }
        /// <summary>
        /// Restores runtime references on a loaded property and replaces null lists, which can come
        /// back from the save data. The owner is not resolved here; InitHeroes does that from
        /// OwnerStringId.
        /// </summary>
        public virtual void Initialize(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler)
        {
            IsInit = true;
            Location = location;
            LocationStringId = Location.StringId;
            SettlementHousing = settlementHousing;
            PropertyHandler = propertyHandler;
            if (Employees == null) Employees = new List<Employee>();
            if(SaveableProperties == null) SaveableProperties = new SaveableProperties();
            ControllerHandler = new ControllerHandler();
        }

        /// <summary>
        /// Sets both the hero reference and its persisted id; it changes no state flags and no
        /// label.
        /// </summary>
        private void SetOwner(Hero owner)
        {
            Owner = owner;
            OwnerStringId = owner == null ? string.Empty : owner.StringId;
        }

        /// <summary>
        /// Reset owner to null if is Dead or if owner change its state (isLord etc..)
        /// </summary>
        public virtual void InitHeroes()
        {
            // With an empty id nothing happens and Owner is left as it is.
            if (!string.IsNullOrEmpty(OwnerStringId))
            {
                Hero hero;
                // The main hero is matched by id first; any other hero is looked up with a full
                // search by StringId.
                hero = GlobalHelper.IsMainHero(null, OwnerStringId)
                    ? Hero.MainHero
                    : Hero.FindFirst(h => h.StringId == OwnerStringId);

                // Same lord-mismatch rule as NeedNewOwner, skipped for player-owned properties.
                // For example, a lord-sale property whose stored owner is no longer a lord is
                // reset.
                bool callOwnerChange = hero != null && (!IsPlayerOwner &&
                                        ((IsSaleByLord && !hero.IsLord) || (!IsSaleByLord && hero.IsLord)));

                // A missing, dead or mismatched hero is cleared through OwnerChange, which also
                // puts the property into WaitingForOwner and refreshes its label.
                if (hero == null || hero.IsDead || callOwnerChange)
                {
                    OwnerChange(null);
                }
                else
                {
                    SetOwner(hero);
                }
            }
        }
        /// <summary>
        /// Matches by StringId, so hero must be non-null.
        /// </summary>
        public virtual void TryRemoveHero(Hero hero)
        {
            if (OwnerStringId == hero.StringId)
            {
                OwnerChange(null);
            }
        }

        public PropertyMission GetPropertyMission()
        {
            // Delegates to the behavior singleton's mission handler; the result is not tied to
            // this property.
            return HousingBehavior.Instance.MissionHandler.GetPropertyMission();
        }

        public string GetDamagedIconSpriteName()
        {
            if (IsRaided)
            {
                return "SPGeneral\\GameMenu\\pillage_settlement_icon";
            }
            else if (IsDamaged)
            {
                return "SPGeneral\\MapEvents\\raid_icon";
            }
            else return string.Empty;
        }

        /// <summary>
        /// With useState, the raid icon wins over the damage icon; renovation alone keeps the house
        /// icon.
        /// </summary>
        public virtual string GetIconSpriteName(bool useState)
        {
            if (useState && GetDamagedIconSpriteName() != string.Empty)
            {
                return GetDamagedIconSpriteName();
            }
            else return "General\\Mission\\house";
        }

        public TextObject GetSettlementName()
        {
            return SettlementHousing.Settlement.Name;
        }

        public string GetSettlementStringId()
        {
            return SettlementHousing.Settlement.StringId;
        }

        /// <summary>
        /// The settlement's center locations are never reserved or renamed by a property.
        /// </summary>
        private bool LocationCanBeReserved()
        {
            return Location.StringId != "center" && Location.StringId != "village_center";
        }

        /// <summary>
        /// Stores the player-chosen name and shows it as the location's name and text. The name is
        /// used as the raw string of a new TextObject.
        /// </summary>
        public virtual void UpdateName(string newName)
        {
            Name = newName;
            TextObject text = new TextObject(Name);
            if (LocationCanBeReserved())
            {
                Location.ReserveLocation(text, text);
            }
        }

        /// <summary>
        /// UpdateNameAndGetTextByState may rewrite Name as a side effect before the label is
        /// reserved.
        /// </summary>
        public void UpdateLocationText()
        {
            TextObject text = UpdateNameAndGetTextByState();
            if (LocationCanBeReserved())
            {
                Location.ReserveLocation(text, text);
            }
        }

        /// <summary>
        /// Clearing the owner flags also clears Rented, so a property that changes hands stops
        /// being rented. The lord, damage, renovation and access flags are kept. For example,
        /// OwnerChange(Hero.MainHero) sets PlayerOwner, OwnerChange(null) sets WaitingForOwner, and
        /// forceToWaitForOwner gives WaitingForOwner even with a hero.
        /// </summary>
        public virtual void OwnerChange(Hero owner, bool forceToWaitForOwner = false)
        {
            SetOwner(owner);
            RemoveOwnerStates();
            AddState(owner == null || forceToWaitForOwner ? EnumState.WaitingForOwner : 
                GlobalHelper.IsMainHero(owner) ? EnumState.PlayerOwner : EnumState.NpcOwner);
            UpdateLocationText();
        }

        /// <summary>
        /// Copies owner and state from another property
        /// </summary>
        public void SyncProperty(Property propertyRef)
        {
            // The owner is set first, then the whole state word is overwritten with the other
            // property's flags. The location label is not refreshed here.
            SetOwner(propertyRef.Owner);
            CurrentState = propertyRef.CurrentState;
            SetIsLordProperty(propertyRef.IsSaleByLord);
        }

        /// <summary>
        /// Clearing before adding makes the call give the same result whether or not the flag was
        /// already set.
        /// </summary>
        public void SetIsLordProperty(bool isLord)
        {
            RemoveState(EnumState.IsLordProperty);
            if (isLord)
            {
                AddState(EnumState.IsLordProperty);
            }
        }

        /// <summary>
        /// Base properties report no escort position; subclasses return a real point.
        /// </summary>
        public virtual Vec3 GetPositionForEscort()
        {
            return Vec3.Invalid;
        }

        public virtual void InitializeEntitiesConroller()
        {
            // Controllers are created only when employees exist, usually after loading a saved
            // property.
            if(Employees.Count > 0)
            {
                ControllerHandler.InitializeEmployeesController(Employees);
            }
        }

        /// <summary>
        /// Base returns empty text; subclasses may return another text for a role.
        /// </summary>
        public virtual TextObject CanAddEmployee(Employee.EnumRole role)
        {
            return TextObject.Empty;
        }

        /// <summary>
        /// The saved record and its live controller are created together; agent can be null when
        /// there is no spawned agent yet.
        /// </summary>
        public virtual void AddEmployee(string characterStringId, Employee.EnumRole role, Agent agent = null)
        {
            Employee employee = new Employee(characterStringId, role);
            Employees.Add(employee);
            ControllerHandler.AddEmployeeController(employee, agent);
        }

        public void RemoveEmployee(EmployeeController employeeController)
        {
            // Looks up the saved record that belongs to the controller's employee.
            Employee employeeToremove = Employees.Find(e => e == employeeController.Employee);
            if (employeeToremove != null)
            {
                OnRemoveEmployee(employeeToremove);
            }
            // The controller is removed even when no saved record matched.
            ControllerHandler.RemoveController(employeeController);
        }

        public void RemoveEmployee(Agent agent)
        {
            // Agents without an employee controller are ignored.
            EmployeeController employeeController = ControllerHandler.GetEmployeeController(agent);
            if (employeeController != null)
            {
                RemoveEmployee(employeeController);
            }
        }

        public void RemoveEmployee(string characterStringId, Employee.EnumRole role)
        {
            // Removes only the first record with this character id and role, and leaves any
            // controller in place.
            Employee employeeToremove = Employees.Find(e => e.IsEqual(characterStringId, role));
            if (employeeToremove != null)
            {
                OnRemoveEmployee(employeeToremove);
            }
        }

        /// <summary>
        /// Override point for subclasses that need extra cleanup when an employee leaves.
        /// </summary>
        public virtual void OnRemoveEmployee(Employee employee)
        {
            Employees.Remove(employee);
        }

        /// <summary>
        /// Called when a prefab item is initialized from the mission; Use initialize dynamic prefab
        /// </summary>
        /// <param name="dynamicGameEntity"></param>
        public virtual void OnTargetPrefabInitialize(DynamicGameEntity dynamicGameEntity)
        {
            // Registers every mission target of the initialized entity with the controller
            // handler.
            ControllerHandler.AddMissionTargets(dynamicGameEntity.GetAllMissionTarget());
        }

        /// <summary>
        /// Called in mission loading before dynamic entities instantiate
        /// </summary>
        public virtual void BeforeDynamicEntitiesInstantiate(Scene scene)
        {

        }

        /// <summary>
        /// Called in mission loading after dynamic entities instantiate
        /// </summary>
        public virtual void AfterDynamicEntitiesInstantiate(Scene scene)
        {

        }

        public virtual void OnMissionTick(float dt)
        {
            // The frame time dt is not passed on to the controllers.
            if (ControllerHandler.HasController)
            {
                ControllerHandler.UpdateAllControllerTick();
            }
        }

        public virtual void OnEndMission()
        {
            // Controllers live only for the mission, while the saveable records stay.
            ControllerHandler.ClearController();
            for (int i = 0; i < GameEntitySaveables.Count; i++)
            {
                // Every record except animals gets its UUID blanked, so UUID lookups in
                // HasDynamicEntity, AddOrUpdateGameEntitySaveables and RemoveGameEntitySaveable no
                // longer match them by their old id.
                if (!(GameEntitySaveables[i] is AnimalSaveable))
                    GameEntitySaveables[i].UUID = string.Empty;
            }
        }

        public bool CanPlayerEnter(Location location)
        {

            // The debug setting lets the player into any property.
            if (Settings.DisplayMissionDebug) return true;

            // Tavern locations ignore ownership and only block entry during damage or renovation.
            if (GlobalHelper.IsLocationTavern(location.StringId)) return !IsDamagedOrRenovation;

            // Owners may enter unless they rent the property out; non-owners need temporary
            // access. For example, a rented player house refuses entry, and an intact mine with
            // TemporaryAccess allows it.
            bool canEnter = (IsPlayerOwner && !IsRented) || (!IsPlayerOwner && CanTemporaryAccess);
            return !IsDamagedOrRenovation && canEnter;
        }

        public string GetAreasNameRelated()
        {
            // Scans every property in the handler, not just this one, keeping area-related boxes
            // other than the main property.
            List<Property> propertyBoxes = PropertyHandler.GetAllProperty().FindAll(p => p is PropertyBox box && p != PropertyHandler.MainProperty && box.IsAreaRelated);
            string name = string.Empty;
            for (int i = 0; i < propertyBoxes.Count; i++)
            {
                name += propertyBoxes[i].GetTypeName();
                if (i != propertyBoxes.Count - 1)
                {
                    // Joins the names with commas, with the localized "and" text before the last
                    // one. For example, three names give "A, B and C", one name gives "A", and
                    // none gives an empty string.
                    name += i == propertyBoxes.Count - 2 ? $" {GameTexts.FindText("w_and")} " : ", ";
                }
            }
            return name;
        }

        public virtual TextObject GetTypeName()
        {
            return TextObject.Empty;
        }

        public TextObject GetTenantNameOrDefault()
        {
            // A house tenant's name takes priority over the owner's name.
            if (this is PropertyHouse propertyHouse && propertyHouse.Tenant != null) return propertyHouse.Tenant.Name;
            else if (Owner != null) return Owner.Name;
            else return TextObject.Empty;
        }

        public string GetDamageExplanation()
        {
            // Renovation is checked before raid and damage, so a property under repair shows only
            // the renovation text.
            if (IsUpgrade || IsRepair)
            {
                return $"{GameTexts.FindText("w_renovation")} ({GetDamageExplanationCoolDown()})";
            }
            else if (IsRaided)
            {
                return GameTexts.FindText("w_raided").ToString();
            }
            else if (IsDamaged)
            {
                // The damage wording depends on subtype: collapsed for mines, burning for forests,
                // damaged otherwise.
                if (this is PropertyMine) return GameTexts.FindText("w_collapsed").ToString();
                else if (this is PropertyForest) return GameTexts.FindText("w_burning").ToString();
                else return GameTexts.FindText("w_damaged").ToString();
            }
            else return string.Empty;
        }

        private TextObject GetDamageExplanationCoolDown()
        {
            // Fills the localized template with the day count and a lowercased day word chosen by
            // TextHelper from the same value.
            TextObject text = GameTexts.FindText("infos_renovation_time_left");
            text.SetTextVariable("COOLDOWN", Cooldown);
            text.SetTextVariable("DAY", TextHelper.GetTextDayByValue(Cooldown).ToString().ToLower());
            return text;
        }

        /// <summary>
        /// Builds the location label and rewrites Name as a side effect, except for a player-owned
        /// property, whose custom Name is kept.
        /// </summary>
        public TextObject UpdateNameAndGetTextByState()
        {
            TextObject text;
            // Unowned or waiting properties show their type with an unavailable tag; non-salable
            // subtypes skip this branch even without an owner.
            if (IsSalable && (Owner == null || HasState(EnumState.WaitingForOwner)))
            {
                text = new TextObject($"{GetTypeName()}\n[{GameTexts.FindText("w_unavailable")}]");
                Name = text.ToString();
                return text;
            }
            else
            {
                if (IsPlayerOwner)
                {
                    if (IsRented)
                    {
                        // The rented tag is shown on the label only; Name stays as typed, so
                        // "Home" displays as "Home (rented)".
                        text = new TextObject($"{Name} ({GameTexts.FindText("w_rented")})");
                    }
                    else
                    {
                        text = new TextObject(Name);
                    }
                }
                else
                {
                    if (IsDamagedOrRenovation)
                    {
                        // The damage suffix is appended further down, so the plain type name is
                        // used here.
                        text = GetTypeName();
                    }
                    else if (IsRented)
                    {
                        text = new TextObject($"{GetTypeName()} ({GameTexts.FindText("w_rented")})");
                    }
                    else if (CanBePurchased)
                    {
                        // The sale template receives the owner's name.
                        text = GameTexts.FindText("l_property_name_sale");
                        string ownerName = Owner == null ? string.Empty : Owner.Name.ToString();
                        text.SetTextVariable("OWNER_NAME", ownerName);
                    }
                    else if (CanTemporaryAccess)
                    {
                        text = new TextObject($"{GetTypeName()} ({GameTexts.FindText("w_accessible")})");
                    }
                    else
                    {
                        text = GetTypeName();
                    }

                    // For non-player properties, Name tracks the generated label.
                    Name = text.ToString();
                }

                // Any damage or renovation adds its explanation in brackets, for player-owned
                // properties too.
                if (IsUpgrade || IsRepair || IsDamaged || IsRaided)
                {
                    text = new TextObject(text + " (" + GetDamageExplanation() + ")");
                }

                if (!IsPlayerOwner)
                {
                    // Name is written again so it includes the damage suffix; the player's own
                    // name is left unchanged.
                    Name = text.ToString();
                }
                return text;
            }
        }

        public virtual int GetBasePrice()
        {
            return 0;
        }

        public virtual int GetAccessPrice()
        {
            return 0;
        }

        public int GetRepairTime()
        {
            // Repair time is level times the multiplier for location properties, and the
            // multiplier alone otherwise. For example, level 3 with a multiplier of 5 gives 15
            // days.
            return this is PropertyLocation property ? property.Level * Settings.RenovationCooldownMultiplier : Settings.RenovationCooldownMultiplier;
        }

        /// <summary>
        /// Enum.HasFlag checks that every bit of the argument is set.
        /// </summary>
        public bool HasState(EnumState enumState) => CurrentState.HasFlag(enumState);

        /// <summary>
        /// Bitwise OR sets the flag and keeps the others.
        /// </summary>
        public void AddState(EnumState enumState)
        {
            CurrentState |= enumState;
        }

        /// <summary>
        /// AND with the complement clears only this flag.
        /// </summary>
        public void RemoveState(EnumState enumState)
        {
            CurrentState &= ~enumState;
        }

        /// <summary>
        /// Clears only the ownership and tenancy flags; lord, damage, renovation and access flags
        /// survive.
        /// </summary>
        private void RemoveOwnerStates()
        {
            RemoveState(EnumState.PlayerOwner);
            RemoveState(EnumState.NpcOwner);
            RemoveState(EnumState.Rented);
            RemoveState(EnumState.WaitingForOwner);
        }

        public string GetStateDescription()
        {
            string stateDescription;

            // Without an owner, or while waiting for one, the description starts as unavailable,
            // whatever the other flags.
            if (Owner == null || HasState(EnumState.WaitingForOwner))
            {
                stateDescription = GameTexts.FindText("w_unavailable").ToString();
            }
            else
            {
                if (IsRented)
                {
                    stateDescription = GameTexts.FindText("w_rented").ToString();
                }
                else
                {
                    // An NPC owner that is not renting out is shown as vacant.
                    stateDescription = IsPlayerOwner ? GameTexts.FindText("w_bought").ToString() :
                        GameTexts.FindText("w_vacant").ToString();
                }
            }

            // Renovation is joined with a period and damage with brackets. For example, a damaged
            // NPC property gives "vacant (damaged)", and one under repair gives "vacant.
            // renovation (...)".
            if (IsDamagedOrRenovation)
            {
                if (IsUpgrade || IsRepair)
                {
                    stateDescription += ". " + GetDamageExplanation();
                }
                else
                {
                    stateDescription += " (" + GetDamageExplanation() + ")";
                }
            }
            return stateDescription;
        }

        public Color GetColorByState(bool lightColor = false)
        {
            GlobalHelper.EnumColor color;
            // Player-owned properties are red only when damaged or raided; under Upgrade or Repair
            // they stay green.
            if (IsPlayerOwner)
            {
                if (IsDamaged || IsRaided)
                {
                    color = lightColor ? GlobalHelper.EnumColor.Red_400 : GlobalHelper.EnumColor.Red_700;
                }
                else
                {
                    color = lightColor ? GlobalHelper.EnumColor.Green_400 : GlobalHelper.EnumColor.Green_700;
                }
            }
            else if(CanBePurchased || CanTemporaryAccess)
            {
                color = lightColor ? GlobalHelper.EnumColor.Blue_400 : GlobalHelper.EnumColor.Blue_700;
            }
            else
            {
                color = lightColor ? GlobalHelper.EnumColor.Red_400 : GlobalHelper.EnumColor.Red_700;
            }
            return GlobalHelper.GetColorByEnum(color);
        }

        public TextObject GetBuyOrSellText()
        {
            return GameTexts.FindText(IsPlayerOwner ? "w_sell" : "w_buy");
        }

        /// <summary>
        /// Resets the cooldown and clears raid, damage and waiting flags. A vacant result adds
        /// NpcOwner and clears Rented; a rented result only adds Rented, leaving the owner flags as
        /// they were. Repair and Upgrade are untouched.
        /// </summary>
        public void ChangeVaccantState(bool isVaccant)
        {
            Cooldown = 0;
            RemoveState(EnumState.Raided);
            RemoveState(EnumState.Damaged);
            RemoveState(EnumState.WaitingForOwner);

            if (isVaccant)
            {
                RemoveState(EnumState.Rented);
                AddState(EnumState.NpcOwner);
            }
            else
            {
                AddState(EnumState.Rented);
            }
            OnStateChange();
        }

        /// <summary>
        /// Also clears damage and raid, so the property comes back intact without access.
        /// </summary>
        public void ApplyRemoveTemporaryAccess()
        {
            RemoveState(EnumState.TemporaryAccess);
            RemoveState(EnumState.Damaged);
            RemoveState(EnumState.Raided);
            OnStateChange();
        }

        public void ApplyRepairState()
        {
            // The cooldown restarts from the repair time. For example, a location property at
            // level 2 with a multiplier of 5 gets 10 days.
            Cooldown = this.GetRepairTime();
            AddState(EnumState.Repair);
            RemoveState(EnumState.Damaged);
            RemoveState(EnumState.Raided);
            OnStateChange();
        }

        /// <summary>
        /// During renovation, damage extends the cooldown by 2 to 4 days (Next's upper bound is
        /// exclusive) instead of setting Damaged. The call has no guard, so each call in renovation
        /// extends it again.
        /// </summary>
        public void ApplyDamageState()
        {
            if (IsUpgrade || IsRepair)
            {
                Cooldown += GlobalHelper.Instance.Random.Next(2, 5);
            }
            else
            {
                AddState(EnumState.Damaged);
            }
            OnStateChange();
        }

        public void ApplyRaidedState()
        {
            // Repeated raids are ignored only once Raided is set; during renovation that flag is
            // not added, so each raid extends the cooldown again.
            if (!IsRaided)
            {
                if (IsUpgrade || IsRepair)
                {
                    Cooldown += GlobalHelper.Instance.Random.Next(2, 5);
                }
                else
                {
                    AddState(EnumState.Raided);
                }
                // Loot is taken only from player-owned properties.
                if (IsPlayerOwner)
                {
                    RemoveRandomItemFromChest();
                    RemoveRandomPlant();
                }

                OnStateChange();
            }
        }

        public void ApplyTemporaryAccessState()
        {
            // The flag is added only when access is not already possible, which also skips
            // properties that are damaged or under renovation.
            if (!CanTemporaryAccess)
            {
                AddState(EnumState.TemporaryAccess);
                OnStateChange();
            }
        }

        /// <summary>
        /// Subclasses can override this to react to state changes; the base only refreshes the
        /// label.
        /// </summary>
        public virtual void OnStateChange()
        {
            UpdateLocationText();
        }

        /// <summary>
        /// Always offers buy or sell, disabled during damage or renovation. Player owners also get
        /// rename and, when husbandry applies, a manage button.
        /// </summary>
        public virtual List<BuildMenuButtonVM> GetBannerButtons(Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnCliked)
        {
            List<BuildMenuButtonVM> buttonVMs = new List<BuildMenuButtonVM>();

            bool isBuy = !IsPlayerOwner;
            string buyText = $"{GetBuyOrSellText()} {GetTypeName()}";
            BuildMenuButtonVM buyButton = new BuildMenuButtonVM(buyText, 
                new BuildMenuButtonVM.BuildMenuButtonActionData(isBuy ? BuildMisssion.BuildAction.Buy : BuildMisssion.BuildAction.Sell), 
                onBtnCliked);

            buyButton.SetSprite("MapBar\\mapbar_icon3");
            buyButton.IsBtnEnabled = !IsDamagedOrRenovation;
            buttonVMs.Add(buyButton);

            if (IsPlayerOwner)
            {
                TextObject nameText = new TextObject("{=}{ACTION} {ENTITY_NAME}");
                nameText.SetTextVariable("ACTION", GameTexts.FindText("w_change_name"));
                nameText.SetTextVariable("ENTITY_NAME", GetTypeName());
                BuildMenuButtonVM nameButton = new BuildMenuButtonVM(nameText.ToString(), 
                    new BuildMenuButtonVM.BuildMenuButtonActionData(BuildMisssion.BuildAction.ChangeName), onBtnCliked);
                nameButton.SetSprite("MPGeneral\\MPScoreboard\\unmute_text_icon");
                buttonVMs.Add(nameButton);

                if(IsAnimalHusbandry || HasAnimalHusbandry)
                {
                    // Reuses the rename template with only the action replaced, so the entity name
                    // stays the same.
                    nameText.SetTextVariable("ACTION", GameTexts.FindText("w_manage"));
                    BuildMenuButtonVM manageButton = new BuildMenuButtonVM(nameText.ToString(),
                        new BuildMenuButtonVM.BuildMenuButtonActionData(BuildMisssion.BuildAction.ManageAnimalHusbandry), onBtnCliked);

                    manageButton.SetSprite("MapBar\\mapbar_icon5");
                    buttonVMs.Add(manageButton);
                }
            }

            return buttonVMs;
        }

        public bool HasDynamicEntity(DynamicGameEntity dynamicGameEntity)
        {
            // Entities are matched to saved records by UUID only.
            return GameEntitySaveables.Find(g => g.UUID == dynamicGameEntity.UUID) != null;
        }

        public virtual bool CanPlaceGameEntity(Vec3 position, DynamicGameEntity dynamicGameEntity)
        {
                // By default placement depends only on the player owning the property outright
                // with no damage or renovation; position and entity are ignored.
                return IsBuildAuthorized;
        }

        /// <summary>
        /// Called when entity is compeletly added to mission
        /// </summary>
        public virtual DynamicGameEntitySaveable AddDynamicGameEntity(DynamicGameEntity dynamicGameEntity, bool isNewEntity)
        {
            // The saved record is stored before the controllers are notified, so handlers see it
            // already linked to this property.
            DynamicGameEntitySaveable dynamicGameEntitySaveable = AddOrUpdateGameEntitySaveables(dynamicGameEntity);
            ControllerHandler.OnDynamicGameEnityAdded(dynamicGameEntity, isNewEntity);
            return dynamicGameEntitySaveable;
        }

        private DynamicGameEntitySaveable AddOrUpdateGameEntitySaveables(DynamicGameEntity dynamicGameEntity)
        {
            // Both the record and the live entity are pointed at this property, so either can
            // reach it.
            DynamicGameEntitySaveable gameEntitySaveable = dynamicGameEntity.GetDynamicGameEntitySaveable();

            gameEntitySaveable.Property = this;
            dynamicGameEntity.Property = this;

            // An existing record with the same UUID is replaced in place, keeping its position in
            // the list; otherwise the record is appended.
            int index = GameEntitySaveables.FindIndex(g => g.UUID == dynamicGameEntity.UUID);
            if (index == -1)
            {
                GameEntitySaveables.Add(gameEntitySaveable);
            }
            else
            {
                GameEntitySaveables[index] = gameEntitySaveable;
            }
            return gameEntitySaveable;
        }

        public virtual bool RemoveGameEntitySaveable(DynamicGameEntity dynamicGameEntity)
        {
            // Controllers are notified before the record is dropped; the result reports whether a
            // match was found.
            int index = GameEntitySaveables.FindIndex(g => g.UUID == dynamicGameEntity.UUID);
            if (index != -1)
            {
                ControllerHandler.OnDynamicGameEnityRemoved(dynamicGameEntity);
                GameEntitySaveables.RemoveAt(index);
            }
            return index != -1;
        }

        private void RemoveRandomItemFromChest()
        {
            // Every chest record is scanned, and each item stack rolls its own chance of being
            // stolen.
            List<GameEntityChestSaveable> gameEntityChestSaveables = GetEntitySaveable<GameEntityChestSaveable>();
            foreach (GameEntityChestSaveable gameEntity in gameEntityChestSaveables)
            {
                foreach (ItemRosterElement item in gameEntity.ItemRoster)
                {
                    bool isStolen = GlobalHelper.Instance.GetRandomBool(Settings.PropertyStolenItemPrecentChance);
                    if (isStolen)
                    {
                        // The amount removed is drawn from Random.Next(1, item.Amount), and a
                        // message reports the stolen item, the removed count and the remaining
                        // count.
                        int random = GlobalHelper.Instance.Random.Next(1, item.Amount);
                        gameEntity.ItemRoster.AddToCounts(item.EquipmentElement, -random);
                        TextHelper.DisplayMessage($"Stolen {item.EquipmentElement.Item.Name}; " +
                            $"Remove = {random}; CurrrentAmount = {item.Amount - random}", true);
                    }
                }
            }
        }

        /// <summary>
        /// Only field boxes lose plants, and only the saved records are removed; controllers are
        /// not notified.
        /// </summary>
        private void RemoveRandomPlant()
        {
            if (IsField)
            {
                // Walks backward so RemoveAt does not shift records that have not been checked
                // yet.
                for (int i = GameEntitySaveables.Count - 1; i >= 0; i--)
                {
                    DynamicGameEntitySaveable saveable = GameEntitySaveables[i];
                    if (saveable is GameEntityPlantSaveable)
                    {
                        bool isStolen = GlobalHelper.Instance.GetRandomBool(Settings.PropertyStolenItemPrecentChance);
                        if (isStolen)
                        {
                            GameEntitySaveables.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the saveables of type T in list order; the result is a new list, so removing
        /// from it does not change GameEntitySaveables.
        /// </summary>
        public List<T> GetEntitySaveable<T>() where T : DynamicGameEntitySaveable
        {
            List<T> gameEntityBoxSaveable = new List<T>();

            for (int i = 0; i < GameEntitySaveables.Count; i++)
            {
                T boxSaveable = GameEntitySaveables[i] as T;
                if (boxSaveable != null)
                {
                    gameEntityBoxSaveable.Add(boxSaveable);
                }
            }
            return gameEntityBoxSaveable;
        }

        public void RemoveAllEmployee()
        {
            // Each employee with a controller is removed through RemoveEmployee, which drops both
            // the record and the controller; records without a controller are then cleared in
            // bulk.
            if (ControllerHandler.HasController)
            {
                List<EmployeeController> employees = ControllerHandler.GetAllEmployeeController();
                foreach (EmployeeController employee in employees)
                {
                    RemoveEmployee(employee);
                }
            }
            Employees.Clear();
        }

        /// <summary>
        /// For player owners, employees are dismissed and each placed entity whose prefab maps to a
        /// build item refunds one item to the player's roster. The UUIDs of refunded entities are
        /// returned. The record list is reset for every owner.
        /// </summary>
        public virtual List<string> OnClearProperty()
        {
            List<string> gameEntitiesId = new List<string>();
            if (IsPlayerOwner)
            {
                RemoveAllEmployee();
                foreach (DynamicGameEntitySaveable gameEntitySaveable in GameEntitySaveables)
                {
                    gameEntitySaveable.OnRemove();
                    SelectItem item = ItemsHandler.GetBuildPrefabItemByPrefabName(gameEntitySaveable.Prefab);
                    if (item != null)
                    {
                        GlobalHelper.PlayerRosterAddToCounts(item.ItemObject, 1);
                        // Only refunded entities with a non-empty UUID are listed, so entities
                        // blanked by OnEndMission are refunded but not returned.
                        if (!string.IsNullOrEmpty(gameEntitySaveable.UUID))
                        {
                            gameEntitiesId.Add(gameEntitySaveable.UUID);
                        }
                    }
                }
            }
            GameEntitySaveables = new List<DynamicGameEntitySaveable>();
            return gameEntitiesId;
        }

        public bool IsOptionNeedRelationIncrease(PropertyDialogsOption.EnumOption option, Hero heroTalkingWith)
        {
            // Buy, rent, temporary access and repair raise relation only when a hero takes part in
            // the talk; every other option returns false.
            switch (option)
            {
                case PropertyDialogsOption.EnumOption.Buy:
                case PropertyDialogsOption.EnumOption.Rent:
                case PropertyDialogsOption.EnumOption.TemporaryAccess:
                case PropertyDialogsOption.EnumOption.Repair:
                    return heroTalkingWith != null;

            }
            return false;
        }

        private bool HasRemoveCooldown()
        {
            // Only Repair is counted down here; Upgrade cooldowns are not handled by this method.
            if (IsRepair)
            {
                Cooldown--;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called each day
        /// </summary>
        /// <returns>Return if repair state get removed</returns>
        public virtual bool HasApplyDailyCooldown()
        {
            // Returns true on every day a repair was counted down, not only on the day it ends.
            // For example, a cooldown of 1 drops to 0, Repair is removed, the label is refreshed
            // and true is returned.
            bool repairStateChange = HasRemoveCooldown();
            if (repairStateChange && Cooldown <= 0)
            {
                // Clamps to zero in case damage handling or the decrement pushed the value below
                // zero.
                Cooldown = 0;
                RemoveState(EnumState.Repair);
                OnStateChange();
            }

            return repairStateChange;
        }

        /// <summary>
        /// Called each week
        /// </summary>
        public virtual void ApplyWeeklyCooldown()
        {

        }
    }
}
