/*
 * Abstract base for menu buttons with a text label and an optional sprite icon; subclasses supply
 * the click behavior through ExecuteClickProcess. Passing a non-empty sprite to the constructor
 * turns the button into a sprite button whose tooltip shows the current label text.
 */
using TaleWorlds.Core.ViewModelCollection.Information;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
    public abstract class MenuButtonVM : ViewModel
    {
        [DataSourceProperty]
        public string LabelText
        {
            get => this._labelText;
            set
            {
                if (value != this._labelText)
                {
                    this._labelText = value;
                    this.OnPropertyChangedWithValue<string>(value, "LabelText");
                }
            }
        }

        [DataSourceProperty]
        public string? Sprite 
        {
            get => this._sprite;
            set
            {
                if (value != this._sprite)
                {
                    this._sprite = value;
                    this.OnPropertyChangedWithValue<string>(value, "Sprite");
                }
            }
        }

        [DataSourceProperty]
        public bool IsBtnEnabled { get; set; }

        [DataSourceProperty]
        public BasicTooltipViewModel? ButtonHint
        {
            get => this._buttonHint;
            set
            {
                if (value != this._buttonHint)
                {
                    this._buttonHint = value;
                    this.OnPropertyChangedWithValue<BasicTooltipViewModel?>(value, "ButtonHint");
                }
            }
        }

        public bool IsDebug;

        public bool IsSpirteBtn;

        private string _labelText = string.Empty;

        private string? _sprite = string.Empty;

        private BasicTooltipViewModel? _buttonHint;

        public MenuButtonVM(string labelText, string sprite)
        {
            this.LabelText = labelText;
            // A null or empty sprite keeps a plain text button: IsSpirteBtn stays false and no
            // tooltip is created.
            if (!string.IsNullOrEmpty(sprite))
                SetSprite(sprite);
        }

        public void SetSprite(string spritePath)
        {
            this.IsSpirteBtn = true;
            // An empty path falls back to the default submenu icon; from the constructor this
            // branch never runs, because empty sprites are skipped there.
            this.Sprite = string.IsNullOrEmpty(spritePath) ?
                "SPGeneral\\GameMenu\\submenu_icon" :
                spritePath;
            // The tooltip reads LabelText lazily, so later label changes appear in it.
            this.ButtonHint = new BasicTooltipViewModel(() => this.LabelText);
        }

        public override void RefreshValues()
        {
            // Ends any hint the tooltip is showing; ButtonHint is null for buttons without a
            // sprite, hence the null check.
            this.ButtonHint?.ExecuteEndHint();
        }

        public abstract void ExecuteClickProcess();
    }
}
