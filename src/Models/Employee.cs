/*
 * Describes a hired worker by character id and role, with the role stored as an int field for
 * saving. It decides which mission targets the worker may spawn at and gives the gold cost of each
 * role. It also builds localized description and role-name texts, inserting the cost into the
 * description.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Animals;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models
{
    public class Employee
    {
        public enum EnumRole
        {
            None = 0,
            Stockbreeder = 1,
            Peasant = 2,
            HorseTrainer = 3,
            Guard = 4,
            Builder = 5,
        }
        /// <summary>
        /// The role is saved as this int. The Role property only casts it, so an int with no
        /// matching member gives an unnamed EnumRole value.
        /// </summary>
        [SaveableField(1)] private int _role;
        public EnumRole Role
        {
            get => (EnumRole)_role;
            set => _role = (int)value;
        }
        /// <summary>
        /// Depends only on whether the id contains "woman", matched case-sensitively, so the naming
        /// of the character id decides the gender.
        /// </summary>
        public bool IsFemale => CharacterStringId.Contains("woman");
        [SaveableField(2)] public string CharacterStringId = string.Empty;

        public Employee(string characterStringId, EnumRole role)
        {
            CharacterStringId = characterStringId;
            Role = role;
        }
        public bool IsEqual(string characterStringId, EnumRole role)
        {
            return CharacterStringId == characterStringId && Role == role;
        }

        public bool CanSpawnAtTarget(MissionTarget target)
        {
            // An occupied target is refused for every role. Only Stockbreeder and HorseTrainer can
            // spawn, each at its own target type; Peasant, Guard, Builder and None never can.
            if (target.HasAgent()) return false;

            return Role switch
            {
                EnumRole.Stockbreeder => target.TargetType == MissionTarget.EnumTargetType.Stockbreeder,
                EnumRole.HorseTrainer => target.TargetType == MissionTarget.EnumTargetType.HorseTrainerShelter,
                _ => false,
            };
        }

        public static int GetEmployeeCostByRole(EnumRole role)
        {
            // Builder and None fall to the default branch and cost 0.
            return role switch
            {
                EnumRole.Stockbreeder => 2,
                EnumRole.Peasant => 3,
                EnumRole.HorseTrainer => 5,
                EnumRole.Guard => 10,
                _ => 0,
            };
        }

        public int GetEmployeeCost()
        {
            return GetEmployeeCostByRole(Role);
        }

        public static TextObject GetDescription(EnumRole role)
        {
            // Only Stockbreeder and HorseTrainer have descriptions, and other roles get an empty
            // text. The {=...} prefix is the localization key, and COST is filled from the role's
            // cost, for example 5 for a horse trainer.
            switch (role)
            {
                case EnumRole.Stockbreeder:
                    {
                        TextObject text = new TextObject("{=Q3DnWTiL}Stockbreeder will feed your animals while you are away and can sometimes defend them against raids.\nIt will cost you {COST}{GOLD_ICON} in addition to the food.");
                        text.SetTextVariable("COST", GetEmployeeCostByRole(role));
                        return text;
                    }
                case EnumRole.HorseTrainer:
                    {
                        TextObject text = new TextObject("{=QjoJtT46}Horse trainer will train your animals and can sometimes defend them against raids.\nIt will cost you {COST}{GOLD_ICON} and can care for up to 10 animals.");
                        text.SetTextVariable("COST", GetEmployeeCostByRole(role));
                        return text;
                    }
            }
            return TextObject.Empty;
        }
        public static TextObject GetRoleText(EnumRole role)
        {
            // Role names come from game text ids, and roles other than these two return an empty
            // text.
            switch (role)
            {
                case EnumRole.Stockbreeder:
                    return GameTexts.FindText("w_stockbreeder");
                case EnumRole.HorseTrainer:
                    return GameTexts.FindText("w_horsetrainer");
            }

            return TextObject.Empty;
        }
    }
}
