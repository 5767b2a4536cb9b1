// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: SaveableTypeDefiner recording its definitions in memory.
using System;
using System.Collections.Generic;

namespace TaleWorlds.SaveSystem;

public abstract partial class SaveableTypeDefiner
{
    public List<(Type Type, int Id)> ClassDefinitions { get; } = new List<(Type Type, int Id)>();

    // Host side: runs the definer's two define steps, as the game's save system does once at start.
    public void DefineTypes()
    {
        DefineClassTypes();
        DefineContainerDefinitions();
    }

    protected void AddClassDefinition(Type type, int saveId, object resolver = null) => ClassDefinitions.Add((type, SaveBaseId + saveId));

    // Containers need no definition in the stand-in's saves.
    protected void ConstructContainerDefinition(Type type)
    {
    }
}
