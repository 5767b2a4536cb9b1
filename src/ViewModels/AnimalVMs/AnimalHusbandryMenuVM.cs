/*
 * Drives the management window of an animal husbandry property. It lists the property's animals,
 * shows counts for free shelter spots, employees, feeders, sex and age, and runs the game's
 * inquiry popups to add animals from the main party's inventory, hire or remove staff, rename
 * animals, start training, or send an animal back to the inventory. Fields such as _isAddFemale,
 * _currentAction, _employeeRole and _currentAnimal carry a choice from the moment a popup opens to
 * the callback that handles it. Each completed action ends in RefreshValues, which rebuilds every
 * bound list from the property and reselects the previously selected row by index. Training opens
 * an extra Gauntlet layer with an item comparison and removes that layer when the comparison
 * completes.
 */
using Helpers;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Controllers;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.Animals.AnimalDatas;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels.InfoVMs;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.CampaignSystem.ViewModelCollection.GameMenu.Recruitment;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ScreenSystem;

namespace LifeInCalradia_Housing.ViewModels.AnimalVMs
{
    /// <summary>
    /// Window view model built on ConfirmationVM. Its confirm and cancel both close the window
    /// through the housing layer manager, and its lists are rebuilt from the wrapped property on
    /// every refresh.
    /// </summary>
    public class AnimalHusbandryMenuVM : ConfirmationVM
    {
        /// <summary>
        /// The layer, the movie and the comparison view model belong to the training comparison
        /// popup. They are set together in OpenPopupTrainingItemComparison and set back to null
        /// together in RemovePopupTrainingItemComparison.
        /// </summary>
        GauntletLayer _gauntletLayer;
        IGauntletMovie _gauntletMovie;
        ItemComprisonContainerVM _itemComprisonContainerVM;
        readonly PropertyBoxAnimalHusbandry _animalHusbandry;
        readonly Random _random = new Random();
        [DataSourceProperty]
        public string MainTitle { get; set; } = string.Empty;
        [DataSourceProperty]
        public string WindowBrush { get; set; } = "Frame1Brush";
        public string AnimalDetailTitle { get; set; } = new TextObject("{=4EvWUlML}Animal Detail").ToString();
        [DataSourceProperty]
        public MBBindingList<SelectAnimalVM> SelectAnimalVMs
        {
            get
            {
                return _selectAnimalVMs;
            }
            set
            {
                // Change notification fires only when a different list instance is assigned.
                // RefreshValues always assigns newly built lists, so each refresh makes the UI
                // rebind.
                if (value != _selectAnimalVMs)
                {
                    _selectAnimalVMs = value;
                    OnPropertyChangedWithValue(value, "SelectAnimalVMs");
                }
            }
        }
        [DataSourceProperty]
        public MBBindingList<AnimalManageVM> AnimalManageVMs
        {
            get
            {
                return _animalManageVM;
            }
            set
            {
                if (value != _animalManageVM)
                {
                    _animalManageVM = value;
                    OnPropertyChangedWithValue(value, "AnimalManageVMs");
                }
            }
        }
        [DataSourceProperty]
        public MBBindingList<ManageButtonVM> EmployeeButtonVMs
        {
            get
            {
                return _employeeButtonVMs;
            }
            set
            {
                if (value != _employeeButtonVMs)
                {
                    _employeeButtonVMs = value;
                    OnPropertyChangedWithValue(value, "EmployeeButtonVMs");
                }
            }
        }
        [DataSourceProperty]
        public MBBindingList<ManageButtonVM> ManageButtonVMs
        {
            get
            {
                return _manageButtonVMs;
            }
            set
            {
                if (value != _manageButtonVMs)
                {
                    _manageButtonVMs = value;
                    OnPropertyChangedWithValue(value, "ManageButtonVMs");
                }
            }
        }
        [DataSourceProperty]
        public MBBindingList<KeyValueVM> PropertyInfoVMs
        {
            get
            {
                return _propertyInfos;
            }
            set
            {
                if (value != _propertyInfos)
                {
                    _propertyInfos = value;
                    OnPropertyChangedWithValue(value, "PropertyInfoVMs");
                }
            }
        }
        [DataSourceProperty]
        public MBBindingList<KeyValueVM> AnimalsInfoVMs
        {
            get
            {
                return _animalsInfo;
            }
            set
            {
                if (value != _animalsInfo)
                {
                    _animalsInfo = value;
                    OnPropertyChangedWithValue(value, "AnimalsInfoVMs");
                }
            }
        }
        [DataSourceProperty]
        public MBBindingList<KeyValueVM> AnimalsAgeInfoVMs
        {
            get
            {
                return _animalsAgeInfo;
            }
            set
            {
                if (value != _animalsAgeInfo)
                {
                    _animalsAgeInfo = value;
                    OnPropertyChangedWithValue(value, "AnimalsAgeInfoVMs");
                }
            }
        }
        /// <summary>
        /// The backing lists start empty rather than null, so RefreshValues can call
        /// AnimalManageVMs.Clear() safely.
        /// </summary>
        MBBindingList<SelectAnimalVM> _selectAnimalVMs = new MBBindingList<SelectAnimalVM>();
        MBBindingList<AnimalManageVM> _animalManageVM = new MBBindingList<AnimalManageVM>();
        MBBindingList<ManageButtonVM> _employeeButtonVMs = new MBBindingList<ManageButtonVM>();
        MBBindingList<ManageButtonVM> _manageButtonVMs = new MBBindingList<ManageButtonVM>();
        MBBindingList<KeyValueVM> _propertyInfos = new MBBindingList<KeyValueVM>();
        MBBindingList<KeyValueVM> _animalsInfo = new MBBindingList<KeyValueVM>();
        MBBindingList<KeyValueVM> _animalsAgeInfo = new MBBindingList<KeyValueVM>();
        /// <summary>
        /// Position of the selected row in SelectAnimalVMs, or -1 when nothing is selected. As an
        /// int field it starts at 0, so the first refresh selects the first listed animal if there
        /// is one.
        /// </summary>
        int _currentIdxSelect;
        /// <summary>
        /// Set by the Add Male and Add Female buttons before the inquiry opens. The inquiry
        /// callback receives only the chosen items, so it reads the sex from here.
        /// </summary>
        bool _isAddFemale;
        /// <summary>
        /// Animal that a pending rename, training comparison or add-to-inventory popup refers to.
        /// The matching callback clears it after acting.
        /// </summary>
        AnimalSaveable? _currentAnimal;
        /// <summary>
        /// Records whether the employee popup chain is adding or removing. OnEmployeeCancel resets
        /// it to None.
        /// </summary>
        ManageButtonVM.EnumAction _currentAction;
        /// <summary>
        /// Role chosen in the first employee popup, used by the later employee list, the
        /// confirmation and the final add or remove.
        /// </summary>
        Employee.EnumRole _employeeRole;
        /// <summary>
        /// The property must be assigned before RefreshValues runs, because every list builder
        /// reads from it.
        /// </summary>
        public AnimalHusbandryMenuVM(PropertyBoxAnimalHusbandry animalHusbandry) : base(false, GameTexts.FindText("w_close").ToString(), "")
        {
            _animalHusbandry = animalHusbandry;
            MainTitle = TextHelper.AnimalHusbandryText.ToString();
            RefreshValues();
        }
        /// <summary>
        /// Builds one selectable row per stored animal. An animal is skipped when its data is not
        /// valid or its item resolves to the Trash item. The index counts kept rows only, so each
        /// row's Index matches its position in the returned list. For example, with three animals
        /// where the second is skipped, the indices are 0 and 1. RefreshValues relies on this when
        /// it looks up SelectAnimalVMs[_currentIdxSelect].
        /// </summary>
        MBBindingList<SelectAnimalVM> GetSelectAnimalVMs()
        {
            MBBindingList<SelectAnimalVM> returnList = new MBBindingList<SelectAnimalVM>();
            int index = 0;
            foreach (var animalSaveable in _animalHusbandry.GetAllAnimalSaveable(true, false))
            {
                var animalData = AnimalData.GetAnimalData(animalSaveable.AnimalType, animalSaveable.IsFemale);
                var itemObject = ItemsHandler.GetItemObject(animalSaveable.StringId);
                if (animalData.IsValid && itemObject != DefaultItems.Trash)
                {
                    // The resolved data for the animal's type and sex is stored on the saveable
                    // itself before it is handed to the row.
                    animalSaveable.AnimalData = animalData;
                    var selectItem = new SelectItem { StringId = animalSaveable.StringId, CanSelect = true, Index = index, ItemObject = itemObject, ObjectRef = animalSaveable };
                    index++;
                    // The same animal-action callback is passed to the row and later to the detail
                    // panel, so both trigger the same actions.
                    var selectAnimalVM = new SelectAnimalVM(animalSaveable, selectItem, OnSelectItemVM, OnManageAnimalButtonClicked)
                    {
                        TopRightText = animalSaveable.IsFemale ? "F" : "M"
                    };
                    returnList.Add(selectAnimalVM);
                }
            }
            return returnList;
        }
        /// <summary>
        /// One TextObject is reused for both labels. ToString() renders the current variables at
        /// that moment, so changing ACTION between the two calls produces the add label first and
        /// then the remove label.
        /// </summary>
        MBBindingList<ManageButtonVM> GetEmployeeButtonVMs()
        {
            var returnList = new MBBindingList<ManageButtonVM>();
            
            TextObject text = new TextObject("{=}{ACTION} {EMPLOYEE}");
            text.SetTextVariable("EMPLOYEE", GameTexts.FindText("w_employee"));

            text.SetTextVariable("ACTION", GameTexts.FindText("w_add"));
            returnList.Add(new ManageButtonVM(text.ToString(), string.Empty, ManageButtonVM.EnumAction.AddEmployee, OnManageButtonClicked));

            text.SetTextVariable("ACTION", GameTexts.FindText("w_remove"));
            returnList.Add(new ManageButtonVM(text.ToString(), string.Empty, ManageButtonVM.EnumAction.RemoveEmployee, OnManageButtonClicked));
            return returnList;
        }
        /// <summary>
        /// The two add buttons differ only in their action, which OnManageButtonClicked maps to the
        /// sex of the animals to add.
        /// </summary>
        MBBindingList<ManageButtonVM> GetManageButtonVMs()
        {
            var returnList = new MBBindingList<ManageButtonVM>();

            returnList.Add(new ManageButtonVM("Add Male", string.Empty, ManageButtonVM.EnumAction.AddMale, OnManageButtonClicked));
            returnList.Add(new ManageButtonVM("Add Female", string.Empty, ManageButtonVM.EnumAction.AddFemale, OnManageButtonClicked));
            return returnList;
        }
        /// <summary>
        /// Adds rows in a fixed display order: location availability, then employee count, then
        /// feeders.
        /// </summary>
        MBBindingList<KeyValueVM> GetPropertyInfoVMs(List<AnimalSaveable> entitySaveables)
        {
            MBBindingList<KeyValueVM> returnList = new MBBindingList<KeyValueVM>();
            AddLocationInfo(returnList);
            AddEmployeesInfo(returnList);
            AddConsumerInfo(returnList);
            return returnList;
        }
        /// <summary>
        /// Shows free shelter spots against the total, for example "2/5". The value is shown light
        /// red when no spot is free and light green otherwise. The same count also caps how many
        /// animals the add inquiry allows.
        /// </summary>
        void AddLocationInfo(MBBindingList<KeyValueVM> lstReturn)
        {
            var text = new TextObject("{=}{COUNT}/{TOTAL_COUNT}");
            var locationAvailable = _animalHusbandry.GetShelterSpawnPointAvailable();
            text.SetTextVariable("COUNT", locationAvailable);
            text.SetTextVariable("TOTAL_COUNT", _animalHusbandry.GetTotalShelterSpawnPoint());
            lstReturn.Add(new KeyValueVM("Location available", text.ToString(), locationAvailable == 0 ? GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED) : GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GREEN), true, false));
        }
        /// <summary>
        /// Counts the property's consumers of type Food and of type Water. A consumer of any other
        /// type is counted in neither.
        /// </summary>
        void AddConsumerInfo(MBBindingList<KeyValueVM> lstReturn)
        {
            List<GameEntityConsumer> list = _animalHusbandry.HusbandryHandler.GetAllConsumer();
            var countFood = list.FindAll(c => c.GetConsumerType() == GameEntityConsumer.EnumConsumerType.Food).Count;
            var countWater = list.FindAll(c => c.GetConsumerType() == GameEntityConsumer.EnumConsumerType.Water).Count;

            lstReturn.Add(new KeyValueVM("Feed", string.Format("{0}: {1}; {2}: {3}", new TextObject("{=}Food"), countFood, new TextObject("{=}Water"), countWater), Color.White, true, false));
        }
        void AddEmployeesInfo(MBBindingList<KeyValueVM> lstReturn)
        {
            // EnumRole.None is passed here. The same call is used in
            // OpenMultipleInquirEmployeeRole to decide whether there is any employee to remove.
            List<Employee> employees = _animalHusbandry.GetEmployees(Employee.EnumRole.None);

            lstReturn.Add(new KeyValueVM("Employees", string.Format("{0}", employees.Count), Color.White, true, false));
        }
        /// <summary>
        /// Male count is every animal that is not female, so the two rows always add up to the
        /// total. For example, 3 males among 5 animals give "3/5" and "2/5".
        /// </summary>
        MBBindingList<KeyValueVM> GetAnimalsInfoVMs(List<AnimalSaveable> entitySaveables)
        {
            MBBindingList<KeyValueVM> returnList = new MBBindingList<KeyValueVM>();

            var text = new TextObject("{=}{COUNT}/{TOTAL_COUNT}");
            text.SetTextVariable("COUNT", entitySaveables.FindAll(a => !a.IsFemale).Count);
            text.SetTextVariable("TOTAL_COUNT", entitySaveables.Count);
            returnList.Add(new KeyValueVM("Male", text.ToString(), Color.White, true, false));

            text.SetTextVariable("COUNT", entitySaveables.FindAll(a => a.IsFemale).Count);
            text.SetTextVariable("TOTAL_COUNT", entitySaveables.Count);
            returnList.Add(new KeyValueVM("Female", text.ToString(), Color.White, true, false));

            return returnList;
        }
        /// <summary>
        /// Each age row counts the animals whose flag is set and shows it against the full animal
        /// count. For example, 1 young animal among 4 gives "1/4".
        /// </summary>
        MBBindingList<KeyValueVM> GetAnimalsAgeInfoVMs(List<AnimalSaveable> entitySaveables)
        {
            MBBindingList<KeyValueVM> returnList = new MBBindingList<KeyValueVM>();

            var text = new TextObject("{=}{COUNT}/{TOTAL_COUNT}");
            text.SetTextVariable("COUNT", entitySaveables.FindAll(a => a.IsBaby).Count);
            text.SetTextVariable("TOTAL_COUNT", entitySaveables.Count);
            returnList.Add(new KeyValueVM("Young animal", text.ToString(), Color.White, true, false));

            text.SetTextVariable("COUNT", entitySaveables.FindAll(a => a.IsAdult).Count);
            text.SetTextVariable("TOTAL_COUNT", entitySaveables.Count);
            returnList.Add(new KeyValueVM("Adult animal", text.ToString(), Color.White, true, false));

            text.SetTextVariable("COUNT", entitySaveables.FindAll(a => a.IsOld).Count);
            text.SetTextVariable("TOTAL_COUNT", entitySaveables.Count);
            returnList.Add(new KeyValueVM("Old animal", text.ToString(), Color.White, true, false));

            return returnList;
        }
        /// <summary>
        /// Handles selecting or deselecting a row. Deselecting stores -1, so the next refresh
        /// restores no selection. The detail panel list is cleared and gets one entry only for a
        /// selected animal. Every row's IsSelected is then recomputed, so at most the matching row
        /// stays highlighted.
        /// </summary>
        void OnSelectItemVM(SelectItem selectItem, bool isSelect)
        {
            _currentIdxSelect = isSelect ? selectItem.Index : -1;
            AnimalManageVMs.Clear();
            if (isSelect && selectItem.ObjectRef is AnimalSaveable animalSaveable)
            {
                AnimalManageVMs.Add(new AnimalManageVM(selectItem, animalSaveable, OnManageAnimalButtonClicked));
            }
            foreach (var selectAnimalVM in SelectAnimalVMs)
            {
                selectAnimalVM.IsSelected = selectAnimalVM.Index == selectItem.Index && isSelect;
            }
        }
        /// <summary>
        /// Only the add-animal and employee actions are handled here. Any other action is ignored.
        /// </summary>
        void OnManageButtonClicked(ManageButtonVM.EnumAction action)
        {
            switch (action)
            {
                case ManageButtonVM.EnumAction.AddMale:
                case ManageButtonVM.EnumAction.AddFemale:
                    _isAddFemale = action == ManageButtonVM.EnumAction.AddFemale;
                    OpenMultipleInquiryAddAnimal();
                    break;
                case ManageButtonVM.EnumAction.AddEmployee:
                case ManageButtonVM.EnumAction.RemoveEmployee:
                    OpenMultipleInquirEmployeeRole(action);
                    break;
            }
        }
        /// <summary>
        /// Offers the main party's inventory stacks that can be housed here. Empty entries and
        /// items without a category are skipped. An item is kept when its string id is authorized
        /// for this property's animal type and its category is an animal. Each element's identifier
        /// is the roster element itself, which OnAnimalChooseOrCancel casts back.
        /// </summary>
        List<InquiryElement> GetAnimalInquieryElements()
        {
            List<InquiryElement> returnList = new List<InquiryElement>();
            foreach (var itemRosterElement in MobileParty.MainParty.ItemRoster)
            {
                if (itemRosterElement.EquipmentElement.IsEmpty || itemRosterElement.EquipmentElement.Item?.ItemCategory == null)
                {
                    continue;
                }
                // The earlier continue guarantees that Item and ItemCategory are not null when
                // this check reads them.
                if (AnimalSaveable.IsAnimalTypeAutorizedStringId(_animalHusbandry.AnimalType, itemRosterElement.EquipmentElement.Item.StringId) && itemRosterElement.EquipmentElement.Item.ItemCategory.IsAnimal)
                {
                    returnList.Add(new InquiryElement(itemRosterElement, itemRosterElement.EquipmentElement.Item.Name.ToString(), new ImageIdentifier(itemRosterElement.EquipmentElement.Item)));
                }
            }
            return returnList;
        }
        /// <summary>
        /// Opens the add inquiry only when a shelter spot is free, and limits the selection to the
        /// number of free spots. For example, with 2 spots free the player can pick at most 2
        /// stacks. Both the choose and cancel buttons route to OnAnimalChooseOrCancel, which acts
        /// only on a non-empty list.
        /// </summary>
        void OpenMultipleInquiryAddAnimal()
        {
            var count = _animalHusbandry.GetShelterSpawnPointAvailable();
            if (count > 0)
            {
                TextObject textObject = new TextObject("{=cqhJVINc}Choose animal ({SPAWN_COUNT} location available)");
                textObject.SetTextVariable("SPAWN_COUNT", count);
                MBInformationManager.ShowMultiSelectionInquiry(
                    new MultiSelectionInquiryData(textObject.ToString(), "", GetAnimalInquieryElements(),
                true, count, GameTexts.FindText("w_choose").ToString(), GameTexts.FindText("w_cancel").ToString(), OnAnimalChooseOrCancel, OnAnimalChooseOrCancel, ""), false, false);
            }
            else
            {
                TextHelper.DisplayQuickInformation(new TextObject("{=LFfPeSOi}No location available."));
            }
        }
        /// <summary>
        /// Each chosen stack becomes one new animal of the remembered sex, and exactly one item is
        /// removed from the party roster for it. An entry whose type and sex give invalid data is
        /// skipped, and no item is taken for it. Refresh runs once, after all entries are
        /// processed.
        /// </summary>
        void OnAnimalChooseOrCancel(List<InquiryElement> inquiryElements)
        {
            if (inquiryElements.Count > 0)
            {
                foreach (var item in inquiryElements)
                {
                    ItemRosterElement itemRosterElement = (ItemRosterElement)item.Identifier;
                    // The animal type is derived from the item's string id, not taken from the
                    // property.
                    AnimalSaveable.EnumAnimalType animalType = AnimalSaveable.GetAnimalTypeByStringId(itemRosterElement.EquipmentElement.Item.StringId);
                    var animalata = AnimalData.GetAnimalData(animalType, _isAddFemale);
                    if (animalata.IsValid)
                    {
                        AnimalSaveable animalSaveable = new AnimalSaveable(animalata, itemRosterElement.EquipmentElement.Item.StringId, true);
                        _animalHusbandry.AddNewAnimal(animalSaveable);
                        GlobalHelper.PlayerRosterAddToCounts(itemRosterElement.EquipmentElement, -1, false);
                    }
                }
                RefreshValues();
            }
        }
        /// <summary>
        /// Offers only the Stockbreeder and HorseTrainer roles. In remove mode, a role with no
        /// employees is disabled with a "No employees" hint. In add mode, CanAddEmployee returns
        /// the reason the role cannot be added. An enabled role is one whose text equals
        /// TextObject.Empty, and its hint is replaced by the role description.
        /// </summary>
        List<InquiryElement> GetEmployeeRoleInquieryElements(ManageButtonVM.EnumAction action)
        {
            List<InquiryElement> returnList = new List<InquiryElement>();
            // Enum.GetValues returns boxed values, so each one is cast back before comparison.
            foreach (var role in Enum.GetValues(typeof(Employee.EnumRole)))
            {
                var employeeRole = (Employee.EnumRole)role;
                if (employeeRole == Employee.EnumRole.Stockbreeder || employeeRole == Employee.EnumRole.HorseTrainer)
                {
                    var text = action == ManageButtonVM.EnumAction.RemoveEmployee ? 
                         _animalHusbandry.GetEmployees(employeeRole).Count == 0 ? new TextObject("{=1Gctd2ez}No employees") : TextObject.Empty : 
                        _animalHusbandry.CanAddEmployee(employeeRole);
                    var isValid = text == TextObject.Empty;
                    if (isValid)
                    {
                        text = Employee.GetDescription(employeeRole);
                    }
                    returnList.Add(new InquiryElement(employeeRole, employeeRole.ToString(), null, isValid, text.ToString()));
                }
            }
            return returnList;
        }
        /// <summary>
        /// Removing when the property has no employees only shows a message and opens no popup.
        /// Otherwise the action is stored first, because the role and employee callbacks fired
        /// later read it.
        /// </summary>
        void OpenMultipleInquirEmployeeRole(ManageButtonVM.EnumAction action)
        {
            if (action == ManageButtonVM.EnumAction.RemoveEmployee && _animalHusbandry.GetEmployees(Employee.EnumRole.None).Count == 0)
            {
                TextHelper.DisplayMessage(new TextObject("{=1Gctd2ez}No employees").ToString(), false);
            }
            else
            {
                _currentAction = action;
                TextObject textObject = new TextObject("{=cqhJVINc}Choose an Employee role");
                MBInformationManager.ShowMultiSelectionInquiry(
                    new MultiSelectionInquiryData(textObject.ToString(), "", GetEmployeeRoleInquieryElements(action),
                true, 1, GameTexts.FindText("w_choose").ToString(), GameTexts.FindText("w_cancel").ToString(), OnEmployeeRoleChoose, OnEmployeeCancel, ""), false, false);
            }
        }
        /// <summary>
        /// Shared by the role popup, the employee popup and the remove confirmation, so any cancel
        /// clears the pending action and role.
        /// </summary>
        void OnEmployeeCancel(List<InquiryElement> inquiryElements)
        {
            _currentAction = ManageButtonVM.EnumAction.None;
            _employeeRole = Employee.EnumRole.None;
        }
        /// <summary>
        /// The role inquiry allows one selection, so only the first element is read. Its identifier
        /// is the role that GetEmployeeRoleInquieryElements stored.
        /// </summary>
        void OnEmployeeRoleChoose(List<InquiryElement> inquiryElements)
        {
            if (inquiryElements.Count > 0)
            {
                OpenMultipleInquiryAddEmployee((Employee.EnumRole)inquiryElements[0].Identifier);
            }
        }
        /// <summary>
        /// Shown before the last horse trainer is removed. Confirm reopens the employee choice with
        /// the confirmation flag set, and cancel resets the pending employee state.
        /// </summary>
        void OpenInquieryConfimRemoveEmployee()
        {
            var title = new TextObject("{=VoLVRI6j}Training will be removed").ToString();
            var message = new TextObject("{=1SWjdnMn}All horses in training will lose their progress!").ToString();
            var positiveText = GameTexts.FindText("w_confirm").ToString();
            var negativeText = GameTexts.FindText("str_cancel").ToString();
            InformationManager.ShowInquiry(new InquiryData(title, message, true, true,
                positiveText, negativeText, OnRemoveEmployeeConfirm, OnRemoveEmployeeCancel), false, false);
        }
        void OnRemoveEmployeeConfirm()
        {
            OpenMultipleInquiryAddEmployee(_employeeRole, true);
        }
        void OnRemoveEmployeeCancel()
        {
            OnEmployeeCancel(null);
        }
        /// <summary>
        /// Candidates are the characters at the current mission location that
        /// GlobalHelper.IsValidEmployee accepts. The list stays empty outside a mission or when the
        /// mission has no location. A character is added once even if it appears several times, and
        /// it is skipped when no character code can be built for its portrait.
        /// </summary>
        List<InquiryElement> GetEmployeeInquieryElements()
        {
            List<InquiryElement> returnList = new List<InquiryElement>();
            if (CampaignMission.Current != null && CampaignMission.Current.Location != null)
            {
                foreach (var charObject in CampaignMission.Current.Location.GetCharacterList().Where(c => GlobalHelper.IsValidEmployee(c)))
                {
                    // Elements store the character's string id as the identifier, so the duplicate
                    // check compares ids.
                    if (returnList.FindIndex(l => l.Identifier is string str && str == charObject.Character?.StringId) < 0)
                    {
                        var characterCode = CampaignUIHelper.GetCharacterCode(charObject.Character, false);
                        if (characterCode != null)
                        {
                            bool isEnabled = true;
                            if (_currentAction == ManageButtonVM.EnumAction.RemoveEmployee)
                            {
                                // Disable employee has not the role.
                                isEnabled = _animalHusbandry.GetEmployees(_employeeRole).FindAll(e => e.CharacterStringId == charObject.Character.StringId).Count > 0;
                            }
                            returnList.Add(new InquiryElement(charObject.Character.StringId, charObject.Character.Name.ToString(), new ImageIdentifier(characterCode), isEnabled, string.Empty));
                        }
                    }
                }
            }
            return returnList;
        }
        /// <summary>
        /// The role is stored before any branch, so the confirmation path can reopen this method
        /// with the same role. The warning appears only when removing a HorseTrainer while exactly
        /// one exists and no confirmation has been given yet. With two trainers, the employee list
        /// opens directly.
        /// </summary>
        void OpenMultipleInquiryAddEmployee(Employee.EnumRole role, bool isConfim = false)
        {
            _employeeRole = role;
            if (_currentAction == ManageButtonVM.EnumAction.RemoveEmployee && _employeeRole == Employee.EnumRole.HorseTrainer && _animalHusbandry.GetEmployees(_employeeRole).Count == 1 && !isConfim)
            {
                OpenInquieryConfimRemoveEmployee();
            }
            else
            {
                TextObject textObject = new TextObject("{=cqhJVINc}Choose Employee");
                MBInformationManager.ShowMultiSelectionInquiry(
                        new MultiSelectionInquiryData(textObject.ToString(), Employee.GetDescription(_employeeRole).ToString(), GetEmployeeInquieryElements(),
                        true, 1, GameTexts.FindText("w_choose").ToString(), GameTexts.FindText("w_cancel").ToString(), OnEmployeeChoose, OnEmployeeCancel, ""), false, false);
            }
        }
        /// <summary>
        /// The identifier is the character string id set in GetEmployeeInquieryElements. Add mode
        /// hires that character in the stored role. The other branch removes the employee, through
        /// its controller when one exists for that id and role, and otherwise by id and role.
        /// </summary>
        void OnEmployeeChoose(List<InquiryElement> inquiryElements)
        {
            if (inquiryElements.Count > 0)
            {
                var charaterStringId = (string)inquiryElements[0].Identifier;
                if (_currentAction == ManageButtonVM.EnumAction.AddEmployee)
                {
                    _animalHusbandry.AddEmployee(charaterStringId, _employeeRole);
                }
                else
                {
                    var employeeController = _animalHusbandry.ControllerHandler.GetEmployeeController(charaterStringId, _employeeRole);
                    if (employeeController != null)
                    {
                        _animalHusbandry.RemoveEmployee(employeeController);
                    }
                    else
                    {
                        _animalHusbandry.RemoveEmployee(charaterStringId, _employeeRole);
                    }
                }
                RefreshValues();
            }
        }
        /// <summary>
        /// Actions raised by an animal's row or by its detail panel. Any action other than these
        /// three is ignored.
        /// </summary>
        void OnManageAnimalButtonClicked(ManageButtonVM.EnumAction action, AnimalSaveable animalSaveable)
        {
            switch (action)
            {
                case ManageButtonVM.EnumAction.AddToInventory:
                    OnAddToInventory(animalSaveable);
                    break;
                case ManageButtonVM.EnumAction.ChangeName:
                    OpenAnimalNameInquiry(animalSaveable);
                    break;
                case ManageButtonVM.EnumAction.Trainning:
                    OnTrainning(animalSaveable);
                    break;
            }
        }
        /// <summary>
        /// The animal is stored because the text inquiry's callback receives only the entered
        /// string. The input is validated by TextHelper.IsInputNameValid, and cancel has no
        /// callback, so the stored animal stays until the next action replaces it.
        /// </summary>
        void OpenAnimalNameInquiry(AnimalSaveable animalSaveable)
        {
            _currentAnimal = animalSaveable;
            var title = new TextObject("{=vwXxIj0V}Enter a new name").ToString();
            var positiveText = GameTexts.FindText("str_done").ToString();
            var negativeText = GameTexts.FindText("str_cancel").ToString();
            InformationManager.ShowTextInquiry(new TextInquiryData(title, string.Empty, true, true,
                positiveText, negativeText, OnNameChanged, null, false, TextHelper.IsInputNameValid, string.Empty, string.Empty), false, false);
        }
        /// <summary>
        /// Renames and refreshes only when an animal is pending. The pending animal is cleared in
        /// both cases.
        /// </summary>
        void OnNameChanged(string newName)
        {
            if (_currentAnimal != null)
            {
                _animalHusbandry.UpdateAnimalName(_currentAnimal, newName);
                RefreshValues();
            }
            _currentAnimal = null;
        }
        /// <summary>
        /// Returns TextObject.Empty when training can start. Otherwise it returns the first
        /// blocking reason, checked in a fixed order: no training entity, too few trainers, already
        /// training, pregnancy, starving, too young, too old, all training finished. Because of
        /// this order, an old, pregnant horse reports pregnancy.
        /// </summary>
        TextObject GetTrainningTextError(AnimalSaveable animalSaveable)
        {
            TextObject textError;
            var entityList = _animalHusbandry.HusbandryHandler.GetAllTraining();
            if (entityList.Count == 0)
            {
                textError = new TextObject("{=qlrlcXEv}Buy or craft horse training first");
            }
            else
            {
                textError = new TextObject("{=s4rKJTNC}Can't trainning ({CAUSE}).");
                if (!_animalHusbandry.HasEnoughTrainingEmployees())
                {
                    textError.SetTextVariable("CAUSE", new TextObject("{=E4h0Vidi}Need to hire a trainer first"));
                }
                else if (animalSaveable.HasCooldown(AnimalSaveable.EnumAttribut.Training))
                {
                    textError.SetTextVariable("CAUSE", new TextObject("{=LOfDyyxE}Already doing it"));
                }
                else if (animalSaveable.HasCooldown(AnimalSaveable.EnumAttribut.Gravid))
                {
                    textError.SetTextVariable("CAUSE", new TextObject("{=EhQwHN2L}Pregnancy"));
                }
                else if (animalSaveable.HasCooldown(AnimalSaveable.EnumAttribut.Starve))
                {
                    textError.SetTextVariable("CAUSE", new TextObject("{=WbfOmxTo}Starving"));
                }
                else if (animalSaveable.IsBaby)
                {
                    textError.SetTextVariable("CAUSE", new TextObject("{=6S0GZgQz}Too young"));
                }
                else if (animalSaveable.IsOld)
                {
                    textError.SetTextVariable("CAUSE", new TextObject("{=fhV4CNgQ}Too old"));
                }
                else if (!animalSaveable.CanTrainning())
                {
                    textError.SetTextVariable("CAUSE", new TextObject("{=3Bx3k07g}Has finished all training"));
                }
                else
                {
                    return TextObject.Empty;
                }
            }
            return textError;
        }
        void OnTrainning(AnimalSaveable animalSaveable)
        {
            TextObject textError = GetTrainningTextError(animalSaveable);
            // Errors are shown as a message, and only an empty result moves on to the comparison
            // popup.
            if (textError == TextObject.Empty)
            {
                OpenPopupTrainingItemComparison(animalSaveable);
            }
            else
            {
                TextHelper.DisplayMessage(textError.ToString(), false);
            }
        }
        /// <summary>
        /// Only items with a horse component produce rows, and any other item yields an empty list.
        /// The HitPoints row adds the bonus to the base value, for example 100 and 20 give "120".
        /// Tier falls back to an empty string when HorseData has no tier for the id.
        /// </summary>
        MBBindingList<KeyValueVM> GetItemInfo(ItemObject itemObject)
        {
            var returnList = new MBBindingList<KeyValueVM>();
            if (itemObject.HorseComponent != null)
            {
                var info = new MBBindingList<KeyValueVM>();
                info.Add(new KeyValueVM("Horse breed", string.Format("{0}", itemObject.Name), Color.White, true, false));
                info.Add(new KeyValueVM("Maneuver", string.Format("{0}", itemObject.HorseComponent.Maneuver), Color.White, true, false) { IsComparisonEnabled = true });
                info.Add(new KeyValueVM("ChargeDamage", string.Format("{0}", itemObject.HorseComponent.ChargeDamage), Color.White, true, false) { IsComparisonEnabled = true });
                info.Add(new KeyValueVM("Speed", string.Format("{0}", itemObject.HorseComponent.Speed), Color.White, true, false) { IsComparisonEnabled = true });
                info.Add(new KeyValueVM("HitPoints", string.Format("{0}", itemObject.HorseComponent.HitPoints + itemObject.HorseComponent.HitPointBonus), Color.White, true, false) { IsComparisonEnabled = true });
                info.Add(new KeyValueVM("Tier", HorseData.GetTier(itemObject.StringId) ?? "", Color.White, true, false) { IsComparisonEnabled = true });
                returnList = info;
            }
            return returnList;
        }
        /// <summary>
        /// The current item comes first and the next tier second, which is the order the comparison
        /// popup receives. The next tier is left out when HorseData returns an empty id or the item
        /// cannot be found.
        /// </summary>
        List<ItemComparisonVM> GetItemComparisonVMs(AnimalSaveable animalSaveable)
        {
            List<ItemComparisonVM> returnList = new List<ItemComparisonVM>();
            var nextItemTierStringId = HorseData.GetNextTier(animalSaveable.StringId);
            if (animalSaveable.ItemObjectBase != null)
            {
                //Add current
                returnList.Add(new ItemComparisonVM(animalSaveable.ItemObjectBase, GetItemInfo(animalSaveable.ItemObjectBase)));
            }
            if (nextItemTierStringId != string.Empty)
            {
                var itemObjectNextTier = ItemsHandler.GetItemObject(nextItemTierStringId);
                if (itemObjectNextTier != null)
                {
                    returnList.Add(new ItemComparisonVM(itemObjectNextTier, GetItemInfo(itemObjectNextTier)));
                }
            }
            return returnList;
        }
        /// <summary>
        /// The popup opens only when both the current and the next-tier items are present. An
        /// animal with no next tier therefore gets no popup and no message. The new layer takes all
        /// input and focus until RemovePopupTrainingItemComparison releases it.
        /// </summary>
        void OpenPopupTrainingItemComparison(AnimalSaveable animalSaveable)
        {
            var listVM = GetItemComparisonVMs(animalSaveable);
            if (listVM.Count > 1)
            {
                _currentAnimal = animalSaveable;
                _gauntletLayer = new GauntletLayer(1010, "GauntletLayer", false);
                _itemComprisonContainerVM = new ItemComprisonContainerVM(listVM, OnItemComparisonCompleted);
                _gauntletMovie = _gauntletLayer.LoadMovie("PopupItemsComparison", _itemComprisonContainerVM);
                _gauntletLayer.InputRestrictions.SetInputRestrictions(true, InputUsageMask.All);
                _gauntletLayer.Input.RegisterHotKeyCategory(HotKeyManager.GetCategory("GenericPanelGameKeyCategory"));
                ScreenManager.TopScreen.AddLayer(_gauntletLayer);
                ScreenManager.TrySetFocus(_gauntletLayer);
            }
        }
        /// <summary>
        /// Can be called when no popup is open. Input restrictions and focus are released before
        /// the layer is removed from the top screen, and all three popup fields end up null either
        /// way.
        /// </summary>
        void RemovePopupTrainingItemComparison()
        {
            if (_gauntletLayer != null)
            {
                _gauntletLayer.InputRestrictions.ResetInputRestrictions();
                _gauntletLayer.IsFocusLayer = false;
                if (_gauntletMovie != null)
                {
                    _gauntletLayer.ReleaseMovie(_gauntletMovie);
                }
                ScreenManager.TopScreen.RemoveLayer(_gauntletLayer);
            }
            _gauntletLayer = null;
            _gauntletMovie = null;
            _itemComprisonContainerVM = null;
        }
        /// <summary>
        /// The popup is removed before any result is handled, whatever the player chose. Only a
        /// positive result with a pending animal starts training, announces it by name, refreshes
        /// and clears the animal.
        /// </summary>
        void OnItemComparisonCompleted(bool result)
        {
            RemovePopupTrainingItemComparison();
            if (result)
            {
                if (_currentAnimal != null)
                {
                    StartAnimalTrainig(_currentAnimal);
                    TextObject text = new TextObject("{=1p1a7a4b}{HORSE_NAME} started training");
                    text.SetTextVariable("HORSE_NAME", _currentAnimal.Name);
                    TextHelper.DisplayMessage(text.ToString(), false);
                    RefreshValues();
                    _currentAnimal = null;
                }
            }
        }
        /// <summary>
        /// The training cooldown marks the animal as busy, which GetTrainningTextError later
        /// reports as "Already doing it". The controller handler then points the animal at the
        /// training target.
        /// </summary>
        void StartAnimalTrainig(AnimalSaveable animalSaveable)
        {
            animalSaveable.AddCooldown(AnimalSaveable.EnumAttribut.Training);
            _animalHusbandry.ControllerHandler.SetAnimalNewRestrictTarget(animalSaveable, MissionTarget.EnumTargetType.AnimalTraining);
        }
        /// <summary>
        /// A confirmation is asked before taking back an animal that is training or pregnant, or
        /// one that is still young. Any other animal goes to the inventory immediately. Both
        /// confirmations call AddAnimalToInventory on accept and do nothing on cancel.
        /// </summary>
        void OnAddToInventory(AnimalSaveable animalSaveable)
        {
            var title = new TextObject("{=9CapTBWB}Add to inventory").ToString();
            _currentAnimal = animalSaveable;
            if (_currentAnimal.HasCooldown(AnimalSaveable.EnumAttribut.Training) || _currentAnimal.HasCooldown(AnimalSaveable.EnumAttribut.Gravid))
            {
                var textMessage = new TextObject("{=sb6RJqor}{ANIMAL_NAME} will once again become a {ANIMAL_TYPE} among many others once in your ranks.\nDo you want to continue?");
                textMessage.SetTextVariable("ANIMAL_NAME", _currentAnimal.Name);
                textMessage.SetTextVariable("ANIMAL_TYPE", new TextObject("{=}Horse").ToString().ToLower());
                InformationManager.ShowInquiry(new InquiryData(title, textMessage.ToString(), true, true, GameTexts.FindText("w_confirm").ToString(),
                    GameTexts.FindText("str_cancel").ToString(), AddAnimalToInventory, null), false, false);
            }
            else if (_currentAnimal.IsBaby)
            {
                var textMessage = new TextObject("{=6vv64I2Y}{ANIMAL_NAME} will lose all these tiers and aptitudes once in your ranks due to it young age.\nDo you want to continue?");
                textMessage.SetTextVariable("ANIMAL_NAME", _currentAnimal.Name);
                textMessage.SetTextVariable("ANIMAL_TYPE", new TextObject("{=}Horse").ToString().ToLower());
                InformationManager.ShowInquiry(new InquiryData(title, textMessage.ToString(), true, true, GameTexts.FindText("w_confirm").ToString(),
                    GameTexts.FindText("str_cancel").ToString(), AddAnimalToInventory, null), false, false);
            }
            else
            {
                AddAnimalToInventory();
            }
        }
        /// <summary>
        /// Acts only on the animal stored by OnAddToInventory, then refreshes and clears it, so a
        /// repeated callback does nothing.
        /// </summary>
        void AddAnimalToInventory()
        {
            if (_currentAnimal != null)
            {
                _animalHusbandry.RemoveAnimal(_currentAnimal, true);
                RefreshValues();
                _currentAnimal = null;
            }
        }
        /// <summary>
        /// The animal list is fetched once and shared by the three info builders, while the
        /// selectable rows fetch their own list. After the rebuild, the previous selection is
        /// restored by position. An index past the end falls back to 0, for example index 3 after
        /// an animal leaves a list of 3 reselects row 0. An empty list selects nothing, and -1
        /// keeps the selection empty.
        /// </summary>
        public override void RefreshValues()
        {
            base.RefreshValues();
            // The detail panel is cleared here because OnSelectItemVM refills it only when a row
            // is reselected.
            AnimalManageVMs.Clear();
            List<AnimalSaveable> animalSaveables = _animalHusbandry.GetAllAnimalSaveable(true, false);
            PropertyInfoVMs = GetPropertyInfoVMs(animalSaveables);
            AnimalsInfoVMs = GetAnimalsInfoVMs(animalSaveables);
            AnimalsAgeInfoVMs = GetAnimalsAgeInfoVMs(animalSaveables);
            SelectAnimalVMs = GetSelectAnimalVMs();
            ManageButtonVMs = GetManageButtonVMs();
            EmployeeButtonVMs = GetEmployeeButtonVMs();
            if (_currentIdxSelect >= 0)
            {
                if (!(_currentIdxSelect < SelectAnimalVMs.Count))
                {
                    _currentIdxSelect = 0;
                }
                if (SelectAnimalVMs.Count > 0)
                {
                    OnSelectItemVM(SelectAnimalVMs[_currentIdxSelect].SelectItem, true);
                }
            }
        }
        /// <summary>
        /// Confirm and cancel both close the window through the shared layer manager, with no
        /// further action.
        /// </summary>
        public override void ExecuteConfirm()
        {
            HousingBehavior.Instance.LayerManager.Close();
        }
        public override void ExecuteCancel()
        {
            HousingBehavior.Instance.LayerManager.Close();
        }
    }
}
