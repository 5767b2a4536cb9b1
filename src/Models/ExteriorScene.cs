/*
 * Holds the XML form of an outdoor scene: its placed locations and its movable entities, each
 * record flagged as user data or not. GetNewExteriorScene splits a scene by that flag, and
 * MergeExteriorScene merges two scenes by UUID. The lists are kept in step as live entities are
 * added or removed. UUIDs act as identities: an add replaces any record with the same UUID, and in
 * a merge the incoming record wins.
 */
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LifeInCalradia_Housing.Models
{
    /// <summary>
    /// A root wrapper that lets one file hold many ExteriorScene elements.
    /// </summary>
    [XmlRoot(ElementName = "ExteriorScenes")]
    public class ExteriorSceneListXml
    {
        [XmlElement("ExteriorScene")] public List<ExteriorScene> List { get; set; } = new List<ExteriorScene>();
    }


    [XmlRoot(ElementName = "ExteriorScene")]
    public class ExteriorScene
    {
        [XmlIgnore] public bool IsUpdate;
        /// <summary>
        /// Set on scenes built from records with one user-data flag; see GetNewExteriorScene.
        /// </summary>
        [XmlIgnore] public bool IsUserData;

        [XmlAttribute("scene_name")]
        public string SceneName { get; set; } = string.Empty;
        [XmlArray("DynamicLocations"), XmlArrayItem("DynamicLocation")] public List<DynamicLocationXml> DynamicLocations { get; set; } = new();
        [XmlArray("DynamicGameEntities"), XmlArrayItem("game_entity")] public List<DynamicGameEntityXml> GameEntities { get; set; } = new();
        
        /// <summary>
        /// These follow XmlSerializer's ShouldSerialize pattern, so empty lists are left out of the
        /// written XML instead of being written as empty elements.
        /// </summary>
        public bool ShouldSerializeDynamicLocations() => DynamicLocations.Count > 0;
        public bool ShouldSerializeGameEntities() => GameEntities.Count > 0;
        [XmlIgnore] public bool IsValid => !string.IsNullOrEmpty(SceneName);

        public ExteriorScene() { }

        public ExteriorScene(string sceneName) 
        {
            SceneName = sceneName;
        }

        public bool HasData(bool isUserData)
        {
            // True if any location or entity carries the given flag, so an empty scene returns
            // false for both values.
            return DynamicLocations.FindAll(e => e.IsUserData == isUserData).Count > 0 ||
                GameEntities.FindAll(e => e.IsUserData == isUserData).Count > 0;
        }
        public void SetAllAsUserData()
        {
            // Both lists fit in one list because IEnumerable is covariant and a DynamicLocationXml
            // is a DynamicGameEntityXml, so a single loop flags every record.
            var lists = new List<IEnumerable<DynamicGameEntityXml>>()
            {
                GameEntities, DynamicLocations
            };
            foreach(var list in lists)
            {
                foreach(var entity in list)
                {
                    entity.IsUserData = true;
                }
            }
        }

        public static ExteriorScene GetNewExteriorScene(ExteriorScene scene, bool isUserData)
        {
            // FindAll builds new lists, but the records in them are the same objects as in the
            // source scene, so changes to a record show in both scenes.
            return new ExteriorScene(scene.SceneName)
            {
                IsUserData = isUserData,
                GameEntities = scene.GameEntities.FindAll(g => g.IsUserData == isUserData),
                DynamicLocations = scene.DynamicLocations.FindAll(e => e.IsUserData == isUserData)
            };
        }
        public bool RemoveDynamicGameEntity(DynamicGameEntity dynamicGameEntity)
        {
            int index;
            bool isRemoved = false;
            // Passages are never removed here. A box is removed from its owning location, both the
            // live object and the XML record. Locations and moveables are removed by UUID from
            // their own lists.
            switch (dynamicGameEntity)
            {
                case GameEntityPassage entityPassage:
                    break;
                case GameEntityBox entityBox:
                    if (entityBox.PropertyHandler?.EntityLocation != null)
                    {
                        bool hasRemove = entityBox.PropertyHandler.EntityLocation.RemoveGameEntityBox(entityBox);
                        if (hasRemove)
                        {
                            // The XML record is found by the live location's UUID. If none
                            // matches, only the live removal happens, and the method still returns
                            // true.
                            DynamicLocations.Find(g => g.UUID == entityBox.PropertyHandler.EntityLocation.UUID)
                                ?.TryRemoveGameEntityBox(entityBox);
                        }
                        return hasRemove;
                    }
                   break;

                case GameEntityLocation entityLocation:
                    index = DynamicLocations.FindIndex(g => g.UUID == dynamicGameEntity.UUID);
                    if(index != -1)
                    {
                        DynamicLocations.RemoveAt(index);
                        // PropertyHandler may be null, in which case only the XML record is
                        // dropped.
                        entityLocation.PropertyHandler?.RemoveFromSettlement();
                        return true;
                    }
                    break;

                case GameEntityMoveable moveable:
                    index = GameEntities.FindIndex(g => g.UUID == dynamicGameEntity.UUID);
                    if (index != -1)
                    {
                        GameEntities.RemoveAt(index);
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// The first pass replaces each record whose UUID is also in the incoming list; the second
        /// pass appends incoming records whose UUID is missing. For example, existing A,B merged
        /// with incoming B',C gives A,B',C.
        /// </summary>
        static void MergeDynamicGameEntityXmlList<T>(List<T> entityXmls, List<T> entityXmlsToMerge) where T : DynamicGameEntityXml
        {
            for(int i = entityXmls.Count - 1; i >= 0; i--)
            {
                var entityXml = entityXmls[i];
                var index = entityXmlsToMerge.FindIndex(e => e.UUID == entityXml.UUID);
                if(index != -1)
                {
                    entityXmls[i] = entityXmlsToMerge[index];
                }
            }

            foreach(var entityToAdd in entityXmlsToMerge)
            {
                var index = entityXmls.FindIndex(e => e.UUID == entityToAdd.UUID);
                if (index == -1)
                {
                    entityXmls.Add(entityToAdd);
                }
            }
        }

        public void MergeExteriorScene(ExteriorScene exteriorScene)
        {
            MergeDynamicGameEntityXmlList(DynamicLocations, exteriorScene.DynamicLocations);
            MergeDynamicGameEntityXmlList(GameEntities, exteriorScene.GameEntities);
        }

        /// <summary>
        /// A moveable with the same UUID is replaced by the new record, which goes to the end of
        /// the list; isMoveableFound tells the caller whether this was an update.
        /// </summary>
        public void AddGameEntityMoveable(GameEntityMoveable moveable, DynamicGameEntityXml entityXml, out bool isMoveableFound)
        {
            var index = GameEntities.FindIndex(g => g.UUID == moveable.UUID);
            isMoveableFound = index != -1;
            if (isMoveableFound)
            {
                GameEntities.RemoveAt(index);
            }
            GameEntities.Add(entityXml);
        }
        public void AddGameEntityLocation(GameEntityLocation entityLocation, DynamicLocationXml entityLocationXml, out bool isEntityLocationFound)
        {
            var index = DynamicLocations.FindIndex(g => g.UUID == entityLocation.UUID);
            isEntityLocationFound = index != -1;
            if (isEntityLocationFound)
            {
                DynamicLocations.RemoveAt(index);
            }
            DynamicLocations.Add(entityLocationXml);
            // Locations are re-sorted by Name after each add, using culture-sensitive
            // String.Compare.
            DynamicLocations.Sort((x, y) => string.Compare(x.Name, y.Name));
        }
    }
}
