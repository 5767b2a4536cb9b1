/*
 * A training entity with no members of its own; all of its behavior is inherited from
 * GameEntityAnimalPrefab.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.UsablePrefabs;
using LifeInCalradia_Housing.Missions;
using SandBox.AI;
using TaleWorlds.DotNet;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using LifeInCalradia_Housing.Behaviors;
using static LifeInCalradia_Housing.ViewModels.BuildMenuVMs.BuildMenuButtonVM;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityTraining : GameEntityAnimalPrefab
    {
        public GameEntityTraining() { }
    }
}
