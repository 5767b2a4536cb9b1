/*
 * Builds the detail panel for a single property: a list of labelled info rows, the name, an icon,
 * a state colour, occupant heroes and contextual action buttons. All of these are recomputed from
 * the Property by RefreshValues, which the constructor calls once it has cached the animal
 * husbandry component from the property handler. Renaming opens a text inquiry whose confirm
 * callback stores the name through the handler and refreshes. Action buttons are ActionButtonVM
 * instances that pass their fixed EnumAction back to OnActionButtonClicked. That method either
 * opens a conversation with the owner or refills animal supplies and reports what was consumed.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using System;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Information;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.ViewModels.InfoVMs
{
    public class PropertyDescriptionVM : ViewModel
    {
        /// <summary>
        /// Source of every displayed value; RefreshValues rereads it on each call.
        /// </summary>
        private Property _property;
        /// <summary>
        /// Looked up once in the constructor and may be null, in which case the animal, food and
        /// employee helpers fall back to 0 or an empty string.
        /// </summary>
        private readonly PropertyBoxAnimalHusbandry _animalHusbandry;
        /// <summary>
        /// Invoked after a conversation is opened, so the panel does not stay open over it.
        /// </summary>
        private readonly Action _closeHousingInfo;
        private readonly Action _refreshList;

        [DataSourceProperty]
        public MBBindingList<KeyValueVM> InfoList
        {
            get => _infoList;
            set
            {
                if (value != _infoList)
                {
                    _infoList = value;
                    OnPropertyChangedWithValue(value, "InfoList");
                }
            }
        }

        [DataSourceProperty]
        public string Name
        {
            get => _name;
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChangedWithValue(value, "Name");
                }
            }
        }

        /// <summary>
        /// Read live from the property on each access; no change event is raised for it.
        /// </summary>
        [DataSourceProperty]
        public bool CanChangeResidenceName
        {
            get => _property.IsPlayerOwner;
        }

        /// <summary>
        /// Unlike Name, InfoList and ActionButtonVMs, these auto-properties raise no
        /// property-changed event when RefreshValues reassigns them.
        /// </summary>
        [DataSourceProperty]
        public string NameLabel { get; set; } = string.Empty;

        [DataSourceProperty]
        public Color StateColor { get; set; } = Color.White;

        [DataSourceProperty]
        public HintViewModel ChangeNameHint { get; set; } = new HintViewModel();

        [DataSourceProperty]
        public string Sprite { get; set; } = string.Empty;

        [DataSourceProperty]
        public bool IsBtnTalkDisplay { get; set; }

        [DataSourceProperty]
        public string BtnTalkLabel { get; set; }

        [DataSourceProperty]
        public MBBindingList<HeroVM> OccupantList { get; set; } = new MBBindingList<HeroVM>();

        [DataSourceProperty]
        public MBBindingList<ActionButtonVM> ActionButtonVMs
        {
            get => _actionButtonVMs;
            set
            {
                if (value != _actionButtonVMs)
                {
                    _actionButtonVMs = value;
                    OnPropertyChangedWithValue(value, "ActionButtonVMs");
                }
            }
        }

        /// <summary>
        /// Backing fields start as empty lists and an empty string, so the bound getters never
        /// return null before the first refresh.
        /// </summary>
        private MBBindingList<KeyValueVM> _infoList = new MBBindingList<KeyValueVM>();
        private string _name = string.Empty;
        private MBBindingList<ActionButtonVM> _actionButtonVMs = new MBBindingList<ActionButtonVM>();

        public PropertyDescriptionVM(Property property, Action closeHousingInfo, Action refreshList)
        {
            _property = property;
            _animalHusbandry = _property.PropertyHandler.GetProperty<PropertyBoxAnimalHusbandry>();
            _closeHousingInfo = closeHousingInfo;
            _refreshList = refreshList;
            BtnTalkLabel = GameTexts.FindText("w_talk").ToString();
            // Needs _property and _animalHusbandry assigned above, since every getter it calls
            // reads them.
            RefreshValues();
        }

        /// <summary>
        /// Each row carries a condition as its fourth argument; for example, the level row's
        /// condition is true only when GetLevel produced text. Debug rows are added on top when
        /// mission debug display is enabled.
        /// </summary>
        private MBBindingList<KeyValueVM> GetInfoList()
        {
            // Computed once because each value is used both as the row text and in that row's
            // condition.
            string level = GetLevel();
            string size = GetSize();
            string relatedAreas = _property.GetAreasNameRelated();

            var mBBindingList = new MBBindingList<KeyValueVM>
            {
                new KeyValueVM(GameTexts.FindText("w_state").ToString(), _property.GetStateDescription().ToString(), _property.GetColorByState(), _property.IsSalable),
                new KeyValueVM(GameTexts.FindText("w_owner").ToString(), GetOwnerName(), Color.White, _property.IsSalable),
                new KeyValueVM(GameTexts.FindText("w_tenant").ToString(), GetTenantValue(), Color.White, _property is PropertyHouse),
                new KeyValueVM(GameTexts.FindText("w_level").ToString(), level, Color.White, !string.IsNullOrEmpty(level)),
                new KeyValueVM(GameTexts.FindText("w_size").ToString(), size, Color.White, !string.IsNullOrEmpty(size)),
                new KeyValueVM(GameTexts.FindText("w_related_areas").ToString(), relatedAreas, Color.White, !string.IsNullOrEmpty(relatedAreas)),
                new KeyValueVM(GetPriceLabel(), GetPrice(), Color.White, true, true),
                new KeyValueVM(GameTexts.FindText("w_access_duration").ToString(), GetAccessDuration(), Color.White, _property.HasState(Property.EnumState.TemporaryAccess)),
                new KeyValueVM(GameTexts.FindText("w_resale").ToString(), GetResalePrice(), GetResaleColor(), _property.IsPlayerOwner, true),
                new KeyValueVM(GameTexts.FindText("w_income_max").ToString(), _property.PropertyHandler.GetIncomePrice().ToString(), Color.White, _property is PropertyLocation && _property.IsSalable, true),
                new KeyValueVM(GameTexts.FindText("w_occupants").ToString(), GetOccupantCount(), Color.White, _property is PropertyHouse, false),
                new KeyValueVM(GameTexts.FindText("w_animal").ToString(), GetAnimalCount().ToString(), Color.White, _property is PropertyBoxAnimalHusbandry, _property.IsPlayerOwner),
                new KeyValueVM(GameTexts.FindText("w_food_total").ToString(), GetAnimalFoodInDays(), Color.White, _property is PropertyBoxAnimalHusbandry, _property.IsPlayerOwner),
                new KeyValueVM(GameTexts.FindText("w_employee").ToString(), GetEmployeeCount().ToString(), Color.White, _property.IsPlayerOwner && _property.IsAnimalHusbandry),
            };

            // Both inserts go to index 0, so the LocationID row ends up first and the SceneName
            // row, when present, second.
            if (Settings.DisplayMissionDebug)
            {
                if (_property is PropertyLocation property && property.LocationScene is not null)
                {
                    mBBindingList.Insert(0, new KeyValueVM("SceneName", property.LocationScene.SceneName));
                }
                mBBindingList.Insert(0, new KeyValueVM("LocationID", _property.LocationStringId));
            }
            return mBBindingList;
        }

        private HintViewModel GetChangeNameHint()
        {
            // Only the owner, who can rename, gets a hint; others get an empty one.
            return _property.IsPlayerOwner ? new HintViewModel(new TextObject("{=X71SJzhg}Click to change property name")) : new HintViewModel();
        }

        private string GetName()
        {
            // Owners see the custom name; everyone else sees the generic type name.
            return _property.IsPlayerOwner ? _property.Name : _property.GetTypeName().ToString();
        }

        private string GetOwnerName()
        {
            return _property.Owner is null ? string.Empty : _property.Owner.Name.ToString();
        }

        private string GetTenantValue()
        {
            // Shows the tenant's name when a house has one; otherwise shows a yes or no text based
            // on IsRented.
            return _property is PropertyHouse house && house.Tenant is not null ? house.Tenant.Name.ToString() : TextHelper.GetTextYesOrNo(_property.IsRented).ToString();
        }

        private string GetPriceLabel()
        {
            // Salable properties show a purchase price; others show the price for access.
            return _property.IsSalable ? GameTexts.FindText("w_price").ToString() : GameTexts.FindText("w_access_price").ToString();
        }

        private string GetPrice()
        {
            return _property.IsSalable ? _property.PropertyHandler.GetPrice().ToString() : _property.GetAccessPrice().ToString();
        }

        private string GetAccessDuration()
        {
            // Empty unless the property is in the TemporaryAccess state.
            if (!_property.HasState(Property.EnumState.TemporaryAccess)) return string.Empty;

            // Access is shown as lasting until the end of the current week.
            int limitDays = GlobalHelper.GetDaysBeforEndOfWeek();
            
            return $"{limitDays} {TextHelper.GetTextDayByValue(limitDays)}";
        }

        private string GetResalePrice()
        {
            var resale =  _property.PropertyHandler.GetResaleDifference();
            // A positive difference is shown as a loss and anything else as a gain, for example
            // 200 gives "-200", -50 gives "+50" and 0 gives "+0"; non-owners always see "0".
            return _property.IsPlayerOwner ? resale > 0 ? $"-{resale}" : $"+{Math.Abs(resale)}" : "0";
        }

        private Color GetResaleColor()
        {
            var resale = _property.PropertyHandler.GetResaleDifference();
            // Colours follow the same split as GetResalePrice: light red for a positive
            // difference, light green otherwise, light gold for non-owners.
            return _property.IsPlayerOwner ? resale > 0 ? GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED) : GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GREEN) : GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GOLD);
        }

        private string GetLevel()
        {
            // For example, a level 2 house shows "2/" followed by Property.MAX_LEVEL.
            return _property is PropertyHouse house ? $"{house.Level}/{Property.MAX_LEVEL}" : string.Empty;

        }

        private string GetSize()
        {
            // Locations use their size text; boxes report a size only when they are a field or
            // animal husbandry; all other properties give an empty string, which hides nothing by
            // itself but fails the row's condition.
            if (_property is PropertyLocation property)
            {
                return property.GetSizeText().ToString();
            }
            else if (_property is PropertyBox box && (box.IsField || box.IsAnimalHusbandry))
            {
                return box.Size;
            }

            return string.Empty;
        }

        private string GetOccupantCount()
        {
            PropertyHouse house = _property as PropertyHouse;
            // Shows current occupants against the scene's capacity, such as "2/4".
            return house != null ? $"{house.Occupants.Count}/{house.LocationScene.MaxOccupant}" : string.Empty;
        }

        private MBBindingList<HeroVM> GetOccupantList()
        {
            MBBindingList<HeroVM> heroList = new MBBindingList<HeroVM>();
            PropertyHouse house = _property as PropertyHouse;

            if (house != null)
            {
                foreach (Hero hero in house.Occupants)
                {
                    heroList.Add(new HeroVM(hero, true));
                }
            }
            return heroList;
        }

        private int GetAnimalCount()
        {
            if (_animalHusbandry != null)
            {
                // Counts the entries returned by GetAllAnimalSaveable.
                return _animalHusbandry.GetAllAnimalSaveable().Count;
            }
            return 0;
        }

        private string GetAnimalFoodInDays()
        {
            if (_animalHusbandry != null)
            {
                var textFood = new TextObject("{=}{TOTAL} {DAY}");
                int total = _animalHusbandry.GetAnimalsFoodConsumptionInDays();
                // A negative day count is shown as 0, so -3 reads as "0" followed by the day word
                // for 0.
                if (total < 0)
                {
                    total = 0;
                }
                textFood.SetTextVariable("TOTAL", total);
                textFood.SetTextVariable("DAY", TextHelper.GetTextDayByValue(total));
                return textFood.ToString();
            }
            return string.Empty;
        }

        private int GetEmployeeCount()
        {
            if (_animalHusbandry != null)
            {
                return _animalHusbandry.Employees.Count;
            }
            return 0;
        }

        /// <summary>
        /// Adds at most one button: Talk for a non-owner while no mission is running, otherwise
        /// Refill when the husbandry component has a consumer.
        /// </summary>
        private MBBindingList<ActionButtonVM> GetActionButtonVMs()
        {
            var buttonList = new MBBindingList<ActionButtonVM>();

            if (!_property.IsPlayerOwner && Mission.Current is null)
            {
                buttonList.Add(new ActionButtonVM(GameTexts.FindText("w_talk").ToString(), ActionButtonVM.EnumAction.Talk, OnActionButtonClicked));
            }
            else if(_animalHusbandry is not null && _animalHusbandry.HasConsumer)
            {
                buttonList.Add(new ActionButtonVM(new TextObject("{=o0vebfOm}Refill").ToString(), ActionButtonVM.EnumAction.RefillSupply, OnActionButtonClicked));
            }

            return buttonList;
        }

        /// <summary>
        /// Rebuilds every displayed value; IsBtnTalkDisplay uses the same condition as the Talk
        /// button in GetActionButtonVMs.
        /// </summary>
        public override void RefreshValues()
        {
            Sprite = _property.GetIconSpriteName(true);
            Name = GetName();
            ChangeNameHint = GetChangeNameHint();
            InfoList = GetInfoList();
            StateColor = _property.GetColorByState();
            OccupantList = GetOccupantList();
            ActionButtonVMs = GetActionButtonVMs();
            IsBtnTalkDisplay = !_property.IsPlayerOwner && Mission.Current is null;
        }

        public void ExecuteChangePropertyName()
        {
            if (!_property.IsPlayerOwner) return;
            // The inquiry checks input with TextHelper.IsInputNameValid, and confirming passes the
            // entered text to OnPropertyNameDone.
            InformationManager.ShowTextInquiry(new TextInquiryData(GameTexts.FindText("pop_property_name_title").ToString(), string.Empty, true, true, GameTexts.FindText("str_done").ToString(), GameTexts.FindText("str_cancel").ToString(), new Action<string>(OnPropertyNameDone), null, false, TextHelper.IsInputNameValid, string.Empty));
        }

        private void OnPropertyNameDone(string name)
        {
            // Empty names are ignored and nothing changes.
            if (_property is not null && !string.IsNullOrEmpty(name))
            {
                _property.PropertyHandler.UpdatePropertiesName(name);
                Name = name;
                // RefreshValues reassigns Name through GetName, which reads the owner's property
                // name again.
                RefreshValues();
            }
        }

        /// <summary>
        /// Routes a button's action to its handler; other enum values do nothing.
        /// </summary>
        private void OnActionButtonClicked(ActionButtonVM.EnumAction action)
        {
            switch (action)
            {
                case ActionButtonVM.EnumAction.Talk:
                    ExecuteTalkToCharacter();
                    break;
                case ActionButtonVM.EnumAction.RefillSupply:
                    ExecuteRefillSupply();
                    break;
            }
        }

        private void ExecuteTalkToCharacter()
        {
            // Talking needs an owner and an active encounter, location complex or menu context;
            // outside all three the click does nothing.
            if (_property.Owner is not null && (PlayerEncounter.Current is not null || LocationComplex.Current is not null || Campaign.Current.CurrentMenuContext is not null))
            {
                // The owner must currently be in the property's own settlement, compared by string
                // id; otherwise a message says they are absent.
                if(_property.Owner.CurrentSettlement is not null && _property.Owner.CurrentSettlement.StringId == _property.GetSettlementStringId())
                {
                    ConversationCharacterData playerData = new ConversationCharacterData(CharacterObject.PlayerCharacter, null, false, false, false, true, false, false);
                    ConversationCharacterData conversationPartnerData = new ConversationCharacterData(_property.Owner.CharacterObject, null, false, false, false, true, false, false);
                    TaleWorlds.CampaignSystem.Conversation.CampaignMapConversation.OpenConversation(playerData, conversationPartnerData);

                    if(_closeHousingInfo is not null)
                    {
                        _closeHousingInfo.Invoke();
                    }
                }
                else
                {
                    TextObject text = new TextObject("{=tpuP7MJ9}{HERO_NAME} is not in {SETTLEMENT_NAME}.");
                    text.SetTextVariable("HERO_NAME", _property.Owner.Name);
                    text.SetTextVariable("SETTLEMENT_NAME", _property.GetSettlementName());
                    TextHelper.DisplayQuickInformation(text, "", 5 * 1000);
                }
            }
        }

        /// <summary>
        /// Tries to refill every consumer; each modification with a removed count and an item is
        /// reported as a negative change, and the panel refreshes only if at least one was
        /// reported.
        /// </summary>
        private void ExecuteRefillSupply()
        {
            if (_property is PropertyBoxAnimalHusbandry propertyBox)
            {
                var modification = propertyBox.TryRefillAllConsumer();
                bool hasModified = false;
                var items = modification.GetAllModification();
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item.ItemRemoveCount > 0 && item.Item is not null)
                    {
                        GlobalHelper.DisplayMessageAddToCount(item.Item.Name.ToString(), -item.ItemRemoveCount);
                        hasModified = true;
                    }
                }

                if (hasModified)
                {
                    RefreshValues();
                }
            }
        }
    }

    /// <summary>
    /// Menu button that carries one fixed action and reports it to the handler given at
    /// construction.
    /// </summary>
    public class ActionButtonVM : MenuButtonVM
    {
        private readonly Action<EnumAction> _onButtonCliked;
        private readonly EnumAction _action;

        public ActionButtonVM(string labelText, EnumAction action, Action<EnumAction> onButtonCliked, string sprite = "") : base(labelText, sprite)
        {
            _action = action;
            _onButtonCliked = onButtonCliked;
        }

        public override void ExecuteClickProcess()
        {
            // Passes this button's own action, so a single handler can serve every button in the
            // panel.
            _onButtonCliked.Invoke(_action);
        }

        public enum EnumAction
        {
            Talk,
            RefillSupply
        }
    }
}
