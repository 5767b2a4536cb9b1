/*
 * Menu button that stores one EnumAction and, when clicked, passes that action to the callback
 * given at construction, so several buttons can share one handler.
 */
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.AnimalVMs
{
    public class ManageButtonVM : MenuButtonVM
    {
        public enum EnumAction
        {
            None,
            AddMale,
            AddFemale,
            ChangeName,
            Trainning,
            AddToInventory,
            AddEmployee,
            RemoveEmployee
        }

        private readonly EnumAction _action;
        private readonly System.Action<EnumAction> _onBtnClicked;

        public ManageButtonVM(string label, string sprite, EnumAction action, System.Action<EnumAction> onBtnClicked) : base(label, sprite)
        {
            _action = action;
            _onBtnClicked = onBtnClicked;
        }

        /// <summary>
        /// The click is handled here by forwarding to the callback, not by the base class.
        /// </summary>
        public override void ExecuteClickProcess()
        {
            // The callback is invoked without a null check, so every button needs a non-null
            // handler.
            _onBtnClicked.Invoke(_action);
        }
    }
}
