/*
 * View model for a build-menu popup. The constructor takes a BuildMenuData bundle and splits its
 * buttons into two bound lists, sprite buttons and tab buttons. It adds a description entry when a
 * property is supplied, then derives the visibility flags and the popup height from those lists.
 * Cancelling sends a None action back through the caller's callback. SetPopupHeight reads state
 * that the earlier constructor steps fill, so the order of those steps matters.
 */
using LifeInCalradia_Housing.Extensions;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels.InfoVMs;
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade.ViewModelCollection.Input;

namespace LifeInCalradia_Housing.ViewModels.BuildMenuVMs
{
    public class BuildMenuVM : ViewModel
    {
        /// <summary>
        /// Carries all constructor input in one object; Property is optional, and leaving it null
        /// means no description panel is shown.
        /// </summary>
        public class BuildMenuData
        {
            public string Title;
            public Property Property;
            /// <summary>
            /// The same callback BuildMenuVM keeps for cancelling; ExecuteCancelProcess passes true
            /// as its second argument.
            /// </summary>
            public Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> OnBtnClicked;
            public List<BuildMenuButtonVM> MenuButtonVMs;

            public BuildMenuData(string title, Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnClicked, List<BuildMenuButtonVM> menuButtonVMs, Property property = null)
            {
                Title = title;
                OnBtnClicked = onBtnClicked;
                MenuButtonVMs = menuButtonVMs;
                Property = property;
            }
        }

        [DataSourceProperty]
        public string TitleText { get; set; }

        [DataSourceProperty]
        public string CloseLabel { get; set; } = GameTexts.FindText("w_close").ToString();

        /// <summary>
        /// The 200 default holds only until the constructor runs SetPopupHeight, which always
        /// overwrites it.
        /// </summary>
        private float popupHeight = 200;

        [DataSourceProperty]
        public float PopupHeight
        {
            get => popupHeight;
            set
            {
                // Each bound setter here raises a change notification only when the value actually
                // differs, so assigning the same value again does not refresh the view.
                if (value != popupHeight)
                {
                    popupHeight = value;
                    OnPropertyChangedWithValue(value, "PopupHeight");
                }
            }
        }

        private bool isButtonSpriteVisible;

        [DataSourceProperty]
        public bool IsButtonSpriteVisible
        {
            get => isButtonSpriteVisible;
            set
            {
                if (value != isButtonSpriteVisible)
                {
                    isButtonSpriteVisible = value;
                    OnPropertyChangedWithValue(value, "IsButtonSpriteVisible");
                }
            }
        }

        private bool isButtonTabVisible;

        [DataSourceProperty]
        public bool IsButtonTabVisible
        {
            get => isButtonTabVisible;
            set
            {
                if (value != isButtonTabVisible)
                {
                    isButtonTabVisible = value;
                    OnPropertyChangedWithValue(value, "IsButtonTabVisible");
                }
            }
        }

        private MBBindingList<BuildMenuButtonVM> _buttonSpriteList = new MBBindingList<BuildMenuButtonVM>();

        [DataSourceProperty]
        public MBBindingList<BuildMenuButtonVM> ButtonSpriteList
        {
            get => _buttonSpriteList;
            set
            {
                if (value != _buttonSpriteList)
                {
                    _buttonSpriteList = value;
                    OnPropertyChangedWithValue(value, "ButtonSpriteList");
                }
            }
        }

        private MBBindingList<BuildMenuButtonVM> buttonTabList = new MBBindingList<BuildMenuButtonVM>();

        [DataSourceProperty]
        public MBBindingList<BuildMenuButtonVM> ButtonTabList
        {
            get => buttonTabList;
            set
            {
                if (value != buttonTabList)
                {
                    buttonTabList = value;
                    OnPropertyChangedWithValue(value, "ButtonTabList");
                }
            }
        }

        /// <summary>
        /// Placeholder key shown before construction finishes; the constructor replaces it with the
        /// generic panel's Exit hot key.
        /// </summary>
        private InputKeyItemVM _cancelInputKey = InputKeyItemVM.CreateFromForcedID("0", new TaleWorlds.Localization.TextObject(""), false);

