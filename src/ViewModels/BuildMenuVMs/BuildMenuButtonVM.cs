/*
 * Menu button that carries a build action payload and reports clicks through a callback supplied
 * by the caller. A click passes the stored BuildMenuButtonActionData and the flag true to that
 * callback. The copy constructor reuses another button's label, sprite and payload but attaches a
 * new callback.
 */
using static LifeInCalradia_Housing.Missions.BuildMisssion;
using LifeInCalradia_Housing.Models;
using System;
using static LifeInCalradia_Housing.ViewModels.BuildMenuVMs.BuildMenuButtonVM;

namespace LifeInCalradia_Housing.ViewModels.BuildMenuVMs
{
    public class BuildMenuButtonVM : MenuButtonVM
    {
        /// <summary>
        /// Starts with an empty sprite; the payload and callback are stored as given.
        /// </summary>
        public BuildMenuButtonVM(string labelText, BuildMenuButtonActionData menuButtonActionData, Action<BuildMenuButtonActionData, bool> onBtnClicked) : base(labelText, string.Empty)
        {
            ButtonActionData = menuButtonActionData;
            _onBtnClicked = onBtnClicked;
        }
        public BuildMenuButtonVM(BuildMenuButtonVM menuButtonVM, Action<BuildMenuButtonActionData, bool> onBtnClicked) : base(menuButtonVM.LabelText, menuButtonVM.Sprite)
        {
            ButtonActionData = menuButtonVM.ButtonActionData;
            _onBtnClicked = onBtnClicked;
        }

        public override void ExecuteClickProcess()
        {
            _onBtnClicked(ButtonActionData, true);
        }

        public readonly BuildMenuButtonActionData ButtonActionData;
        private readonly Action<BuildMenuButtonActionData, bool> _onBtnClicked;
        /// <summary>
        /// Being a struct, the payload is copied on assignment, so each button keeps its own action
        /// and names; ChildName and PropertyName default to empty.
        /// </summary>
        public struct BuildMenuButtonActionData
        {
            public BuildMenuButtonActionData(BuildAction buildAction, string childName = "", string propertyName = "")
            {
                BuildAction = buildAction;
                ChildName = childName;
                PropertyName = propertyName;
            }

            public BuildAction BuildAction;
            public string ChildName;
            public string PropertyName;
        }
    }
}
