/*
 * Runs a housing property that keeps livestock. The property's animals, feeders, shelters and
 * training spots are all stored in its list of saved game entities. HasApplyDailyCooldown ages the
 * animals, counts down their cooldowns and resolves the ones that expire: births, deaths, finished
 * training and mating. It then feeds the animals from the feeders, refilling them from chests or
 * making animals starve when food runs short. ApplyWeeklyCooldown pairs idle adults for mating.
 * Entity placement, hiring, kills and removals come through PropertyBox overrides;
 * AnimalHusbandryHandler tracks placed prefabs and ControllerHandler drives the spawned animal
 * agents.
 */
using LifeInCalradia_Housing.Controllers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.Animals.AnimalDatas;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.Properties
{
    public class PropertyBoxAnimalHusbandry : PropertyBox
    {
        /// <summary>
        /// Animal kind this property is set up for, cast from the box XML's integer. It decides
        /// which breeding entities may be placed here and which animal data stands in for food use
        /// when the property has no animals.
        /// </summary>
        public AnimalSaveable.EnumAnimalType AnimalType;
        /// <summary>
        /// Rebuilt in the constructor and again in Initialize, and cleared when the property is
        /// cleared or a mission ends. Placed animal prefabs are registered with it again through
        /// AddDynamicGameEntity and OnTargetPrefabInitialize.
        /// </summary>
        public AnimalHusbandryHandler HusbandryHandler;

        /// <summary>
        /// Fetuses are not counted, so a property holding only unborn animals reports no animals.
        /// </summary>
        public bool HasAnimals => GetAllAnimalSaveable().Count > 0;
        public bool HasConsumer => GetAllConsumerSaveable().Count > 0;

        public PropertyBoxAnimalHusbandry(Location location, SettlementHousing settlementHousing, Handlers.PropertyHandler propertyHandler, DynamicBoxXml entityBoxXml) : base(location, settlementHousing, propertyHandler, entityBoxXml)
        {
            AnimalType = (AnimalSaveable.EnumAnimalType)entityBoxXml.AnimalType;
            HusbandryHandler = new AnimalHusbandryHandler(this);
        }

        public override void Initialize(Location location, SettlementHousing settlementHousing, Handlers.PropertyHandler propertyHandler)
        {
            base.Initialize(location, settlementHousing, propertyHandler);

            HusbandryHandler = new AnimalHusbandryHandler(this);

            // Runs after the base has set the entity list, so the animals it initializes are the
            // ones loaded for this property.
            InitializeAnimals();
        }

        private void InitializeAnimals()
        {
            // Fetuses are included here, unlike the default, so every animal gets the full list
            // and can find its unborn relatives in it.
            List<AnimalSaveable> animals = GetAllAnimalSaveable(false);
            for (int i = 0; i < animals.Count; i++)
            {
                animals[i].Initialize(animals);
            }
        }

        /// <summary>
        /// Builds a new list on each call, so callers may filter, shuffle or change it without
        /// touching GameEntitySaveables. Fetuses are left out by default. Shuffling goes through
        /// GlobalHelper's shared random helper.
        /// </summary>
        public List<AnimalSaveable> GetAllAnimalSaveable(bool excludeFetus = true, bool isShuffle = false)
        {
            List<AnimalSaveable> lstAnimalSaveable = new List<AnimalSaveable>();
            for (int f = 0; f < GameEntitySaveables.Count; f++)
            {
                AnimalSaveable saveable = GameEntitySaveables[f] as AnimalSaveable;
                if (saveable != null)
                {
                    if (excludeFetus && saveable.HasState(AnimalSaveable.EnumState.Fetus))
                        continue;

                    lstAnimalSaveable.Add(saveable);
                }
            }

            if (isShuffle)
                GlobalHelper.Instance.Shuffle(lstAnimalSaveable);

            return lstAnimalSaveable;
        }

        public List<AnimalSaveable> GetAllAnimalSaveableSpawnable()
        {
            // Adults and old animals are always spawned. Babies are spawned only when HasParent is
            // false for them.
            return GetAllAnimalSaveable().FindAll(a => a.IsAdult || a.IsOld || (a.IsBaby && !a.HasParent));
        }

        private AnimalSaveable GetRandomAnimalSaveable(AnimalSaveable.EnumAttribut cooldownExclude = AnimalSaveable.EnumAttribut.None)
        {
            // With the default None, any animal except a fetus can be picked. With a cooldown type
            // given, animals already carrying that cooldown are skipped. Returns null when nothing
            // is left to pick.
            List<AnimalSaveable> lstAnimalSaveable = GetAllAnimalSaveable().FindAll(a => cooldownExclude == AnimalSaveable.EnumAttribut.None || !a.HasCooldown(cooldownExclude));
            if (lstAnimalSaveable.Count > 0)
            {
                int i = GlobalHelper.Instance.Random.Next(lstAnimalSaveable.Count);
                return lstAnimalSaveable[i];
            }
            return null;
        }

        public List<GameEntityConsumerSaveable> GetAllConsumerSaveable()
        {
            // Collects feeders and other consumer entities in their stored order.
            // ApplyDailyConsumerCooldown drains them in that same order.
            List<GameEntityConsumerSaveable> lstConsumerDynamicGameEntitySaveable = new List<GameEntityConsumerSaveable>();
            for (int i = 0; i < GameEntitySaveables.Count; i++)
            {
                GameEntityConsumerSaveable gameEntitySaveable = GameEntitySaveables[i] as GameEntityConsumerSaveable;
                if (gameEntitySaveable != null)
                    lstConsumerDynamicGameEntitySaveable.Add(gameEntitySaveable);
            }

            return lstConsumerDynamicGameEntitySaveable;
        }

        public override void SetDynamicGameEntityBoxXml(DynamicBoxXml entityBoxXml)
        {
            base.SetDynamicGameEntityBoxXml(entityBoxXml);
            // Read again here so that swapping the box definition also changes which breeding
            // entities IsDynamicGameEntityAuthorized accepts.
            AnimalType = (AnimalSaveable.EnumAnimalType)entityBoxXml.AnimalType;
        }

        /// <summary>
        /// Only breeding entities are restricted; any other entity is accepted. Example: a breeding
        /// entity typed AllSmall is accepted only if IsSmallAnimalType holds for this property's
        /// AnimalType. An entity or property typed All always matches. Otherwise the two types must
        /// be equal.
        /// </summary>
        private bool IsDynamicGameEntityAuthorized(DynamicGameEntity dynamicGameEntity)
        {
            GameEntityBreeding dynamicGameEntityBreeding = dynamicGameEntity as GameEntityBreeding;
            if (dynamicGameEntityBreeding != null)
            {
                if (dynamicGameEntityBreeding.AnimalType == AnimalSaveable.EnumAnimalType.All || AnimalType == AnimalSaveable.EnumAnimalType.All)
                    return true;
                else if (dynamicGameEntityBreeding.AnimalType == AnimalSaveable.EnumAnimalType.AllSmall)
                    return AnimalSaveable.IsSmallAnimalType(AnimalType);
                else if (dynamicGameEntityBreeding.AnimalType == AnimalSaveable.EnumAnimalType.AllBig)
                    return AnimalSaveable.IsBigAnimalType(AnimalType);
                else
                    return AnimalType == dynamicGameEntityBreeding.AnimalType;
            }
            return true;
        }

        public override bool CanPlaceGameEntity(Vec3 position, DynamicGameEntity dynamicGameEntity)
        {
            // The type check runs first and short-circuits, so the base placement test runs only
            // for authorized entities.
            return IsDynamicGameEntityAuthorized(dynamicGameEntity) && base.CanPlaceGameEntity(position, dynamicGameEntity);
        }

        public override void AfterDynamicEntitiesInstantiate(Scene scene)
        {
            base.AfterDynamicEntitiesInstantiate(scene);

            // The scene's default spawn points are changed only when the player owns the property.
            if (IsPlayerOwner)
            {
                RemoveGameEntitiesFromDefaultScene(scene);
            }
        }

        /// <summary>
        /// Finds scene entities tagged sp_horse or sp_cow; the tag names are joined with "|" into
        /// one tag expression. For each one inside this property's placeable area, the first
        /// matching tag is removed. Those points then no longer carry a default animal spawn tag
        /// where the property's own animals live.
        /// </summary>
        private void RemoveGameEntitiesFromDefaultScene(Scene scene)
        {
            string[] lstSpawnName = new string[] { "sp_horse", "sp_cow" };

            IEnumerable<GameEntity> lstBasicEntity = scene.FindEntitiesWithTagExpression(string.Join("|", lstSpawnName));

            foreach (GameEntity basicEntity in lstBasicEntity)
            {

                // The tag is looked up before the position test, and the index is checked for -1
                // so RemoveTag only gets a tag the entity really has.
                int i = basicEntity.Tags.FindIndex(t => lstSpawnName.Contains(t));
                if (CanPlaceGameEntityAtPosition(basicEntity.GlobalPosition) && i != -1)
                {
                    basicEntity.RemoveTag(basicEntity.Tags[i]);
                }
            }
        }

        /// <summary>
        /// Only newly placed entities are registered with the husbandry handler here. Entities
        /// loaded from a save are registered through OnTargetPrefabInitialize, which passes a null
        /// saveable instead.
        /// </summary>
        public override DynamicGameEntitySaveable AddDynamicGameEntity(DynamicGameEntity dynamicGameEntity, bool isNewEntity)
        {
            DynamicGameEntitySaveable gameEntitySaveable = base.AddDynamicGameEntity(dynamicGameEntity, isNewEntity);

            if (isNewEntity)
            {
                HusbandryHandler.OnAnimalPrefabAdded(dynamicGameEntity, gameEntitySaveable);

                if (dynamicGameEntity.HasTargets)
                {
                    // Any mission targets carried by the new prefab are handed to the controllers
                    // as a possible new shelter.
                    ControllerHandler.TrySetNewShelter(dynamicGameEntity.GetAllMissionTarget());
                }
            }

            return gameEntitySaveable;
        }

        public override bool RemoveGameEntitySaveable(DynamicGameEntity dynamicGameEntity)
        {
            bool isRemoved = base.RemoveGameEntitySaveable(dynamicGameEntity);

            if (isRemoved)
            {
                // The handler forgets the prefab only if the base actually removed its saveable.
                HusbandryHandler.OnAnimalPrefabRemoved(dynamicGameEntity);
            }

            return isRemoved;
        }

        public override void OnTargetPrefabInitialize(DynamicGameEntity dynamicGameEntity)
        {
            base.OnTargetPrefabInitialize(dynamicGameEntity);
            HusbandryHandler.OnAnimalPrefabAdded(dynamicGameEntity, null);
        }

        /// <summary>
        /// Free shelter places are the total spawn points minus adult and old animals not under a
        /// NoLocation cooldown. Babies and fetuses take no place. Example: shelters with 4 and 2
        /// points and 5 such animals leave 1. The result goes negative when there are more animals
        /// than places.
        /// </summary>
        public int GetShelterSpawnPointAvailable()
        {
            int animalCount = GetAllAnimalSaveable().FindAll(a => (a.IsAdult || a.IsOld) && !a.HasCooldown(AnimalSaveable.EnumAttribut.NoLocation)).Count;

            return GetTotalShelterSpawnPoint() - animalCount;
        }

        /// <summary>
        /// Sums SpawnPointCount over every animal prefab saveable. A property without shelters
        /// gives 0.
        /// </summary>
        public int GetTotalShelterSpawnPoint()
        {
            int shelterSpawnCount = 0;
            foreach (var gameEntity in GameEntitySaveables.FindAll(g => g is GameEntityAnimalPrefabSaveable))
            {
                GameEntityAnimalPrefabSaveable gameEntityAnimalPrefabSaveable = gameEntity as GameEntityAnimalPrefabSaveable;
                if (gameEntityAnimalPrefabSaveable != null)
                {
                    shelterSpawnCount += gameEntityAnimalPrefabSaveable.SpawnPointCount;
                }
            }
            return shelterSpawnCount;
        }

        /// <summary>
        /// Returns TextObject.Empty when the role may be hired. Otherwise it returns a "Can't add"
        /// text whose CAUSE gives the reason. Peasant and Guard fall through to return that text as
        /// built above, without a CAUSE.
        /// </summary>
        public override TextObject CanAddEmployee(Employee.EnumRole role)
        {
            var employeesWithExpectedRole = Employees.FindAll(e => e.Role == role);
            var textNotAvailable = new TextObject("{=}Can't add {EMPLOYEE_ROLE} ({CAUSE})");
            textNotAvailable.SetTextVariable("EMPLOYEE_ROLE", role.ToString());

            switch (role)
            {
                case Employee.EnumRole.Stockbreeder:
                    // A stockbreeder is limited to one per property and needs at least one feeder
                    // already registered with the handler.
                    if (employeesWithExpectedRole.Count > 0)
                        textNotAvailable.SetTextVariable("CAUSE", "Already have one");
                    else if (HusbandryHandler.GetAllConsumer().Count == 0)
                        textNotAvailable.SetTextVariable("CAUSE", "Buy or craft feeder first");
                    else
                        textNotAvailable = TextObject.Empty;
                    break;
                case Employee.EnumRole.Peasant:
                    break;
                case Employee.EnumRole.HorseTrainer:
                    int countHorseTraining = HusbandryHandler.GetAllTraining().Count;
                    // Each horse trainer needs a training spot of its own, and the total is capped
                    // at MAX_TRAINING_HORSE. Example: 2 training spots and 2 trainers already give
                    // "buy or craft horse training first".
                    if (countHorseTraining == employeesWithExpectedRole.Count)
                        textNotAvailable.SetTextVariable("CAUSE", new TextObject("{=qlrlcXEv}Buy or craft horse training first"));
                    else if (employeesWithExpectedRole.Count == AnimalHusbandryHandler.MAX_TRAINING_HORSE)
                        textNotAvailable.SetTextVariable("CAUSE", "Maximum of horse training");
                    else
                        textNotAvailable = TextObject.Empty;
                    break;
                case Employee.EnumRole.Guard:
                    break;
                case Employee.EnumRole.None:
                    // For no specific role, the two role checks are run recursively. Hiring is
                    // refused only when neither a stockbreeder nor a horse trainer could be added.
                    TextObject stockBreeder = CanAddEmployee(Employee.EnumRole.Stockbreeder);
                    TextObject horseTrainer = CanAddEmployee(Employee.EnumRole.HorseTrainer);

                    if (stockBreeder != TextObject.Empty && horseTrainer != TextObject.Empty)
                        textNotAvailable = new TextObject("{=yF2D7CKr}Can't hire employee in this property");
                    else
                        textNotAvailable = TextObject.Empty;
                    break;
                default:
                    return TextObject.Empty;
            }
            return textNotAvailable;
        }

        public void RemoveStarveCooldown()
        {
            // The message is shown only if at least one animal actually lost a Starve cooldown.
            List<AnimalSaveable> lstAnimal = GetAllAnimalSaveable().FindAll(a => a.HasCooldown(AnimalSaveable.EnumAttribut.Starve));
            if (lstAnimal.Count > 0)
            {
                foreach (AnimalSaveable animalSaveable in lstAnimal)
                {
                    animalSaveable.RemoveCooldown(AnimalSaveable.EnumAttribut.Starve);
                }

                TextHelper.DisplayMessage(new TextObject("{=}All animals have access to food").ToString(), false);
            }
        }

        private int SpawnSortByMotherAndChild(AnimalSaveable x, AnimalSaveable y)
        {
            if (x == null)
            {
                if (y == null) return 0;
                else return -1;
            }

            else
            {
                if (y == null)
                    return 1;
                else
                {                    
                    bool isXMotherAndHasOffSpring = x.IsMotherAndHasOffspringSpawnable();
                    bool isYMotherAndHasOffSpring = y.IsMotherAndHasOffspringSpawnable();

                    if (isXMotherAndHasOffSpring && isYMotherAndHasOffSpring)
                    {
                        return 0;
                    }
                    else return isYMotherAndHasOffSpring ? 1 : -1;
                }
            }
        }

        public override void InitializeEntitiesConroller()
        {
            base.InitializeEntitiesConroller();
            // Runs after the base controllers exist. Only spawnable animals get controllers, so
            // fetuses and babies with a parent stay without an agent.
            ControllerHandler.InitializeAnimalsController(GetAllAnimalSaveableSpawnable());
        }

        /// <summary>
        /// Unlike InitializeAnimals, this does not call Initialize on the animal. It only stores it
        /// and creates its controller.
        /// </summary>
        public void AddNewAnimal(AnimalSaveable animalSaveable)
        {
            GameEntitySaveables.Add(animalSaveable);
            ControllerHandler.AddAnimalController(animalSaveable);
        }

        public void RemoveAnimal(AnimalSaveable animalSaveable, bool isBackToInventory)
        {
            // The animal is matched by reference, so a different object with the same data is not
            // found and nothing is removed.
            var animalToRemove = GameEntitySaveables.Find(d =>
            {
                AnimalSaveable a = d as AnimalSaveable;
                return a != null && a == animalSaveable;
            }) as AnimalSaveable;

            if (animalToRemove != null)
            {
                // Every family link is undone before the animal goes away. A fetus of the removed
                // animal is deleted with it. Living relatives keep a marker instead:
                // MISSING_FAMILY when the animal went back to inventory, KILL_FAMILY when it died.
                // Then each relative drops the removed animal from its family.
                foreach (var item in animalToRemove.Families)
                {
                    if (item.Animal != null)
                    {
                        if (item.Animal.HasState(AnimalSaveable.EnumState.Fetus))
                        {
                            GameEntitySaveables.Remove(item.Animal);
                        }
                        else
                        {
                            item.Animal.UpdateFamilyUUID(animalToRemove, isBackToInventory ? "MISSING_FAMILY" : "KILL_FAMILY");
                        }

                        item.Animal.RemoveFamilyMember(animalToRemove);
                    }
                }

                // The agent is removed through the controller before the saveable leaves the list.
                // OnRemove runs only for the back-to-inventory case.
                ControllerHandler.RemoveAnimalController(animalToRemove, isBackToInventory);

                if (isBackToInventory)
                {
                    animalToRemove.OnRemove();
                }

                GameEntitySaveables.Remove(animalToRemove);
            }
        }

        public void UpdateAnimalName(AnimalSaveable animalSaveable, string newName)
        {
            animalSaveable.Name = newName;
            // Renames the live agent as well, so the new name shows without a respawn.
            ControllerHandler.UpdateAgentName(animalSaveable);
        }

        public bool IsPlayerInteractWithAgentProperty(Agent agent, bool isMount)
        {
            return ControllerHandler.IsPlayerInteractWithAgent(agent, isMount);
        }

        public bool IsAgentKillOnProperty(Agent animalAgent, Agent killerAgent)
        {
            // Returns false for agents this property has no animal controller for, leaving the
            // kill to other handlers.
            if (ControllerHandler.GetEntityController(animalAgent) is AnimalController animalController)
            {
                HandleAnimalKilled(killerAgent, animalController.AnimalSaveable);
                ControllerHandler.RemoveAnimalController(animalController.AnimalSaveable, false);
                return true;
            }
            return false;
        }

        public bool HasEnoughTrainingEmployees()
        {
            int trainingEmployeeCount = GetEmployees(Employee.EnumRole.HorseTrainer).Count;
            if (trainingEmployeeCount > 0)
            {
                // Each horse trainer can handle up to MAX_HORSE_PER_TRAINING horses in training.
                // Example: with 2 trainers, training goes on while fewer than 2 ×
                // MAX_HORSE_PER_TRAINING animals carry a Training cooldown. With no trainer the
                // answer is always false.
                return GetAllAnimalSaveable().FindAll(a => a.HasCooldown(AnimalSaveable.EnumAttribut.Training)).Count < trainingEmployeeCount * AnimalHusbandryHandler.MAX_HORSE_PER_TRAINING;
            }
            return false;
        }

        public void HandleAnimalKilled(Agent killerAgent, AnimalSaveable animalSaveable)
        {
            if (animalSaveable != null)
            {
                // The animal's drop item is added to the player's roster before the message and
                // before the animal is removed.
                GlobalHelper.PlayerRosterAddToCounts(animalSaveable.AnimalData.ItemObjectDropOnDeath, 1, true);

                TextObject message = new TextObject("{=ui9Inqwc}{ANIMAL_NAME} {STATE} at {SETTLEMENT_NAME}");
                message.SetTextVariable("ANIMAL_NAME", animalSaveable.Name);

                TextObject stateMessage = new TextObject("{=wRiEeTQg} has been killed by {KILLER_NAME}");
                stateMessage.SetTextVariable("KILLER_NAME", killerAgent.Name);

                message.SetTextVariable("STATE", stateMessage);
                message.SetTextVariable("SETTLEMENT_NAME", GetSettlementName());

                TextHelper.DisplayMessage(message.ToString(), false);

                // Passing false marks surviving relatives with KILL_FAMILY and skips OnRemove.
                RemoveAnimal(animalSaveable, false);
            }
        }

        public override void OnRemoveEmployee(Employee employee)
        {
            base.OnRemoveEmployee(employee);

            // Only the loss of the last horse trainer clears Training cooldowns. Removing one of
            // several trainers leaves them running.
            if (employee.Role == Employee.EnumRole.HorseTrainer && Employees.FindAll(e => e.Role == Employee.EnumRole.HorseTrainer).Count == 0)
            {
                //Remove cooldown horse training if player don't have any horseTainer employee still employed
                List<AnimalSaveable> lstAnimal = GetAllAnimalSaveable().FindAll(a => a.HasCooldown(AnimalSaveable.EnumAttribut.Training));
                foreach (AnimalSaveable animalSaveable in lstAnimal)
                {
                    animalSaveable.RemoveCooldown(AnimalSaveable.EnumAttribut.Training);
                }
            }
        }

        public override List<string> OnClearProperty()
        {
            // Controllers and handler state are cleared before the base clears the property and
            // returns its result.
            ControllerHandler.ClearAllAnimalController();
            HusbandryHandler.Clear();
            return base.OnClearProperty();
        }

        public override void OnEndMission()
        {
            base.OnEndMission();

            // The farm's feeders, shelters and training spots are registered again on the next visit.
            HusbandryHandler.Clear();

            //Respawn all animal on end mission
            foreach (var animalSaveable in GetAllAnimalSaveable())
            {
                // With HasSpawn reset, every animal is spawned again on the next visit.
                animalSaveable.HasSpawn = false;
            }
        }

        /// <summary>
        /// Called once for each cooldown that ran out, after the cooldown has already been taken
        /// off the animal. The message is shown at the end unless a case replaced it with
        /// TextObject.Empty.
        /// </summary>
        private void OnCooldownEnd(AnimalSaveable.EnumAttribut cooldown, AnimalSaveable animalSaveable)
        {
            TextObject message = new TextObject("{=ui9Inqwc}{ANIMAL_NAME} {STATE} in {SETTLEMENT_NAME}");
            message.SetTextVariable("ANIMAL_NAME", animalSaveable.Name);
            message.SetTextVariable("SETTLEMENT_NAME", GetSettlementName());
            switch (cooldown)
            {
                case AnimalSaveable.EnumAttribut.Starve:
                    // Goes through RemoveAnimal, so family links and the controller are cleaned up
                    // before the death message is set.
                    RemoveAnimal(animalSaveable, false);
                    message.SetTextVariable("STATE", new TextObject("{=Kl3FzKrt}died from starving"));
                    break;
                case AnimalSaveable.EnumAttribut.NoLocation:
                    // Takes the animal straight out of the entity list without RemoveAnimal. The
                    // death text is set only if the animal was still in the list.
                    if (GameEntitySaveables.Remove(animalSaveable))
                    {
                        message.SetTextVariable("STATE", new TextObject("{=sLuYIES0}died from ill treatment"));
                    }
                    break;
                case AnimalSaveable.EnumAttribut.Gravid:
                    {
                        // Fetuses are included in this search, because the unborn offspring of
                        // this mother is looked up by its Fetus state. Without a fetus no STATE
                        // text is set.
                        var baby = GetAllAnimalSaveable(false).Find(a => a.HasMother(animalSaveable) && a.HasState(AnimalSaveable.EnumState.Fetus));
                        if (baby != null)
                        {
                            baby.HandleBirth();
                            TextObject babyMessage = new TextObject("{=c5Sn0j95}get new offspring - {NAME}");
                            babyMessage.SetTextVariable("NAME", baby.Name);
                            message.SetTextVariable("STATE", babyMessage);
                        }
                    }
                    break;
                case AnimalSaveable.EnumAttribut.Training:
                    // Training ends only when its countdown reaches 0, and the daily countdown
                    // pauses while there are too few trainers.
                    animalSaveable.UpdateHorseTier();
                    message.SetTextVariable("STATE", new TextObject("{=}finished training"));
                    break;
                case AnimalSaveable.EnumAttribut.Mating:
                    // No message for a finished mating cooldown; the animal at once tries to mate
                    // again. HandleMating's own cooldown check passes, because the cooldown was
                    // removed before this call.
                    message = TextObject.Empty;
                    HandleMating(animalSaveable, null);
                    break;
                case AnimalSaveable.EnumAttribut.DiedByOldAge:
                    RemoveAnimal(animalSaveable, false);
                    message.SetTextVariable("STATE", new TextObject("{=vhuPUJ5J}old age death"));
                    break;
            }
            if (message != TextObject.Empty)
            {
                TextHelper.DisplayMessage(message.ToString(), false);
            }
        }

        /// <summary>
        /// The partner must be an adult of the other sex with no cooldown of any kind and outside
        /// the initiator's family. The list is shuffled when it is built here, so the first match
        /// is a random one. With a 50% chance a baby is conceived: the female gets Gravid, the male
        /// gets Mating. Otherwise both get Mating. Either way they are kept from mating again until
        /// those cooldowns run out.
        /// </summary>
        private void HandleMating(AnimalSaveable animalSaveable, List<AnimalSaveable> lstAnimal)
        {
            if (!animalSaveable.HasCooldown(AnimalSaveable.EnumAttribut.Mating))
            {
                if (lstAnimal == null) lstAnimal = GetAllAnimalSaveable(true, true);

                // The other-sex test also keeps the initiator from picking itself.
                var partner = lstAnimal.Find(p => p.IsAdult && (animalSaveable.IsFemale ? !p.IsFemale : p.IsFemale) && p.Cooldowns.Count == 0 && !animalSaveable.IsSameFamily(p));
                if (partner != null)
                {
                    bool isNewBaby = GlobalHelper.Instance.GetRandomBool(50);

                    if (isNewBaby)
                    {
                        var female = animalSaveable.IsFemale ? animalSaveable : partner;
                        var male = animalSaveable.IsFemale ? partner : animalSaveable;
                        female.AddCooldown(AnimalSaveable.EnumAttribut.Gravid);
                        male.AddCooldown(AnimalSaveable.EnumAttribut.Mating);
                        HandleNewBaby(female, male);
                    }
                    else
                    {
                        animalSaveable.AddCooldown(AnimalSaveable.EnumAttribut.Mating);
                        partner.AddCooldown(AnimalSaveable.EnumAttribut.Mating);
                    }
                }
            }
        }

        /// <summary>
        /// The baby's sex is drawn 50/50. It takes the creation key of the parent of its own sex
        /// and the animal data of the mother's type for that sex. Its parent id comes from
        /// whichever parent IsBestThanOther ranks higher. The baby is linked to both parents and
        /// stored in the entity list. If no animal data exists for that type and sex, nothing is
        /// added.
        /// </summary>
        private void HandleNewBaby(AnimalSaveable female, AnimalSaveable male)
        {
            var isGenderFemale = GlobalHelper.Instance.GetRandomBool(50);

            var parentAnimalCreationKey = isGenderFemale ? female.HorseCreationKey : male.HorseCreationKey;

            var animalPrefab = AnimalData.GetAnimalData(female.AnimalType, isGenderFemale);
            if (animalPrefab != null)
            {
                string parentAnimalId = female.IsBestThanOther(male) ? female.StringId : male.StringId;

                AnimalSaveable newBaby = new AnimalSaveable(animalPrefab, parentAnimalId, false)
                {
                    HorseCreationKey = parentAnimalCreationKey
                };

                newBaby.SetParent(female, male);

                female.AddFamilyMember(newBaby, true);
                male.AddFamilyMember(newBaby, true);

                GameEntitySaveables.Add(newBaby);
            }
        }

        private void CheckAge(AnimalSaveable animalSaveable)
        {
            // By operator precedence this reads as (baby and old enough to be adult) or (adult
            // whose OldAge has run down to 0). Either one moves the animal to its next age stage.
            if (animalSaveable.IsBaby && animalSaveable.Age >= animalSaveable.AnimalData.AdultAge || (animalSaveable.IsAdult && animalSaveable.OldAge <= 0f))
            {
                animalSaveable.HandleNextAge();
            }
            else if (animalSaveable.IsDead())
            {
                // A dead animal goes through the same path as an expired cooldown, which removes
                // it and reports an old age death.
                OnCooldownEnd(AnimalSaveable.EnumAttribut.DiedByOldAge, animalSaveable);
            }
        }

        /// <summary>
        /// Ages each living animal and counts each of its cooldowns down by one per day. Expired
        /// cooldowns are collected first and handled only after every animal has been counted down,
        /// so births, deaths and new matings do not change the animals while the loop is still
        /// running.
        /// </summary>
        private void ApplyDailyAnimalCooldown()
        {
            List<(AnimalSaveable.EnumAttribut, AnimalSaveable)> lstListEndOfCooldown = new List<(AnimalSaveable.EnumAttribut, AnimalSaveable)>();
            foreach (var animal in GetAllAnimalSaveable())
            {
                CheckAge(animal);

                if (animal.Cooldowns.Count > 0)
                {
                    // The loop runs backwards so RemoveAt does not shift entries that are still to
                    // be visited.
                    for (int i = animal.Cooldowns.Count - 1; i >= 0; i--)
                    {
                        var cooldown = animal.Cooldowns[i];
                        //Don't decrement if no enough employee for that cooldown type
                        if (cooldown.Type == (int)AnimalSaveable.EnumAttribut.Training && !HasEnoughTrainingEmployees())
                        {
                            continue;
                        }

                        cooldown.Count--;

                        if (cooldown.Count <= 0)
                        {
                            lstListEndOfCooldown.Add(((AnimalSaveable.EnumAttribut)cooldown.Type, animal));
                            animal.Cooldowns.RemoveAt(i);
                        }
                    }
                }
            }

            foreach (var (cooldownType, animalSaveable) in lstListEndOfCooldown)
            {
                OnCooldownEnd(cooldownType, animalSaveable);
            }
        }

        private void ApplyWeeklyAnimalCooldown()
        {
            // Only animals with no cooldown at all are candidates, in shuffled order. The list is
            // taken once, but both HandleMating's partner test and the check below read each
            // animal's live cooldowns. So animals already paired earlier in this loop are passed
            // over.
            List<AnimalSaveable> lstAnimal = GetAllAnimalSaveable(true, true).FindAll(a => a.Cooldowns.Count == 0);
            foreach (AnimalSaveable animalSaveable in lstAnimal)
            {
                if (animalSaveable.IsAdult && !animalSaveable.HasCooldown(AnimalSaveable.EnumAttribut.Mating))
                {
                    HandleMating(animalSaveable, lstAnimal);
                }
            }
        }

        /// <summary>
        /// For each consumer short of supply, takes the missing amount from the player's roster on
        /// a player action, or from all chests in the property otherwise. Then it adds whatever was
        /// found. Example: 10 missing with 3 left unfound adds 7; 0 unfound adds all 10; 10 unfound
        /// adds nothing. Every attempt is recorded in the returned modification, so callers can see
        /// what could not be found.
        /// </summary>
        public GlobalHelper.RosterModification TryRefillAllConsumer(bool isPlayerAction = true)
        {
            var rosterModification = new GlobalHelper.RosterModification();
            foreach (GameEntityConsumerSaveable gameEntityConsumerSaveable in GetEntitySaveable<GameEntityConsumerSaveable>())
            {
                var consumerMissingCount = gameEntityConsumerSaveable.GetSupplyCountForRefill();
                if (consumerMissingCount != 0)
                {
                    GlobalHelper.RosterModificationItem rosterModificationItem;

                    if (isPlayerAction)
                    {
                        rosterModificationItem = GlobalHelper.RemoveAmountInItemRosterList(consumerMissingCount, gameEntityConsumerSaveable.SupplyStringId, new List<ItemRoster>() { GlobalHelper.GetPlayerRoster() });
                    }
                    else
                    {
                        rosterModificationItem = GlobalHelper.RemoveAmountInItemRosterList(consumerMissingCount, gameEntityConsumerSaveable.SupplyStringId, GetEntitySaveable<GameEntityChestSaveable>().Select(c => c.ItemRoster).ToList());
                    }
                    rosterModification.AddModification(rosterModificationItem);

                    if (consumerMissingCount != rosterModificationItem.Remaining)
                    {
                        if (rosterModificationItem.Remaining > 0) consumerMissingCount -= rosterModificationItem.Remaining;

                        gameEntityConsumerSaveable.AddSupply(consumerMissingCount);
                    }

                }
            }
            return rosterModification;
        }

        /// <summary>
        /// Fills every consumer to its maximum without taking any items, and lifts Starve from
        /// every animal that is not a fetus.
        /// </summary>
        public void ForceRefillAllConsumer()
        {
            foreach (GameEntityConsumerSaveable gameEntityConsumerSaveable in GetAllConsumerSaveable())
            {
                gameEntityConsumerSaveable.RefillMax();
            }

            foreach (AnimalSaveable animalSaveable in GetAllAnimalSaveable())
            {
                animalSaveable.RemoveCooldown(AnimalSaveable.EnumAttribut.Starve);
            }
        }

        /// <summary>
        /// Sums the daily food use of every animal that is not a fetus; 0 when there are none.
        /// </summary>
        private float GetAnimalsFoodConsumption()
        {
            float foodConsumption = 0;
            foreach (AnimalSaveable animalSaveable in GetAllAnimalSaveable())
            {
                foodConsumption += animalSaveable.AnimalData.FoodConsumption;
            }
            return foodConsumption;
        }

        /// <summary>
        /// Gives the days that feeder stock lasts at the current use, rounded with Math.Round's
        /// default to-even rule. Example: 30 in stock and 4 used per day gives 7.5, which rounds to
        /// 8; 26 in stock gives 6.5, which rounds to 6.
        /// </summary>
        public int GetAnimalsFoodConsumptionInDays()
        {
            float chestAmount = 0;
            foreach (GameEntityConsumerSaveable gameEntityConsumerSaveable in GetAllConsumerSaveable())
            {
                chestAmount += gameEntityConsumerSaveable.RemainingCount;
            }
            float foodOrder = GetAnimalsFoodConsumption();
            if (foodOrder == 0)
            {
                AnimalData animalData = AnimalData.GetAnimalData(AnimalType, true);
                if (animalData != null)
                {
                    foodOrder = animalData.FoodConsumption;
                }
            }
            // When there are no animals, the consumption of one female of this property's type is
            // used instead. If that is also 0, no day count can be given and 0 is returned.
            return foodOrder == 0 ? 0 : (int)Math.Round(chestAmount / foodOrder);
        }

        /// <summary>
        /// Drains the day's food from the feeders in order. Example: a need of 5 with feeders
        /// holding 3 and 4 empties the first and leaves 2 in the second. If food is still lacking
        /// and the property has employees and a known supply item, the feeders are refilled from
        /// the chests. Anything the chests lacked is bought with the player's gold, which is given
        /// to the settlement. Otherwise random animals starve.
        /// </summary>
        private void ApplyDailyConsumerCooldown()
        {
            if (HasAnimals)
            {
                float foodStillNeeded = GetAnimalsFoodConsumption();

                // The supply id is taken from the first consumer seen, so a property without
                // feeders has none. Its employees then cannot refill, and the animals starve.
                string supplyStringId = string.Empty;
                foreach (GameEntityConsumerSaveable gameEntityConsumerSaveable in GetAllConsumerSaveable())
                {
                    if (string.IsNullOrEmpty(supplyStringId))
                        supplyStringId = gameEntityConsumerSaveable.SupplyStringId;

                    if (foodStillNeeded > gameEntityConsumerSaveable.RemainingCount)
                    {
                        foodStillNeeded -= gameEntityConsumerSaveable.RemainingCount;
                        gameEntityConsumerSaveable.RemainingCount = 0;
                    }
                    else
                    {
                        gameEntityConsumerSaveable.RemainingCount -= foodStillNeeded;
                        foodStillNeeded = 0;
                    }
                }

                if (foodStillNeeded > 0)
                {
                    if (HasEmployees && !string.IsNullOrEmpty(supplyStringId))
                    {
                        var rosterModification = TryRefillAllConsumer(false);
                        foreach (GlobalHelper.RosterModificationItem item in rosterModification.GetAllModification())
                        {
                            if (item.Remaining > 0 && item.Item != null)
                            {
                                int itemCost = item.Item.Value * item.Remaining;
                                GiveGoldAction.ApplyForCharacterToSettlement(Hero.MainHero, SettlementHousing.Settlement, itemCost, false);

                                TextObject playerGoldChanceText = new TextObject("{=nEy8z5gA}Your employee buy {COUNT} {ITEM_NAME} for {COST}{GOLD_ICON} at {SETTLEMENT_NAME}");
                                playerGoldChanceText.SetTextVariable("COUNT", item.Remaining);
                                playerGoldChanceText.SetTextVariable("ITEM_NAME", item.Item.Name);
                                playerGoldChanceText.SetTextVariable("COST", itemCost);
                                playerGoldChanceText.SetTextVariable("SETTLEMENT_NAME", GetSettlementName());

                                TextHelper.DisplayMessage(playerGoldChanceText.ToString(), false);

                                // Runs once for each item that had to be bought, and fills every
                                // feeder to its maximum.
                                ForceRefillAllConsumer();
                            }
                        }
                        // Whenever employees handled the refill, the method returns here and no
                        // animal starves that day, even if nothing had to be bought.
                        return;
                    }

                    AnimalSaveable animalSaveable;
                    // Animals are drawn at random until their combined food use covers the
                    // shortfall. Each draw is independent, so the same animal may be chosen more
                    // than once.
                    while (foodStillNeeded > 0f && (animalSaveable = GetRandomAnimalSaveable()) != null)
                    {
                        foodStillNeeded -= animalSaveable.AnimalData.FoodConsumption;
                        animalSaveable.AddCooldown(AnimalSaveable.EnumAttribut.Starve);
                    }

                    TextObject stateMessage = new TextObject("{=AlCbWdZ0}Animals starving in {SETTLEMENT_NAME}");
                    stateMessage.SetTextVariable("SETTLEMENT_NAME", GetSettlementName());
                    TextHelper.DisplayQuickInformation(stateMessage, "event:/ui/notification/quest_fail", TextHelper.MESSAGE_TIME_MS);
                }
            }
        }

        public override bool HasApplyDailyCooldown()
        {
            // The base result is ignored, and this override always returns true. Animal aging and
            // cooldowns run before feeding, so animals that died today are no longer counted in
            // the food they need.
            base.HasApplyDailyCooldown();
            ApplyDailyAnimalCooldown();
            ApplyDailyConsumerCooldown();
            return true;
        }

        public override void ApplyWeeklyCooldown()
        {
            base.ApplyWeeklyCooldown();
            // Mating pairs are formed once a week, after the base weekly work.
            ApplyWeeklyAnimalCooldown();
        }
    }
}
