/*
 * Selection-list entry for one animal that adds a hover tooltip with the animal's name and three
 * action buttons with icons. A button click goes, with the animal, to the callback supplied by the
 * owner, and then every button is refreshed so its display reflects the result of the action.
 */
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Animals;
using TaleWorlds.Core.ViewModelCollection.Information;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.AnimalVMs
{
    public class SelectAnimalVM : SelectItemVM
    {
        #region Abstract Methodes
        public SelectAnimalVM(AnimalSaveable animalSaveable, SelectItem selectItem, System.Action<SelectItem, bool> onItemSelected, System.Action<ManageButtonVM.EnumAction, AnimalSaveable> onAnimalBtnClicked) : base(selectItem, onItemSelected)
        {
            _animalSaveable = animalSaveable;
            _onAnimalBtnClicked = onAnimalBtnClicked;

            // The lambda reads the name each time the tooltip is shown, so a rename appears
            // without rebuilding the entry.
            Hint = new BasicTooltipViewModel(() => _animalSaveable.Name);
            ManageButtonVMs = GetManageButtonVMs();
        }

        /// <summary>
        /// Get ManageButton VMs
        /// </summary>
        /// <returns></returns>
        private MBBindingList<ManageButtonVM> GetManageButtonVMs()
        {
            // These are the same three actions as in AnimalManageVM, here with sprite paths for
            // the icons.
            return new MBBindingList<ManageButtonVM>
            {
                new ManageButtonVM("Change name", "MPGeneral\\MPScoreboard\\unmute_text_icon", ManageButtonVM.EnumAction.ChangeName, OnManageAnimalButtonClicked),
                new ManageButtonVM("Tiers training", "General\\Icons\\replace_icon", ManageButtonVM.EnumAction.Trainning, OnManageAnimalButtonClicked),
                new ManageButtonVM("Add to inventory", "General\\Icons\\add_icon", ManageButtonVM.EnumAction.AddToInventory, OnManageAnimalButtonClicked),
            };
        }

        private void OnManageAnimalButtonClicked(ManageButtonVM.EnumAction action)
        {
            // The callback runs first so the refresh below shows the state after the action; a
            // null callback would throw here.
            _onAnimalBtnClicked.Invoke(action, _animalSaveable);

            // Force refresh cooldown display
            for (int i = 0; i < ManageButtonVMs.Count; i++)
                ManageButtonVMs[i].RefreshValues();
        }
        #endregion

        #region Properties
        [DataSourceProperty]
        public MBBindingList<ManageButtonVM> ManageButtonVMs
        {
            get => _manageButtonVMs;
            set
            {
                // Reference comparison; assigning the same list again raises no notification.
                if (value != _manageButtonVMs)
                {
                    _manageButtonVMs = value;
                    OnPropertyChangedWithValue(value, "ManageButtonVMs");
                }
            }
        }
        #endregion

        /// <summary>
        /// Receives both the action and this entry's animal, unlike the single-argument callback
        /// each button holds.
        /// </summary>
        private System.Action<ManageButtonVM.EnumAction, AnimalSaveable> _onAnimalBtnClicked;
        private AnimalSaveable _animalSaveable;

        private MBBindingList<ManageButtonVM> _manageButtonVMs = new MBBindingList<ManageButtonVM>();
    }
}
