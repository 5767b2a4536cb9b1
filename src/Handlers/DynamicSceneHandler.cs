/*
 * Loads, merges, looks up and writes the XML scene data that places dynamic entities in settlement
 * scenes. Initialize fills three lookups: location scenes keyed by scene name, and two per-type
 * (Castle, Town, Village) maps of exterior scenes, one read from the main Scenes tree and one from
 * the UserData tree. The user entries are then merged into the main maps, which from then on serve
 * every lookup and every save. Lookups by type or settlement create missing exterior scenes on
 * demand, and SaveAllExteriorSceneToXml writes each type back to the chosen tree.
 */
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Scenes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace LifeInCalradia_Housing.Handlers
{
    public class DynamicSceneHandler
    {
        public enum EnumSceneType { Castle, Town, Village }

        public const string DELETE_PREFAB_TAG = "delete_prefab_lic";
        public const string MOVEABLE_PREFAB_TAG = "moveable_prefab_lic";

        /// <summary>
        /// Location scenes keyed by SceneName; when a name appears more than once, the first entry
        /// read is kept.
        /// </summary>
        private Dictionary<string, LocationScene> _dictLocationScenes = new Dictionary<string, LocationScene>();
        /// <summary>
        /// Main exterior scenes per type; after MergeUserScenesData they also hold the user scenes,
        /// and lookups and saves read from here.
        /// </summary>
        private Dictionary<EnumSceneType, Dictionary<string, ExteriorScene>> _dictExteriorScenesByType = new Dictionary<EnumSceneType, Dictionary<string, ExteriorScene>>();
        /// <summary>
        /// User exterior scenes as read from the UserData tree; after the merge, only
        /// HasUserScenesData reads them, and ClearScenes leaves them untouched.
        /// </summary>
        private Dictionary<EnumSceneType, Dictionary<string, ExteriorScene>> _dictUserExteriorScenesByType = new Dictionary<EnumSceneType, Dictionary<string, ExteriorScene>>();

        private const string EXTERIOR_SCENE_FILE_NAME = "exterior_scenes.xml";

        public DynamicSceneHandler() { }

        /// <summary>
        /// Order matters: location scenes load first because GetExteriorScenesDict resolves each
        /// dynamic location's scene through GetLocationScene, and the merge needs both exterior
        /// maps filled.
        /// </summary>
        public void Initialize()
        {
            _dictLocationScenes = GetLocationScenes();
            _dictExteriorScenesByType = GetExteriorScenesDict(false);
            _dictUserExteriorScenesByType = GetExteriorScenesDict(true);
            MergeUserScenesData();
        }

        private Dictionary<string, LocationScene> GetLocationScenes()
        {
            Dictionary<string, LocationScene> dictLocationScenes = new Dictionary<string, LocationScene>();
            var list = GlobalHelper.Deserialize<LocationScene>("LocationScenes", "Scenes/location_scenes.xml");
            foreach (var locationScene in list)
            {
                // Duplicate scene names are skipped, so the earliest entry in the file is the one
                // kept.
                if (!dictLocationScenes.ContainsKey(locationScene.SceneName))
                {
                    dictLocationScenes.Add(locationScene.SceneName, locationScene);
                }
            }
            return dictLocationScenes;
        }

        /// <summary>
        /// Paths are relative to the module data folder: Town with isUserData true gives
        /// "UserData/Scenes/Town", and with false gives "Scenes/Town".
        /// </summary>
        private string GetScenesFolderPath(EnumSceneType sceneType, bool isUserData)
        {
            var userDataPath = isUserData ? "UserData/" : string.Empty;
            return userDataPath + "Scenes/" + Enum.GetName(typeof(EnumSceneType), sceneType);
        }

        private string GetScenesFilePath(EnumSceneType sceneType, bool isUserData)
        {
            return GetScenesFolderPath(sceneType, isUserData) + "/" + EXTERIOR_SCENE_FILE_NAME;
        }

        private List<ExteriorScene> GetExteriorSceneListByType(EnumSceneType sceneType, bool isUserData)
        {
            return GlobalHelper.Deserialize<ExteriorScene>("ExteriorScenes", GetScenesFilePath(sceneType, isUserData));
        }

        /// <summary>
        /// One inner map is created per enum value even when its file yields no scenes, so callers
        /// can index any type without checking for a missing key.
        /// </summary>
        private Dictionary<EnumSceneType, Dictionary<string, ExteriorScene>> GetExteriorScenesDict(bool isUserData)
        {
            Dictionary<EnumSceneType, Dictionary<string, ExteriorScene>> sceneDict = new Dictionary<EnumSceneType, Dictionary<string, ExteriorScene>>();

            foreach (EnumSceneType sceneType in Enum.GetValues(typeof(EnumSceneType)))
            {
                if (!sceneDict.ContainsKey(sceneType))
                {
                    sceneDict.Add(sceneType, new Dictionary<string, ExteriorScene>());
                }
                var dictScenes = sceneDict[sceneType];                

                foreach (var scene in GetExteriorSceneListByType(sceneType, isUserData))
                {
                    scene.IsUserData = isUserData;
                    if (!dictScenes.ContainsKey(scene.SceneName))
                    {
                        dictScenes.Add(scene.SceneName, scene);
                    }

                    //OnInitialize
                    foreach (var dynamicLocation in scene.DynamicLocations)
                    {
                        if (dynamicLocation.Location != null)
                        {
                            // This is resolved before the validity filter below; an unknown name
                            // gets an empty LocationScene rather than null.
                            dynamicLocation.Location.LocationScene = GetLocationScene(dynamicLocation.Location.SceneName);
                        }
                    }
                    // Locations whose IsValid is false after resolution are dropped, and the rest
                    // are ordered by Name using culture-sensitive string.Compare.
                    scene.DynamicLocations = scene.DynamicLocations.FindAll(p => p.IsValid());
                    scene.DynamicLocations.Sort((x, y) => string.Compare(x.Name, y.Name));
                }
            }
            return sceneDict;
        }

        /// <summary>
        /// Builds a snapshot for serialization that includes only scenes with HasData(isUserData),
        /// each copied through GetNewExteriorScene, so one merged map can be written as either the
        /// main file or the user file.
        /// </summary>
        private ExteriorSceneListXml GetExteriorSceneListXmlByType(EnumSceneType sceneType, bool isUserData)
        {
            ExteriorSceneListXml exteriorSceneListXml = new ExteriorSceneListXml();

            if (_dictExteriorScenesByType.ContainsKey(sceneType))
            {
                foreach (var keyValue in _dictExteriorScenesByType[sceneType])
                {
                    if (keyValue.Value.HasData(isUserData))
                    {
                        exteriorSceneListXml.List.Add(ExteriorScene.GetNewExteriorScene(keyValue.Value, isUserData));
                    }
                }
            }
            return exteriorSceneListXml;
        }

        /// <summary>
        /// For each type, user scenes are flagged entirely as user data; a name the main map lacks
        /// is added as is, otherwise its data is merged into the main scene of that name.
        /// </summary>
        private void MergeUserScenesData()
        {
            foreach (EnumSceneType enumType in Enum.GetValues(typeof(EnumSceneType)))
            {
                if (_dictExteriorScenesByType.ContainsKey(enumType) && _dictUserExteriorScenesByType.ContainsKey(enumType))
                {
                    var dict = _dictExteriorScenesByType[enumType];
                    var dictUser = _dictUserExteriorScenesByType[enumType];

                    foreach (var sceneUser in dictUser)
                    {
                        sceneUser.Value.SetAllAsUserData();
                        if (!dict.ContainsKey(sceneUser.Key))
                        {
                            dict.Add(sceneUser.Value.SceneName, sceneUser.Value);
                        }
                        else
                        {
                            dict[sceneUser.Key].MergeExteriorScene(sceneUser.Value);
                        }
                    }
                }
            }
        }

        public bool HasUserScenesData()
        {
            return _dictUserExteriorScenesByType.Values.Any(e => e.Values.Count > 0);
        }

        /// <summary>
        /// Copies each type's main-tree file, never the UserData one, to exterior_scenes_bkp.xml
        /// beside it, overwriting any older backup. An IOException on one type is collected and the
        /// remaining types are still tried. Returns true only when no copy failed.
        /// </summary>
        private bool BackupExteriorSceneFile()
        {
            var returnMessage = string.Empty;

            foreach (var keyValue in _dictExteriorScenesByType)
            {
                var xmlPath = "Scenes/" + Enum.GetName(typeof(EnumSceneType), keyValue.Key) + "/" + EXTERIOR_SCENE_FILE_NAME;
                var path = GlobalHelper.GetModuleDataFilePath(xmlPath);
                if (File.Exists(path))
                {
                    var backupPath = "Scenes/" + Enum.GetName(typeof(EnumSceneType), keyValue.Key) + "/exterior_scenes_bkp.xml";
                    try
                    {
                        File.Copy(path, GlobalHelper.GetModuleDataFilePath(backupPath), true);
                    }
                    catch (IOException e)
                    {
                        returnMessage += e.Message + "\n";
                    }
                }
            }

            TextHelper.DisplayMessage(string.IsNullOrEmpty(returnMessage) ? "Backup file saved!" : returnMessage, false);
            return returnMessage == string.Empty;
        }

        /// <summary>
        /// Writes one file per type in the chosen tree, creating its folder first; File.Create
        /// replaces any existing file. XmlSerializer raises InvalidOperationException when
        /// serialization fails; in that case a dialog is shown and an empty string returned, which
        /// callers treat as failure, and types already written keep their new content. Other
        /// exception types are not caught here.
        /// </summary>
        public string SaveAllExteriorSceneToXml(bool isUserData)
        {
            foreach (var keyValue in _dictExteriorScenesByType)
            {
                try
                {
                    var sceneType = keyValue.Key;
                    Directory.CreateDirectory(GlobalHelper.GetModuleDataFilePath(GetScenesFolderPath(sceneType, isUserData)));
                    using var fileStream = File.Create(GlobalHelper.GetModuleDataFilePath(GetScenesFilePath(sceneType, isUserData)));
                    var xmlSerializer = new XmlSerializer(typeof(ExteriorSceneListXml));
                    xmlSerializer.Serialize(fileStream, GetExteriorSceneListXmlByType(sceneType, isUserData));
                    // The stream is closed here on success; when serialization throws, the using
                    // declaration closes it before the catch runs.
                    fileStream.Close();
                }
                catch (InvalidOperationException ex)
                {
                    InformationManager.ShowInquiry(new InquiryData("Error on ExteriorSceneToXml", ex.Message, true, false, GameTexts.FindText("w_confirm", null).ToString(), GameTexts.FindText("str_cancel", null).ToString(), null, null, ""), false, false);
                    return string.Empty;
                }
            }
            var saveLocation = isUserData ? "in UserData folder" : "in main folder";
            return "Exterior scenes saved " + saveLocation + "!";
        }

        /// <summary>
        /// Never returns null: an unknown name yields a new empty LocationScene. A null name makes
        /// the dictionary lookup throw ArgumentNullException.
        /// </summary>
        public LocationScene GetLocationScene(string sceneName)
        {
            _ = _dictLocationScenes.TryGetValue(sceneName, out var scene);
            return scene ?? new LocationScene();
        }

        public List<string> GetAllLocationSceneName()
        {
            List<string> list = new List<string>();
            foreach (var locationScene in _dictLocationScenes)
            {
                list.Add(locationScene.Value.SceneName);
            }
            return list;
        }

        /// <summary>
        /// Works as get-or-create: a missing type or name is added with a new ExteriorScene named
        /// sceneName, so the result is never null and the name then passes IsValidSceneName.
        /// </summary>
        public ExteriorScene GetExteriorSceneByType(EnumSceneType sceneType, string sceneName)
        {
            if (!_dictExteriorScenesByType.ContainsKey(sceneType))
            {
                _dictExteriorScenesByType.Add(sceneType, new Dictionary<string, ExteriorScene>());
            }

            Dictionary<string, ExteriorScene> dictExteriorScenes = _dictExteriorScenesByType[sceneType];
            if (!dictExteriorScenes.ContainsKey(sceneName))
            {
                dictExteriorScenes.Add(sceneName, new ExteriorScene(sceneName));
            }
            return dictExteriorScenes[sceneName];
        }

        public ExteriorScene GetExteriorSceneBySettlement(Settlement settlement)
        {
            var sceneName = GlobalHelper.GetLocationCenterSceneName(settlement);
            if (!string.IsNullOrEmpty(sceneName))
            {
                // Village is tested before castle, and a settlement that is neither is treated as
                // a Town.
                var sceneType = settlement.IsVillage ? EnumSceneType.Village : settlement.IsCastle ? EnumSceneType.Castle : EnumSceneType.Town;
                return GetExteriorSceneByType(sceneType, sceneName);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clears IsUpdate on every scene while noting whether any was set. If one was, all types
        /// are rewritten: to the UserData tree only when the setting asks for it and user scenes
        /// exist, otherwise to the main tree.
        /// </summary>
        public void CheckInvalidScenes()
        {
            bool userDataError = false;
            foreach (var dict in _dictExteriorScenesByType.Values)
            {
                foreach (var scene in dict.Values)
                {
                    if (scene.IsUpdate)
                    {
                        userDataError = true;
                    }
                    scene.IsUpdate = false;
                }
            }

            if (userDataError)
            {
                TextHelper.DisplayMessage("/!\\ Invalid data scenes", false);
                var isUserData = Settings.SaveScenesInUserFolder && HasUserScenesData();
                TextHelper.DisplayMessage(SaveAllExteriorSceneToXml(isUserData), isUser: true);
            }
        }

        public bool IsValidSceneName(string sceneName)
        {
            // True when the name is an exterior scene of any type or a location scene.
            return _dictExteriorScenesByType.Values.FirstOrDefault(s => s.ContainsKey(sceneName)) != null || _dictLocationScenes.ContainsKey(sceneName);
        }

        /// <summary>
        /// The user map is not cleared, so HasUserScenesData keeps its earlier answer; Initialize
        /// must run again before lookups find loaded data.
        /// </summary>
        public void ClearScenes()
        {
            _dictExteriorScenesByType.Clear();
            _dictLocationScenes.Clear();
        }
    }
}
