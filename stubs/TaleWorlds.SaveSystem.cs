// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

using System;

namespace TaleWorlds.SaveSystem
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SaveableFieldAttribute : Attribute
    {
        public int LocalSaveId { get; }

        public SaveableFieldAttribute(int localSaveId) { LocalSaveId = localSaveId; }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class SaveablePropertyAttribute : Attribute
    {
        public int LocalSaveId { get; }

        public SaveablePropertyAttribute(int localSaveId) { LocalSaveId = localSaveId; }
    }
    public abstract partial class SaveableTypeDefiner
    {
    }
}

