/*
 * Models a location entity in XML: its list of box entities, an optional LocationXml describing
 * the interior scene and passages, and flags for sale by a lord and instantiation by the scene.
 * The ShouldSerialize methods drop false flags, a null Location and empty lists. IsValid accepts
 * the location when all boxes are valid or when Location is present and valid. Because All is true
 * on an empty list, a location with no boxes passes that check whatever Location holds. Helpers
 * expose the passage list and remove a box by UUID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LifeInCalradia_Housing.Models.Scenes;
using LifeInCalradia_Housing.Models.DynamicGameEntities;

namespace LifeInCalradia_Housing.Models.DynamicGameEntitiesXml
{
    public class DynamicLocationXml : DynamicGameEntityXml
    {
        [XmlArray("DynamicVolumeBoxes")]
        [XmlArrayItem("DynamicVolumeBox")]
        public List<DynamicBoxXml> DynamicBoxXmls { get; set; } = new();

        [XmlElement(ElementName = "Location", IsNullable = true)]
        public LocationXml? Location { get; set; }


        [XmlAttribute(AttributeName = "sale_by_lord", DataType = "boolean")]
        public bool IsSaleByLord = false;

        [XmlAttribute(AttributeName = "in_scene", DataType = "boolean")]
        public bool IsInstantiateByScene = false;


        public DynamicLocationXml() : base() { }

        public DynamicLocationXml(bool isUserData = false) : base(isUserData) { }


        public bool ShouldSerializeIsSaleByLord()
        {
            return IsSaleByLord;
        }

        public bool ShouldSerializeIsInstantiateByScene()
        {
            return IsInstantiateByScene;
        }

        public bool ShouldSerializeLocation()
        {
            return Location != null;
        }

        public bool ShouldSerializeDynamicBoxXmls()
        {
            return DynamicBoxXmls.Count > 0;
        }


        public override bool IsValid()
        {
            return base.IsValid() && (DynamicBoxXmls.All(b => b.IsValid()) || Location != null && Location.IsValid());
        }

        /// <summary>
        /// With a Location present, this returns its own list, so changes reach the saved data.
        /// Without one, it returns a new empty list, so anything added to it is lost.
        /// </summary>
        public List<DynamicPassageXml> GetPassagesXml()
        {
            if (Location == null) return new List<DynamicPassageXml>();

            return Location.DynamicPassageXmls;
        }

        /// <summary>
        /// Only the first box whose UUID matches is removed; with no match the list is left
        /// unchanged.
        /// </summary>
        public void TryRemoveGameEntityBox(GameEntityBox entityBox)
        {
            var index = DynamicBoxXmls.FindIndex(b => b.UUID == entityBox.UUID);
            if (index == -1) return;
            DynamicBoxXmls.RemoveAt(index);
        }
    }

    public class LocationXml
    {
        public bool ShouldSerializePassagesActive()
        {
            return PassagesActive != string.Empty;
        }

        public bool ShouldSerializeDynamicPassageXmls()
        {
            return DynamicPassageXmls.Count > 0;
        }

        [XmlArray("DynamicPassages")]
        [XmlArrayItem("DynamicPassage")]
        public List<DynamicPassageXml> DynamicPassageXmls { get; set; } = new();

        /// <summary>
        /// Used when the XML gives no scene_name.
        /// </summary>
        [XmlAttribute("scene_name")]
        public string SceneName { get; set; } = "empire_village_house_b_interior_lic";

        [XmlAttribute("string_id")]
        public string StringId { get; set; } = string.Empty;


        /// <summary>
        /// Defaults to 1 when the attribute is absent.
        /// </summary>
        [XmlAttribute(AttributeName = "type", DataType = "int")]
        public int Type { get; set; } = 1;



        [XmlAttribute(AttributeName = "passages_active")]
        public string PassagesActive = string.Empty;

        /// <summary>
        /// Rebuilt on each read by splitting on commas with no trimming, so "1,3" gives "1" and
        /// "3", "1, 3" gives "1" and " 3", and an empty string gives an empty list.
        /// </summary>
        [XmlIgnore]
        public List<string> PassagesNumber => PassagesActive == string.Empty ? new List<string>() : PassagesActive.Split(',').ToList();


        /// <summary>
        /// Not stored in XML, so IsValid fails until this LocationScene reports itself valid.
        /// </summary>
        [XmlIgnore]
        public LocationScene LocationScene = new();



        public LocationXml() { }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(SceneName) && !string.IsNullOrEmpty(StringId) && LocationScene.IsValid;
        }
    }


    public class DynamicPassageXml : DynamicGameEntityXml
    {
        [XmlAttribute("number")]
        public string Number { get; set; } = string.Empty;


        [XmlElement("banner_transform")]
        public Transform BannerTransform = new();


        public DynamicPassageXml() : base() { }

        public DynamicPassageXml(bool isUserData = false) : base(isUserData) { }

        /// <summary>
        /// Builds the passage's transform from the given frame and stores the passage number; the
        /// banner transform stays empty.
        /// </summary>
        public DynamicPassageXml(TaleWorlds.Library.MatrixFrame matrixFrame, string passageNumber, bool isUserData = false) : base(isUserData)
        {
            Transform = new Transform(matrixFrame, true);
            Number = passageNumber;
        }



        public bool ShouldSerializeBannerTransform()
        {
            // The banner transform is written only when it is not empty.
            return !BannerTransform.IsEmpty();
        }

        public override bool IsValid()
        {
            // A passage without a number fails validation even when the base checks pass.
            return base.IsValid() && !string.IsNullOrEmpty(Number);
        }
    }
}
