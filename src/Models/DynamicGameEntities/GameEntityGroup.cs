/*
 * Shows one child of a group entity at a time, chosen by IndexGroup, and keeps the current child
 * and its mission targets in step. A child named helper never counts toward the index or toward
 * the wrap-around in next and previous. The index comes from the serialized field on init or from
 * the saved GameEntityGroupSaveable when rebuilt. It is copied to duplicates and written back when
 * saving.
 */
using System.Collections.Generic;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.Engine;
using TaleWorlds.SaveSystem;
using TaleWorlds.ObjectSystem;

namespace LifeInCalradia_Housing.Models.DynamicGameEntities
{
    public class GameEntityGroup : GameEntityMoveable
    {
        /// -1 : Hide all
        public int IndexGroup;
        /// <summary>
        /// Set in OnInit when a child named helper exists; it lowers the last index by one.
        /// </summary>
        private bool _hasHelper;
        /// <summary>
        /// The visible child, or null when no child matches the index.
        /// </summary>
        public GameEntity CurrentGameEntity;

        public override void InitializeFromBuildPrefabItem(SelectItem buildPrefabItem, DynamicGameEntitySaveable entitySaveable = null, bool addNewUUID = false)
        {
            base.InitializeFromBuildPrefabItem(buildPrefabItem, entitySaveable, addNewUUID);
            if (entitySaveable is GameEntityGroupSaveable entityGroup)
            {
                SetVisibilityIndex(entityGroup.IndexGroup);
            }
        }

        protected override void OnInit()
        {
            base.OnInit();
            // With -1, children keep their serialized visibility and helper detection is skipped.
            if (IndexGroup == -1) return;
            _hasHelper = GlobalHelper.GetSubChildByName("helper", GameEntity.GetChildren()) != null;
            SetVisibilityIndex(IndexGroup);
        }

        public void SetVisibilityIndex(int index)
        {
            // Mission targets and the current entity are rebuilt from the newly visible child only.
            MissionTargets.Clear();
            CurrentGameEntity = null;
            IndexGroup = index;
            if (GameEntity == null) return;
            var currentIndex = 0;
            // Helpers are skipped without advancing the count, so for children A, helper and B,
            // index 1 shows B.
            foreach (var child in GameEntity.GetChildren())
            {
                if (child.Name == "helper") continue;
                var visibily = currentIndex == IndexGroup;
                child.SetVisibilityExcludeParents(visibily);
                if (visibily)
                {
                    CurrentGameEntity = child;
                    if (HasTargets)
                    {
                        GetAllMissionTargetChildren(child.GetChildren(), MissionTargets);
                    }
                }

                currentIndex++;
            }
        }

        public override GameEntity GetCurrentGameEntity()
        {
            return CurrentGameEntity;
        }

        public override List<MissionTarget> GetAllMissionTarget()
        {
            MissionTargets.Clear();
            GameEntity gameEntity = GetCurrentGameEntity();
            if (gameEntity != null && HasTargets)
            {
                GetAllMissionTargetChildren(gameEntity.GetChildren(), MissionTargets);
            }

            return MissionTargets;
        }

        private int GetLastChildIndex()
        {
            // Four children including a helper give 4 - 2 = 2, the last selectable index.
            return GameEntity.ChildCount - (_hasHelper ? 2 : 1);
        }

        /// <summary>
        /// The index wraps: with a last index of 2, previous from 0 is 2 and next from 2 is 0.
        /// </summary>
        public int GetPreviousIndex()
        {
            return IndexGroup == 0 ? GetLastChildIndex() : IndexGroup - 1;
        }

        public int GetNextIndex()
        {
            return IndexGroup == GetLastChildIndex() ? 0 : IndexGroup + 1;
        }

        public override void Duplicate<T>(T entity)
        {
            base.Duplicate(entity);
            if (entity is GameEntityGroup entityGroup)
            {
                // The duplicate shows the same child as this group.
                entityGroup.SetVisibilityIndex(IndexGroup);
            }
        }

        public override DynamicGameEntitySaveable GetDynamicGameEntitySaveable()
        {
            return new GameEntityGroupSaveable(this);
        }
    }

    public class GameEntityGroupSaveable : DynamicGameEntitySaveable
    {
        [SaveableField(1)]
        public int IndexGroup;

        public GameEntityGroupSaveable(GameEntityGroup entityGroup) : base(entityGroup)
        {
            IndexGroup = entityGroup.IndexGroup;
        }
    }
}
