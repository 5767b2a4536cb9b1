// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: characters, character codes, agent/mission/starter interfaces, battle sides.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core;

public partial class BasicCharacterObject : MBObjectBase
{
}

public partial class CharacterCode
{
    private CharacterCode(string code)
    {
        Code = code;
    }

    public string Code { get; }

    public static CharacterCode CreateFrom(BasicCharacterObject character) => new CharacterCode(character?.StringId ?? string.Empty);
}

public partial interface IAgent
{
    BasicCharacterObject Character { get; }
}
