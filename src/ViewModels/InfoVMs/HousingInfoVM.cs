/*
 * Builds the data for a housing panel about one settlement. The constructor keeps only properties
 * whose owner accepted and that are salable, then Initialize fills the owner list, the property
 * rows, the prosperity text, colour and tooltip, the localized labels and the bookmark state.
 * Picking an owner rebuilds the rows for that owner's display name, and the show-all command
 * rebuilds them unfiltered. The chosen name is stored so a refresh requested by a row keeps the
 * same filter. Bookmark toggling writes straight to the campaign's encyclopedia view tracker, and
 * closing goes to the callback given by the caller.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.CampaignSystem.ViewModelCollection.ClanManagement;
using TaleWorlds.CampaignSystem.ViewModelCollection.Input;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Information;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.ViewModels.InfoVMs
{
    public class HousingInfoVM : ViewModel
    {
        /// <summary>
        /// Title, the close label and the show-all label are filled once in Initialize from game
        /// texts; as plain auto-properties they raise no change notification of their own.
        /// </summary>
        [DataSourceProperty]
        public string Title { get; set; } = string.Empty;

        [DataSourceProperty]
        public string BtnCloseLabel { get; set; } = string.Empty;

        [DataSourceProperty]
        public string ShowAllLabel { get; set; } = string.Empty;

        /// <summary>
        /// The constructor overwrites this white with the result of GetSettelementPropserityColor,
        /// because it calls Initialize.
        /// </summary>
        [DataSourceProperty]
        public Color SettlementProsperityColor { get; set; } = Color.White;

        [DataSourceProperty]
        public string SettlementName
        {
            // Computed on each get from the settlement's current name, with no setter and no
            // change notification.
            get => _settlementHousing.Settlement.Name.ToString();
        }

        private MBBindingList<ClanLordItemVM> _owners = new();
        [DataSourceProperty]
        public MBBindingList<ClanLordItemVM> Owners
        {
            get => _owners;
            set
            {
                if (value != _owners)
                {
                    _owners = value;
                    OnPropertyChangedWithValue(value, "Owners");
                }
            }
        }

        private BasicTooltipViewModel prosperityHint = new();
        private string _prosperityText = string.Empty;
        [DataSourceProperty]
        public string ProsperityText
        {
            get => _prosperityText;
            set
            {
                if (value != _prosperityText)
                {
                    _prosperityText = value;
                    OnPropertyChangedWithValue(value, "ProsperityText");
                }
            }
        }

        [DataSourceProperty]
        public string ProsperityAverangeText
        {
            get
            {
                // The short-circuit order matters: Village.Bound is read only when the settlement
                // is neither a town nor a castle. Towns, castles and villages bound to a town use
                // the town average, and a village bound to a castle uses the village average.
                var average = (_settlementHousing.Settlement.IsTown || _settlementHousing.Settlement.IsCastle || _settlementHousing.Settlement.Village.Bound.IsTown)
                    ? SettlementHousing.TownProsperityAverange
                    : SettlementHousing.VillageProsperityAverange;

                // The leading space and slash make this read as a suffix after ProsperityText, so
                // "4321" followed by " / 5000" for an average of 5000.
                return $" / {average}";
            }
        }

        [DataSourceProperty]
        public BasicTooltipViewModel ProsperityHint
        {
            get => prosperityHint;
            set
            {
                if (value != prosperityHint)
                {
                    prosperityHint = value;
                    OnPropertyChangedWithValue(value, "ProsperityHint");
                }
            }
        }

        private HintViewModel _bookmarkHint = new();
        [DataSourceProperty]
        public HintViewModel BookmarkHint
        {
            get => _bookmarkHint;
            set
            {
                if (value != _bookmarkHint)
                {
                    _bookmarkHint = value;
                    OnPropertyChanged("BookmarkHint");
                }
            }
        }

        private bool _isBookmarked;
        [DataSourceProperty]
        public bool IsBookmarked
        {
            get => _isBookmarked;
            set
            {
                if (value != _isBookmarked)
                {
                    _isBookmarked = value;
                    OnPropertyChanged("IsBookmarked");
                }
            }
        }

        /// <summary>
        /// True only while the rows are filtered to one owner: OnOwnerSelect sets it and
        /// ExecuteShowAllProperties clears it.
        /// </summary>
        private bool _isBtnShowAllEnabled;
        [DataSourceProperty]
        public bool IsBtnShowAllPropertiesEnabled
        {
            get => _isBtnShowAllEnabled;
            set
            {
                if (_isBtnShowAllEnabled != value)
                {
                    _isBtnShowAllEnabled = value;
                    OnPropertyChanged("IsBtnShowAllPropertiesEnabled");
                }
            }
        }

        private MBBindingList<PropertyDescriptionVM> _propertiesDescription = new();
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

        /// <summary>
        /// Holds the owner name the rows are filtered by, and an empty string means no filter;
        /// GetPropertiesDescription writes it and RefreshPropertyList reads it back.
        /// </summary>
        private string _currentMemberName = string.Empty;
        /// <summary>
        /// Taken once in the constructor, and every rebuild of owners or rows filters this list, so
        /// a property that later changes its accepted or salable state is not picked up by this
        /// instance.
        /// </summary>
        private List<Property> _properties;
        /// <summary>
        /// The constructor replaces this initial value with the generic panel's Exit hot key.
        /// </summary>
        private InputKeyItemVM _doneInputKey = InputKeyItemVM.CreateFromForcedID("0", new TextObject(""));
        [DataSourceProperty]
        public InputKeyItemVM DoneInputKey
        {
            get => _doneInputKey;
            set
            {
                if (value != _doneInputKey)
                {
                    _doneInputKey = value;
                    OnPropertyChangedWithValue(value, "DoneInputKey");
                }
            }
        }

        private readonly SettlementHousing _settlementHousing;

        /// <summary>
        /// Invoked by ExecuteCloseHousingInfo and also handed to every PropertyDescriptionVM, so a
        /// row can close the panel itself.
        /// </summary>
        private readonly Action _closeHousingInfo;

        public HousingInfoVM(SettlementHousing settlementHousing, Action closeHousingInfo)
        {
            _settlementHousing = settlementHousing;
            // FindAll returns a new list, so later filtering here leaves
            // settlementHousing.Properties unchanged.
            _properties = settlementHousing.Properties.FindAll(p => p.OwnerAccepted && p.IsSalable);
            _closeHousingInfo = closeHousingInfo;
            // Initialize must run after _properties is set, because both the owner list and the
            // rows read it.
            Initialize();

            // Runs after Initialize and replaces the key from the field initializer;
            // SetDoneInputKey can replace it again later.
            DoneInputKey = InputKeyItemVM.CreateFromHotKey(HotKeyManager.GetCategory("GenericPanelGameKeyCategory").GetHotKey("Exit"), true);
        }

        private MBBindingList<ClanLordItemVM> GetOwnerList()
        {
            MBBindingList<ClanLordItemVM> ownerList = new();

            foreach (var property in _properties)
            {
                if (property.Owner != null)
                {
                    // The item is built before the duplicate check, so for a repeated owner it is
                    // created and then dropped. Its select callback is OnOwnerSelect, which
                    // filters the rows.
                    var ownerNameItem = new ClanLordItemVM(property.Owner, Campaign.Current.GetCampaignBehavior<TaleWorlds.CampaignSystem.CampaignBehaviors.ITeleportationCampaignBehavior>(), null, OnOwnerSelect, null, null);
                    // Duplicates are judged by display name, so properties owned by A, B, A give
                    // [A, B], and two different heroes with the same name share one entry.
                    if (ownerList.FindIndex(lordItemVM => lordItemVM.Name == property.Owner.Name.ToString()) == -1)
                    {
                        ownerList.Add(ownerNameItem);
                    }
                }
            }

            return ownerList;
        }

        private MBBindingList<PropertyDescriptionVM> GetPropertiesDescription(string ownerName = "")
        {
            // Stored even when empty, so an unfiltered rebuild also clears the filter that
            // RefreshPropertyList reuses.
            _currentMemberName = ownerName;
            MBBindingList<PropertyDescriptionVM> propertiesList = new();
            foreach (var property in _properties)
            {
                // An empty name keeps every property. Otherwise only properties with a non-null
                // owner whose name text matches exactly are kept, so ownerless properties appear
                // only in the unfiltered list.
                if (string.IsNullOrEmpty(ownerName) || (property.Owner != null && ownerName == property.Owner.Name.ToString()))
                {
                    // Each row gets the close callback and RefreshPropertyList, so a row can
                    // rebuild the list under the current filter.
                    propertiesList.Add(new(property, _closeHousingInfo, RefreshPropertyList));
                }
            }

            return propertiesList;
        }

        private void Initialize()
        {
            Owners = GetOwnerList();
            PropertiesDescription = GetPropertiesDescription();

            // Towns and castles show their own prosperity. Any other settlement is treated as a
            // village: it shows its bound settlement's prosperity, while its tooltip uses the
            // village tooltip.
            if (_settlementHousing.Settlement.IsTown || _settlementHousing.Settlement.IsCastle)
            {
                // The cast truncates, so 4321.8 is shown as 4321; GetSettelementPropserityColor
                // truncates the same way before comparing.
                ProsperityText = ((int)_settlementHousing.Settlement.Town.Prosperity).ToString();
                ProsperityHint = new BasicTooltipViewModel(() => CampaignUIHelper.GetTownProsperityTooltip(_settlementHousing.Settlement.Town));
            }
            else
            {
                ProsperityText = ((int)_settlementHousing.Settlement.Village.Bound.Prosperity).ToString();
                ProsperityHint = new BasicTooltipViewModel(() => CampaignUIHelper.GetVillageProsperityTooltip(_settlementHousing.Settlement.Village));
            }
            // Reads the settlement again rather than parsing ProsperityText.
            SettlementProsperityColor = GetSettelementPropserityColor();

            Title = GameTexts.FindText("w_housing").ToString();
            BtnCloseLabel = GameTexts.FindText("w_close").ToString();
            ShowAllLabel = GameTexts.FindText("w_show_all").ToString();

            InitBookmark();
        }

        private void InitBookmark()
        {
            // Starts from the encyclopedia's stored bookmark for this settlement, so the panel and
            // the encyclopedia agree when the panel opens.
            IsBookmarked = Campaign.Current.EncyclopediaManager.ViewDataTracker.IsEncyclopediaBookmarked(_settlementHousing.Settlement);
            UpdateBookmarkHintText();
        }

        private Color GetSettelementPropserityColor()
        {
            var prosperity = _settlementHousing.Settlement.IsTown || _settlementHousing.Settlement.IsCastle
                ? (int)_settlementHousing.Settlement.Town.Prosperity
                : (int)_settlementHousing.Settlement.Village.Bound.Prosperity;
            var average = (_settlementHousing.Settlement.IsTown || _settlementHousing.Settlement.IsCastle || _settlementHousing.Settlement.Village.Bound.IsTown)
                ? SettlementHousing.TownProsperityAverange
                : SettlementHousing.VillageProsperityAverange;

            // The comparison is on the truncated integer. With an average of 5000, a prosperity of
            // 5000.9 becomes 5000 and shows white, 5001.2 shows light green and 4999.9 shows light
            // red.
            if (prosperity == average)
            {
                return GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.WHITE);
            }
            else if (prosperity > average)
            {
                return GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GREEN);
            }
            else
            {
                return GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED);
            }
        }

        public void SetDoneInputKey(HotKey hotKey)
        {
            DoneInputKey = InputKeyItemVM.CreateFromHotKey(hotKey, true);
        }

        private void OnOwnerSelect(ClanLordItemVM member)
        {
            // Filters by the selected item's Name text, the same text GetOwnerList used for
            // deduplication.
            PropertiesDescription = GetPropertiesDescription(member.Name);
            IsBtnShowAllPropertiesEnabled = true;
        }

        /// <summary>
        /// Left empty: the labels and texts are set only in Initialize and are not read again here.
        /// </summary>
        public override void RefreshValues()
        {
        }

        protected void UpdateBookmarkHintText()
        {
            // Changes the text of the existing BookmarkHint instead of assigning a new hint, so
            // the BookmarkHint setter and its notification are not used.
            if (IsBookmarked)
            {
                BookmarkHint.HintText = new TextObject("{=BV5exuPf}Remove From Bookmarks");
            }
            else
                BookmarkHint.HintText = new TextObject("{=d8jrv3nA}Add To Bookmarks");
        }

        private void ExecuteEndHint()
        {
            InformationManager.HideTooltip();
        }

        private void ExecuteBeginHint()
        {
            // Shows the game's settlement tooltip for this settlement; ExecuteEndHint hides it
            // again.
            InformationManager.ShowTooltip(typeof(Settlement), new object[]
            {
                _settlementHousing.Settlement,
                true
            });
        }

        /// <summary>
        /// Switches the flag and hint and writes the bookmark back to the encyclopedia tracker.
        /// </summary>
        public void ExecuteSwitchBookmarkedState()
        {
            // Flipped first so the branch below writes the new state to the tracker and the hint
            // text matches it.
            IsBookmarked = !IsBookmarked;
            if (IsBookmarked)
            {
                Campaign.Current.EncyclopediaManager.ViewDataTracker.AddEncyclopediaBookmarkToItem(_settlementHousing.Settlement);
            }
            else
            {
                Campaign.Current.EncyclopediaManager.ViewDataTracker.RemoveEncyclopediaBookmarkFromItem(_settlementHousing.Settlement);
            }
            UpdateBookmarkHintText();
        }

        public void ExecuteShowAllProperties()
        {
            // Rebuilding with the default empty name also resets the stored filter.
            PropertiesDescription = GetPropertiesDescription();
            IsBtnShowAllPropertiesEnabled = false;
        }

        public void ExecuteCloseHousingInfo()
        {
            _closeHousingInfo.Invoke();
        }

        public void RefreshPropertyList()
        {
            // Reuses the stored owner name so a refresh triggered by a row keeps the current
            // filter; the rows still come from the list taken at construction.
            PropertiesDescription = GetPropertiesDescription(_currentMemberName);
        }
    }
}
