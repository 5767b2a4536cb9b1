// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: module folders beside the running binaries.
using System;
using System.IO;

namespace TaleWorlds.ModuleManager;

public partial class ModuleHelper
{
    public static string GetModuleFullPath(string moduleId) => Path.Combine(AppContext.BaseDirectory, "Modules", moduleId) + "/";
}
