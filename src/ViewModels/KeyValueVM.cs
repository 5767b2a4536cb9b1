/*
 * Holds a label and value row for display, with a color, a visibility flag and an optional coin
 * sprite. Only Value raises a change notification when reassigned; the other properties notify
 * nothing if changed after construction.
 */
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
    public class KeyValueVM : ViewModel
    {
        [DataSourceProperty]
        public string Label { get; set; } = string.Empty;

        [DataSourceProperty]
        public string Value
        {
            get => this._value;
            set
            {
                if (value != this._value)
                {
                    this._value = value;
                    this.OnPropertyChangedWithValue(value, "Value");
                }
            }
        }

        [DataSourceProperty]
        public Color Color { get; set; } = Color.White;

        [DataSourceProperty]
        public bool IsVisible { get; set; }

        [DataSourceProperty]
        public bool HasCoinSprite { get; set; }

        [DataSourceProperty]
        public float SpriteMarginRight { get; set; }
        public bool IsComparisonEnabled;

        private string _value = string.Empty;

        /// <summary>
        /// Shorthand for a visible white row without a coin sprite.
        /// </summary>
        public KeyValueVM(string label, string value) : this(label, value, Color.White) { }

        public KeyValueVM(string label, string value, Color color, bool isVisible = true, bool hasCoinSprite = false)
        {
            this.Label = label;
            this.Value = value;
            this.Color = color;
            this.IsVisible = isVisible;
            this.HasCoinSprite = hasCoinSprite;
            // The right margin is 25 when the coin sprite is shown and 0 otherwise. It is fixed
            // here, so later changes to HasCoinSprite do not update it.
            this.SpriteMarginRight = this.HasCoinSprite ? 25 : 0;
        }
    }
}
