/*
 * An XML root holding the list of selection categories, one for each Category element.
 */
namespace LifeInCalradia_Housing.Models;

using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot(ElementName = "Categories")]
public class SelectCategories
{
    [XmlElement("Category")] public List<SelectCategory> Categories { get; set; } = new();
}
