/*
 * Applies edits made during a build mission to one settlement's exterior scene. Entities are
 * dispatched by type and stored in the scene; locations and boxes are also turned into property
 * handlers, property locations, passages and property boxes on the settlement. The scene, center
 * location and housing object are fixed at construction. Removals rewrite the scene files through
 * the shared DynamicSceneHandler, and most outcomes are returned as message strings.
 */
using System.Linq;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Library;
using LifeInCalradia_Housing.Models;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;
using TaleWorlds.CampaignSystem.Settlements;
using System.Xml.Serialization;
using TaleWorlds.SaveSystem.Load;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.CampaignSystem;
using LifeInCalradia_Housing.Models.Scenes;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;

namespace LifeInCalradia_Housing.Handlers
{
    public class EditSceneHandler
    {
        private readonly Location _center;
        private readonly Location _location;
        private readonly BuildMisssion _buildMisssion;
        private readonly SettlementHousing _settlementHousing;
        /// <summary>
        /// The constructor overwrites this initializer with the settlement's scene.
        /// </summary>
        private readonly ExteriorScene _exteriorScene = new ExteriorScene();

        public EditSceneHandler(BuildMisssion buildMisssion, Location location, SettlementHousing settlementHousing)
        {
            _buildMisssion = buildMisssion;
            _settlementHousing = settlementHousing;
            _location = location;
            _center = _settlementHousing.GetLocationCenter();
            _exteriorScene = _settlementHousing.GetExteriorScene();
        }

