// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: SaveableTypeDefiner recording its definitions in memory.
using System;
using System.Collections.Generic;

namespace TaleWorlds.SaveSystem;

public abstract partial class SaveableTypeDefiner
{
    public List<(Type Type, int Id)> ClassDefinitions { get; } = new List<(Type Type, int Id)>();
    public List<Type> ContainerDefinitions { get; } = new List<Type>();

    // Host side: runs the definer's two define steps, as the game's save system does once at start.
    public void DefineTypes()
    {
        DefineClassTypes();
        DefineContainerDefinitions();
    }

    protected void AddClassDefinition(Type type, int saveId, object resolver = null) => ClassDefinitions.Add((type, SaveBaseId + saveId));

    protected void ConstructContainerDefinition(Type type) => ContainerDefinitions.Add(type);
}
