/*
 * Defines the XML shape shared by the dynamic entities: name, prefab, index group, UUID, transform
 * and tag. Each ShouldSerialize method drops its member when it holds its default, which keeps
 * saved entries short. IsUserData is runtime-only and set by the constructor. IsValid always
 * returns true here and is overridden by the derived entity types to add their own checks.
 */
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System.Xml.Serialization;

namespace LifeInCalradia_Housing.Models.DynamicGameEntitiesXml
{
    [XmlRootAttribute(ElementName = "game_entity")]
    public class DynamicGameEntityXml
    {
        [XmlAttribute("name")]
        public string Name = string.Empty;

        [XmlAttribute("prefab")]
        public string Prefab = string.Empty;


        [XmlAttribute(AttributeName = "index_group", DataType = "int")]
        public int IndexGroup = 0;


        [XmlElement("uuid")]
        public string UUID = string.Empty;


        [XmlElement("transform")]
        public Transform Transform = new();

        [XmlElement("tag")]
        public Tag Tag { get; set; } = new();


        [XmlIgnore]
        public bool IsUserData = false;


        public DynamicGameEntityXml() { }

        /// <summary>
        /// IsUserData is XmlIgnore, so entities loaded by XmlSerializer always get false; only code
        /// that constructs them directly can set it.
        /// </summary>
        public DynamicGameEntityXml(bool isUserData = false)
        {
            IsUserData = isUserData;
        }



        public bool ShouldSerializeName()
        {
            return Name != string.Empty;
        }


        public bool ShouldSerializePrefab()
        {
            return Prefab != string.Empty;
        }


        public bool ShouldSerializeIndexGroup()
        {
            // An index group of 0 or below is not written and reads back as 0.
            return IndexGroup > 0;
        }


        public bool ShouldSerializeUUID()
        {
            return UUID != string.Empty;
        }


        public bool ShouldSerializeTransform()
        {
            // Depends on Transform.IsEmpty to decide whether the transform element is written.
            return !Transform.IsEmpty();
        }


        public bool ShouldSerializeTag()
        {
            // The tag element is written only when its names string is non-empty.
            return Tag.Names != string.Empty;
        }



        public virtual bool IsValid()
        {
            return true;
        }
    }

    public class Tag
    {
        [XmlAttribute("names")]
        public string Names = string.Empty;

        public Tag() { }
    }
}
