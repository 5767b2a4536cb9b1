using Helpers;
using LifeInCalradia_Housing.Helpers;
using System;
using System.Reflection;
using System.Xml;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing
{
    /// <summary>
    /// Holds the mod's tunable values as public static fields with built-in defaults. LoadXml
    /// overwrites any field whose name matches an element under the Settings root of
    /// lic_settings.xml, so renaming a field also changes the XML element it reads.
    /// </summary>
    public class Settings
    {
        // Settings singleton instance
        public static Settings Instance { get { lock (padlock) { if (_instance == null) { _instance = new Settings(); } return _instance; } } }

        // The active horse is spawned in towns
        public static bool ActiveHorseInTown = true;

        // The active horse is spawned in castle
        public static bool ActiveHorseInCastle = true;

        // The player will stay equiped like in a civilian outfit in villages
        public static bool CivilianEquipmentInVillage = false;

        // The player will stay equiped like in a civilian outfit in towns
        public static bool CivilianEquipmentInTown = false;

        // The player will stay equiped like in a civilian outfit in castle
        public static bool CivilianEquipmentInCastle = true;
        // The maximum number of buildings that a player can have
        public static int MaxPlayerHousingCount = 10;

        // The price of a tavern.
        // The price will be multiplied by the housingPriceMultiplier defined for each settlement type.
        public static int TavernePrice = 10000;

        // The resale malus for taverns
        // If the cost of the property costs 1000 talers, the resale price will be : 1000 - (1000*malus/10000)
        public static int TaverneResaleMalus = 500;

        // The price of a house.
        // The price will be multiplied by the housingPriceMultiplier defined for each settlement type.
        public static int HousePrice = 7000;

        // The resale malus for houses
        // If the cost of the property costs 1000 talers, the resale price will be : 1000 - (1000*malus/10000)
        public static int HouseResaleMalus = 250;

        // The price of a field.
        // The price will be multiplied by the housingPriceMultiplier defined for each settlement type.
        public static int FieldPrice = 1500;

        // The resale malus for fields
        // If the cost of the property costs 1000 talers, the resale price will be : 1000 - (1000*malus/10000)
        public static int FieldResaleMalus = 100;

        // The price of an animal husbandry
        // The price will be multiplied by the housingPriceMultiplier defined for each settlement type.

        public static int AnimalHusbandryPrice = 2500;
        // The price multiplier to apply for a castle
        public static double HousingCastlePriceMultiplier = 1.5;

        // The price multiplier to apply for a town
        public static double HousingTownPriceMultiplier = 1;

        // The price multiplier to apply for a village
        public static double HousingVillagePriceMultiplier = 0.85;

        // The price multiplier to apply for a palace building size
        public static double HousingPalacePriceMultiplier = 2;

        // The price multiplier to apply for a Large building size
        public static double HousingLargePriceMultiplier = 1;

        // The price multiplier to apply for a medium building size
        public static double HousingMediumPriceMultiplier = 0.9;

        // The price multiplier to apply for a small building size
        public static double HousingSmallPriceMultiplier = 0.8;

        // The cooldown for a new owner to check a property damaged after the buying
        public static int PropertyNewOwnerCooldown = 7;

        // The cooldown multiplier to renovation after a previous renovation: (PropertyNewOwnerCooldown * RenovationCooldownMultiplier)
        // Example : if we check the damage of a building in cooldown, we will not have the chance to check again after respectively 7
        // days and (7 * 3 => 21) days.
        public static int RenovationCooldownMultiplier = 3;
        // The income of a building will have depend of its age divided by this divider.
        public static int HousingIncomeDivider = 175;
        // This divider is used to determine the price of the repair of the property.
        public static int PropertyDamagePriceDivider = 10;
        // The percent to have chance a property is vacant
        public static int HousingVacantPercentChance = 50;

        // The percent to have chance a property is need a repair
        public static int HousingRepairePercentChance = 60;

        // The percent to produce a damage on a property after is patched.
        public static int PropertyDamagePercentChance = 35;

        // The percent to have chance a property produces less incomes after he has patched.
        public static int PropertyRaidPercentChance = 25;

        // The percent to have chance a property Sotle an item stored after he has been Patched.
        // Should never be a chance to lost a building, but to lost items or money on the spot chance.
        public static int PropertyStolenItemPrecentChance = 40;

        // The percent to have chance a property is damaged and not producted some incomes.
        public static int HarvestablePropertyDamagedPercentChance = 20;

        /// <summary>
        /// Names the actions that GetInputKeyByEnum maps to their Input* fields.
        /// </summary>
        public enum EnumKey
        {
            OPEN_MENU, ROTATE, ELEVATION, PREVIOUS_PREFAB, NEXT_PREFAB
        }

        /// <summary>
        /// Bindings are stored as raw InputKey codes in int fields so the XML file can set them as
        /// plain integers. GetInputKeyByEnum casts them back.
        /// </summary>
        public static int InputOpenMenu = 24;
        public static int InputRotate = 24;
        public static int InputElevation = 29;
        public static int InputPreviousPrefab = 37;
        public static int InputNextPrefab = 38;


        /// <summary>
        /// These four have no EnumKey entry, so GetInputKeyByEnum never returns them.
        /// </summary>
        public static int InputPrefabLeft = 203;

        public static int InputPrefabRight = 205;

        public static int InputPrefabUp = 200;

        public static int InputPrefabDown = 208;

        // Percentile chance to have the seeds useful for spawned lands
        public static int SeedDefaultPercentChance = 50;

        // Percentile chance to have access to the wrong tools
        public static int WrongToolPercentChance = 30;

        // Animal data management mode
        public static int AnimalDataMode = 2;

        /// <summary>
        /// Like every public field here, these switches can be changed from the XML file by element
        /// name.
        /// </summary>
        public static bool DebugDisplay = false;
        public static bool DisplayMissionDebug = false;
        public static bool SaveScenesInUserFolder = true;
        public static bool FreePlacementDebug = false;
        public static bool DebugRemoveAllProperties = false;

        /// <summary>
        /// Private, so the GetField lookup in LoadXml cannot reach these, and the XML cannot
        /// replace the singleton or its lock.
        /// </summary>
        private static Settings _instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// Every setting is static, so any extra instance made through this constructor shares the
        /// same values.
        /// </summary>
        public Settings()
        {
        }

        /// <summary>
        /// A missing or unreadable file leaves every default in place. Element names with no
        /// matching public field, and fields that are not int, double or bool, are skipped. A value
        /// that fails to parse keeps its current value, and its exception message is collected.
        /// </summary>
        public void LoadXml()
        {
            XmlDocument doc = MiscHelper.LoadXmlFile(GlobalHelper.GetModuleDataFilePath("lic_settings.xml"));
            if (doc != null)
            {
                string messages = string.Empty;
                XmlElement xmlNode = doc.DocumentElement;
                XmlNodeList nodeList = xmlNode.SelectNodes("/Settings/*");
                Type type = typeof(Settings);
                foreach (XmlNode node in nodeList)
                {
                    if (node is XmlComment)
                    {
                        continue;
                    }

                    // GetField(string) matches only public fields, instance or static, and the
                    // name must match exactly, including case.
                    FieldInfo field = type.GetField(node.Name);
                    if (field != null)
                    {
                        Type fieldType = field.FieldType;
                        // A field has a single type, so at most one of the three parse branches
                        // runs.
                        if (fieldType == typeof(int))
                        {
                            try
                            {
                                // Empty text, non-numeric text or a number outside the Int32 range
                                // throws here. The catch keeps the old value.
                                int value = int.Parse(node.InnerText);
                                // The field is static, so SetValue ignores the Instance argument.
                                // The new value is seen through every instance.
                                field.SetValue(Instance, value);
                            }
                            catch (Exception ex)
                            {
                                messages += ex.Message;
                            }
                        }

                        if (fieldType == typeof(double))
                        {
                            try
                            {
                                // double.Parse follows the current culture, so the decimal
                                // separator in the file must match the player's culture.
                                double value = double.Parse(node.InnerText);
                                field.SetValue(Instance, value);
                            }
                            catch (Exception ex)
                            {
                                messages += ex.Message;
                            }
                        }

                        if (fieldType == typeof(bool))
                        {
                            try
                            {
                                // Only "true" or "false", in any case, parses. Text such as "1" or
                                // "yes" throws and keeps the default.
                                bool value = bool.Parse(node.InnerText);
                                field.SetValue(Instance, value);
                            }
                            catch (Exception ex)
                            {
                                messages += ex.Message;
                            }
                        }
                    }
                }

                // Errors are shown once, after every element has been tried, so one bad value does
                // not stop the rest from loading.
                if (messages != string.Empty)
                {
                    TextHelper.DisplayMessage(messages, false);
                }
            }
        }

        /// <summary>
        /// Reads the fields on every call, so bindings loaded from the XML apply to later lookups.
        /// </summary>
        public static InputKey GetInputKeyByEnum(EnumKey enumKey)
        {
            switch (enumKey)
            {
                case EnumKey.OPEN_MENU:
                    return (InputKey)InputOpenMenu;
                case EnumKey.ROTATE:
                    return (InputKey)InputRotate;
                case EnumKey.ELEVATION:
                    return (InputKey)InputElevation;
                case EnumKey.PREVIOUS_PREFAB:
                    return (InputKey)InputPreviousPrefab;
                case EnumKey.NEXT_PREFAB:
                    return (InputKey)InputNextPrefab;

            }
            // Any value outside EnumKey gets -1 cast to InputKey instead of an exception.
            return unchecked((InputKey)(-1));
        }
    }
}
