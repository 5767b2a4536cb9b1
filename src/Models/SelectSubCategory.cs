/*
 * A selection subcategory read from XML, listing its Item entries inside an Items wrapper.
 * Crafting subcategories match these entries to recipes by id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Models
{
    [XmlRoot(ElementName = "SubCategory")]
    public class SelectSubCategory : SelectCategoryBase
    {
        [XmlArray("Items")]
        [XmlArrayItem("Item")]
        public List<SelectItem> Items { get; set; } = new();
    }
}
