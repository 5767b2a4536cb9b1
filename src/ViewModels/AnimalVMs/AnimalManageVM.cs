/*
 * View model for one animal's management panel: an item image, the animal's name, a list of info
 * rows and three action buttons. Every button click is forwarded with the animal to the callback
 * supplied by the owner; this class does not act on the animal itself. RefreshValues rebuilds the
 * name and info rows from the animal, and no code here calls it after a callback, so the owner has
 * to call it for changes such as a rename or a new cooldown to appear. The bound properties raise
 * change notifications only when the new value differs from the old.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Animals;
using LifeInCalradia_Housing.Models.Animals.AnimalDatas;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.AnimalVMs
{
    public class AnimalManageVM : ViewModel
    {
        #region Abstract Methodes
        /// <summary>
        /// The animal and callback fields are assigned before RefreshValues, because GetInfoListVMs
        /// reads _animal.
        /// </summary>
        public AnimalManageVM(SelectItem selectItem, AnimalSaveable animal, System.Action<ManageButtonVM.EnumAction, AnimalSaveable> onAnimalAction)
        {
            _animal = animal;
            _onAnimalAction = onAnimalAction;

            ImageIdentifier = new ImageIdentifierVM(selectItem.ItemObject);
            // The buttons are built once here; RefreshValues does not rebuild them.
            ManageAnimalButtonVMs = GetManageAnimalButtonVMs();

            RefreshValues();
        }
        #endregion

        #region Methodes
        /// <summary>
        /// Get Family name By Parent type
        /// </summary>
        /// <param name="parentType"></param>
        /// <returns></returns>
        private string GetFamilyName(FamilyMember.EnumMemberType parentType)
        {
            // Starts as unknown, so a missing family entry of this type shows as "Unknow".
            bool unknow = true;
            FamilyMember familyMember = _animal.Families.Find(f => f.MemberType == parentType);
            if (familyMember != null)
            {
                // A linked parent animal always wins and its name is returned.
                if (familyMember.Animal != null)
                    return familyMember.Animal.Name;
                else
                    unknow = familyMember.IsUnknow;
            }
            // Example: a Father entry with no animal and IsUnknow false gives "Missing"; with
            // IsUnknow true, or with no Father entry at all, it gives "Unknow".
            return unknow ? "Unknow" : "Missing";
        }

        /// <summary>
        /// Get Info List VMs
        /// </summary>
        /// <returns></returns>
        private MBBindingList<KeyValueVM> GetInfoListVMs()
        {
            // Fixed rows come first in this order, and cooldown rows are appended after them.
            var KeyValueVMs = new MBBindingList<KeyValueVM>()
            {
                new KeyValueVM("Horse breed", _animal.ItemObjectBase.Name.ToString(), Color.White),
                new KeyValueVM("Sex", _animal.IsFemale ? "Female" : "Male", Color.White),
                new KeyValueVM("Age", ((int)_animal.Age).ToString(), Color.White),
                new KeyValueVM("Tier", HorseData.GetTier(_animal.ItemObjectBase.StringId), Color.White),

                // Family
                new KeyValueVM("Mother", GetFamilyName(FamilyMember.EnumMemberType.Mother), Color.White),
                new KeyValueVM("Father", GetFamilyName(FamilyMember.EnumMemberType.Father), Color.White),
                new KeyValueVM("Offsprings", $"{_animal.GetOffspringCount()}", Color.White, !_animal.IsBaby),
            };

            // Attributs
            if (_animal.HasCooldown(AnimalSaveable.EnumAttribut.Gravid))
            {
                // The remaining count is shown with the day word TextHelper picks for that count,
                // in light gold.
                int count = _animal.GetCooldown(AnimalSaveable.EnumAttribut.Gravid).Count;
                KeyValueVMs.Add(new KeyValueVM("Gravid", $"{count} {TextHelper.GetTextDayByValue(count)}", GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GOLD)));
            }

            if (_animal.HasCooldown(AnimalSaveable.EnumAttribut.Training))
            {
                Cooldown training = _animal.GetCooldown(AnimalSaveable.EnumAttribut.Training);
                string trainingText = $"{training.Count} {TextHelper.GetTextDayByValue(training.Count)}";

                KeyValueVMs.Add(new KeyValueVM("Training", trainingText, GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GOLD)));
            }

            // Starving and no-location rows have an empty key and use light red.
            if (_animal.HasCooldown(AnimalSaveable.EnumAttribut.Starve))
                KeyValueVMs.Add(new KeyValueVM("", "Starving", GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED)));
            if (_animal.HasCooldown(AnimalSaveable.EnumAttribut.NoLocation))
                KeyValueVMs.Add(new KeyValueVM("", "No location", GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED)));
            return KeyValueVMs;
        }

        /// <summary>
        /// Get Manage Animal Buttons
        /// </summary>
        /// <returns></returns>
        private MBBindingList<ManageButtonVM> GetManageAnimalButtonVMs()
        {
            // All three buttons have no sprite and share one handler; the EnumAction stored in
            // each button tells them apart.
            return new MBBindingList<ManageButtonVM>
            {
                new ManageButtonVM("Change name", string.Empty, ManageButtonVM.EnumAction.ChangeName, OnManageAnimalButtonClicked),
                new ManageButtonVM("Tiers training", string.Empty, ManageButtonVM.EnumAction.Trainning, OnManageAnimalButtonClicked),
                new ManageButtonVM("Add to inventory", string.Empty, ManageButtonVM.EnumAction.AddToInventory, OnManageAnimalButtonClicked)
            };
        }

        private void OnManageAnimalButtonClicked(ManageButtonVM.EnumAction action)
        {
            // The callback is invoked without a null check, so the constructor must receive a
            // non-null one.
            _onAnimalAction(action, _animal);
        }
        #endregion

        #region Overrides
        public override void RefreshValues()
        {
            base.RefreshValues();
            AnimalName = _animal.Name;
            // GetInfoListVMs always returns a new list, so the reference check in the setter
            // always passes and a change notification is raised.
            InfoListVMs = GetInfoListVMs();
        }
        #endregion

        #region Properties
        [DataSourceProperty]
        public ImageIdentifierVM ImageIdentifier
        {
            get => _imageIdentifier;
            set
            {
                // Reference comparison skips the notification when the same object is assigned
                // again.
                if (value != _imageIdentifier)
                {
                    _imageIdentifier = value;
                    OnPropertyChangedWithValue(value, "ImageIdentifier");
                }
            }
        }

        [DataSourceProperty]
        public string AnimalName
        {
            get => _animalName;
            set
            {
                // For strings this compares by value, so assigning an unchanged name raises
                // nothing.
                if (value != _animalName)
                {
                    _animalName = value;
                    OnPropertyChangedWithValue(value, "AnimalName");
                }
            }
        }

        [DataSourceProperty]
        public MBBindingList<KeyValueVM> InfoListVMs
        {
            get => _keyValueVMs;
            set
            {
                if (value != _keyValueVMs)
                {
                    _keyValueVMs = value;
                    OnPropertyChangedWithValue(value, "InfoListVMs");
                }
            }
        }

        [DataSourceProperty]
        public MBBindingList<ManageButtonVM> ManageAnimalButtonVMs
        {
            get => _manageAnimalButtonVMs;
            set
            {
                if (value != _manageAnimalButtonVMs)
                {
                    _manageAnimalButtonVMs = value;
                    OnPropertyChangedWithValue(value, "ManageAnimalButtonVMs");
                }
            }
        }
        #endregion

        /// <summary>
        /// The fields start non-null so bindings have a value before the constructor assigns the
        /// real ones.
        /// </summary>
        private ImageIdentifierVM _imageIdentifier = new ImageIdentifierVM(ImageIdentifierType.Item);
        private string _animalName = string.Empty;
        private MBBindingList<KeyValueVM> _keyValueVMs = new MBBindingList<KeyValueVM>();
        private MBBindingList<ManageButtonVM> _manageAnimalButtonVMs = new MBBindingList<ManageButtonVM>();

        /// <summary>
        /// The same instance is passed to every button callback and read on every refresh.
        /// </summary>
        private AnimalSaveable _animal;
        private System.Action<ManageButtonVM.EnumAction, AnimalSaveable> _onAnimalAction;
    }
}
