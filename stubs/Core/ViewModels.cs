// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: tooltip and hint view models, selectors with their items.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.Core.ViewModelCollection.Information
{
    public partial class BasicTooltipViewModel : ViewModel
    {
        private readonly Func<string> _tooltipTextFunc;

        public BasicTooltipViewModel() { }

        public BasicTooltipViewModel(Func<string> tooltipTextFunc)
        {
            _tooltipTextFunc = tooltipTextFunc;
        }

        public string TooltipText => _tooltipTextFunc?.Invoke();

        public void ExecuteEndHint() => InformationManager.HideTooltip();
    }

    public partial class HintViewModel : ViewModel
    {
        public HintViewModel() { }

        public HintViewModel(TextObject hintText)
        {
            HintText = hintText;
        }

        public TextObject HintText { get; set; }
    }
}

namespace TaleWorlds.Core.ViewModelCollection.Selector
{
    public partial class SelectorItemVM : ViewModel
    {
        public SelectorItemVM(string s)
        {
            StringItem = s;
        }

        public string StringItem { get; set; }
        public bool IsSelected { get; set; }
    }

    public partial class SelectorVM<T> : ViewModel where T : SelectorItemVM
    {
        private readonly Action<SelectorVM<T>> _onChange;
        private int _selectedIndex = -1;

        public SelectorVM(int selectedIndex, Action<SelectorVM<T>> onChange)
            : this(Enumerable.Empty<string>(), selectedIndex, onChange)
        {
        }

        public SelectorVM(IEnumerable<string> list, int selectedIndex, Action<SelectorVM<T>> onChange)
        {
            _onChange = onChange;
            foreach (string s in list)
            {
                ItemList.Add((T)Activator.CreateInstance(typeof(T), s));
            }
            SelectedIndex = selectedIndex;
        }

        public MBBindingList<T> ItemList { get; } = new MBBindingList<T>();

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value == _selectedIndex)
                {
                    return;
                }
                _selectedIndex = value;
                for (int i = 0; i < ItemList.Count; i++)
                {
                    ItemList[i].IsSelected = i == value;
                }
                _onChange?.Invoke(this);
            }
        }

        public T SelectedItem => _selectedIndex >= 0 && _selectedIndex < ItemList.Count ? ItemList[_selectedIndex] : null;
    }
}
