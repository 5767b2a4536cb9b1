/*
 * Wraps an object that already belongs to the scene, so the owner can move or remove it and later
 * restore it. OnInit records the entity's starting frame as Origin. Initialize marks
 * already-hidden entities as removed, assigns a new UUID and copies any saved Origin back. Removed
 * entities snap back to their origin and turn faint and hidden. The name shows whether the object
 * is removed or moved, and only the player owner sees build buttons.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityScene : GameEntityMoveable
    {
        public bool IsRemoveFromScene;
        public Transform Origin = new Transform();

        public GameEntityScene() { }
        protected override void OnInit()
        {
            base.OnInit();
            // Origin is taken at init, before Initialize can replace it with a saved origin.
            Origin = new Transform(GameEntity.GetGlobalFrame());
        }

        public void Initialize(GameEntitySceneSaveable sceneSaveable)
        {
            // An entity already hidden in the scene counts as removed.
            IsRemoveFromScene = !GameEntity.IsVisibleIncludeParents();
            Prefab = GameEntity.Name;
            // A new UUID is made on each call and written into the saved record so the two match.
            SetUUID(GlobalHelper.GetNewGuid());

            if (sceneSaveable != null)
            {
                sceneSaveable.UUID = UUID;
                Origin = sceneSaveable.Origin;
            }
        }

        public bool HasMoveFromOrigin()
        {
            // This compares exact positions, so any offset counts as moved.
            return GameEntity.GlobalPosition != Origin.GetPosition();
        }

        public void SetToOrigin()
        {
            GameEntity.SetGlobalFrame(Origin.GetMatrixFrame());
        }

        public void SetVisibility(bool isVisible)
        {
            GameEntity.SetAlpha(isVisible ? 1f : 0.25f);
            GameEntity.SetVisibilityExcludeParents(isVisible);
        }

        public void SetRemoveFromScene(bool isRemoved)
        {
            IsRemoveFromScene = isRemoved;
            // Removing always resets the entity to its origin. Restoring resets it only if it was
            // moved.
            if (isRemoved || HasMoveFromOrigin())
            {
                SetToOrigin();
            }
            SetVisibility(!isRemoved);
        }

        public void ToggleContour()
        {
            if (IsRemoveFromScene)
            {
                // For removed entities, the contour state decides whether they are shown.
                GameEntity.SetVisibilityExcludeParents(IsContourEnable);
            }
        }

        public override string GetName()
        {
            string name = base.GetName();
            if (IsRemoveFromScene)
            {
                name = $"{name} ({GameTexts.FindText("w_remove").ToString().ToLower()})";
            }
            else if (GameEntity != null && GameEntity.GetGlobalFrame().origin != Origin.GetMatrixFrame().origin)
            {
                name = $"{name} ({GameTexts.FindText("w_move").ToString().ToLower()})";
            }
            return name;
        }

        public override BuildMenuVM.BuildMenuData GetBuildMenuData(BuildMenuVM.BuildMenuData buildMenuData)
        {
            // Non-owners get an empty button list, and the incoming title is kept.
            if (Property?.IsPlayerOwner == true)
            {
                return base.GetBuildMenuData(buildMenuData);
            }

            buildMenuData.MenuButtonVMs.Clear();
            return buildMenuData;
        }

        public override DynamicGameEntitySaveable GetDynamicGameEntitySaveable()
        {
            return new GameEntitySceneSaveable(this);
        }
    }
}
