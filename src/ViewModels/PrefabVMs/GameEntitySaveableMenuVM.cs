/*
 * Backs a list menu of property rows for the UI. The caller supplies both the rows and a click
 * callback. The rows are exposed through a bindable list, and cancelling reports a no-op action
 * back through that same callback.
 */
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;
using static LifeInCalradia_Housing.ViewModels.BuildMenuVMs.BuildMenuButtonVM;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using LifeInCalradia_Housing.Handlers;
using static LifeInCalradia_Housing.Handlers.TransformMenu;
using LifeInCalradia_Housing.Missions;

namespace LifeInCalradia_Housing.ViewModels.PrefabVMs
{
  public class GameEntitySaveableMenuVM : ViewModel
  {
    #region properties
    [DataSourceProperty]
    public string MainTitle { get; set; } = new TextObject("{=MIzfb0i9}Objects List").ToString();
    [DataSourceProperty]
    public string CloseLabel { get; set; } = GameTexts.FindText("w_close").ToString();

    private MBBindingList<PropertyVM> _propertyVMs = new MBBindingList<PropertyVM>();
    [DataSourceProperty]
    public MBBindingList<PropertyVM> PropertyVMs
    {
      get => _propertyVMs;
      set
      {
        if (value != _propertyVMs)
        {
          _propertyVMs = value;
          OnPropertyChangedWithValue(value, nameof(PropertyVMs));
        }
      }
    }
    #endregion
    /// <summary>
    /// Callback supplied by the owner of this menu. It receives the chosen action and a flag.
    /// </summary>
    private Action<BuildMenuButtonActionData, bool> _onBtnClicked;

    public GameEntitySaveableMenuVM(MBBindingList<PropertyVM> propertyVMs, Action<BuildMenuButtonActionData, bool> onBtnClicked)
    {
      PropertyVMs = propertyVMs;
      _onBtnClicked = onBtnClicked;
    }

    public void ExecuteCancelProcess()
    {
      // Cancelling sends an action of kind None with two empty strings and the flag set to true.
      // What the flag means is decided by whoever supplied the callback.
      _onBtnClicked.Invoke(new BuildMenuButtonActionData(BuildMisssion.BuildAction.None, "", ""), true);
    }
  }
}
