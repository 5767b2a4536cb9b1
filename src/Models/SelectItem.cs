/*
 * One selectable entry read from an Item element, identified by its id attribute and carrying a
 * culture number. The item object and reference fields exist only at runtime and are not
 * serialized.
 */
using System;
using System.Xml.Serialization;
using TaleWorlds.Core;

namespace LifeInCalradia_Housing.Models
{
    [XmlRoot(ElementName = "Item")]
    public class SelectItem
    {
        public int Index;
        [XmlAttribute("id")] public string StringId { get; set; } = string.Empty;
        [XmlAttribute(AttributeName = "culture", DataType = "int")] public int Culture { get; set; }
        [XmlIgnore] public ItemObject? ItemObject;
        [XmlIgnore] public object? ObjectRef;
        public bool IsDebug { get; set; }
        public string Hint { get; set; } = string.Empty;

        public bool CanSelect = false;
    }
}
