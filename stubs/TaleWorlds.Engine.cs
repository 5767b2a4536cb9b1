// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

namespace TaleWorlds.Engine
{
    [System.Flags] public enum BodyFlags
    {
        BodyOwnerFlora = 0x1000000,
        CommonCollisionExcludeFlags = 0x400008,
    }
    [System.Flags] public enum EntityFlags
    {
        Dynamic = 0x8,
    }
    public partial class GameEntity
    {
    }
    public static partial class GameEntityPhysicsExtensions
    {
    }
    public partial class Material
    {
        public enum MBAlphaBlendMode
        {
            NoAlphaBlend = 0,
            Factor = 6,
        }
    }
    public partial class Mesh
    {
    }
    public partial class MetaMesh
    {
    }
    public partial class Scene
    {
    }
    public partial class ScriptComponentBehavior
    {
        /// <summary>
        /// Only two of the game's tick requirements exist in this stub.
        /// </summary>
        public enum TickRequirement
        {
            None,
            Tick,
        }
    }
    public partial class SoundEvent
    {
    }
    public partial struct WorldPosition
    {
    }
}

namespace TaleWorlds.Engine.GauntletUI
{
    public partial class GauntletLayer : TaleWorlds.ScreenSystem.ScreenLayer
    {
    }
}

