/*
 * Presents a property's movable entities as named groups, each entity with its own row of action
 * buttons. The group constructor creates one GameEntitySaveableVM per entity. It hands each one
 * the buttons the entity builds for itself against the mission's build-menu handler. Each row then
 * rebuilds those buttons so that clicks reach ExecuteClickProcess. That method forwards the entity
 * and the button's action data to the callback supplied by the group's creator, then refreshes the
 * row's focus icon and entity name.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Missions;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.PrefabVMs
{
    public class GameEntitySaveableGroupVM : ViewModel
    {
        [DataSourceProperty]
        public string GroupName
        {
            get => _groupName; set
            {
                if (value != _groupName) { _groupName = value; OnPropertyChangedWithValue(value); }
            }
        }
        [DataSourceProperty]
        public MBBindingList<GameEntitySaveableVM> GameEntitySaveableVMs
        {
            get => _gameEntitySaveableVMs; set
            {
                if (value != _gameEntitySaveableVMs) { _gameEntitySaveableVMs = value; OnPropertyChangedWithValue(value); }
            }
        }

        private string _groupName = string.Empty;
        private MBBindingList<GameEntitySaveableVM> _gameEntitySaveableVMs = new MBBindingList<GameEntitySaveableVM>();

        /// <summary>
        /// Entities are added in list order; an empty list yields a group with only its name and no
        /// rows.
        /// </summary>
        public GameEntitySaveableGroupVM(BuildMisssion buildMisssion, string groupName, List<GameEntityMoveable> dynamicGameEntities ,Action<DynamicGameEntity, BuildMenuButtonVM.BuildMenuButtonActionData> onSaveableCliked)
        {
            GroupName = groupName;
            foreach (GameEntityMoveable dynamicGameEntity in dynamicGameEntities)
            {
                GameEntitySaveableVM gameEntitySaveableVM = new GameEntitySaveableVM(dynamicGameEntity, onSaveableCliked);

                // The buttons come back wired to the mission's OnBtnBuildMenuClicked, but
                // InitSpritButtonList copies them onto new buttons routed through
                // ExecuteClickProcess, so clicks reach this row rather than the mission directly.
                gameEntitySaveableVM.InitSpritButtonList(dynamicGameEntity.GetBuildMenuButtonList(buildMisssion.OnBtnBuildMenuClicked));
                GameEntitySaveableVMs.Add(gameEntitySaveableVM);
            }
        }
    }
    public class GameEntitySaveableVM : ViewModel
    {
        [DataSourceProperty]
        public string EntityName
        {
            get => _entityName; set
            {
                if (value != _entityName) { _entityName = value; OnPropertyChangedWithValue(value); }
            }
        }
        [DataSourceProperty]
        public MBBindingList<BuildMenuButtonVM> ButtonSpriteList
        {
            get => _buttonSpriteList; set
            {
                if (value != _buttonSpriteList) { _buttonSpriteList = value; OnPropertyChangedWithValue(value); }
            }
        }

        DynamicGameEntity _dynamicGameEntity;
        private string _entityName = string.Empty;
        private MBBindingList<BuildMenuButtonVM> _buttonSpriteList = new MBBindingList<BuildMenuButtonVM>();

        Action<DynamicGameEntity, BuildMenuButtonVM.BuildMenuButtonActionData> _onSaveableClicked;

        public GameEntitySaveableVM(DynamicGameEntity dynamicGameEntity, Action<DynamicGameEntity, BuildMenuButtonVM.BuildMenuButtonActionData> onSaveableClicked)
        {
            _dynamicGameEntity = dynamicGameEntity;
            _onSaveableClicked = onSaveableClicked;
            EntityName = dynamicGameEntity.GetName();
        }
        /// <summary>
        /// Any earlier buttons are cleared first, so calling this again replaces the row instead of
        /// appending to it.
        /// </summary>
        public void InitSpritButtonList(List<BuildMenuButtonVM> menuButtonVMs)
        {
            ButtonSpriteList.Clear();
            foreach (BuildMenuButtonVM menuButtonVM in menuButtonVMs)
            {
                BuildMenuButtonVM buildMenuButtonVM = new BuildMenuButtonVM(menuButtonVM, ExecuteClickProcess);
                buildMenuButtonVM.SetSprite(buildMenuButtonVM.Sprite);
                ButtonSpriteList.Add(buildMenuButtonVM);
            }
        }

        /// <summary>
        /// The callback runs before the focus icon is refreshed, so UpdateBtnFocusSprite reads the
        /// contour state as the callback left it; the name is reread afterwards so the row shows
        /// whatever name the entity has once the action is done.
        /// </summary>
        void ExecuteClickProcess(BuildMenuButtonVM.BuildMenuButtonActionData buttonActionData, bool closeLayer = true)
        {
            _onSaveableClicked(_dynamicGameEntity, buttonActionData);
            if (buttonActionData.BuildAction == BuildMisssion.BuildAction.Focus)
            {
                UpdateBtnFocusSprite();
            }
            EntityName = _dynamicGameEntity.GetName();
        }

        /// <summary>
        /// Only the first Focus button in the row is updated; a row with no Focus button is left
        /// unchanged.
        /// </summary>
        void UpdateBtnFocusSprite()
        {
            BuildMenuButtonVM buildMenuButtonVM = _buttonSpriteList.FirstOrDefault(b => b.ButtonActionData.BuildAction == BuildMisssion.BuildAction.Focus);
            if (buildMenuButtonVM != null)
            { buildMenuButtonVM.Sprite = GlobalHelper.GetVisibilityIcon(_dynamicGameEntity.IsContourEnable); }
        }
    }
}
