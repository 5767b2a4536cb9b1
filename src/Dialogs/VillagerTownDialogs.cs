/*
 * Registers the conversation lines a player can use with ordinary town or village people: a tips
 * menu, hiring the person at an owned animal-husbandry property, and dismissing them again. The
 * constructor adds every line once through the CampaignGameStarter, and the game then runs their
 * conditions and consequences while a conversation is open. Hiring is a chain of states: choose a
 * property, choose a role, hear the cost, then confirm. Each step stores its pick in an instance
 * field for the next, and the employee is added only by the consequence of the closing line. The
 * tips builder is static and keyed by hero status, so it can be called with other start tokens and
 * statuses without line IDs clashing.
 */
using System.Collections.Generic;
using System.Linq;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using static LifeInCalradia_Housing.Models.Employee;
using LifeInCalradia_Housing.Models.Properties;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using SandBox.Conversation.MissionLogics;
using LifeInCalradia_Housing.Helpers;

namespace LifeInCalradia_Housing.Dialogs
{
    /// <summary>
    /// Holds the picks of one hire or dismiss conversation in its fields, so the lines it registers
    /// share that state between steps.
    /// </summary>
    public class VillagerTownDialogs
    {
        /// <summary>
        /// Input state of each entry player line registered here; back options lead to
        /// START_VILLAGER_LINE_TOKEN instead.
        /// </summary>
        private const string START_PLAYER_LINE_TOKEN = "town_or_village_player";
        private const string START_VILLAGER_LINE_TOKEN = "town_or_village_talk";
        private const string SETTLEMENT_CHOOSE_PLAYER_DIALOG_TOKEN = "settlement_choose_player_dialog";
        /// <summary>
        /// Player state where one line per animal-husbandry property is offered during hiring.
        /// </summary>
        private const string PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN = "player_property_choose_dialog_line";

        /// <summary>
        /// Agent of the person being spoken to. CanDisplayDialogForHire sets it each time its
        /// condition runs, and the dismiss condition and both the add and remove consequences read
        /// it.
        /// </summary>
        private Agent _currentAgent;
        /// <summary>
        /// Role picked on a role line. The cost line's condition and AddEmployeeToProperty read it,
        /// and AddEmployeeToProperty does nothing while it is None.
        /// </summary>
        private EnumRole _employeeRoleChoose;
        /// <summary>
        /// Property picked from the property list, or the property the agent already works at as
        /// found by the dismiss condition. The role clickable checks and both consequences act on
        /// it.
        /// </summary>
        private Property _propertyChoose;

        public VillagerTownDialogs(CampaignGameStarter campaignGameStarter)
        {
            // The tips tree is tied to the VILLAGER status, so its entry line shows only when
            // DialogsHelper reports that status.
            AddDialogsTips(campaignGameStarter, START_PLAYER_LINE_TOKEN, START_VILLAGER_LINE_TOKEN, PropertyDialogsOption.EnumHeroStatus.VILLAGER);
            // Registered before the dismiss line, whose condition needs the agent that the hire
            // condition finds.
            AddPropertiesDialogs(campaignGameStarter);
            AddDialogsEmployee(campaignGameStarter);
        }

        /// <summary>
        /// Dismiss flow: CanDisplayDialogForDismissEmployee gates the entry line and also fills
        /// PROPERTY_NAME and _propertyChoose. The employee is removed only by the consequence of
        /// the final player line, so backing out leaves them in place.
        /// </summary>
        private void AddDialogsEmployee(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddPlayerLine("player_talk_for_dismiss_employee", START_PLAYER_LINE_TOKEN, "villager_town_response_dismiss", "{=yfvMP9xU}I no longer need your services at {PROPERTY_NAME}.", CanDisplayDialogForDismissEmployee, null);
            campaignGameStarter.AddDialogLine("villager_talk_for_dismiss", "villager_town_response_dismiss", "player_dismiss_end", "{=26KPiMBK}I understand, it was a pleasure to work for you.", null, null);
            campaignGameStarter.AddPlayerLine("player_talk_for_dismiss_employee_end", "player_dismiss_end", "close_window", "{=BPLx3Bh0}Good, have a nice day.", null, RemoveEmployee);
            // The back option returns to the villager start state without calling RemoveEmployee.
            campaignGameStarter.AddPlayerLine("player_talk_for_dismiss_employee_never", "player_dismiss_end", START_VILLAGER_LINE_TOKEN, GameTexts.FindText("p_property_back").ToString(), null, null);
        }

