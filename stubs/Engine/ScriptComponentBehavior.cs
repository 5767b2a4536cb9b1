// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: a script's entity, scene and the tick requirement it records.
namespace TaleWorlds.Engine;

public partial class ScriptComponentBehavior
{
    private bool _tickRequirementSet;

    public GameEntity GameEntity { get; internal set; }
    public Scene Scene => GameEntity?.Scene;
    public TickRequirement ScriptTickRequirement { get; private set; }

    public void SetScriptComponentToTick(TickRequirement tickReq)
    {
        ScriptTickRequirement = tickReq;
        _tickRequirementSet = true;
    }

    internal void InitializeScript()
    {
        _tickRequirementSet = false;
        OnInit();
        if (!_tickRequirementSet)
            ScriptTickRequirement = GetTickRequirement();
    }
}