        /// <summary>
        /// True only when the entity was removed and the save returned a message.
        /// SaveAllExteriorSceneToXml returns an empty string on a serialization error, so that case
        /// reports failure even though the scene object has already lost the entity.
        /// </summary>
        public bool TryRemoveDynamicGameEntity(DynamicGameEntity dynamicGameEntity)
        {
            if (_exteriorScene.RemoveDynamicGameEntity(dynamicGameEntity))
            {
                var returnMessage = HousingBehavior.Instance.DynamicSceneHandler.SaveAllExteriorSceneToXml(Settings.SaveScenesInUserFolder);
                TextHelper.DisplayMessage(returnMessage, isUser: true);
                return !string.IsNullOrEmpty(returnMessage);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// An active location is saved and an inactive one is removed. GameEntityGroup is tested
        /// before GameEntityMoveable because it is accepted where a GameEntityMoveable is expected,
        /// so it would otherwise match the moveable branch and lose its IndexGroup.
        /// </summary>
        public string SaveDynamicGameEntityDebug(DynamicGameEntity entity)
        {
            if (entity is GameEntityLocation entityLocation)
            {
                return entityLocation.Active ? SaveEntityLocation(entityLocation) : RemoveEntityLocation(entityLocation);
            }
            else if (entity is GameEntityBox entityBox)
            {
                //Before editing, create a save point
                if (entityBox.PropertyHandler?.EntityLocation != null)
                {
                    // The box is written into its location first, and then the whole location is
                    // saved, so a box edit is stored through its parent location.
                    entityBox.PropertyHandler.EntityLocation.UpsertGameEntityBox(entityBox);
                    return SaveEntityLocation(entityBox.PropertyHandler.EntityLocation);
                }
                else
                {
                    return "Error: No PropertyHandler found for GameEntityBox";
                }
            }
            else if (entity is GameEntityGroup entityGroup)
            {
                return SaveMoveable(entityGroup, entityGroup.IndexGroup);
            }
            else if (entity is GameEntityMoveable moveable)
            {
                return SaveMoveable(moveable);
            }
            else
            {
                return "No DynamciGameEntity has been saved";
            }
        }

        /// <summary>
        /// index defaults to 0 for a single moveable; groups pass their IndexGroup. Returns an
        /// empty string when the scene already had the entity, and a message when it was newly
        /// added.
        /// </summary>
        private string SaveMoveable(GameEntityMoveable moveable, int index = 0)
        {
            if (moveable.IsValid())
            {
                //Step 1 : Save prefab GameObject in File
                var dynamicGameEntityXml = GameEntityMoveable.GetNewDynamicGameEntityXml(moveable, index, Settings.SaveScenesInUserFolder);

                //Step 2 : Save entity in Scene
                _exteriorScene.AddGameEntityMoveable(moveable, dynamicGameEntityXml, out var isEntityFound);

                return isEntityFound ? "" : "DynamicGameEntity added to scene";
            }
            else
            {
                return "Error: Invalid DynamicGameEntity.";
            }
        }

        private string SaveEntityLocation(GameEntityLocation entityLocation)
        {
            if (entityLocation.IsValid())
            {
                //FIND IF THE MAP_SCENE EXIST
                var locationScene = HousingBehavior.Instance.DynamicSceneHandler.GetLocationScene(entityLocation.LocationSceneName);
                // A location is accepted when its scene name resolves to a valid LocationScene, or
                // otherwise when it carries a LocationStringId.
                if (locationScene.IsValid || !string.IsNullOrEmpty(entityLocation.LocationStringId))
                {
                    // The Guid is refreshed before the XML copy is built, so the copy is made from
                    // the updated entity.
                    entityLocation.UpdateGuid();

                    var dynamicLocationXml = entityLocation.GetNewGameEntityLocationXml(_location, Settings.SaveScenesInUserFolder);

                    //Step 1 : Save prefab GameObject in File
                    //Step 2 : Save entity in Scene
                    _exteriorScene.AddGameEntityLocation(entityLocation, dynamicLocationXml, out var isEntityFound);

                    #region DynamicLocationXml
                    // The handler is created and registered with the settlement only on the first
                    // save; later saves reuse it and just replace its XML data.
                    if (entityLocation.PropertyHandler == null)
                    {
                        entityLocation.PropertyHandler = new PropertyHandler(_settlementHousing, _center, dynamicLocationXml, entityLocation);
                        _settlementHousing.PropertyHandlers.Add(entityLocation.PropertyHandler);
                    }

                    entityLocation.PropertyHandler.SetDynamicLocationXml(dynamicLocationXml);

                    if (dynamicLocationXml.Location != null)
                    {
                        // The resolved scene is attached before the property location is built,
                        // and the creation call below passes true only when the entity was new to
                        // the scene.
                        dynamicLocationXml.Location.LocationScene = locationScene;

                        //Build house
                        var propertyLocation = _settlementHousing.GetOrCreatePropertyLocation(dynamicLocationXml.Location, _center, entityLocation.PropertyHandler, !isEntityFound);
                        propertyLocation.SetLocationData(dynamicLocationXml.Location);

                        //Order 0 for the first element in the list
                        var allPassage = entityLocation.GetAllPassageActive();
                        for (int i = 0; i < allPassage.Count; i++)
                        {
                            var entityPassage = allPassage[i];
                            entityPassage.SetLocationData(dynamicLocationXml, entityLocation.PropertyHandler.MainProperty.Name);
                            // Only the final passage gets isLast true: with three active passages,
                            // indexes 0 and 1 pass false and index 2 passes true.
                            var isLast = i == allPassage.Count - 1;
                            propertyLocation.AddDynamicPassage(entityPassage, isLast);
                        }
                    }

                    foreach (var entityBox in entityLocation.EntityBoxes)
                    {
                        // Every box of the location is rebuilt into a property box with owner sync
                        // and is then handed the build mission.
                        var propertyBox = _settlementHousing.GetOrCreatePropertyBox(entityBox.GetNewDynamicGameEntityBoxXml(_location, Settings.SaveScenesInUserFolder), _location, entityLocation.PropertyHandler, true);
                        propertyBox.Sync(entityBox, syncOwner: true);
                        entityBox.SetBuildMission(_buildMisssion); //For SpriteUse and SpriteReset
                    }

                    entityLocation.UpdatePropertyHandler(entityLocation.PropertyHandler);
                    entityLocation.UpdateVolumeBoxColor();
                    #endregion DynamicLocationXml

                    return isEntityFound ? "EntityLocation updated" : "EntityLocation added to scene";
                }
            }
            // This is also reached when the location is valid but neither its scene nor its
            // LocationStringId qualifies.
            return "Error: Invalid GameEntityLocation.";
        }

        private string RemoveEntityLocation(GameEntityLocation entityLocation)
        {
            if (entityLocation.IsValid())
            {
                // The not-found text is also shown when the removal worked but the scene save
                // failed, since both cases make TryRemoveDynamicGameEntity return false.
                return TryRemoveDynamicGameEntity(entityLocation) ? "Location remove from scene" : "Error: GameEntityLocation not found";
            }
            return "GameEntityLocation invalid, no data stored in settlement";
        }
    }
}