        [DataSourceProperty]
        public InputKeyItemVM CancelInputKey
        {
            get => _cancelInputKey;
            set
            {
                if (value != _cancelInputKey)
                {
                    _cancelInputKey = value;
                    OnPropertyChangedWithValue(value, "CancelInputKey");
                }
            }
        }

        private MBBindingList<PropertyDescriptionVM> _propertiesDescription = new MBBindingList<PropertyDescriptionVM>();

        [DataSourceProperty]
        public MBBindingList<PropertyDescriptionVM> PropertiesDescription
        {
            get => _propertiesDescription;
            set
            {
                if (value != _propertiesDescription)
                {
                    _propertiesDescription = value;
                    OnPropertyChangedWithValue(value, "PropertiesDescription");
                }
            }
        }

        private bool _isPropertyDescriptionVisible;

        [DataSourceProperty]
        public bool IsPropertyDescriptionVisible
        {
            get => _isPropertyDescriptionVisible;
            set
            {
                if (value != _isPropertyDescriptionVisible)
                {
                    _isPropertyDescriptionVisible = value;
                    OnPropertyChangedWithValue(value, "IsPropertyDescriptionVisible");
                }
            }
        }

        /// <summary>
        /// Must be non-null, because ExecuteCancelProcess invokes it directly.
        /// </summary>
        private readonly Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnClicked;

        public BuildMenuVM(BuildMenuData buildMenuData)
        {
            TitleText = buildMenuData.Title;
            // Without a property, PropertiesDescription keeps its initial empty list, so the
            // visibility flag below becomes false.
            if (buildMenuData.Property != null)
            {
                PropertiesDescription = new MBBindingList<PropertyDescriptionVM>()
                {
                    new PropertyDescriptionVM(buildMenuData.Property, null, null)
                };
            }
            // Must be set before SetPopupHeight, which adds the description's height only when
            // this flag is true.
            IsPropertyDescriptionVisible = PropertiesDescription.Count > 0;
            onBtnClicked = buildMenuData.OnBtnClicked;
            CancelInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Exit"), true);
            // Runs before SetPopupHeight because the height depends on the sprite-button count and
            // on IsButtonSpriteVisible.
            SetButtonList(buildMenuData.MenuButtonVMs);
            SetPopupHeight();
        }

        private void SetButtonList(List<BuildMenuButtonVM> menuButtonVMs)
        {
            // Both lists are replaced rather than cleared, so buttons from an earlier call are not
            // kept and the view is notified of the new lists.
            ButtonSpriteList = new MBBindingList<BuildMenuButtonVM>();
            ButtonTabList = new MBBindingList<BuildMenuButtonVM>();
            foreach (var item in menuButtonVMs)
            {
                // Each button lands in exactly one list, keeping the input order within that list.
                if (item.IsSpirteBtn)
                {
                    ButtonSpriteList.Add(item);
                }
                else
                {
                    ButtonTabList.Add(item);
                }
            }
            IsButtonSpriteVisible = ButtonSpriteList.Count > 0;
            IsButtonTabVisible = ButtonTabList.Count > 0;
        }

        private void SetPopupHeight()
        {
            // For example, a description with 10 sprite buttons gives 260 + 550 + 80 = 890, while
            // only tab buttons and no description give 260 - 80 = 180.
            int height = 260;
            if (IsPropertyDescriptionVisible)
            {
                height += 550;
            }
            // The extra 80 applies only above 8 sprite buttons; exactly 8 keeps the base height.
            if (ButtonSpriteList.Count > 8)
            {
                height += 80;
            }
            // This cannot combine with the check above, since more than 8 sprite buttons implies
            // the sprite row is visible.
            if (!IsButtonSpriteVisible)
            {
                height -= 80;
            }
            PopupHeight = height;
        }

        public void ExecuteCancelProcess()
        {
            // Reports a None action with empty strings and true, leaving the caller's callback to
            // handle closing the popup.
            onBtnClicked.Invoke(new BuildMenuButtonVM.BuildMenuButtonActionData(BuildMisssion.BuildAction.None, string.Empty, string.Empty), true);
        }
    }
}
