/*
 * Shared title, debug flag and position data for selection categories and subcategories, with the
 * title and debug flag read from XML attributes.
 */
namespace LifeInCalradia_Housing.Models
{
    using System;
    using TaleWorlds.Localization;
    using System.Xml.Serialization;

    [Serializable]
    public class SelectCategoryBase
    {
        public int Index;
        public int SubCategotiesCount;
        /// <summary>
        /// A new TextObject is built from Title on each read.
        /// </summary>
        [XmlIgnore] public TextObject TitleText => new TextObject(Title);
        [XmlAttribute(AttributeName = "title")] public string Title { get; set; } = string.Empty;
        [XmlAttribute(AttributeName = "debug", DataType = "boolean")] public bool IsDebug { get; set; }

        public SelectCategoryBase()
        {
        }
        /// <summary>
        /// Copies Index, Title and IsDebug, and leaves SubCategotiesCount at zero.
        /// </summary>
        public SelectCategoryBase(SelectCategoryBase selectCategoryBase)
        {
            Index = selectCategoryBase.Index;
            Title = selectCategoryBase.Title;
            IsDebug = selectCategoryBase.IsDebug;
        }
    }
}
