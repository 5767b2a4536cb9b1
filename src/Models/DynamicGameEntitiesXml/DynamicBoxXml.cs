/*
 * Extends the base entity XML with a box placed in a location: its location id, box type, optional
 * housing link, animal type, an instantiate flag, and separate box and banner transforms. The
 * ShouldSerialize methods leave default values out of the written XML. IsValid adds checks for a
 * location id and a UUID on top of the base check. VolumeBoxXml and BannerXml each wrap a single
 * transform under their own root element.
 */
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System.Xml.Serialization;

namespace LifeInCalradia_Housing.Models.DynamicGameEntitiesXml
{
    public class DynamicBoxXml : DynamicGameEntityXml
    {
        [XmlAttribute("location_id")]
        public string LocationId = string.Empty;

        [XmlAttribute(AttributeName = "type", DataType = "int")]
        public int BoxType = 0;

        [XmlAttribute(AttributeName = "housing_linked")]
        public string HousingLinked = string.Empty;

        [XmlAttribute(AttributeName = "animal_type", DataType = "int")]
        public int AnimalType = 0;

        [XmlAttribute(AttributeName = "instantiate", DataType = "boolean")]
        public bool Instantiate = false;


        /// <summary>
        /// Marked XmlIgnore, so it is never read from or written to XML and always starts false
        /// after loading.
        /// </summary>
        [XmlIgnore]
        public bool IsSaleByLord = false;


        [XmlElement("box_transform")]
        public Transform BoxTransform = new();

        [XmlElement("banner_transform")]
        public Transform BannerTransform = new();


        /// <summary>
        /// A plain new DynamicBoxXml() binds to this parameterless constructor rather than the
        /// optional-argument overload, leaving IsUserData false.
        /// </summary>
        public DynamicBoxXml() : base()
        {

        }

        public DynamicBoxXml(bool isUserData = false) : base(isUserData)
        {

        }



        /// <summary>
        /// Zero and negative animal types are both left out of the XML, so they read back as 0.
        /// </summary>
        public bool ShouldSerializeAnimalType()
        {
            return AnimalType > 0;
        }


        public bool ShouldSerializeHousingLinked()
        {
            return !string.IsNullOrEmpty(HousingLinked);
        }


        public bool ShouldSerializeInstantiate()
        {
            // The attribute is only written when true, since a missing attribute already loads as
            // false.
            return Instantiate;
        }


        public override bool IsValid()
        {
            return base.IsValid() &&
                   !string.IsNullOrEmpty(LocationId) &&
                   !string.IsNullOrEmpty(UUID);
        }

    }

    [XmlRootAttribute(ElementName = "VolumeBox")]
    public class VolumeBoxXml
    {
        [XmlElement("transform")]
        public Transform Transform = new();

        public VolumeBoxXml() { }
    }

    [XmlRootAttribute(ElementName = "Banner")]
    public class BannerXml
    {
        [XmlElement("transform")]
        public Transform Transform = new();

        public BannerXml() { }
    }
}
