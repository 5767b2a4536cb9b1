/*
 * Works out, for one conversation, which property actions the player can be offered and which
 * property lines each action should show. The constructor reads the hero status from
 * DialogsHelper, picks the candidate property handlers for that status, and then precomputes one
 * list of explanations per option. Each entry pairs a handler with the handler's own explanation
 * text and a display flag. All later queries read only that precomputed dictionary, so the
 * handlers and flags stay fixed for the object's lifetime. SetOption, SetSettlementHousingChoose
 * and PropertyHandlerChoose only record what the player picks as the dialog goes on.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Dialogs
{
    public class PropertyDialogsOption
    {
        public enum EnumHeroStatus
        {
            NONE,
            TAVERN_KEEPER,
            NOTABLE,
            LORD,
            COMPANION,
            VILLAGER
        }

        public enum EnumOption
        {
            None,
            Buy,
            BuyWithRelation,
            Sell,
            Upgrade,
            Rented,
            AddOccupant,
            RemoveOccupant,
            ChangeOccupantHousing,
            Recover,
            ChangeName,
            Repair,
            EscortToPosition,
            BuyAccess,
            SearchAvailiable,
            Rent,
            TemporaryAccess
        }

        public PropertyDialogsOption.EnumOption Option { get; private set; }

        public bool IsLord => HeroStatus == PropertyDialogsOption.EnumHeroStatus.LORD;

        public bool IsNotable => HeroStatus == PropertyDialogsOption.EnumHeroStatus.NOTABLE;

        public bool IsTavernKeeper => HeroStatus == PropertyDialogsOption.EnumHeroStatus.TAVERN_KEEPER;

        public bool IsCompanion => HeroStatus == PropertyDialogsOption.EnumHeroStatus.COMPANION;

        public Hero HeroTalkingWith;

        public EnumHeroStatus HeroStatus;

        public bool IsTalkingTavern;

        public bool IsPropertyNameEdited;

        public SettlementHousing SettlementHousingChoose;

        public PropertyHandler PropertyHandlerChoose;

        /// <summary>
        /// Keyed by every option except None. Options that fall to the default branch of
        /// GetPropertyDialogsExplanationsByOption (Rent, BuyAccess, SearchAvailiable,
        /// TemporaryAccess) map to empty lists. Every other option holds one entry per handler in
        /// _propertyHandlers.
        /// </summary>
        private readonly Dictionary<EnumOption, List<PropertyDialogsExplanation>> _dictOptionDialogExplanations = new Dictionary<EnumOption, List<PropertyDialogsExplanation>>();

        private List<PropertyHandler> _propertyHandlers = new List<PropertyHandler>();

        public PropertyDialogsOption(Hero heroTalkingWith, bool isTalkingTavern, EnumOption option = EnumOption.None)
        {
            HeroTalkingWith = heroTalkingWith;
            IsTalkingTavern = isTalkingTavern;
            Option = option;
            // The status comes from DialogsHelper, not from heroTalkingWith. It must be set first
            // because both calls below branch on it. The handlers must also be loaded before the
            // dictionary is built, since the dictionary iterates them.
            HeroStatus = DialogsHelper.GetCurrentHeroStatus();
            _propertyHandlers = GetPropertyHandlersByHeroStatus();
            _dictOptionDialogExplanations = GetDictOptionDialogExplanations();
            // Lords and companions leave SettlementHousingChoose null; NeedChooseSettlement
            // returns true for exactly those two statuses.
            if (IsTavernKeeper || IsNotable)
            {
                SettlementHousingChoose = HousingBehavior.Instance.CurrentSettlementHousing;
            }
        }

        /// <summary>
        /// Only the LORD branch and a NOTABLE call that lacks a hero or settlement reach the
        /// IsSalable filter at the end. The other statuses return early without it.
        /// </summary>
        private List<PropertyHandler> GetPropertyHandlersByHeroStatus()
        {
            SettlementHousing settlementHousing = HousingBehavior.Instance.CurrentSettlementHousing;
            List<PropertyHandler> allPropertyHandlers = HousingBehavior.Instance.PlayerProperties;
            List<PropertyHandler> propertyHandlers = new List<PropertyHandler>();
            switch (HeroStatus)
            {
                case PropertyDialogsOption.EnumHeroStatus.TAVERN_KEEPER:
                    // The tavern keeper starts from the player's own properties whose IsSaleByLord
                    // is set.
                    propertyHandlers = allPropertyHandlers.FindAll((PropertyHandler p) => p.MainProperty.IsSaleByLord);
                    bool heroHavePropertyTavern = propertyHandlers.Any((PropertyHandler p) => p.MainProperty is PropertyTavern);
                    // At a tavern, if none of those is a tavern, the settlement's tavern handlers
                    // are added, so a tavern the player does not own can still be listed.
                    if (IsTalkingTavern && !heroHavePropertyTavern && settlementHousing != null)
                    {
                        propertyHandlers.AddRange(settlementHousing.PropertyHandlers.FindAll((PropertyHandler p) => p.MainProperty is PropertyTavern));
                    }
                    // At a tavern only tavern properties survive; elsewhere every collected
                    // handler is kept.
                    return propertyHandlers.FindAll((PropertyHandler p) => !IsTalkingTavern || p.MainProperty is PropertyTavern);
                case PropertyDialogsOption.EnumHeroStatus.NOTABLE:
                    if (HeroTalkingWith != null && settlementHousing != null)
                    {
                        // The notable's own handlers in this settlement are combined with every
                        // player property located in the same settlement. The combined list is
                        // returned unfiltered.
                        propertyHandlers = settlementHousing.GetPropertyHandlersByOwner(HeroTalkingWith);
                        propertyHandlers.AddRange(allPropertyHandlers.FindAll((PropertyHandler p) => p.MainProperty.GetSettlementStringId() == settlementHousing.Settlement.StringId));
                        return propertyHandlers;
                    }
                    // Falling through here leaves the list empty, so the final filter returns
                    // nothing.
                    break;
                case PropertyDialogsOption.EnumHeroStatus.LORD:
                    if (HeroTalkingWith != null && GlobalHelper.HasValidClanLeader(HeroTalkingWith))
                    {
                        // The lord branch takes every handler owned by the clan leader, plus the
                        // player's IsSaleByLord properties in settlements that leader owns. The
                        // result is then filtered by IsSalable below.
                        propertyHandlers = HousingBehavior.Instance.GetAllPropertyHandlerByOwner(HeroTalkingWith.Clan.Leader);
                        propertyHandlers.AddRange(allPropertyHandlers.FindAll((PropertyHandler p) => p.MainProperty.IsSaleByLord && HeroTalkingWith.Clan.Leader == p.MainProperty.SettlementHousing.Settlement.Owner));
                    }
                    break;
                case PropertyDialogsOption.EnumHeroStatus.COMPANION:
                    // Companions see all of the player's houses, with no ownership or salability
                    // filter.
                    return allPropertyHandlers.FindAll((PropertyHandler p) => p.MainProperty is PropertyHouse);
                default:
                    return new List<PropertyHandler>();
            }
            return propertyHandlers.FindAll((PropertyHandler p) => p.MainProperty.IsSalable);
        }

        /// <summary>
        /// None is skipped, so GetDialogsExplanations(None) gets a fresh empty list.
        /// </summary>
        private Dictionary<EnumOption, List<PropertyDialogsExplanation>> GetDictOptionDialogExplanations()
        {
            Dictionary<EnumOption, List<PropertyDialogsExplanation>> dictionary = new Dictionary<EnumOption, List<PropertyDialogsExplanation>>();
            foreach (EnumOption type in Enum.GetValues(typeof(EnumOption)))
            {
                if (type != EnumOption.None)
                {
                    dictionary.Add(type, GetPropertyDialogsExplanationsByOption(type));
                }
            }
            return dictionary;
        }

        public void SetOption(EnumOption option)
        {
            Option = option;
        }

        public void SetSettlementHousingChoose(SettlementHousing settlementHousing)
        {
            SettlementHousingChoose = settlementHousing;
        }

        public bool IsOptionChoose(EnumOption option)
        {
            return Option == option;
        }

        /// <summary>
        /// Every handler gets an entry except under the default branch. An Explanation equal to
        /// TextObject.Empty is what GetAllDialogsExplanationsValid later counts as usable.
        /// </summary>
        private List<PropertyDialogsExplanation> GetPropertyDialogsExplanationsByOption(EnumOption option)
        {
            List<PropertyDialogsExplanation> dialogExplanations = new List<PropertyDialogsExplanation>();
            foreach (PropertyHandler propertyHandler in _propertyHandlers)
            {
                PropertyDialogsExplanation dialog = new PropertyDialogsExplanation(propertyHandler);
                dialog.Explanation = propertyHandler.GetChangeStateTextExplanation(option, HeroTalkingWith, HeroStatus);
                // Upgrade, ChangeName and Repair lines are only possible when talking to a notable
                // or a tavern keeper.
                bool displayOption = IsNotable || IsTavernKeeper;
                Property property = propertyHandler.MainProperty;
                switch (option)
                {
                    case EnumOption.Buy:
                        if (IsTavernKeeper)
                        {
                            // For example, at a tavern an unowned tavern is shown and an unowned
                            // house is hidden; away from a tavern every unowned property is shown.
                            dialog.IsLineDisplay = (!property.IsPlayerOwner && ((IsTalkingTavern && property is PropertyTavern) || !IsTalkingTavern));
                        }
                        else
                        {
                            dialog.IsLineDisplay = !property.IsPlayerOwner;
                        }
                        break;
                    case EnumOption.BuyWithRelation:
                        if (HeroTalkingWith == null || IsCompanion)
                        {
                            dialog.IsLineDisplay = false;
                        }
                        else
                        {
                            // Only properties the player does not own and that are currently
                            // rented qualify.
                            dialog.IsLineDisplay = !property.IsPlayerOwner && property.IsRented;
                        }
                        break;
                    case EnumOption.Sell:
                        if (IsTavernKeeper)
                        {
                            // Mirrors Buy, but requires that the player owns the property.
                            dialog.IsLineDisplay = (property.IsPlayerOwner && ((IsTalkingTavern && property is PropertyTavern) || !IsTalkingTavern));
                        }
                        else
                        {
                            dialog.IsLineDisplay = !IsCompanion && property.IsPlayerOwner;
                        }
                        break;
                    case EnumOption.Upgrade:
                        dialog.IsLineDisplay = displayOption && property.IsPlayerOwner && property.CanChangeLevel;
                        break;
                    case EnumOption.Rented:
                        // Not offered by tavern keepers; any owned property qualifies otherwise.
                        dialog.IsLineDisplay = !IsTavernKeeper && property.IsPlayerOwner;
                        break;
                    case EnumOption.AddOccupant:
                        // The result depends only on the hero, not on the property, so every line
                        // for this option gets the same flag.
                        dialog.IsLineDisplay = (!HousingBehavior.Instance.HeroIsOccupant(HeroTalkingWith) && GlobalHelper.IsValidOccupant(HeroTalkingWith) && HeroTalkingWith != null && HousingBehavior.Instance.GetPropertyHouseByTenant(HeroTalkingWith) == null);
                        break;
                    case EnumOption.RemoveOccupant:
                        // Only the house that lists the hero among its occupants is shown.
                        dialog.IsLineDisplay = (HousingBehavior.Instance.HeroIsOccupant(HeroTalkingWith) && HeroTalkingWith != null && property is PropertyHouse propertyHouse && propertyHouse.FindOccupant(HeroTalkingWith.StringId) != null);
                        break;
                    case EnumOption.ChangeOccupantHousing:
                        // Offers the houses the occupant hero does not already live in.
                        dialog.IsLineDisplay = (HeroTalkingWith != null && HousingBehavior.Instance.HeroIsOccupant(HeroTalkingWith) && property is PropertyHouse propertyHouse2 && !propertyHouse2.OccupantsStringId.Contains(HeroTalkingWith.StringId));
                        break;
                    case EnumOption.Recover:
                        // Shows an owned house only when its tenant is this hero.
                        dialog.IsLineDisplay = (property.IsPlayerOwner && HeroTalkingWith != null && property is PropertyHouse propertyHouse3 && propertyHouse3.TenantStringId == HeroTalkingWith.StringId);
                        break;
                    case EnumOption.ChangeName:
                        dialog.IsLineDisplay = displayOption && property.IsPlayerOwner;
                        break;
                    case EnumOption.Repair:
                        // Needs either the Raided or the Damaged state; a property with neither
                        // cannot be repaired here.
                        dialog.IsLineDisplay = (displayOption && property.IsPlayerOwner && (property.HasState(Property.EnumState.Raided) || property.HasState(Property.EnumState.Damaged)));
                        break;
                    case EnumOption.EscortToPosition:
                        dialog.IsLineDisplay = false;
                        break;
                    default:
                        dialog.IsLineDisplay = false;
                        // The continue skips the Add below, which is why these options end up with
                        // empty lists.
                        continue;
                }
                dialogExplanations.Add(dialog);
            }
            return dialogExplanations;
        }

        /// <summary>
        /// The explanation is replaced only when no option has any displayed line. In that case the
        /// text depends on isTalkingTavern and the method returns false; otherwise it returns true
        /// with an empty explanation.
        /// </summary>
        public bool GetAllPropertyDialogExplanation(bool isTalkingTavern, out TextObject explanation)
        {
            explanation = TextObject.Empty;
            if (_dictOptionDialogExplanations.Values.All((List<PropertyDialogsExplanation> v) => v.Count == 0 || v.All((PropertyDialogsExplanation o) => !o.IsLineDisplay)))
            {
                if (isTalkingTavern)
                {
                    explanation = GameTexts.FindText("mh_property_no_tavern_options_available");
                }
                else
                {
                    explanation = GameTexts.FindText("mh_property_no_propertys_options_available");
                }
            }
            return explanation == TextObject.Empty;
        }

        /// <summary>
        /// Each case first applies status- or hero-based gates. An option that passes them is shown
        /// only if at least one of its precomputed lines is displayed.
        /// </summary>
        public bool IsDialogLineDisplay(EnumOption option)
        {
            switch (option)
            {
                case EnumOption.None:
                    // Because Buy gets one entry per handler, this holds exactly when no candidate
                    // handlers were found.
                    return _dictOptionDialogExplanations.All((KeyValuePair<EnumOption, List<PropertyDialogsExplanation>> d) => d.Value.Count == 0);
                case EnumOption.Buy:
                case EnumOption.Sell:
                    if (IsCompanion)
                    {
                        return false;
                    }
                    break;
                case EnumOption.BuyWithRelation:
                    if (HeroTalkingWith == null || IsCompanion)
                    {
                        return false;
                    }
                    break;
                case EnumOption.Upgrade:
                case EnumOption.ChangeName:
                case EnumOption.Repair:
                    // The management options also require a current settlement housing, not just
                    // the right hero status.
                    if ((!IsNotable && !IsTavernKeeper) || HousingBehavior.Instance.CurrentSettlementHousing == null)
                    {
                        return false;
                    }
                    break;
                case EnumOption.Rented:
                    if (HeroTalkingWith == null || IsTavernKeeper)
                    {
                        return false;
                    }
                    break;
                case EnumOption.Recover:
                    if (HeroTalkingWith == null || IsTavernKeeper)
                    {
                        return false;
                    }
                    break;
                case EnumOption.AddOccupant:
                    if (HeroTalkingWith == null || !GlobalHelper.IsValidOccupant(HeroTalkingWith))
                    {
                        return false;
                    }
                    break;
                case EnumOption.RemoveOccupant:
                    if (HeroTalkingWith == null || !GlobalHelper.IsValidOccupant(HeroTalkingWith))
                    {
                        return false;
                    }
                    break;
                case EnumOption.ChangeOccupantHousing:
                    // Unlike Add and Remove, there is no explicit null check on the hero at this
                    // point.
                    if (!GlobalHelper.IsValidOccupant(HeroTalkingWith))
                    {
                        return false;
                    }
                    break;
                case EnumOption.EscortToPosition:
                    // EscortToPosition also needs a notable and an active mission.
                    if (!IsNotable || Mission.Current == null)
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }
            List<PropertyDialogsExplanation> dialogs = GetDialogsExplanations(option);
            return dialogs.Count > 0 && dialogs.Any((PropertyDialogsExplanation d) => d.IsLineDisplay);
        }

        /// <summary>
        /// Lords and companions can have properties across several settlements, and the constructor
        /// leaves SettlementHousingChoose null for them.
        /// </summary>
        public bool NeedChooseSettlement()
        {
            return IsLord || IsCompanion;
        }

        public List<PropertyDialogsExplanation> GetDialogsExplanations(EnumOption option)
        {
            // Options missing from the dictionary yield a new empty list rather than throwing.
            return _dictOptionDialogExplanations.ContainsKey(option) ? _dictOptionDialogExplanations[option] : new List<PropertyDialogsExplanation>();
        }

        public List<PropertyDialogsExplanation> GetAllDialogsExplanationsValid(EnumOption option)
        {
            // Keeps lines that are displayed and carry no explanation text.
            return GetDialogsExplanations(option).FindAll((PropertyDialogsExplanation d) => d.IsLineDisplay && d.Explanation == TextObject.Empty);
        }

        public bool IsSettlementHavePropertyOption(string settlementStringId)
        {
            // This uses the current Option, so SetOption must be called before asking per
            // settlement.
            List<PropertyDialogsExplanation> propertyExplanations = GetDialogsExplanations(Option).FindAll((PropertyDialogsExplanation d) => d.IsLineDisplay && d.PropertyHandler.MainProperty.GetSettlementStringId() == settlementStringId);
            return propertyExplanations.Count > 0;
        }

        public void UpdatePropertyName(string name)
        {
            // Null or empty names are ignored, and IsPropertyNameEdited is only set when a rename
            // is actually passed to the chosen handler.
            if (PropertyHandlerChoose != null && !string.IsNullOrEmpty(name))
            {
                IsPropertyNameEdited = true;
                PropertyHandlerChoose.UpdatePropertiesName(name);
            }
        }
    }
}
