/*
 * Wraps a confirmation dialog around a set of item comparisons. The constructor copies the given
 * comparisons into the bound list, then colours matching rows of the first two items so the higher
 * value shows light green and the other light red. Cancel and confirm report false and true to the
 * caller's callback.
 */
using System;
using System.Collections.Generic;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.ViewModels.InfoVMs
{
    public class ItemComprisonContainerVM : ConfirmationVM
    {
        [DataSourceProperty]
        public string MainTitle { get; set; } = new TextObject("{=7MLE9Sv6}Training").ToString();

        private MBBindingList<ItemComparisonVM> _itemComparisonVMs = new();
        [DataSourceProperty]
        public MBBindingList<ItemComparisonVM> ItemComparisonVMs
        {
            get => _itemComparisonVMs;
            set
            {
                if (value != _itemComparisonVMs)
                {
                    _itemComparisonVMs = value;
                    OnPropertyChangedWithValue(value, "ItemComparisonVMs");
                }
            }
        }

        private readonly Action<bool> _onComplete;
        public ItemComprisonContainerVM(List<ItemComparisonVM> itemComparisonVMs, Action<bool> onComplete)
            : base(false, "", "")
        {
            _onComplete = onComplete;
            // Copying must come first, because InitComparisonValue reads ItemComparisonVMs.
            InitItemComparison(itemComparisonVMs);
            InitComparisonValue();
        }

        private void InitItemComparison(List<ItemComparisonVM> itemComparisonVMs)
        {
            // Fills the existing binding list in place instead of assigning a new one, so the
            // ItemComparisonVMs setter and its notification are not used.
            ItemComparisonVMs.Clear();

            for (int i = 0; i < itemComparisonVMs.Count; i++)
            {
                ItemComparisonVMs.Add(itemComparisonVMs[i]);
            }
        }

        private void InitComparisonValue()
        {
            // Asume that both item's keyvaluevmlist length is same
            // if length and value is equal don't change the color (white)
            if (ItemComparisonVMs.Count > 1 && ItemComparisonVMs[0].InfoList.Count == ItemComparisonVMs[1].InfoList.Count)
            {
                for (int i = 0; i < ItemComparisonVMs[0].InfoList.Count; i++)
                {
                    var leftItemValue = ItemComparisonVMs[0].InfoList[i];
                    var rightItemValue = ItemComparisonVMs[1].InfoList[i];
                    // The string comparison is the fallback for values that are not both numbers,
                    // so "10" against "9" gives green for "9" unless both parse, in which case
                    // "10" wins, as does "10.5" against "9.25".
                    var compareValue = string.Compare(leftItemValue.Value, rightItemValue.Value);
                    if (double.TryParse(leftItemValue.Value, out var leftValue) && double.TryParse(rightItemValue.Value, out var rightValue))
                    {
                        compareValue = leftValue.CompareTo(rightValue);
                    }
                    
                    // Only the left row's IsComparisonEnabled flag is checked, and equal values
                    // leave both colours unchanged. For example, "12" against "8" parses to 12 and
                    // 8, compareValue is positive, so the left row turns light green and the right
                    // row light red.
                    if (compareValue != 0 && leftItemValue.IsComparisonEnabled)
                    {
                        if (compareValue < 0)
                        {
                            leftItemValue.Color = GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED);
                            rightItemValue.Color = GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GREEN);
                        }
                        else
                        {
                            leftItemValue.Color = GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_GREEN);
                            rightItemValue.Color = GlobalHelper.GetColorByEnum(GlobalHelper.EnumColor.LIGHT_RED);
                        }
                    }
                }
            }
        }

        public override void ExecuteCancel()
        {
            // Reports false to the callback, and ExecuteConfirm reports true; neither method
            // closes anything itself.
            _onComplete.Invoke(false);
        }

        public override void ExecuteConfirm()
        {
            _onComplete.Invoke(true);
        }
    }
}
