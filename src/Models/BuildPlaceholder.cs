/*
 * Holds one game entity while the player picks it up, moves it and drops it. SetGameEntity takes
 * the entity, turns its physics off, shows its "helper" child and applies a group variant.
 * SetPosition then moves it each time it is called. ReleaseGameEntity drops it: it clears the
 * contour, turns physics back on and hides the helper. RestoreGlobalFrameAndRelease also puts the
 * entity back at the frame saved by StoreGlobalFrame, so StoreGlobalFrame has to be called while
 * the same entity is held. _indexGroup carries the last chosen group variant from one held entity
 * to the next.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.Models
{
    public class BuildPlaceholder
    {
        #region Methodes
        /// <summary>
        /// Has Game Entity
        /// </summary>
        /// <returns></returns>
        public bool HasGameEntity()
        {
            return CurrentGameEntity != null;
        }

        /// <summary>
        /// Is Moving
        /// </summary>
        /// <returns></returns>
        public bool IsMoving()
        {
            // Both the entity and the flag must be present; the flag on its own is not enough.
            return HasGameEntity() && _isMoving;
        }

        /// <summary>
        /// Can Change GameEntity Group
        /// </summary>
        /// <returns></returns>
        public bool CanChangeGameEntityGroup()
        {
            // ChangeGameEntityGroup does nothing unless this returns true, because it needs a
            // GameEntityGroup script on the held entity.
            return CurrentGameEntity != null && CurrentGameEntity.HasScriptOfType<GameEntityGroup>();
        }

        /// <summary>
        /// Get DynamicGameEntity
        /// </summary>
        /// <returns></returns>
        public DynamicGameEntity GetDynamicGameEntity()
        {
            DynamicGameEntity result = null;
            if (CurrentGameEntity != null)
            {
                // Returns null both when nothing is held and when the held entity carries no
                // DynamicGameEntity script.
                result = CurrentGameEntity.GetFirstScriptOfType<DynamicGameEntity>();
            }
            return result;
        }

        /// <summary>
        /// Set Game Entity
        /// </summary>
        /// <param name="gameEntity"></param>
        public void SetGameEntity(GameEntity gameEntity)
        {
            CurrentGameEntity = gameEntity;
            // This runs after the field is assigned, so the incoming entity is the one that gets
            // its physics turned off and its helper shown.
            ChangeCurrentGameEntityState(false);

            // Passing null clears the held entity and also clears the moving flag.
            this._isMoving = gameEntity != null;
            InitGameEntityGroupIndex();
        }

        /// <summary>
        /// Store Global Frame
        /// </summary>
        public void StoreGlobalFrame()
        {
            // With nothing held, the identity frame is stored instead.
            var globalFrame = CurrentGameEntity != null ? CurrentGameEntity.GetGlobalFrame()
                                                        : MatrixFrame.Identity;
            // Only rotation and origin are copied into a new frame that serves as the restore
            // point.
            backupFrame = new MatrixFrame(globalFrame.rotation, globalFrame.origin);
        }

        /// <summary>
        /// Restore global frame and release game entity
        /// </summary>
        public void RestoreGlobalFrameAndRelease()
        {
            // Restores backupFrame, which is whatever StoreGlobalFrame last saved, then releases
            // the entity with the default reset of the group index.
            CurrentGameEntity?.SetGlobalFrame(backupFrame);
            ReleaseGameEntity();
        }

        /// <summary>
        /// Init game entity group index
        /// </summary>
        private void InitGameEntityGroupIndex()
        {
            var gameEntityGroup = CurrentGameEntity?.GetFirstScriptOfType<GameEntityGroup>();
            if (gameEntityGroup != null)
            {
                // A nonzero index on the group wins; otherwise the last chosen index is reused.
                // Example: the group's IndexGroup is 0 and _indexGroup is 2, so variant 2 is
                // shown.
                int indexGroup = gameEntityGroup.IndexGroup != 0 ? gameEntityGroup.IndexGroup
                                                                 : this._indexGroup;
                gameEntityGroup.SetVisibilityIndex(indexGroup);
            }
            else
            {
                // An entity without a group clears the remembered index, so the next grouped
                // entity starts from its own index.
                this._indexGroup = 0;
            }
        }

        /// <summary>
        /// Change game entity group
        /// </summary>
        /// <param name="isNext"></param>
        public void ChangeGameEntityGroup(bool isNext)
        {
            var gameEntityGroup = CurrentGameEntity?.GetFirstScriptOfType<GameEntityGroup>();
            if (gameEntityGroup != null)
            {                
                // The chosen index is stored so the next entity picked up with IndexGroup 0 opens
                // on the same variant.
                this._indexGroup = isNext ? gameEntityGroup.GetNextIndex() : gameEntityGroup.GetPreviousIndex();

                gameEntityGroup.SetVisibilityIndex(this._indexGroup);
            }
        }

        /// <summary>
        /// Set Position
        /// </summary>
        /// <param name="matrixFrame"></param>
        public void SetPosition(MatrixFrame matrixFrame)
        {
            // Does nothing when no entity is held.
            CurrentGameEntity?.SetGlobalFrame(matrixFrame);
        }

        /// <summary>
        /// Change current GameEntity state
        /// </summary>
        /// <param name="isRelease"></param>
        private void ChangeCurrentGameEntityState(bool isRelease)
        {
            if (CurrentGameEntity != null)
            {              
                // Release clears the contour and turns physics back on; pick-up only turns physics
                // off.
                if (isRelease)
                {
                    CurrentGameEntity.SetContourColor(null, true);
                    CurrentGameEntity.SetPhysicsState(true, true);
                }
                else
                {                   
                    CurrentGameEntity.SetPhysicsState(false, true);
                }
                // Check if helper sub child
                var subChild = GlobalHelper.GetSubChildByName("helper", CurrentGameEntity.GetChildren());            
                // The helper child is shown while the entity is held and hidden once it is
                // released.
                subChild?.SetVisibilityExcludeParents(!isRelease); // Override helper visibility add copy to close fixture
            }
        }

        /// <summary>
        /// Release Game Entity
        /// </summary>
        /// <param name="keepIndexGroup"></param>
        public void ReleaseGameEntity(bool keepIndexGroup = false)
        {
            // This must run before the field is cleared; after that, CurrentGameEntity is null and
            // the entity's state would never be restored.
            ChangeCurrentGameEntityState(true);

            CurrentGameEntity = null;
            this._isMoving = false;
            // Passing true keeps the variant so the next SetGameEntity can reuse it through
            // InitGameEntityGroupIndex.
            if (!keepIndexGroup)
            {
                this._indexGroup = 0;
            }
        }
        #endregion

        #region Objects
        private bool _isMoving;
        public GameEntity CurrentGameEntity;

        private int _indexGroup;

        /// <summary>
        /// Set only by StoreGlobalFrame and read only by RestoreGlobalFrameAndRelease.
        /// </summary>
        private MatrixFrame backupFrame;
        #endregion
    }
}