        /// <summary>
        /// Every state token and line ID here embeds heroStatus. For example, VILLAGER gives
        /// VILLAGER_response_tips and player_need_choose_tips_VILLAGER, so calls for several
        /// statuses add separate trees.
        /// </summary>
        public static void AddDialogsTips(CampaignGameStarter campaignGameStarter, string startPlayerLineToken, string startNpcLineToken, PropertyDialogsOption.EnumHeroStatus heroStatus)
        {
            string npcTipsChoose = $"{heroStatus}_response_tips";
            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_tips_{heroStatus}",
                startPlayerLineToken,
                npcTipsChoose,
                GameTexts.FindText("p_start_tips").ToString(),
                () => (DialogsHelper.GetCurrentHeroStatus() == heroStatus),
                null
            );

            string playerNeedChooseTips = $"player_need_choose_tips_{heroStatus}";
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_tips",
                npcTipsChoose,
                playerNeedChooseTips,
                GameTexts.FindText("n_start_tips").ToString(),
                null,
                null
            );

            // The mine, forest and general property searches are handed the player choice state
            // and startNpcLineToken to attach their own lines to.
            PropertySearchDialogs.AddDialogsHarvstablePropertySearch(campaignGameStarter, playerNeedChooseTips, startNpcLineToken, heroStatus, Property.EnumLocationType.Mine);
            PropertySearchDialogs.AddDialogsHarvstablePropertySearch(campaignGameStarter, playerNeedChooseTips, startNpcLineToken, heroStatus, Property.EnumLocationType.Forest);
            PropertySearchDialogs.AddDialogsPropertySearch(campaignGameStarter, playerNeedChooseTips, startNpcLineToken, heroStatus);

            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_tips_farming_{heroStatus}",
                playerNeedChooseTips,
                $"{heroStatus}_response_tips_farming",
                GameTexts.FindText("p_farming_tips").ToString(),
                null,
                null
            );
            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_tips_buy_furniture_{heroStatus}",
                playerNeedChooseTips,
                $"{heroStatus}_response_tips_furniture",
                GameTexts.FindText("p_furniture_tips").ToString(),
                null,
                null
            );

            // AddHorseBreedingTips rebuilds the player choice token from heroStatus, so its format
            // must stay the same as playerNeedChooseTips or the horse topic would not appear.
            AddHorseBreedingTips(campaignGameStarter, npcTipsChoose, heroStatus);

            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_for_tips_never_{heroStatus}",
                playerNeedChooseTips,
                startNpcLineToken,
                GameTexts.FindText("p_property_back").ToString(),
                null,
                null
            );

            // The farming and furniture answers lead back to npcTipsChoose, so the NPC repeats the
            // tips prompt and the player can pick another subject.
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_tips_farming",
                $"{heroStatus}_response_tips_farming",
                npcTipsChoose,
                GameTexts.FindText("n_farming_tips").ToString(),
                null,
                null
            );
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_tips_furniture",
                $"{heroStatus}_response_tips_furniture",
                npcTipsChoose,
                GameTexts.FindText("n_furniture_tips").ToString(),
                null,
                null
            );
        }

        /// <summary>
        /// Adds a second-level menu. Each horse answer loops back to npcTipsHorseChoose, and the
        /// back option returns to npcStartTipsChoose, the top tips prompt.
        /// </summary>
        private static void AddHorseBreedingTips(CampaignGameStarter campaignGameStarter, string npcStartTipsChoose, PropertyDialogsOption.EnumHeroStatus heroStatus)
        {
            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_tips_horse_breeding_{heroStatus}",
                $"player_need_choose_tips_{heroStatus}",
                $"{heroStatus}_response_tips_horse_choose_subject",
                GameTexts.FindText("p_horse_breeding_tips").ToString(),
                null,
                null
            );

            string npcTipsHorseChoose = $"{heroStatus}_response_tips_horse_choose_subject";
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_subject_horse",
                npcTipsHorseChoose,
                $"player_choose_horse_subject_{heroStatus}",
                GameTexts.FindText("n_horse_breeding_subjects").ToString(),
                null,
                null
            );

            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_horse_buy_{heroStatus}",
                $"player_choose_horse_subject_{heroStatus}",
                $"{heroStatus}_response_horse_buy",
                GameTexts.FindText("p_horse_buy").ToString(),
                null,
                null
            );
            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_horse_where_{heroStatus}",
                $"player_choose_horse_subject_{heroStatus}",
                $"{heroStatus}_response_horse_where",
                GameTexts.FindText("p_horse_where").ToString(),
                null,
                null
            );
            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_horse_employees_{heroStatus}",
                $"player_choose_horse_subject_{heroStatus}",
                $"{heroStatus}_response_horse_employees",
                GameTexts.FindText("p_horse_employees").ToString(),
                null,
                null
            );
            campaignGameStarter.AddPlayerLine(
                $"player_talk_for_horse_never_{heroStatus}",
                $"player_choose_horse_subject_{heroStatus}",
                npcStartTipsChoose,
                GameTexts.FindText("p_property_back").ToString(),
                null,
                null
            );

            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_horse_buy",
                $"{heroStatus}_response_horse_buy",
                npcTipsHorseChoose,
                GameTexts.FindText("n_horse_buy").ToString(),
                null,
                null
            );
            // Two NPC lines share the "where" input state. The first fires when
            // HasHorseBreedingInSettlements finds names and sets SETTLEMENT_NAMES; the second
            // fires when none are found. Each condition runs the search itself.
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_horse_where",
                $"{heroStatus}_response_horse_where",
                npcTipsHorseChoose,
                "{=I8EvJ4gM}I heard there were horse breeding in {SETTLEMENT_NAMES}",
                HasHorseBreedingInSettlements,
                null
            );
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_horse_where_no_settlement",
                $"{heroStatus}_response_horse_where",
                npcTipsHorseChoose,
                GameTexts.FindText("n_horse_where_no_settlement").ToString(),
                () => (!HasHorseBreedingInSettlements()),
                null
            );
            campaignGameStarter.AddDialogLine(
                $"{heroStatus}_talk_horse_employees",
                $"{heroStatus}_response_horse_employees",
                npcTipsHorseChoose,
                GameTexts.FindText("n_horse_employees").ToString(),
                null,
                null
            );
        }

        /// <summary>
        /// Fills SETTLEMENT_NAMES and then tests it, so it serves as the condition that also
        /// supplies the text its line shows. When nothing is found, the variable is set to an empty
        /// string.
        /// </summary>
        private static bool HasHorseBreedingInSettlements()
        {
            string allHorseBreedingSettlementName = GetAllHorseBreedingSettlementName();
            MBTextManager.SetTextVariable("SETTLEMENT_NAMES", allHorseBreedingSettlementName, false);
            return !string.IsNullOrEmpty(allHorseBreedingSettlementName);
        }

        /// <summary>
        /// Collects the names of settlements that hold an animal-husbandry property and share the
        /// current settlement's culture. Each name appears once, names are joined by ", " and the
        /// list ends with a period. Example: properties in A, A and B give "A, B."; no matches, or
        /// no current settlement, give an empty string.
        /// </summary>
        private static string GetAllHorseBreedingSettlementName()
        {
            string text = "";
            if (Settlement.CurrentSettlement != null)
            {
                var propertyBoxAnimalHusbandries = HousingBehavior.Instance.GetAllPropertiesByType<PropertyBoxAnimalHusbandry>().FindAll(p => (p.SettlementHousing.Settlement.Culture.StringId == Settlement.CurrentSettlement.Culture.StringId));
                var settlementNames = new List<string>();
                for (var i = 0; i < propertyBoxAnimalHusbandries.Count; ++i)
                {
                    var property = propertyBoxAnimalHusbandries[i];
                    string settlementName = property.SettlementHousing.Settlement.Name.ToString();

                    if (!settlementNames.Contains(settlementName))
                    {
                        settlementNames.Add(settlementName);

                        // The count is read after adding, so the separator goes before the second
                        // and later names and never before the first.
                        if (settlementNames.Count > 1)
                        {
                            text += ", ";
                        }
                        text += settlementName;
                    }
                }

                if (settlementNames.Count > 0)
                {
                    text += ".";
                }
            }

            return text;
        }

        /// <summary>
        /// Hire flow: entry line, NPC asks where, one line per animal-husbandry property, NPC asks
        /// the job, a role line, NPC states the cost, a confirm line, NPC thanks, and the last
        /// player line adds the employee.
        /// </summary>
        private void AddPropertiesDialogs(CampaignGameStarter campaignGameStarter)
        {
            // CanDisplayDialogForHire runs first in the condition and sets _currentAgent. The
            // clickable check CanHireEmployeeInSettlement disables the line, with a reason, when
            // no usable husbandry property exists here.
            campaignGameStarter.AddPlayerLine("player_talk_for_hire_employee", START_PLAYER_LINE_TOKEN, "villager_town_response_hire", "{=nVfcTtAY}I have work for you at one of my properties.", () => CanDisplayDialogForHire() && CanBeEmployee(), null, 100, CanHireEmployeeInSettlement);
            campaignGameStarter.AddDialogLine("villager_talk_for_hire", "villager_town_response_hire", PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN, "{=chArVq7f}Where would you like me to work?", null, null);

            // Property lines are built from the housing dictionary as it stands when this runs.
            // The two counters make each ID unique; for example, player_talk_to_choose_house_2_0
            // is the first husbandry property of the third settlement visited.
            var settlementHousingDict = HousingBehavior.Instance.GetSettlementHousingDict();
            var settlementHouseCounter = 0;
            foreach (var settlementHousingKeyPair in settlementHousingDict)
            {
                var settlementHousing = settlementHousingKeyPair.Value;

                int _propertyCount = 0;
                // Each foreach iteration has its own _property variable, so every lambda below
                // captures its own property rather than the last one.
                foreach (var _property in settlementHousing.Properties.FindAll(p => p.IsAnimalHusbandry))
                {
                    campaignGameStarter.AddPlayerLine(
                        $"player_talk_to_choose_house_{settlementHouseCounter}_{_propertyCount}",
                        PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN,
                        "villager_town_role",
                        "{=}{PROPERTY_NAME}.",
                        () => CanDisplayProperty(_property),
                        () => { _propertyChoose = _property; },
                        100,
                        (out TextObject explanation) =>
                        {
                            // The out parameter must be assigned on every path of the lambda; the
                            // value actually returned comes from CanPropertyHaveEmployee.
                            explanation = TextObject.Empty;
                            return CanPropertyHaveEmployee(_property, out explanation);
                        }
                    );

                    _propertyCount++;
                }

                settlementHouseCounter++;
            }

            campaignGameStarter.AddPlayerLine("player_talk_to_choose_property_hire_never", PROPERTY_CHOOSE_PLAYER_DIALOG_TOKEN, START_VILLAGER_LINE_TOKEN, GameTexts.FindText("p_property_back").ToString(), null, null);

            // Reached only after a property line's consequence has set _propertyChoose.
            campaignGameStarter.AddDialogLine("villager_talk_for_employee_job", "villager_town_role", "player_give_role", "{=P3covzmQ}What kind of job are you offering?", null, null);

            // Role lines store their pick in the consequence. Their clickable checks test the role
            // against _propertyChoose, so a role the chosen property cannot take is disabled with
            // its reason.
            campaignGameStarter.AddPlayerLine(
                "player_talk_role_stockbreeder",
                "player_give_role",
                "vilager_give_cost",
                "{=b5Zr5PWq}Stockbreeder",
                null,
                () =>
                {
                    _employeeRoleChoose = EnumRole.Stockbreeder;
                },
                100,
                (out TextObject explanation) =>
                {
                    explanation = TextObject.Empty;
                    return CanHireEmployeeRole(EnumRole.Stockbreeder, out explanation);
                });
            campaignGameStarter.AddPlayerLine(
                "player_talk_role_horse_trainer",
                "player_give_role",
                "vilager_give_cost",
                "{=vesxRO22}Horse trainer",
                null,
                () =>
                {
                    _employeeRoleChoose = EnumRole.HorseTrainer;
                },
                100,
                (out TextObject explanation) =>
                {
                    explanation = TextObject.Empty;
                    return CanHireEmployeeRole(EnumRole.HorseTrainer, out explanation);
                });

            campaignGameStarter.AddPlayerLine("player_talk_to_choose_property_hire_never", "player_give_role", START_VILLAGER_LINE_TOKEN, GameTexts.FindText("p_property_back").ToString(), null, null);

            // GetCost always returns true; it serves only to fill COST for the role chosen on the
            // previous line.
            campaignGameStarter.AddDialogLine(
                "villager_talk_give_cost",
                "vilager_give_cost",
                "player_choose_hire",
                "{=G0NhRMrv}I see... I'm willing to work for you for only {COST}{GOLD_ICON}.",
                GetCost,
                null
            );

            // Agreeing does not hire yet; only the consequence of the final thanks line does.
            campaignGameStarter.AddPlayerLine("player_response_for_hire_yes", "player_choose_hire", "vilager_hire_end", "{=1SPzj4QB}Alright that's fine with me!", null, null);
            campaignGameStarter.AddPlayerLine("player_response_for_hire_no", "player_choose_hire", START_VILLAGER_LINE_TOKEN, "{=pS2Om6uR}No, maybe another time.", null, null);

            campaignGameStarter.AddDialogLine("villager_thanks_end", "vilager_hire_end", "player_hire_end", "{=ivCQnUxE}Thank you {HERO_SOCIAL_CLASS}, I'm going now.", DisplayHeroClass, null);
            // Closing consequence that actually adds the employee, using the property, role and
            // agent stored by the earlier steps.
            campaignGameStarter.AddPlayerLine("player_thanks_end", "player_hire_end", "close_window", "{=2LSmoOcj}Good, see you later", null, AddEmployeeToProperty);
        }

        /// <summary>
        /// True when any property in the current settlement housing has the agent under its
        /// controller handler. False when there is no current housing or the agent is null.
        /// Properties in other settlements are not checked.
        /// </summary>
        private bool IsAnEmployee(Agent agent)
        {
            if (HousingBehavior.Instance.CurrentSettlementHousing != null && agent != null)
            {
                return HousingBehavior.Instance.CurrentSettlementHousing.Properties.Any(p => p.ControllerHandler.HasAgent(agent));
            }

            return false;
        }

        private bool CanDisplayDialogForHire()
        {
            // Finds the conversation agent whose character is the one-to-one conversation partner.
            // The "as Agent" cast yields null if that object is not an Agent, which makes the
            // check below return false. Storing the agent here is the side effect the later steps
            // rely on.
            _currentAgent = (MissionConversationLogic.Current.ConversationManager.ConversationAgents.ToList().Find(a => a.Character == CharacterObject.OneToOneConversationCharacter)) as Agent;
            if (HousingBehavior.Instance.CurrentSettlementHousing != null && _currentAgent != null)
            {
                // Offers the hire line only to characters GlobalHelper accepts as employees who
                // are not already employed in this settlement.
                return GlobalHelper.IsValidEmployee(CharacterObject.OneToOneConversationCharacter.StringId) && !IsAnEmployee(_currentAgent);
            }

            return false;
        }

        /// <summary>
        /// Returns true unless the current housing has no handler whose main property is
        /// player-owned, holds an animal-husbandry box, is neither damaged nor under renovation,
        /// and is not rented. With no current housing the explanation stays empty and it returns
        /// true; CanDisplayDialogForHire hides the line in that case instead.
        /// </summary>
        private bool CanHireEmployeeInSettlement(out TextObject explanation)
        {
            explanation = TextObject.Empty;

            if (HousingBehavior.Instance.CurrentSettlementHousing != null)
            {
                if (HousingBehavior.Instance.CurrentSettlementHousing.PropertyHandlers.FindAll(p => p.MainProperty.IsPlayerOwner && p.HasProperty<PropertyBoxAnimalHusbandry>() && !p.MainProperty.IsDamagedOrRenovation && !p.MainProperty.IsRented).Count == 0)
                {
                    explanation = GameTexts.FindText("mh_property_no_propertys_available");
                }
            }

            return explanation == TextObject.Empty;
        }

        /// <summary>
        /// Besides deciding visibility, it sets PROPERTY_NAME and _propertyChoose to the first
        /// property whose controller holds the agent, and RemoveEmployee later uses that property.
        /// </summary>
        private bool CanDisplayDialogForDismissEmployee()
        {
            if (HousingBehavior.Instance.CurrentSettlementHousing != null && _currentAgent != null && IsAnEmployee(_currentAgent))
            {
                foreach (var property in HousingBehavior.Instance.CurrentSettlementHousing.Properties)
                {
                    if (property.ControllerHandler.HasAgent(_currentAgent))
                    {
                        MBTextManager.SetTextVariable("PROPERTY_NAME", property.Name, false);
                        _propertyChoose = property;
                        return true;
                    }
                }
            }

            return false;
        }

        private bool CanBeEmployee()
        {
            // The age must be strictly greater than 16: age 16 fails and 17 passes.
            return CharacterObject.OneToOneConversationCharacter.Age > 16;
        }

        /// <summary>
        /// Checks the handler's general state first, with option None and VILLAGER status. Only if
        /// that gives no reason does it ask the animal-husbandry box whether any employee (role
        /// None) can be added. Any non-empty explanation makes the property line unclickable.
        /// </summary>
        private bool CanPropertyHaveEmployee(Property property, out TextObject explanation)
        {
            explanation = property.PropertyHandler.GetChangeStateTextExplanation(PropertyDialogsOption.EnumOption.None, null, PropertyDialogsOption.EnumHeroStatus.VILLAGER);
            if (explanation == TextObject.Empty)
            {
                if (property is PropertyBoxAnimalHusbandry propertyBoxAnimalHusbandry)
                {
                    explanation = propertyBoxAnimalHusbandry.CanAddEmployee(EnumRole.None);
                }
                else
                {
                    explanation = new TextObject("{=yF2D7CKr}Can't hire employee in this property");
                }
            }

            return explanation == TextObject.Empty;
        }

        /// <summary>
        /// Runs the same test for a specific role on _propertyChoose; a property that is not an
        /// animal-husbandry box always gets the fixed refusal.
        /// </summary>
        private bool CanHireEmployeeRole(EnumRole role, out TextObject explanation)
        {
            if (_propertyChoose is PropertyBoxAnimalHusbandry animalHusbandry)
            {
                explanation = animalHusbandry.CanAddEmployee(role);
            }
            else
            {
                explanation = new TextObject("{=yF2D7CKr}Can't hire employee in this property");
            }

            return explanation == TextObject.Empty;
        }

        private bool GetCost()
        {
            // GetEmployeeCostByRole comes from the static import of Employee.
            MBTextManager.SetTextVariable("COST", GetEmployeeCostByRole(_employeeRoleChoose));
            return true;
        }

        /// <summary>
        /// Hides properties of other settlements. It then writes PROPERTY_NAME, with a leading
        /// space, into ConversationSentence.SelectedRepeatLine, so each property line shows its own
        /// name. Only player-owned husbandry properties are listed.
        /// </summary>
        private bool CanDisplayProperty(Property property)
        {
            if (HousingBehavior.Instance.CurrentSettlementHousing == null || HousingBehavior.Instance.CurrentSettlementHousing.Settlement.StringId != property.GetSettlementStringId())
            {
                return false;
            }

            TextObject textObject = ConversationSentence.SelectedRepeatLine;
            textObject.SetTextVariable("PROPERTY_NAME", " " + property.Name);
            return property.IsPlayerOwner && property.IsAnimalHusbandry;
        }

        /// <summary>
        /// Does nothing unless both a property and a non-None role were picked. It hires the
        /// one-to-one conversation character by StringId together with the stored agent.
        /// </summary>
        private void AddEmployeeToProperty()
        {
            if (_propertyChoose != null && _employeeRoleChoose != EnumRole.None)
            {
                _propertyChoose.AddEmployee(CharacterObject.OneToOneConversationCharacter.StringId, _employeeRoleChoose, _currentAgent);
            }
        }

        /// <summary>
        /// Acts on the property that the dismiss condition found for this agent.
        /// </summary>
        private void RemoveEmployee()
        {
            if (_currentAgent != null && _propertyChoose != null)
            {
                _propertyChoose.RemoveEmployee(_currentAgent);
            }
        }

        /// <summary>
        /// Fills HERO_SOCIAL_CLASS for the thanks line and always returns true.
        /// </summary>
        private bool DisplayHeroClass()
        {
            MBTextManager.SetTextVariable("HERO_SOCIAL_CLASS", TextHelper.GetHeroVariationBySocialClass(false), false);
            return true;
        }
    }
}
