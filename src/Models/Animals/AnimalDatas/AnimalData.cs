/*
 * Holds the breeding and lifetime values of one animal type and sex, filled by XmlSerializer from
 * the id, name, is_female and type attributes and from child elements. Initialise must run after
 * loading. It first resolves the two item ids into game items. It then overwrites cooldowns with
 * the per-type values kept in ItemsHandler and finally shortens ages and cooldowns to suit the
 * difficulty mode in Settings. The random helpers draw pregnancy length and adult age from these
 * adjusted values, and the static lookups search ItemsHandler.AnimalDatas by type name and sex.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Models.Animals.AnimalDatas
{
    [Serializable]
    public class AnimalData
    {
        /// <summary>
        /// Cast from Settings.AnimalDataMode; any number outside these members falls into the
        /// default branches below, which act like Realistic.
        /// </summary>
        public enum EnumAnimalDataMode { Realistic = 0, Easy, AgainstLawsOfNature }

        [System.Xml.Serialization.XmlAttribute("id")]
        public string ItemObjectStringId { get; set; } = string.Empty;

        [System.Xml.Serialization.XmlElement(ElementName = "FoodConsumption", DataType = "float")]
        public float FoodConsumption { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "AdultAge", DataType = "int")]
        public int AdultAge { get; set; }

        /// <summary>
        /// Has no XML attribute, so XmlSerializer maps it to an element of the same name;
        /// InitAnimalCooldown can replace it.
        /// </summary>
        public int OldAgeBeforeDeath { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "LifeMin", DataType = "int")]
        public int LifeMin { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "LifeMax", DataType = "int")]
        public int LifeMax { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "OffspringMin", DataType = "int")]
        public int OffspringMin { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "OffspringMax", DataType = "int")]
        public int OffspringMax { get; set; }

        /// <summary>
        /// Read from the PregnancyDays element; GetRandomPregnancyDays turns it into the length of
        /// a pregnancy.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "PregnancyDays", DataType = "int")]
        public int PregnancyCooldown { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "MatingCooldown", DataType = "int")]
        public int MatingCooldown { get; set; }

        /// <summary>
        /// Public fields are serialized by name too, so these defaults hold only when the XML has
        /// no matching element.
        /// </summary>
        public int TrainingCooldown = 30;

        public int StarveDays = 5;

        public int NoLocationCooldown = 5;

        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; } = string.Empty;

        [System.Xml.Serialization.XmlIgnore]
        public TextObject NameText { get => new TextObject(Name); }

        [System.Xml.Serialization.XmlAttribute("is_female", DataType = "boolean")]
        public bool IsFemale { get; set; }

        [System.Xml.Serialization.XmlAttribute("type")]
        public string TypeName { get; set; } = string.Empty;

        /// <summary>
        /// Stays DefaultItems.Trash until Initialise finds a non-empty id; the same holds for
        /// ItemObjectDropOnDeath.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ItemObject ItemObject = DefaultItems.Trash;

        [System.Xml.Serialization.XmlElement("ItemDropOnDeath")]
        public string ItemObjectDropStringId { get; set; } = string.Empty;

        [System.Xml.Serialization.XmlIgnore]
        public ItemObject ItemObjectDropOnDeath = DefaultItems.Trash;

        public bool IsValid { get => !string.IsNullOrEmpty(ItemObjectStringId); }

        public void Initialise()
        {
            if (!string.IsNullOrEmpty(ItemObjectStringId))
            {
                ItemObject = ItemsHandler.GetItemObject(ItemObjectStringId);
            }
            if (!string.IsNullOrEmpty(ItemObjectDropStringId))
            {
                ItemObjectDropOnDeath  = ItemsHandler.GetItemObject(ItemObjectDropStringId);
            }

            // The overrides must come first so that the mode scaling shrinks the overridden values
            // instead of being undone by them.
            InitAnimalCooldown();
            ApplyAnimalDataMode();
        }

        /// <summary>
        ///     Die Cooldown Daten in die jeweilige Property schreiben.
        /// </summary>
        private void InitAnimalCooldown()
        {            
            // Without an entry for this type, the values loaded from XML stay as they are.
            if (ItemsHandler.DictAnimalCooldown.ContainsKey(GetAnimalType()))
            {
                foreach (var item in ItemsHandler.DictAnimalCooldown[GetAnimalType()])
                {
                    switch (item.Key)
                    {
                        case AnimalSaveable.EnumAttribut.Gravid: PregnancyCooldown = item.Value; break;
                        case AnimalSaveable.EnumAttribut.Training: TrainingCooldown = item.Value; break;
                        // Both sexes share one MatingCooldown field, so each sex takes only its
                        // own entry.
                        case AnimalSaveable.EnumAttribut.MatingMale: if (!IsFemale) { MatingCooldown = item.Value; } break;
                        case AnimalSaveable.EnumAttribut.MatingFemale: if (IsFemale) { MatingCooldown = item.Value; } break;
                        case AnimalSaveable.EnumAttribut.AdultAge: AdultAge = item.Value; break;
                        case AnimalSaveable.EnumAttribut.OldAgeBeforeDeath: OldAgeBeforeDeath  = item.Value; break;
                        // These entries change nothing here, and StarveDays and NoLocationCooldown
                        // keep their field values.
                        case AnimalSaveable.EnumAttribut.Starve:
                        case AnimalSaveable.EnumAttribut.NoLocation:
                        case AnimalSaveable.EnumAttribut.Mating:
                        default:break;
                    }
                }
            }
        }

        private void ApplyAnimalDataMode()
        {
            switch ((EnumAnimalDataMode)Settings.AnimalDataMode)
            {
                case EnumAnimalDataMode.Easy:
                    // The division is done in int before the cast, so Floor changes nothing: an
                    // AdultAge of 7 becomes 3.
                    AdultAge = (int)Math.Floor((float)(AdultAge / 2));
                    PregnancyCooldown = (int)Math.Floor((float)(PregnancyCooldown / 2));
                    // Here the float division keeps the fraction until Floor: 10 becomes 8, and 7
                    // becomes 5 (5.6 floored).
                    MatingCooldown = (int)Math.Floor((float)MatingCooldown / 1.25f);
                    TrainingCooldown = (int)Math.Floor((float)TrainingCooldown / 1.25f);
                    break;
                case EnumAnimalDataMode.AgainstLawsOfNature:
                    // Integer quarters and halves: an AdultAge of 10 becomes 2, and a
                    // MatingCooldown of 9 becomes 4.
                    AdultAge = (int)Math.Floor((float)(AdultAge / 4));
                    PregnancyCooldown = (int)Math.Floor((float)(PregnancyCooldown / 4));
                    MatingCooldown = (int)Math.Floor((float)(MatingCooldown / 2));
                    TrainingCooldown = (int)Math.Floor((float)(TrainingCooldown / 2));
                    break;
                case EnumAnimalDataMode.Realistic:
                default: break;
            }
        }

        public AnimalSaveable.EnumAnimalType GetAnimalType()
        {
            // The parse is case-sensitive and its result is ignored, so a TypeName that matches no
            // member yields the enum's zero value.
            Enum.TryParse(TypeName, out AnimalSaveable.EnumAnimalType animalType);
            return animalType;
        }

        /// <summary>
        ///     Wenn ein Tier Schwanger wird. Dann gibt the diesen Wert für die Property zurück.
        /// </summary>
        public int GetRandomPregnancyDays()
        {
            // Zero days is raised to one, and values up to seven are returned without any spread.
            if (PregnancyCooldown == 0)
            {
                return 1;
            }
            else if (PregnancyCooldown <= 7)
            {
                return PregnancyCooldown;
            }
            else
            {
                // Spreads seven days around the base; for example, 30 passes 23 and 37 as the
                // bounds to RandomInt.
                return TaleWorlds.Core.MBRandom.RandomInt(PregnancyCooldown - 7, PregnancyCooldown + 7);
            }
        }

        public int GetRandomAdultAgeByMode()
        {
            int addMax;
            switch ((EnumAnimalDataMode)Settings.AnimalDataMode)
            {
                case EnumAnimalDataMode.Easy: addMax = 2; break;
                case EnumAnimalDataMode.AgainstLawsOfNature: addMax = 1; break;
                case EnumAnimalDataMode.Realistic:
                default: addMax = 5; break;
            }
            // AdultAge already carries the mode scaling, so the margin is added after halving or
            // quartering; Realistic with AdultAge 20 passes 20 and 25.
            return TaleWorlds.Core.MBRandom.RandomInt(AdultAge, AdultAge + addMax);
        }

        /// <summary>
        ///     Gibt alle AnimalDatas von einen AnimalType zurück.
        /// </summary>
        /// <param name="animalType"> Cow, Chicken, Pig oder Sheep</param>
        public static List<AnimalData> GetAnimalData(AnimalSaveable.EnumAnimalType animalType)
        {
            // TypeName must equal the enum member name exactly; an empty list comes back when
            // nothing matches.
            return ItemsHandler.AnimalDatas.FindAll(a => a.TypeName == Enum.GetName(typeof(AnimalSaveable.EnumAnimalType), animalType));
        }

        /// <summary>
        ///     Gibt die AnimalData anhand AnimalTyp und Geschlecht zurück.
        /// </summary>
        /// <param name="animalType">Cow, Chicken, Pig, Sheep</param>
        public static AnimalData GetAnimalData(AnimalSaveable.EnumAnimalType animalType, bool isFemale)
        {
            // Find takes the first entry of that sex in list order, so any later duplicates are
            // ignored.
            AnimalData ad = GetAnimalData(animalType).Find(a => a.IsFemale == isFemale);
            // A fresh instance stands in when nothing matches, so callers never get null, and its
            // IsValid is false.
            if (ad == null) ad = new AnimalData();
            return ad;
        }
    }
}
