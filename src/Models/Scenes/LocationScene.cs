/*
 * Holds one scene entry read from XML attributes: its name, a numeric type, size and tier (each
 * defaulting to 1), an occupant limit and two flags. An entry counts as loaded only once its name
 * is non-empty, and GetScenesName repeats that one name into a fixed-size array.
 */
using System;
using System.Xml.Serialization;

namespace LifeInCalradia_Housing.Models.Scenes
{
    [Serializable]
    public class LocationScene
    {
        [XmlAttribute("scene_name")]
        public string SceneName { get; set; } = string.Empty;

        [XmlAttribute(AttributeName = "type", DataType = "int")]
        public int Type { get; set; } = 1;

        [XmlAttribute(AttributeName = "size", DataType = "int")]
        public int Size { get; set; } = 1;

        [XmlAttribute(AttributeName = "tier", DataType = "int")]
        public int Tier { get; set; } = 1;

        [XmlAttribute(AttributeName = "max_occupant", DataType = "int")]
        public int MaxOccupant { get; set; }

        [XmlAttribute(AttributeName = "sale_by_lord", DataType = "boolean")]
        public bool IsSaleByLord { get; set; }

        [XmlAttribute(AttributeName = "is_empty", DataType = "boolean")]
        public bool IsEmpty { get; set; }

        /// <summary>
        /// This is not an attribute from the xml file, this is to check if we have loaded data from the xml file
        /// </summary>
        [XmlIgnore]
        public bool IsValid => this.SceneName != string.Empty;

        public LocationScene()
        {
        }

        public string[] GetScenesName()
        {
            // The array always has four slots, each holding the same SceneName, so an unloaded
            // entry yields four empty strings.
            string[] arr = new string[4];
            for (int i = 0; i < arr.Length; ++i)
            {
                arr[i] = this.SceneName;
            }

            return arr;
        }
    }
}
