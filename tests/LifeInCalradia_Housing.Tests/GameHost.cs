using TaleWorlds.MountAndBlade;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LifeInCalradia_Housing.Tests
{
    /// <summary>
    /// The game's part shared by the tests: the module is loaded once per test run, as the game loads it once.
    /// </summary>
    public static class GameHost
    {
        private static Module _module;

        public static Module LoadModule()
        {
            if (_module == null)
            {
                _module = Module.Load("LifeInCalradia_Housing");
                _module.SetInitialModuleScreenAsRoot();
            }
            return _module;
        }
    }
}
