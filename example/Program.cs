// Plays the game's part for the module: loads it as the launcher does. The campaign start follows in Program's later steps.
using TaleWorlds.MountAndBlade;

Module module = Module.Load("LifeInCalradia_Housing");
module.SetInitialModuleScreenAsRoot();
System.Console.WriteLine($"Loaded {module.SubModules.Count} sub-module(s).");
