// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: MBObjectBase and an in-memory MBObjectManager registry.
using System.Collections.Generic;

namespace TaleWorlds.ObjectSystem;

public partial class MBObjectBase
{
    public MBObjectBase()
    {
    }

    public MBObjectBase(string stringId) => StringId = stringId;

    public string StringId { get; set; }
}

public partial class MBObjectManager
{
    public static MBObjectManager Instance { get; set; } = new MBObjectManager();

    // Host side: the registered objects; RegisterObject adds one, and a later object with the same id and type wins.
    public List<MBObjectBase> Objects { get; } = new List<MBObjectBase>();

    public T RegisterObject<T>(T obj) where T : MBObjectBase
    {
        Objects.Add(obj);
        return obj;
    }

    public T GetObject<T>(string objectName) where T : MBObjectBase
    {
        for (int i = Objects.Count - 1; i >= 0; i--)
        {
            if (Objects[i] is T match && match.StringId == objectName)
                return match;
        }
        return null;
    }
}
