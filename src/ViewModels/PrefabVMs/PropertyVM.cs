/*
 * Backs one property entry in the build menu. Its name, icon and state color come from the
 * Property, and its entity groups are built from the lists handed to InitGameEntitySaveableVMs.
 * Clicks on any entity button in those groups arrive at OnSaveableCliked. That handler either
 * toggles the entity's contour focus or focuses the entity and passes the action to the mission's
 * build-menu handler. ExecuteChangeState is a debug control that steps the property through a
 * fixed list of states and refreshes the displayed fields.
 */
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.PrefabVMs
{
    public class PropertyVM : ViewModel
    {
        BuildMisssion _buildMisssion;
        public Property _property;
        /// <summary>
        /// Position, in ExecuteChangeState's state list, of the last debug state applied; it starts
        /// at Rented's position.
        /// </summary>
        private int _propertyStateDebug = 0;
        private Color _stateColor;

        [DataSourceProperty]
        public string Name
        {
            get => _name; set
            {
                if (value != _name) { _name = value; OnPropertyChangedWithValue(value); }
            }
        }
        [DataSourceProperty]
        public string Sprite
        {
            get => _sprite; set
            {
                if (value != _sprite) { _sprite = value; OnPropertyChangedWithValue(value); }
            }
        }
        [DataSourceProperty]
        public Color StateColor
        {
            get => _stateColor; set
            {
                if (value != _stateColor) { _stateColor = value; OnPropertyChangedWithValue(value); }
            }
        }
        [DataSourceProperty]
        public MBBindingList<GameEntitySaveableGroupVM> GameEntitySaveableGroupVMs
        {
            get => _gameEntitySaveableGroupVMs; set
            {
                if (value != _gameEntitySaveableGroupVMs) { _gameEntitySaveableGroupVMs = value; OnPropertyChangedWithValue(value); }
            }
        }

        private string _name = string.Empty;
        private string _sprite = string.Empty;
        private MBBindingList<GameEntitySaveableGroupVM> _gameEntitySaveableGroupVMs = new MBBindingList<GameEntitySaveableGroupVM>();
        public PropertyVM(BuildMisssion buildMisssion,Property property)
        {
            _buildMisssion = buildMisssion;
            _property = property;
            Name = property.Name;
            Sprite = property.GetIconSpriteName(true);
            StateColor = property.GetColorByState(true);
        }

        /// <summary>
        /// Each tuple becomes one group, in list order; existing groups are cleared first, so a
        /// repeat call replaces them.
        /// </summary>
        public void InitGameEntitySaveableVMs(List<(string, List<GameEntityMoveable>)> gameEntityGroups)
        {
            GameEntitySaveableGroupVMs.Clear();
            foreach ((string groupName, List<GameEntityMoveable> dynamicGameEntities) in gameEntityGroups)
            {
                GameEntitySaveableGroupVM gameEntitySaveableGroup = new GameEntitySaveableGroupVM(_buildMisssion, groupName, dynamicGameEntities, OnSaveableCliked);
                GameEntitySaveableGroupVMs.Add(gameEntitySaveableGroup);
            }
        }
        void ExecuteChangeState()
        {
            // Does nothing unless mission debug display is enabled.
            if (Settings.DisplayMissionDebug)
            {
                List<Property.EnumState> states = new List<Property.EnumState>() { Property.EnumState.Rented, Property.EnumState.WaitingForOwner,Property.EnumState.Damaged, Property.EnumState.Repair,
                Property.EnumState.Raided, Property.EnumState.Upgrade, Property.EnumState.Unavailable};

                // Wraps around the list: from 0 the next call moves to 1, WaitingForOwner, and
                // from 6, Unavailable, it returns to 0, Rented.
                int nextIndex = _propertyStateDebug == states.Count - 1 ? 0 : _propertyStateDebug + 1;
                // Earlier debug states are stripped and the cooldown zeroed so the new state is
                // not stacked on the ones removed here.
                _property.RemoveState(Property.EnumState.Rented);
                _property.RemoveState(Property.EnumState.WaitingForOwner);
                _property.RemoveState(Property.EnumState.Damaged);
                _property.RemoveState(Property.EnumState.Raided);
                _property.RemoveState(Property.EnumState.Upgrade);
                _property.RemoveState(Property.EnumState.Repair);
                _property.Cooldown = 0;

                _propertyStateDebug = nextIndex;
                Property.EnumState state = states[nextIndex];
                // Damaged, Repair and Raided go through the property handler, Upgrade applies only
                // when the property is a PropertyLocation, and every other state is added
                // directly.
                if (state == Property.EnumState.Damaged)
                    _property.PropertyHandler.ApplyState(PropertyHandler.EnumApplyState.Damage);
                else if (state == Property.EnumState.Repair)
                    _property.PropertyHandler.ApplyState(PropertyHandler.EnumApplyState.Repair);
                else if (state == Property.EnumState.Raided)
                    _property.PropertyHandler.ApplyState(PropertyHandler.EnumApplyState.Raid);
                else if (state == Property.EnumState.Upgrade)
                    (_property as PropertyLocation)?.Upgrade();
                else _property.AddState(state);

                TextHelper.DisplayMessage($"{states[nextIndex]}", false);
                // Icon, color and name are all reread from the property after the change.
                Sprite = _property.GetIconSpriteName(true);
                StateColor = _property.GetColorByState(true);
                Name = _property.Name;
            }
        }

        void OnSaveableCliked(DynamicGameEntity dynamicGameEntity, BuildMenuButtonVM.BuildMenuButtonActionData buttonActionData)
        {
            // A Focus click flips the entity's contour, then reports the focus to the mission,
            // passing the new contour flag and its opposite as the last two arguments.
            if (buttonActionData.BuildAction == BuildMisssion.BuildAction.Focus)
            {
                dynamicGameEntity.SetContourFocus(!dynamicGameEntity.IsContourEnable);
                _buildMisssion.SetCurrentFocus(dynamicGameEntity, true, !dynamicGameEntity.IsContourEnable, dynamicGameEntity.IsContourEnable);
            }
            else
            {
                // Any other action focuses the entity with both flags false and forwards the
                // action; the second argument to OnBtnBuildMenuClicked is false only for Remove.
                _buildMisssion.SetCurrentFocus(dynamicGameEntity, true, false, false);
                _buildMisssion.OnBtnBuildMenuClicked(buttonActionData, buttonActionData.BuildAction != BuildMisssion.BuildAction.Remove);
            }
        }
    }
}
