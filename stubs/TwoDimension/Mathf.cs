// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: Mathf helpers the module calls.
using System;

namespace TaleWorlds.TwoDimension;

public partial class Mathf
{
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
}
