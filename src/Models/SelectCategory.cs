/*
 * A selection category read from XML. It adds a list of SubCategory elements, inside a
 * SubCategories wrapper, to the shared title and debug attributes.
 */
namespace LifeInCalradia_Housing.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "Category")]
    public class SelectCategory : SelectCategoryBase
    {
        [XmlArray("SubCategories")]
        [XmlArrayItem("SubCategory")]
        public List<SelectSubCategory> SubCategories { get; set; } = new();
    }
}
