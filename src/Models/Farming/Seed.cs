/*
 * Describes one plantable crop or tree, read from XML attributes and Stage elements, and turns
 * that data into game items and rules at run time. Initialize must run after deserialization. It
 * resolves the seed, output and wrong-tool items, splits the tool list and picks the harvested
 * stage, which IsToolValid and GetSeedStage then read. The harvest-count and seed-return helpers
 * draw from GlobalHelper's random source, so each call can give a different result.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.Farming
{
    [System.Serializable]
    public class Seed
    {
        /// <summary>
        /// Built anew from Name on every read and kept out of the XML.
        /// </summary>
        [XmlIgnore]
        public TextObject NameText => new TextObject(Name);

        [XmlAttribute("is_tree", DataType = "boolean")]
        public bool IsTree { get; set; }

        [XmlAttribute("id")]
        public string ItemStringId { get; set; } = string.Empty;

        [XmlAttribute("output")] public string OutputStringId { get; set; } = string.Empty;

        [XmlAttribute("name")]
        public string Name { get; set; } = string.Empty;

        [XmlAttribute("harvest_min_max")]
        public string HarvestMinMax { get; set; } = string.Empty;

        /// <summary>
        /// Stays 7 when the growing_time attribute is absent.
        /// </summary>
        [XmlAttribute("growing_time", DataType = "int")]
        public int GrowingCooldown { get; set; } = 7;

        [XmlAttribute("harvest_tools")]
        public string HarvestTools { get; set; } = string.Empty;

        /// <summary>
        /// Filled only by Initialize. Until then it is empty, so a seed with harvest_tools accepts
        /// no tool.
        /// </summary>
        private List<string> _harvestToolList = new();

        [XmlArray("Stages")]
        [XmlArrayItem("Stage")]
        public List<Stage> Stages { get; set; } = new();

        /// <summary>
        /// Starts as an empty Stage and becomes the last entry of Stages in Initialize.
        /// GetSeedStage returns it while the plant waits for its next harvest.
        /// </summary>
        public Stage HarvestedStage = new ();

        [XmlIgnore]
        public ItemObject ItemSeed = DefaultItems.Trash;
        [XmlIgnore]
        public ItemObject ItemHarvest = DefaultItems.Trash;
        /// <summary>
        /// Given for wrong-tool hits. Initialize sets it to the hardwood item only for trees, so
        /// other crops keep Trash.
        /// </summary>
        [XmlIgnore]
        public ItemObject ItemWrongTool = DefaultItems.Trash;

        public void Initialize()
        {
            ItemSeed = ItemsHandler.GetItemObject(ItemStringId);
            ItemHarvest = ItemsHandler.GetItemObject(OutputStringId);
            if (IsTree) { ItemWrongTool = ItemsHandler.GetItemObject("hardwood"); }
            _harvestToolList = HarvestTools.Split(',').ToList();
            if (Stages.Count > 0) { HarvestedStage = Stages[Stages.Count - 1]; };
        }

        public bool UseTool()
        {
            return !string.IsNullOrEmpty(HarvestTools);
        }

        public bool IsToolValid(MissionWeapon weapon)
        {
            if (UseTool())
            {
                // With a tool list, a held item must match an entry exactly, and empty hands pass
                // only if the list holds "hand". For example, "hand,peasant_pickaxe" accepts bare
                // hands and that pickaxe. Without a list, only bare hands pass.
                return (!weapon.IsEmpty && _harvestToolList.Contains(weapon.Item.StringId)) || (weapon.IsEmpty && _harvestToolList.Contains("hand"));
            }
            else return weapon.IsEmpty;
        }

        public int GetHarvestCount()
        {
            string[] splitMinMaxCount = HarvestMinMax.Split(',');
            // These defaults apply unless harvest_min_max has exactly two comma-separated parts.
            // For example, "2,5" gives Random.Next(2, 5). Non-numeric parts make int.Parse throw.
            int min = 1, max = 2;
            if (splitMinMaxCount.Length == 2)
            {
                min = int.Parse(splitMinMaxCount[0]);
                max = int.Parse(splitMinMaxCount[1]);
            }
            return Helpers.GlobalHelper.Instance.Random.Next(min, max);
        }

        public Stage GetStage(int stage)
        {
            if (Stages.Count > stage)
                return Stages[stage];
            else
                return null;
        }

        public Stage GetSeedStage(int stageIdx, int growState)
        {
            // Example with three stages: Growing at index 1 returns Stages[1]. Growing at index 5,
            // or any state other than WaitingNextHarvest, falls through to the last stage.
            if (Stages.Count > stageIdx && growState == (int)Plant.EnumState.Growing)
            {
                return Stages[stageIdx];
            }
            else
            {
                return growState == (int)Plant.EnumState.WaitingNextHarvest ? HarvestedStage : Stages[Stages.Count - 1];
            }
        }

        public bool GiveSeed()
        {
            return Helpers.GlobalHelper.Instance.GetRandomBool(Settings.SeedDefaultPercentChance);
        }

        public bool GiveHarvest()
        {
            return Helpers.GlobalHelper.Instance.GetRandomBool(Settings.WrongToolPercentChance);
        }

        public bool IsInstanciateOtherGameEntity()
        {
            return HarvestedStage is not null;
        }
    }

    [XmlRoot(ElementName = "Stage")]
    public class Stage
    {
        public Vec3 Size => Helpers.GlobalHelper.GetStringToVec3(SizeString, true);

        [XmlAttribute("prefab")]
        public string Prefab { get; set; } = string.Empty;

        [XmlAttribute("size_x_y_z")]
        public string SizeString { get; set; } = string.Empty;
    }
}
