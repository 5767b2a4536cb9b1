/*
 * Saves a scene object's removed flag and origin; it is never instantiated, so Instantiate only
 * attaches the property and returns null.
 */
using TaleWorlds.Engine;
using TaleWorlds.SaveSystem;
using LifeInCalradia_Housing.Models.Properties;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntitySceneSaveable : DynamicGameEntitySaveable
    {
        [SaveableField(2)]
        public bool RemoveFromScene;

        [SaveableField(1)]
        public Transform Origin = new Transform();

        public override bool CanBeInstantiate { get; } = false;

        public GameEntitySceneSaveable(GameEntityScene entityScene) : base(entityScene)
        {
            RemoveFromScene = entityScene.IsRemoveFromScene;
            Origin = entityScene.Origin;
        }

        public override GameEntity Instantiate(Scene scene, Property property)
        {
            Property = property;
            return null;
        }
    }
}
