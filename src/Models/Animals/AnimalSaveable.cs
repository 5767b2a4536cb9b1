/*
 * Holds the saved record of one animal: its type, a bit-flag state combining sex and life stage,
 * birth and death days, timed cooldowns, a parent UUID string, and the item id and creation key
 * used to spawn it. An adult is built with rolled dates and placeholder parents; a fetus gets its
 * dates in HandleBirth, and HandleNextAge moves it through baby, adult and old. Family links are
 * not saved as objects: Initialize must be given all loaded animals so the stored "female|male"
 * UUID string can be resolved and linked both ways. SpawnAtPoint passes the creation key to a
 * patch through a static field around the spawn call.
 */
using Helpers;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Animals.AnimalDatas;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Patches;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models.Animals
{
    public class AnimalSaveable : DynamicGameEntitySaveable
    {
        /// <summary>
        /// Flags: State holds one sex bit plus one stage bit, for example Female with Adult is 2 |
        /// 16 = 18. Invalide is -1, which has every bit set.
        /// </summary>
        public enum EnumState
        {
            Invalide = -1,
            Male = 1 << 0,
            Female = 1 << 1,
            Fetus = 1 << 2,
            Baby = 1 << 3,
            Adult = 1 << 4,
            Old = 1 << 5,
        }

        /// <summary>
        /// Stored as an int in Type. All, AllSmall and AllBig are group values that
        /// IsSmallAnimalType and IsBigAnimalType accept alongside the concrete kinds.
        /// </summary>
        public enum EnumAnimalType
        {
            Invalid = 0,
            All,
            AllSmall,
            AllBig,
            Chicken,
            Geese,
            Sheep,
            Hoge,
            Cow,
            Horse,
            Cat,
            Dog
        }

        /// <summary>
        /// Stored as an int in Cooldown.Type, so the order of the members must stay as it is.
        /// </summary>
        public enum EnumAttribut
        {
            /// <summary>
            /// AddCooldown only creates entries for Gravid, Starve, Training, NoLocation and
            /// Mating; any other member reaches its default branch and adds nothing.
            /// </summary>
            None,
            Gravid,
            Starve,
            Training,
            NoLocation,
            Mating,
            MatingMale,
            MatingFemale,
            AdultAge,
            OldAgeBeforeDeath,
            DiedByOldAge
        }

        /// <summary>
        /// Written in place of a parent UUID in the family string; InitializeFamilies turns such a
        /// slot into a FamilyMember marked missing.
        /// </summary>
        public const string MISSING_FAMILY = "MISSING_FAMILY";
        public const string KILL_FAMILY = "KILL_FAMILY";

        /// <summary>
        /// GetAnimalTypeByStringId matches these as substrings, so any id containing one of them,
        /// such as one containing "hunter", counts as a horse.
        /// </summary>
        public static string[] HORSE_STRING_ID = new string[]
        {
            "sumpter_horse",
            "saddle_horse",
            "aserai_horse",
            "battania_horse",
            "empire_horse",
            "khuzait_horse",
            "sturgia_horse",
            "vlandia_horse",
            "hunter",
            "charger",
            "war_horse"
        };
        /// <summary>
        /// Not a saved field. SpawnAtPoint clears it first and sets it only after a spawn succeeds;
        /// GetOffspringsSpawnable skips animals where it is true.
        /// </summary>
        public bool HasSpawn = false;

        /// <summary>
        /// Cache for the item looked up from StringId; the ItemObjectBase getter refreshes it.
        /// </summary>
        ItemObject _itemObjectBase;
        AnimalData _animalData;

        #region SaveableField
        //Save
        [SaveableField(1)]
        public int Type = 0;
        [SaveableField(2)]
        public int State = 0;
        [SaveableField(5)]
        public string Name = string.Empty;
        [SaveableField(3)]
        CampaignTime _birthDay;
        /// <summary>
        /// An absolute campaign day, compared directly with CampaignTime.Now.ToDays in IsDead and
        /// OldAge.
        /// </summary>
        [SaveableField(4)]
        float _deathDay = 0;
        [SaveableField(6)]
        public string StringId = string.Empty;
        /// <summary>
        /// Empty until the first spawn stores the agent's key; later spawns pass it back through
        /// the patch.
        /// </summary>
        [SaveableField(7)]
        public string HorseCreationKey = string.Empty;
        [SaveableField(8)]
        public List<Models.DynamicGameEntities.Cooldown> Cooldowns = new List<Models.DynamicGameEntities.Cooldown>();
        [SaveableField(9)]
        public string UUID = string.Empty;
        /// <summary>
        /// Either empty, meaning no recorded parents, or two UUIDs joined by '|', female first as
        /// SetParent writes them; a slot may hold MISSING_FAMILY.
        /// </summary>
        [SaveableField(10)]
        string _familiesUUID = string.Empty;
        /// <summary>
        /// Not saved; InitializeFamilies rebuilds it from _familiesUUID and the other loaded
        /// animals.
        /// </summary>
        public List<FamilyMember> Families { get; private set; } = new List<FamilyMember>();

        public override bool CanBeInstantiate { get; } = false;
        #endregion

        #region Properties
        /// <summary>
        /// Years elapsed since the stored birthday.
        /// </summary>
        public float Age => _birthDay.ElapsedYearsUntilNow;
        public ItemObject ItemObjectBase
        {
            get
            {
                // Reloads when StringId is set and the cache is empty or holds another id, so
                // after UpdateHorseTier changes StringId the next read returns the new tier's
                // item. A value given to the setter is likewise replaced if its StringId differs.
                if (!string.IsNullOrEmpty(StringId) && (_itemObjectBase == null || (_itemObjectBase != null && _itemObjectBase.StringId != StringId)))
                {
                    _itemObjectBase = ItemsHandler.GetItemObject(StringId);
                }
                // Falls back to DefaultItems.Trash when the lookup fails or StringId is empty with
                // nothing cached; SpawnAtPoint refuses to spawn Trash.
                if (_itemObjectBase == null) _itemObjectBase = DefaultItems.Trash;
                return _itemObjectBase;
            }
            set
            {
                _itemObjectBase = value;
            }
        }

        public AnimalData AnimalData
        {
            get
            {
                // Built once from the current type and sex, then kept; later changes to Type or
                // the Female flag do not rebuild it.
                if (_animalData == null) _animalData = AnimalData.GetAnimalData(AnimalType, IsFemale);
                return _animalData;
            }
            set => _animalData = value;
        }

        public EnumAnimalType AnimalType
        {
            get => (EnumAnimalType)Type;
            set => Type = (int)value;
        }
        public EnumState CurrentState
        {
            get => (EnumState)State;
            set => State = (int)value;
        }
        public bool IsFemale => HasState(EnumState.Female);
        public bool IsBaby => HasState(EnumState.Baby);
        public bool IsAdult => HasState(EnumState.Adult);
        public bool IsOld => HasState(EnumState.Old);
        /// <summary>
        /// Days left until old age: the death day minus the old-age span, less today. Example:
        /// death day 1000 with OldAgeBeforeDeath 50 on day 900 gives 50.
        /// </summary>
        public float OldAge => _deathDay - (float)CampaignTime.Days(AnimalData.OldAgeBeforeDeath).ToDays - (float)CampaignTime.Now.ToDays;
        /// <summary>
        /// A fetus cannot be spawned; baby, adult and old animals can.
        /// </summary>
        public bool CanSpawn => !HasState(EnumState.Fetus);
        /// <summary>
        /// True as soon as any parent string is stored, even one made only of MISSING_FAMILY slots.
        /// </summary>
        public bool HasParent => !string.IsNullOrEmpty(_familiesUUID);
        #endregion

        /// <summary>
        /// Leaves every field at its default; Families stays empty until Initialize runs.
        /// </summary>
        public AnimalSaveable()
        {

        }

        /// <summary>
        /// An adult gets dates and two placeholder parents now. A fetus gets neither; HandleBirth
        /// later rolls its dates and SetParent records its parents.
        /// </summary>
        public AnimalSaveable(AnimalData animalData, string stringId, bool isAdult) : base()
        {
            UUID = GlobalHelper.GetNewGuid();
            // AnimalData is set before the state flags so the lazy getter never builds a second
            // copy from the still-empty Type and State.
            AnimalData = animalData;
            AnimalType = animalData.GetAnimalType();
            Name = NameHelper.GetRandomAnimalName(animalData.IsFemale);
            StringId = stringId;
            AddState(animalData.IsFemale ? EnumState.Female : EnumState.Male);
            AddState(isAdult ? EnumState.Adult : EnumState.Fetus);
            if (isAdult)
            {
                SetBirthAndDeath();
                Families.Add(new FamilyMember(FamilyMember.EnumMemberType.Mother, false));
                Families.Add(new FamilyMember(FamilyMember.EnumMemberType.Father, false));
            }
        }

        /// <summary>
        /// Init parent..
        /// </summary>
        /// <param name="animalSaveables"></param>
        public void Initialize(List<AnimalSaveable> animalSaveables)
        {
            // Needs the full list of loaded animals, since parent UUIDs are looked up in it and
            // each parent found also gets this animal added as a child.
            InitializeFamilies(animalSaveables);
        }

        void InitializeFamilies(List<AnimalSaveable> animalSaveables)
        {
            // Starts from an empty list, so repeated calls do not pile up this animal's own
            // entries.
            Families = new List<FamilyMember>();

            if (HasParent)
            {
                string[] parents = GetFamiliesUUID();
                // For a missing slot, its index is cast straight to FamilyMember.EnumMemberType to
                // name the member.
                for (int i = 0; i < parents.Length; i++)
                {
                    string uuid = parents[i];
                    if (uuid == MISSING_FAMILY)
                    {
                        Families.Add(new FamilyMember((FamilyMember.EnumMemberType)i, true));
                    }
                    else
                    {
                        // A UUID not found in the list adds no entry for that slot.
                        AnimalSaveable animal = animalSaveables.Find(a => a.UUID == uuid);
                        if (animal != null)//Parent
                        {
                            AddFamilyMember(animal, false);
                            // Mirrors the link: the parent records this animal with isChild true;
                            // AddFamilyMember ignores a repeat.
                            animal.AddFamilyMember(this, true);
                        }
                    }
                }
            }
            else
            {
                // No parent string: two placeholder entries for mother and father, the same as a
                // newly built adult.
                Families.Add(new FamilyMember(FamilyMember.EnumMemberType.Mother, false));
                Families.Add(new FamilyMember(FamilyMember.EnumMemberType.Father, false));
            }
        }

        #region State
        public bool HasState(EnumState enumState)
        {
            // HasFlag is true only when every bit of the argument is present; once State is
            // Invalide (-1), every check returns true.
            return CurrentState.HasFlag(enumState);
        }

        public void AddState(EnumState enumState)
        {
            // OR only adds a bit and never clears the previous stage, so stage changes must remove
            // the old bit as HandleNextAge does.
            CurrentState |= enumState;
        }

        public void RemoveState(EnumState enumState)
        {
            CurrentState = CurrentState & ~enumState;
        }

        #endregion

        #region Next Age

        void SetBirthAndDeath()
        {
            // An adult is backdated by a random adult age, a newborn starts today. The death day
            // is computed from this birthday, so it must be set first; for example LifeMin 10 and
            // LifeMax 15 roll between 10 and 16 years past the birthday.
            SetBirthDay(IsAdult ? HeroHelper.GetRandomBirthDayForAge(AnimalData.GetRandomAdultAgeByMode()) : CampaignTime.Now);
            // The death day is the birthday plus the life span rolled in years. The +1 widens the
            // upper bound of the float range.
            SetDeathDay((float)(_birthDay.ToDays + MBRandom.RandomFloatRanged(AnimalData.LifeMin, AnimalData.LifeMax + 1) * CampaignTime.DaysInYear));
        }

        public void SetBirthDay(CampaignTime birthday)
        {
            _birthDay = birthday;
        }

        /// <summary>
        /// Takes an absolute campaign day, not a span.
        /// </summary>
        public void SetDeathDay(float deathDay)
        {
            _deathDay = deathDay;
        }

        /// <summary>
        /// Animal Dead?
        /// </summary>
        /// <returns></returns>
        public bool IsDead() => _deathDay <= CampaignTime.Now.ToDays;

        /// <summary>
        /// Pass to next age.
        /// </summary>
        public void HandleNextAge()
        {
            // Stages advance Fetus to Baby to Adult to Old, one step per call. Past Old, or with
            // no stage bit, State becomes Invalide, which also overwrites the sex bit.
            if (HasState(EnumState.Fetus))
            {
                RemoveState(EnumState.Fetus);
                AddState(EnumState.Baby);
            }
            else if (HasState(EnumState.Baby))
            {
                RemoveState(EnumState.Baby);
                AddState(EnumState.Adult);
            }
            else if (HasState(EnumState.Adult))
            {
                RemoveState(EnumState.Adult);
                AddState(EnumState.Old);
            }
            else
            {
                CurrentState = EnumState.Invalide;
            }
        }
        /// <summary>
        /// Handle new born..
        /// </summary>
        public void HandleBirth()
        {
            // After the stage moves from Fetus to Baby, IsAdult is false, so SetBirthAndDeath sets
            // the birthday to now.
            HandleNextAge();
            SetBirthAndDeath();
        }

        #endregion

        #region Cooldown

        /// <summary>
        /// Return true if current animal has cooldown enumcooldown
        /// </summary>
        /// <param name="enumcooldown"></param>
        /// <returns></returns>
        public bool HasCooldown(EnumAttribut enumcooldown)
        {
            // An empty list returns false without searching.
            if (Cooldowns.Count > 0)
            {
                return (Cooldowns.FindIndex(c => c.Type == (int)enumcooldown)) != -1;
            }
            return false;
        }

        /// <summary>
        /// Add a new cooldown if not already present..
        /// </summary>
        /// <param name="enumCooldown"></param>
        public void AddCooldown(EnumAttribut enumCooldown)
        {
            // At most one cooldown of each kind; an existing one keeps its remaining time.
            if (HasCooldown(enumCooldown))
            {
                //Already has cooldown, no need to increment
                return;
            }
            int cooldown;
            switch (enumCooldown)
            {
                case EnumAttribut.Gravid://Gravid is only for females..
                    {
                        // A male asked for Gravid gets no cooldown.
                        if (!IsFemale)
                        {
                            return;
                        }
                        cooldown = AnimalData.GetRandomPregnancyDays();
                        break;
                    }
                case EnumAttribut.Starve:
                    {
                        cooldown = AnimalData.StarveDays;
                        break;
                    }
                case EnumAttribut.Training:
                    {
                        cooldown = AnimalData.TrainingCooldown;
                        break;
                    }
                case EnumAttribut.NoLocation:
                    {
                        if (IsBaby)
                        {
                            return;//Baby, don't get altered that he is outside of a stable..
                        }
                        cooldown = AnimalData.NoLocationCooldown;
                        break;
                    }
                case EnumAttribut.Mating:
                    {
                        cooldown = AnimalData.MatingCooldown;
                        break;
                    }
                default:
                    {
                        return;
                    }
            }
            // A zero from the data becomes 1, so an added cooldown always has a positive duration.
            if (cooldown == 0) cooldown = 1;
            Cooldowns.Add(new Cooldown((int)enumCooldown, cooldown));
        }

        /// <summary>
        /// Remove a cooldown..
        /// </summary>
        /// <param name="enumCooldown"></param>
        public void RemoveCooldown(EnumAttribut enumCooldown)
        {
            // Removes only the first entry of that kind and does nothing if none exists.
            int cooldownIndex = Cooldowns.FindIndex(c => c.Type == (int)enumCooldown);
            if (cooldownIndex >= 0)
            {
                Cooldowns.RemoveAt(cooldownIndex);
            }
        }

        /// <summary>
        /// Return cooldown for type enumCooldown
        /// </summary>
        /// <param name="enumCooldown"></param>
        /// <returns></returns>
        public Cooldown GetCooldown(EnumAttribut enumCooldown)
        {
            // Returns null when the animal has no cooldown of that kind.
            return Cooldowns.Find(c => c.Type == (int)enumCooldown);
        }

        #endregion

        #region Training
        /// <summary>
        /// Return true if the animal can train
        /// </summary>
        /// <returns></returns>
        public bool CanTrainningWithCooldown()
        {
            // Training is blocked while any Training, Starve, Gravid or NoLocation cooldown is
            // present; Mating does not block it.
            return Cooldowns.FindAll(c => c.Type == (int)EnumAttribut.Training || c.Type == (int)EnumAttribut.Starve || c.Type == (int)EnumAttribut.Gravid || c.Type == (int)EnumAttribut.NoLocation).Count == 0;
        }

        public bool CanTrainning()
        {
            // Needs a horse whose id has a next tier, that is neither baby nor old and has no
            // blocking cooldown.
            return AnimalType == EnumAnimalType.Horse && HorseData.GetNextTier(StringId) != string.Empty && !IsBaby && !IsOld && CanTrainningWithCooldown();
        }

        public void UpdateHorseTier()
        {
            // An empty result means no higher tier, and StringId is left as it is.
            string newHorseStringId = HorseData.GetNextTier(StringId);
            if (newHorseStringId != string.Empty)
            {
                StringId = newHorseStringId;
            }
        }

        #endregion

        #region Spawn
        /// <summary>
        /// Spawn current animal..
        /// </summary>
        /// <param name="gameEntity"></param>
        /// <param name="spawnAsChild"></param>
        /// <returns></returns>
        public virtual Agent SpawnAtPoint(GameEntity gameEntity, bool spawnAsChild)
        {
            // Spawns at the entity's world-space frame.
            return SpawnAtPoint(gameEntity.GetGlobalFrame(), spawnAsChild);
        }

        /// <summary>
        /// Spawn current animal..
        /// </summary>
        /// <param name="matrixFrame"></param>
        /// <param name="spawnAsChild"></param>
        /// <returns></returns>
        public virtual Agent SpawnAtPoint(MatrixFrame matrixFrame, bool spawnAsChild)
        {
            // Cleared first so a refused spawn leaves the animal marked as not spawned.
            HasSpawn = false;
            // Trash stands for an unresolved item; nothing is spawned and null is returned.
            if (ItemObjectBase != DefaultItems.Trash)
            {
                if (spawnAsChild)
                {
                    // An offspring is shifted one unit along world x from the given point.
                    matrixFrame.origin.x += 1f;
                }
                ItemRosterElement equipmentElementBase = new ItemRosterElement(ItemObjectBase, 0, null);
                // The key lives in a static field of the patch only during SpawnMonster and is
                // reset to empty right after; on the first spawn it is empty.
                CreateHorseAgentFromRosterElementsPatch.HorseCreationKey = HorseCreationKey;
                Vec2 direction = matrixFrame.rotation.f.AsVec2;
                Agent animal = Mission.Current.SpawnMonster(equipmentElementBase, new ItemRosterElement(), ref matrixFrame.origin, ref direction, -1);
                if (string.IsNullOrEmpty(HorseCreationKey))
                {
                    // The first spawn stores the agent's key so the same key is handed over on
                    // later spawns.
                    HorseCreationKey = animal.HorseCreationKey;
                }
                CreateHorseAgentFromRosterElementsPatch.HorseCreationKey = string.Empty;
                HasSpawn = true;
                return animal;
            }
            return null;
        }
        #endregion

        #region Parent

        /// <summary>
        /// Set current animal has new born and set a parent
        /// </summary>
        public void SetParent(AnimalSaveable female, AnimalSaveable male)
        {
            // Stored as "femaleUUID|maleUUID". Only this animal's Families gets the parents here;
            // the parents' own lists are not changed.
            _familiesUUID = female.UUID + "|" + male.UUID;
            AddFamilyMember(female, false);
            AddFamilyMember(male, false);
        }

        public void AddFamilyMember(AnimalSaveable animalSaveable, bool isChild)
        {
            // Matching is by animal reference, so the same animal is listed once.
            if (Families.Find(p => p.Animal == animalSaveable) == null)
            {
                Families.Add(new FamilyMember(animalSaveable, isChild));
            }
        }

        public int GetOffspringCount()
        {
            // Counts Daughter and Son entries, including any whose animal was not resolved.
            return Families.FindAll(f => (f.MemberType == FamilyMember.EnumMemberType.Daughter || f.MemberType == FamilyMember.EnumMemberType.Son)).Count;
        }

        public List<FamilyMember> GetOffspringsSpawnable()
        {
            // Keeps offspring that were resolved, are still babies and have not been spawned since
            // HasSpawn was last reset.
            return Families.FindAll(f => f.Animal != null && f.Animal.IsBaby && !f.Animal.HasSpawn && (f.MemberType == FamilyMember.EnumMemberType.Daughter || f.MemberType == FamilyMember.EnumMemberType.Son));
        }
        /// <summary>
        /// Return true if current animal is female and has pending offspring to spawn
        /// </summary>
        /// <returns></returns>
        public bool IsMotherAndHasOffspringSpawnable() => IsFemale && GetOffspringsSpawnable().Count > 0;

        public string[] GetFamiliesUUID()
        {
            // "a|b" becomes ["a", "b"]; with no parent string the result is an empty array.
            return HasParent ? _familiesUUID.Split('|') : new string[0];
        }

        /// <summary>
        /// Return true if current animal is same family..
        /// </summary>
        /// <param name="animalSaveable"></param>
        /// <returns></returns>
        public bool IsSameFamily(AnimalSaveable animalSaveable) => GetFamiliesUUID().Contains(animalSaveable.UUID);

        /// <summary>
        /// Return true if current animal has mother..
        /// Or if animal is animalSaveable.
        /// </summary>
        /// <returns></returns>
        public bool HasMother(AnimalSaveable animalSaveable = null)
        {
            // With an argument, checks for that exact animal as mother; without, any Mother entry
            // that is neither missing nor unknown counts.
            if (animalSaveable != null)
            {
                return Families.Find(f => f.MemberType == FamilyMember.EnumMemberType.Mother && f.Animal == animalSaveable) != null;
            }
            return Families.Find(f => f.MemberType == FamilyMember.EnumMemberType.Mother && !f.IsMissing && !f.IsUnknow) != null;
        }

        public void UpdateFamilyUUID(AnimalSaveable animalSaveable, string newValue)
        {
            // Rebuilds the string with '|' between slots; for example replacing parent b in "a|b"
            // with MISSING_FAMILY gives "a|MISSING_FAMILY".
            string valueToSet = string.Empty;
            string[] values = GetFamiliesUUID();
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] == animalSaveable.UUID) values[i] = newValue;
                valueToSet += values[i];
                if (i < values.Length - 1) valueToSet += "|";
            }
            _familiesUUID = valueToSet;
        }

        public void RemoveFamilyMember(AnimalSaveable animalToRemove)
        {
            // Removes only the first entry pointing at that animal; no-op when absent.
            FamilyMember member = Families.Find(f => f.Animal == animalToRemove);
            if (member != null)
            {
                Families.Remove(member);
            }
        }

        /// <summary>
        /// Return true if current animal is better than animalSaveable..
        /// </summary>
        /// <param name="animalSaveable"></param>
        /// <returns></returns>
        public bool IsBestThanOther(AnimalSaveable animalSaveable) => HorseData.GetHorseComponentSum(ItemObjectBase) > HorseData.GetHorseComponentSum(animalSaveable.ItemObjectBase);
        #endregion

        #region Static
        /// <summary>
        /// Return the AnimalType from the StringId..
        /// </summary>
        /// <param name="stringId"></param>
        /// <returns></returns>
        public static EnumAnimalType GetAnimalTypeByStringId(string stringId)
        {
            // A substring match against HORSE_STRING_ID: "empire_horse" gives Horse, an id
            // containing none of the entries gives Invalid.
            if (HORSE_STRING_ID.FindIndex(s => stringId.Contains(s)) != -1)
            {
                return EnumAnimalType.Horse;
            }
            return EnumAnimalType.Invalid;
        }

        /// <summary>
        /// Return true ifthe animalType and stringId are fitting each other..
        /// </summary>
        /// <param name="animalType"></param>
        /// <param name="stringId"></param>
        /// <returns></returns>
        public static bool IsAnimalTypeAutorizedStringId(EnumAnimalType animalType, string stringId)
        {
            EnumAnimalType animalTypeStringId = GetAnimalTypeByStringId(stringId);
            // Only horses can be authorized; any other type returns false, since no other type is
            // recognized from an id.
            if (animalType == EnumAnimalType.Horse && animalTypeStringId == EnumAnimalType.Horse)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Return true if the animal type can be put on a standard stable..
        /// </summary>
        /// <param name="animalType"></param>
        /// <returns></returns>
        public static bool IsSmallAnimalType(EnumAnimalType animalType)
        {
            // All and AllSmall count as small along with chicken, geese, cat and dog; Horse does
            // not.
            switch (animalType)
            {
                case EnumAnimalType.All:
                case EnumAnimalType.AllSmall:
                case EnumAnimalType.Chicken:
                case EnumAnimalType.Geese:
                case EnumAnimalType.Cat:
                case EnumAnimalType.Dog:
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Return true if the animal type can be put into a big stable..
        /// </summary>
        /// <param name="animalType"></param>
        /// <returns></returns>
        public static bool IsBigAnimalType(EnumAnimalType animalType)
        {
            // All and AllBig count as big along with sheep, Hoge, cow and horse.
            switch (animalType)
            {
                case EnumAnimalType.All:
                case EnumAnimalType.AllBig:
                case EnumAnimalType.Sheep:
                case EnumAnimalType.Hoge:
                case EnumAnimalType.Cow:
                case EnumAnimalType.Horse:
                    {
                        return true;
                    }
            }
            return false;
        }

        #endregion


        /// <summary>
        /// Handle item object when remove current animal (Give back item)
        /// </summary>
        public override void OnRemove()
        {
            // Base handling runs first. Then one item goes to the player roster: a baby gives the
            // "sumpter_horse" item, an old animal "old_horse", any other its own item, which is
            // Trash if unresolved.
            base.OnRemove();
            ItemObject itemObject = ItemObjectBase;
            if (IsBaby) itemObject = ItemsHandler.GetItemObject("sumpter_horse");
            else if (IsOld) itemObject = ItemsHandler.GetItemObject("old_horse");
            GlobalHelper.PlayerRosterAddToCounts(itemObject, 1, true);
        }
    }
}
