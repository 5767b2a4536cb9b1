// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the game's module loader. It reads each module's
// SubModule.xml from its folder beside the binaries, as the launcher does, loads its GameText strings, hands its Items
// files to the world loader, creates the sub-module classes it names and raises their callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.ModuleManager;

namespace TaleWorlds.MountAndBlade;

public partial class Module
{
    public static Module CurrentModule { get; private set; }

    public List<MBSubModuleBase> SubModules { get; } = new List<MBSubModuleBase>();

    // Loads the modules, then calls OnSubModuleLoad on each sub-module in load order.
    public static Module Load(params string[] moduleIds)
    {
        Module module = new Module();
        // The game's own prefabs (World/Prefabs/ beside WorldLoader.DefaultPath) come before the modules' ones.
        GameEntity.PrefabFolders.Add(Path.Combine(Path.GetDirectoryName(TaleWorlds.CampaignSystem.WorldLoader.DefaultPath), "Prefabs") + "/");
        foreach (string moduleId in moduleIds)
        {
            string folder = ModuleHelper.GetModuleFullPath(moduleId);
            XElement root = XDocument.Load(folder + "SubModule.xml").Root;
            GameEntity.PrefabFolders.Add(folder + "Prefabs/");
            GauntletLayer.MovieFolders.Add(folder + "GUI/Prefabs/");
            foreach (XElement xmlName in root.Elements("Xmls").Elements("XmlNode").Elements("XmlName"))
            {
                string path = folder + "ModuleData/" + (string)xmlName.Attribute("path") + ".xml";
                if ((string)xmlName.Attribute("id") == "GameText")
                    GameTexts.LoadFile(path);
                else if ((string)xmlName.Attribute("id") == "Items")
                    TaleWorlds.CampaignSystem.WorldLoader.ModuleItemFiles.Add(path);
            }
            foreach (XElement subModule in root.Elements("SubModules").Elements("SubModule"))
            {
                string dllName = (string)subModule.Element("DLLName").Attribute("value");
                string typeName = (string)subModule.Element("SubModuleClassType").Attribute("value");
                string assemblyName = Path.GetFileNameWithoutExtension(dllName);
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                    ?? Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, dllName));
                module.SubModules.Add((MBSubModuleBase)Activator.CreateInstance(assembly.GetType(typeName, true)));
            }
        }
        CurrentModule = module;
        module.SubModules.ForEach(s => s.OnSubModuleLoad());
        return module;
    }

    public void SetInitialModuleScreenAsRoot() => SubModules.ForEach(s => s.OnBeforeInitialModuleScreenSetAsRoot());
}
