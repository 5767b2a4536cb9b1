/*
 * Drives the in-world property banner: using it opens a build menu with the property's own buttons
 * plus, when allowed, a highlight toggle for its entity box. Every button routes to OnBtnClicked,
 * which closes the menu, stores the chosen action in _actionChoose, checks for a blocking
 * explanation and then branches. Buy confirms and then asks for a name, Sell confirms and then
 * asks for a new owner among the settlement's notables, and BuyAccess confirms a price. Each of
 * these ends in FinalizeChangeState, which checks again with the final owner, applies the state
 * change and recolors the banner. _actionChoose is the state these dialog callbacks share, so it
 * is set before any dialog opens.
 */
using System.Collections.Generic;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Dialogs;
using LifeInCalradia_Housing.Helpers;
using static LifeInCalradia_Housing.Missions.BuildMisssion;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.UsablePrefabs
{
    public class PropertyBannerInfo : UsablePrefab
    {
        /// <summary>
        /// Property this banner acts on, set only by Initialize; while it is null most methods do
        /// nothing or release the using agent.
        /// </summary>
        private Property _property;

        /// <summary>
        /// Optional box whose contour the Focus action toggles; when it is null no highlight button
        /// is added and Focus does nothing.
        /// </summary>
        private GameEntityBox _entityBox;

        /// <summary>
        /// Action last picked in the menu; the later dialog callbacks read it to decide the next
        /// step and which dialog option to check.
        /// </summary>
        private BuildAction _actionChoose;

        public PropertyBannerInfo()
        {
        }

        /// <summary>
        /// Must run before use: it stores the property and box, sets the label shown on interaction
        /// and makes the banner visible and ticking.
        /// </summary>
        public void Initialize(Property property, GameEntityBox entityBox)
        {
            this._property = property;
            this._entityBox = entityBox;
            this.NameDisplay = new TextObject("{=feYJemjD}Property info").ToString();
            this.SetVisibility(visible: true);
        }

        private List<BuildMenuButtonVM> GetBannerButtons(Property property)
        {
            List<BuildMenuButtonVM> list = property.GetBannerButtons(OnBtnClicked);
            // The highlight button is appended after the property's own buttons, carries
            // BuildAction.Focus with empty extra data, and its icon reflects the current contour
            // state.
            if (this._entityBox != null && property.CanDisplayBoxVisibilityButton)
            {
                TextObject textObject = new TextObject("{=}{ACTION} {ENTITY_NAME}");
                textObject.SetTextVariable("ACTION", GameTexts.FindText("w_highlight"));
                textObject.SetTextVariable("ENTITY_NAME", property.GetTypeName());
                BuildMenuButtonVM buildMenuButtonVM = new BuildMenuButtonVM(textObject.ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.Focus, "", ""), OnBtnClicked);
                buildMenuButtonVM.SetSprite(GlobalHelper.GetVisibilityIcon(this._entityBox.IsContourEnable));
                list.Add(buildMenuButtonVM);
            }

            return list;
        }

        /// <summary>
        /// With a property, this toggles the build menu layer using this banner's buttons; without
        /// one, it releases the using agent at once.
        /// </summary>
        public override void OnUsePrefab()
        {
            if (this._property != null)
            {
                BuildMenuVM.BuildMenuData menuData = new BuildMenuVM.BuildMenuData(NameDisplay.ToString(), OnBtnClicked, GetBannerButtons(this._property), this._property);
                HousingBehavior.Instance.LayerManager.ToogleBuildMenuLayer(menuData);
                return;
            }

            this.StopUsingPrefab();
        }

        /// <summary>
        /// An empty TextObject means the action may go ahead; any other text is a reason to show
        /// the player, found from the option mapped from _actionChoose and the given owner.
        /// </summary>
        private TextObject GetExplanation(Hero owner)
        {
            if (this._property == null)
            {
                return new TextObject("Property Error => No Data");
            }

            PropertyDialogsOption.EnumOption enumValid = this.GetEnumOptionByActionChoose();
            return this._property.PropertyHandler.GetChangeStateTextExplanation(enumValid, owner);
        }

        private void OpenInquiryChangeStateConfirm()
        {
            if (this._property != null)
            {
                TextObject txtAction = this._property.GetBuyOrSellText();
                TextObject txtInquiry = new TextObject("{=mOInCnYE}Do you want to {ACTION} this {PROPERTY_TYPE}?");
                txtInquiry.SetTextVariable("ACTION", txtAction);
                txtInquiry.SetTextVariable("PROPERTY_TYPE", this._property?.GetTypeName());

                TextObject txtDescrip = new TextObject("{=pgTzjSp7}{PROPERTY_TYPE} for {PRICE}{GOLD_ICON}{SELL_DETAILS}");
                txtDescrip.SetTextVariable("PROPERTY_TYPE", this._property?.GetTypeName());
                txtDescrip.SetTextVariable("PRICE", this._property == null ? 0 :this._property.PropertyHandler.GetPrice());
                // Selling adds a note that the related furniture and equipment go to inventory;
                // buying adds nothing.
                txtDescrip.SetTextVariable("SELL_DETAILS", new TextObject(this._actionChoose == BuildAction.Buy ? "" : "{=dokUkvZ7} (All of the furniture and equipment related to this location will be moved to inventory)"));
                
                // Confirming calls OnInquiryChangeStateConfirm; cancelling has no callback, so
                // nothing changes.
                InformationManager.ShowInquiry(new InquiryData(txtInquiry.ToString(), txtDescrip.ToString(), true, true, txtAction.ToString(), GameTexts.FindText("str_cancel").ToString(), OnInquiryChangeStateConfirm, null), true);
            }
        }

        private void OnBtnClicked(BuildMenuButtonVM.BuildMenuButtonActionData actionData, bool closeLayer = true)
        {
            // The menu is closed and the agent released before any check, so even a None action or
            // a missing property ends the interaction.
            CloseAll();
            if (this._property == null || actionData.BuildAction == BuildAction.None) return;

            this._actionChoose = actionData.BuildAction;

            // Focus skips the explanation check because it only toggles a visual; other actions
            // are checked against the current owner, and a non-empty reason stops here before any
            // dialog opens.
            if (_actionChoose != BuildAction.Focus)
            {
                TextObject explanation = GetExplanation(this._property.Owner);
                if (explanation != TextObject.Empty)
                {
                    TextHelper.DisplayMessage(explanation.ToString(), false);
                    return;
                }
            }

            switch (this._actionChoose)
            {
                case BuildAction.Buy:
                case BuildAction.Sell:
                    this.OpenInquiryChangeStateConfirm();
                    break;
                case BuildAction.ChangeName:
                    this.OpenInquiryPropertyName();
                    break;
                case BuildAction.Focus:
                    if (this._entityBox != null)
                    {
                        // Flips the stored flag and then applies it to the box, so the next menu
                        // build shows the matching visibility icon.
                        this._entityBox.IsContourEnable = !this._entityBox.IsContourEnable;
                        this._entityBox.SetVolumeBoxVisibility(this._entityBox.IsContourEnable);
                    }

                    break;
                case BuildAction.ManageAnimalHusbandry:
                    // Opens the animal husbandry menu only when the property has that component;
                    // otherwise the click does nothing.
                    PropertyBoxAnimalHusbandry propertyBoxAnimalHusbandry = this._property.PropertyHandler.GetProperty<PropertyBoxAnimalHusbandry>();
                    if (propertyBoxAnimalHusbandry != null)
                    {
                        HousingBehavior.Instance.LayerManager.OpenAnimalHusbandryMenu(propertyBoxAnimalHusbandry);
                    }

                    break;
                case BuildAction.BuyAccess:
                    this.OpenInquiryBuyAccess();
                    break;
            }
        }

        private void OpenInquiryPropertyName()
        {
            // Marks a layer as open while the text dialog is shown; both OnPropertyNameDone and
            // OnInquiryClose set it back to false.
            HousingBehavior.Instance.LayerManager.IsLayerOpen = true;
            InformationManager.ShowTextInquiry(new TextInquiryData(GameTexts.FindText("pop_property_name_title").ToString(), string.Empty, true, true, GameTexts.FindText("str_done").ToString(), GameTexts.FindText("str_cancel").ToString(), OnPropertyNameDone, OnInquiryClose, false, TextHelper.IsInputNameValid), true);
        }

        private void OnPropertyNameDone(string name)
        {
            HousingBehavior.Instance.LayerManager.IsLayerOpen = false;

            // An empty name leaves everything unchanged. For Buy or Sell the rename is followed by
            // finalizing with the current owner, while a plain ChangeName only renames.
            if (this._property != null && !string.IsNullOrEmpty(name))
            {
                this._property.PropertyHandler.UpdatePropertiesName(name);
                if (this._actionChoose == BuildAction.Buy || this._actionChoose == BuildAction.Sell)
                {
                    this.FinalizeChangeState(this._property.Owner);
                }
            }
        }

        /// <summary>
        /// Buy continues to naming and Sell to choosing a new owner; any other action stored here
        /// does nothing.
        /// </summary>
        private void OnInquiryChangeStateConfirm()
        {
            if (this._actionChoose == BuildAction.Buy)
            {
                this.OpenInquiryPropertyName();
            }
            else if (this._actionChoose == BuildAction.Sell)
            {
                this.OpenInquiryOwnerChoose();
            }
        }

        /// <summary>
        /// Returns an empty string when the hero may take the property. A hero with less gold than
        /// the price gets a no-gold message, with extra help text in towns; a property sold by the
        /// lord replaces that with a clan-only message whatever the hero's gold.
        /// </summary>
        private string GetOwnerExplanation(Hero hero, Property property)
        {
            TextObject txtExplanation = TextObject.Empty;
            if (hero.Gold < property.PropertyHandler.GetPrice())
            {
                txtExplanation = GameTexts.FindText("mh_property_sell_notable_no_gold");
                txtExplanation.SetTextVariable("HERO_NAME", hero.Name);
                txtExplanation.SetTextVariable("HELP", property.SettlementHousing.Settlement.IsTown ? GameTexts.FindText("mh_property_sell_no_gold_help") : TextObject.Empty);
            }

            if (property.IsSaleByLord)
            {
                txtExplanation = new TextObject("{=KYY8zScq}Only clan members of {CLAN_NAME} can buy this property.");
                txtExplanation.SetTextVariable("CLAN_NAME", property.SettlementHousing.Settlement.Owner.Clan.Name);
            }

            return txtExplanation.ToString();
        }

        private List<InquiryElement> GetOwnerInquieryElements()
        {
            List<InquiryElement> list = new List<InquiryElement>();
            if (this._property != null)
            {
                List<Hero> notableByPower = this._property.SettlementHousing.GetNotableByPower();
                foreach (Hero item in notableByPower)
                {
                    string ownerExplanation = this.GetOwnerExplanation(item, this._property);
                    // Heroes with a non-empty explanation are still listed but disabled, with the
                    // explanation as hint; the order follows GetNotableByPower.
                    list.Add(new InquiryElement(item, item.Name.ToString(), new ImageIdentifier(CharacterCode.CreateFrom(item.CharacterObject)), string.IsNullOrEmpty(ownerExplanation), ownerExplanation));
                }
            }

            return list;
        }

        private void OpenInquiryOwnerChoose()
        {
            string text = new TextObject("{=cqhJVINc}Choose a new owner").ToString();
            // At most one hero can be selected, and OnOwnerChoose uses the first chosen element.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text, "", this.GetOwnerInquieryElements(), true, 1, GameTexts.FindText("w_choose").ToString(), GameTexts.FindText("w_cancel").ToString(), OnOwnerChoose, null));
        }

        private void OnOwnerChoose(List<InquiryElement> inquiryElements)
        {
            // An empty selection finalizes nothing.
            if (inquiryElements.Count > 0)
            {
                FinalizeChangeState((Hero)inquiryElements[0].Identifier);
            }
        }

        /// <summary>
        /// Focus and ManageAnimalHusbandry, like None, map to EnumOption.None.
        /// </summary>
        private PropertyDialogsOption.EnumOption GetEnumOptionByActionChoose()
        {
            return this._actionChoose switch
            {
                BuildAction.ChangeName => PropertyDialogsOption.EnumOption.ChangeName,
                BuildAction.Buy => PropertyDialogsOption.EnumOption.Buy,
                BuildAction.Sell => PropertyDialogsOption.EnumOption.Sell,
                BuildAction.BuyAccess => PropertyDialogsOption.EnumOption.BuyAccess,
                _ => PropertyDialogsOption.EnumOption.None,
            };
        }

        private void FinalizeChangeState(Hero owner)
        {
            // Returns early only when both property and owner are null; BuyAccess passes a null
            // owner, so the property alone lets it go on.
            if (this._property == null && owner == null) return;

            // The check runs again with the final owner, because for Sell the chosen notable is
            // not the owner checked when the button was clicked.
            TextObject explanation = this.GetExplanation(owner);
            if (explanation != TextObject.Empty)
            {
                TextHelper.DisplayMessage(explanation.ToString(), false);
            }
            else
            {
                this._property?.PropertyHandler.HandleChangeState(this.GetEnumOptionByActionChoose(), owner);
                // After the change the banner color is refreshed from the property's new state.
                this.SetBannerColor();
            }
        }

        private void SetBannerColor()
        {
            if (this._property != null)
            {
                Color color = this._property.GetColorByState();
                // The color is packed into an unsigned integer for the entity's factor color.
                this.GameEntity.SetFactorColor(color.ToUnsignedInteger());
            }
        }

        private void OpenInquiryBuyAccess()
        {
            // No dialog opens when the access price is zero or less.
            if (this._property != null && this._property.GetAccessPrice() > 0)
            {
                string text = new TextObject("{=cug6e5xQ}Buy an access").ToString();
                TextObject txtDescrip = new TextObject("{=QiGj2hD5}Buy an acess to {PROPERTY_TYPE} for {DAY_COUNT}, {PRICE}{GOLD_ICON}");

                txtDescrip.SetTextVariable("PROPERTY_TYPE", this._property.GetTypeName());
                // Access runs until the end of the current week; for example, a count of 3 becomes
                // "3" followed by the day word from GetTextDayByValue.
                int dayCount = GlobalHelper.GetDaysBeforEndOfWeek();
                txtDescrip.SetTextVariable("DAY_COUNT", $"{dayCount} {TextHelper.GetTextDayByValue(dayCount)}");
                txtDescrip.SetTextVariable("PRICE", $"{this._property.GetAccessPrice()}");
                InformationManager.ShowInquiry(new InquiryData(text, txtDescrip.ToString(), true, true, GameTexts.FindText("w_buy").ToString(), GameTexts.FindText("str_cancel").ToString(), OnInquiryBuyAccessConfirm, null), true);
            }
        }

        private void OnInquiryBuyAccessConfirm()
        {
            this.FinalizeChangeState(null);
        }

        private void OnInquiryClose()
        {
            HousingBehavior.Instance.LayerManager.IsLayerOpen = false;
        }

        /// <summary>
        /// Releases the using agent and closes the housing layers; every button click starts with
        /// this.
        /// </summary>
        private void CloseAll()
        {
            this.StopUsingPrefab();
            HousingBehavior.Instance.LayerManager.Close();
        }
    }
}
