/*
 * Drives the transform popup for one game entity. It mirrors the settings held on
 * MenuHandler.TransformMenu (gizmo scale, step, axis, keyboard, advanced options and gizmo
 * position) into bindable properties and writes changes back there. Moves reported by the gizmo's
 * OnGameEntityChangePosition event are recorded as backup frames, which the undo button walks back
 * through. When advanced options are shown, Refresh builds position, rotation and optional size
 * rows from the entity's current frame, and edits in those rows go straight to the entity through
 * TransformData. ForceClose unsubscribes from the gizmo and must run when the popup goes away.
 */
using LifeInCalradia_Housing.Handlers;
using static LifeInCalradia_Housing.Handlers.TransformMenu;
using LifeInCalradia_Housing.Extensions;
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.MissionPrefabs;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Selector;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.ViewModels
{
  public class TransformMenuVM : ViewModel
  {
    [DataSourceProperty]
    public string MainTitle { get; set; } = new TextObject("{=aZfUxfXq}Transform").ToString();
    [DataSourceProperty]
    public string GizmoPosLabel { get; set; } = new TextObject("{=AMl53qIV}Gizmo Position").ToString();
    [DataSourceProperty]
    public string AxisLabel { get; set; } = new TextObject("{=DpeAEshW}Axis").ToString();
    [DataSourceProperty]
    public string AdvancedLabel { get; set; } = new TextObject("{=jkfKOqcj}Advanced options").ToString();
    [DataSourceProperty]
    public string UseKeyboardLabel { get; set; } = new TextObject("{=9aCF27yw}Keyboard").ToString();
    [DataSourceProperty]
    public string GizmoScaleLabel { get; set; } = new TextObject("{=T85enRya}Gizmo Scale").ToString();
    [DataSourceProperty]
    public string StepLabel { get; set; } = new TextObject("{=rKdOIuyZ}Step").ToString();
    [DataSourceProperty]
    public string CloseLabel { get; set; } = GameTexts.FindText("w_close").ToString();
    [DataSourceProperty]
    public string UndoLabel { get; set; } = new TextObject("{=JC3JrQwg}Undo").ToString();

    #region value properties

    /// <summary>
    /// Starting heights only; the constructor's call to ChangePopupHeigh overwrites both.
    /// </summary>
    private float _popupHeight = 200;
    private float _advanceHeight = 538;
    private float _gizmoScaleMin = GIZMO_SCALE_MIN;
    private float _gizmoScaleMax = GIZMO_SCALE_MAX;
    private float _gizmoScaleValue = 1;
    private string _gizmoScaleValueAsString = string.Empty;
    private int _discreteIncrementInterval = 1;
    private bool _updateContinuously = true;
    private float _step = 1;
    /// <summary>
    /// Empty placeholder selector; the constructor replaces it with one listing the
    /// EnumGizmoPosition names.
    /// </summary>
    private SelectorVM<SelectorItemVM> _selector = new SelectorVM<SelectorItemVM>(0, selector => { });
    /// <summary>
    /// Name of the gizmo position last picked in the selector, which OnSelectChange parses back
    /// into EnumGizmoPosition.
    /// </summary>
    public string Value = string.Empty;

    private MBBindingList<TransformItemVM> _transformItemVMs = new MBBindingList<TransformItemVM>();

    #endregion

    #region data source properties

    [DataSourceProperty]
    public float PopupHeight
    {
      get => _popupHeight;
      set
      {
        if (value != _popupHeight)
        {
          _popupHeight = value;
          OnPropertyChangedWithValue(value, nameof(PopupHeight));
        }
      }
    }

    [DataSourceProperty]
    public float AdvanceHeight
    {
      get => _advanceHeight;
      set
      {
        if (value != _advanceHeight)
        {
          _advanceHeight = value;
          OnPropertyChangedWithValue(value, nameof(AdvanceHeight));
        }
      }
    }

    /// <summary>
    /// This setter has no equality check, so every assignment, including the constructor's, updates
    /// the gizmo's axis plane alpha and raises the notification.
    /// </summary>
    [DataSourceProperty]
    public bool IsAxisVisible
    {
      get => MenuHandler.TransformMenu.IsAxisVisible;
      set
      {
        MenuHandler.TransformMenu.IsAxisVisible = value;
        _dummyGizmo?.UpdateAxisPlanAlpha();
        OnPropertyChangedWithValue(value, nameof(IsAxisVisible));
      }
    }

    /// <summary>
    /// A real change resizes the popup, and through ChangePopupHeigh it also rebuilds the transform
    /// rows.
    /// </summary>
    [DataSourceProperty]
    public bool IsAdvancedOptionsVisible
    {
      get => MenuHandler.TransformMenu.IsAdvancedOptionsVisible;
      set
      {
        if (value != MenuHandler.TransformMenu.IsAdvancedOptionsVisible)
        {
          MenuHandler.TransformMenu.IsAdvancedOptionsVisible = value;
          ChangePopupHeigh();
          OnPropertyChangedWithValue(value, nameof(IsAdvancedOptionsVisible));
        }
      }
    }

    /// <summary>
    /// This setter also has no equality check, so the gizmo is told about the keyboard mode on
    /// every assignment.
    /// </summary>
    [DataSourceProperty]
    public bool IsKeyboardControl
    {
      get => MenuHandler.TransformMenu.IsKeyboardControl;
      set
      {
        MenuHandler.TransformMenu.IsKeyboardControl = value;
        _dummyGizmo?.OnUseKeyboardChange();
        OnPropertyChangedWithValue(value, nameof(IsKeyboardControl));
      }
    }

    [DataSourceProperty]
    public float GizmoScaleMin
    {
      get => _gizmoScaleMin;
      set
      {
        if (value != _gizmoScaleMin)
        {
          _gizmoScaleMin = value;
          OnPropertyChangedWithValue(value, nameof(GizmoScaleMin));
        }
      }
    }

    [DataSourceProperty]
    public float GizmoScaleMax
    {
      get => _gizmoScaleMax;
      set
      {
        if (value != _gizmoScaleMax)
        {
          _gizmoScaleMax = value;
          OnPropertyChangedWithValue(value, nameof(GizmoScaleMax));
        }
      }
    }

    /// <summary>
    /// The value is stored rounded to three decimals, so 1.23456 becomes 1.235. That rounded value
    /// goes to the shared settings, the text label and the gizmo, while the notification carries
    /// the input as given.
    /// </summary>
    [DataSourceProperty]
    public float GizmoScaleValue
    {
      get => _gizmoScaleValue;
      set
      {
        if (value != _gizmoScaleValue)
        {
          _gizmoScaleValue = (float)Math.Round(value, 3);
          MenuHandler.TransformMenu.GizmoScale = _gizmoScaleValue;
          GizmoScaleValueAsString = _gizmoScaleValue.ToString();
          OnGizmoScaleChange();
          OnPropertyChangedWithValue(value, nameof(GizmoScaleValue));
        }
      }
    }

    [DataSourceProperty]
    public string GizmoScaleValueAsString
    {
      get => _gizmoScaleValueAsString;
      set
      {
        if (value != _gizmoScaleValueAsString)
        {
          _gizmoScaleValueAsString = value;
          OnPropertyChangedWithValue(value, nameof(GizmoScaleValueAsString));
        }
      }
    }

    [DataSourceProperty]
    public bool IsDiscrete
    {
      get => _isDiscrete;
      set
      {
        if (value != _isDiscrete)
        {
          _isDiscrete = value;
          OnPropertyChangedWithValue(value, nameof(IsDiscrete));
        }
      }
    }

    [DataSourceProperty]
    public int DiscreteIncrementInterval
    {
      get => _discreteIncrementInterval;
      set
      {
        if (value != _discreteIncrementInterval)
        {
          _discreteIncrementInterval = value;
          OnPropertyChangedWithValue(value, nameof(DiscreteIncrementInterval));
        }
      }
    }

    [DataSourceProperty]
    public bool UpdateContinuously
    {
      get => _updateContinuously;
      set
      {
        if (value != _updateContinuously)
        {
          _updateContinuously = value;
          OnPropertyChangedWithValue(value, nameof(UpdateContinuously));
        }
      }
    }

    /// <summary>
    /// The step is exposed as text. A parsed value is written into the three TransformData objects
    /// and into the shared settings.
    /// </summary>
    [DataSourceProperty]
    public string StepValue
    {
      get => $"{_step}";
      set
      {
        if (value != $"{_step}")
        {
          // Text that cannot be read as a number leaves the step as it was.
          if (float.TryParse(value, out float step))
          {
            _step = step;
            ChangeStepValues();
            OnPropertyChangedWithValue(value, nameof(StepValue));
          }
        }
      }
    }

    [DataSourceProperty]
    public SelectorVM<SelectorItemVM> Selector
    {
      get => _selector;
      set
      {
        if (value != _selector)
        {
          _selector = value;
          OnPropertyChangedWithValue(value, nameof(Selector));
        }
      }
    }

    /// <summary>
    /// Backed by _isResetVisible and driven only by UpdateUndoVisibility.
    /// </summary>
    [DataSourceProperty]
    public bool IsUndoVisible
    {
      get => _isResetVisible;
      set
      {
        if (value != _isResetVisible)
        {
          _isResetVisible = value;
          OnPropertyChangedWithValue(value, nameof(IsUndoVisible));
        }
      }
    }

    [DataSourceProperty]
    public MBBindingList<TransformItemVM> TransformItemVMs
    {
      get => _transformItemVMs;
      set
      {
        if (value != _transformItemVMs)
        {
          _transformItemVMs = value;
          OnPropertyChangedWithValue(value, nameof(TransformItemVMs));
        }
      }
    }
    #endregion

    private readonly Action _onTransformClose;
    /// <summary>
    /// Undo history of global frames. Index 0 is the baseline that UpdateUndoVisibility compares
    /// against, and the last entry is the one ExecuteResetProcess restores.
    /// </summary>
    private readonly List<MatrixFrame> _backupFrames = new List<MatrixFrame>();
    /// <summary>
    /// The three fields below start as placeholders and are replaced on each Refresh while advanced
    /// options are shown. ChangeStepValues writes into whichever instances are current.
    /// </summary>
    private TransformData _transformPosition = new TransformData();
    private TransformData _transformRotation = new TransformData();
    private TransformData _transformScale = new TransformData();
    private GameEntity _gameEntity;
    private readonly DummyGizmo _dummyGizmo;
    private bool _isDiscrete;
    private bool _isResetVisible;
    /// <summary>
    /// When false, no size row is shown and both advanced heights shrink by 120.
    /// </summary>
    private bool _isScalable;
    /// <summary>
    /// Set by ExecuteResetProcess so that the next OnGameEntityChangePosition call skips recording
    /// a backup frame; that call clears the flag again.
    /// </summary>
    private bool _hasResetFrame;
    /// <summary>
    /// Passed to each TransformData, which then reads and edits the entity's Root instead of the
    /// entity itself.
    /// </summary>
    private bool _useGameEntityRoot;

    /// <summary>
    /// Records the entity's starting frame as the first backup, places the gizmo on the entity and
    /// subscribes to the gizmo's move event before loading the saved settings.
    /// </summary>
    public TransformMenuVM(GameEntity gameEntity, DummyGizmo dummyGizmo, bool isScalable, bool useGameEntityRoot, Action onTransformClose)
    {
      _onTransformClose = onTransformClose;

      _backupFrames.Add(gameEntity.GetGlobalFrame());
      _gameEntity = gameEntity;
      _dummyGizmo = dummyGizmo;
      _dummyGizmo.SetPositionAndVisibility(gameEntity);
      _dummyGizmo.OnGameEntityChangePosition += OnGameEntityChangePosition;
      _isScalable = isScalable;
      _useGameEntityRoot = useGameEntityRoot;
      // Going through the setter rounds the saved scale and resizes the gizmo to match.
      GizmoScaleValue = MenuHandler.TransformMenu.GizmoScale;
      GizmoScaleValueAsString = GizmoScaleValue.ToString();
      IsAxisVisible = MenuHandler.TransformMenu.IsAxisVisible;

      IsAdvancedOptionsVisible = MenuHandler.TransformMenu.IsAdvancedOptionsVisible;
      IsKeyboardControl = MenuHandler.TransformMenu.IsKeyboardControl;

      // Called directly because assigning IsAdvancedOptionsVisible its own stored value above hits
      // the equality check and does nothing.
      ChangePopupHeigh();

      Refresh();

      // If the saved step equals the current _step, the setter skips. The rows already take their
      // step from the shared settings when they are built.
      StepValue = $"{MenuHandler.TransformMenu.Step}";
      var enumArray = Enum.GetNames(typeof(EnumGizmoPosition));
      // The saved gizmo position, cast to int, becomes the selected index in the list of enum
      // names.
      Selector = new SelectorVM<SelectorItemVM>(enumArray.ToList(), (int)MenuHandler.TransformMenu.GizmoPosition, OnSelectChange);
    }

    /// <summary>
    /// Example: with advanced options shown and the entity not scalable, the popup is 840 - 120 =
    /// 720 and the advanced area is 680 - 120 = 560. With advanced options hidden, the heights are
    /// 330 and 170 either way. Ends with Refresh so the rows match the visibility.
    /// </summary>
    private void ChangePopupHeigh()
    {
      int diffHeight = _isScalable ? 0 : -120;
      PopupHeight = IsAdvancedOptionsVisible ? 840 + diffHeight : 330;
      AdvanceHeight = IsAdvancedOptionsVisible ? 680 + diffHeight : 170;
      Refresh();
    }

    private void ChangeStepValues()
    {
      _transformPosition.Step = _step;
      _transformRotation.Step = _step;
      _transformScale.Step = _step;
      MenuHandler.TransformMenu.Step = _step;
    }


    /// <summary>
    /// A cleared selection is ignored. Otherwise the item text is parsed back into the enum, saved
    /// to the shared settings, and the gizmo is moved; the names come from Enum.GetNames, so they
    /// parse.
    /// </summary>
    private void OnSelectChange(SelectorVM<SelectorItemVM> selectorVM)
    {
      if (selectorVM.SelectedItem != null)
      {
        Value = selectorVM.SelectedItem.StringItem;
        MenuHandler.TransformMenu.GizmoPosition = (EnumGizmoPosition)Enum.Parse(typeof(EnumGizmoPosition), Value);
        _dummyGizmo.ChangeGizmoPosition();
      }
    }

    private void OnGizmoScaleChange()
    {
      _dummyGizmo?.SetScale(GizmoScaleValue);
    }

    /// <summary>
    /// Switching to a different entity starts a fresh history. The new frame is then recorded
    /// unless a reset just placed it, and the undo state and rows are refreshed so the displayed
    /// values follow the move.
    /// </summary>
    private void OnGameEntityChangePosition(GameEntity entity)
    {
      if (_gameEntity != entity)
      {
        _gameEntity = entity;
        _backupFrames.Clear();
      }

      if (!_hasResetFrame)
      {
        AddBackupFrame(entity.GetGlobalFrame());
      }

      _hasResetFrame = false;
      UpdateUndoVisibility();
      Refresh();
    }

    private void UpdateUndoVisibility()
    {
      // Undo shows only when the entity has moved away from the oldest frame. Right after opening,
      // the history holds just the starting frame and the entity is still there, so undo stays
      // hidden.
      IsUndoVisible = _backupFrames.Count > 0 && !IsSameMatrixFrame(_backupFrames[0], _gameEntity.GetGlobalFrame());
    }

    /// <summary>
    /// Origins and Euler angles are compared after RoundVec3, so tiny drift counts as equal. Only
    /// these two are compared.
    /// </summary>
    private bool IsSameMatrixFrame(MatrixFrame sourceFrame, MatrixFrame targetFrame)
    {
      return sourceFrame.origin.RoundVec3() == targetFrame.origin.RoundVec3() &&
             sourceFrame.rotation.GetEulerAngles().RoundVec3() == targetFrame.rotation.GetEulerAngles().RoundVec3();
    }

    private void AddBackupFrame(MatrixFrame frame)
    {
      // Only keep frames that are not already stored
      int index = _backupFrames.FindIndex(f => IsSameMatrixFrame(f, frame));

      if (index == GlobalHelper.IDX_NOT_FOUND)
      {
        _backupFrames.Add(frame);
      }
    }

    /// <summary>
    /// Each call rebuilds the rows from scratch from the entity's current frame. The new rows read
    /// their step from the shared settings, which ChangeStepValues keeps equal to _step.
    /// </summary>
    private void Refresh()
    {
      TransformItemVMs.Clear();

      if (IsAdvancedOptionsVisible)
      {
        _transformPosition = new TransformData(_gameEntity, EnumTransform.Position, _useGameEntityRoot, OnTransformDataChange);
        _transformRotation = new TransformData(_gameEntity, EnumTransform.Rotation, _useGameEntityRoot, OnTransformDataChange);
        _transformScale = new TransformData(_gameEntity, EnumTransform.Scale, _useGameEntityRoot, OnTransformDataChange);
        TransformItemVMs.Add(new TransformItemVM(_transformPosition));
        TransformItemVMs.Add(new TransformItemVM(_transformRotation));
        if (_isScalable)
        {
          TransformItemVMs.Add(new TransformItemVM(_transformScale));
        }
      }
    }

    /// <summary>
    /// Called by a row after it has written its value to the entity.
    /// </summary>
    private void OnTransformDataChange()
    {
      UpdateUndoVisibility();
    }

    /// <summary>
    /// Example: with history [A, B] and the entity at B, B is dropped, the entity goes to A, and A
    /// stays because it is the only frame left. With history [A, B] and the entity at C, the entity
    /// goes to B and B is removed, leaving [A], so the oldest frame is never removed.
    /// </summary>
    public void ExecuteResetProcess()
    {
      if (_backupFrames.Count > 0)
      {
        var currentFrame = _gameEntity.GetGlobalFrame();
        var lastBackupFrame = _backupFrames.Last();

        if (IsSameMatrixFrame(currentFrame, lastBackupFrame) && _backupFrames.Count > 1)
        {
          _backupFrames.Remove(lastBackupFrame);
          lastBackupFrame = _backupFrames.Last();
        }
        var resetFrame = new MatrixFrame(lastBackupFrame.rotation, lastBackupFrame.origin);
        _gameEntity.SetGlobalFrame(ref resetFrame);
        if (_backupFrames.Count > 1)
        {
          _backupFrames.Remove(lastBackupFrame);
        }
        _hasResetFrame = true;

        // The gizmo is repositioned onto the restored entity only when it is currently visible.
        if (_dummyGizmo != null && _dummyGizmo.IsVisible)
        {
          _dummyGizmo.SetPositionAndVisibility(_gameEntity);
        }
      }
    }

    /// <summary>
    /// Detaches from the gizmo first, then tells the owner the menu has closed.
    /// </summary>
    public void ExecuteCloseProcess()
    {
      ForceClose();
      _onTransformClose.Invoke();
    }

    /// <summary>
    /// Removes the event subscription and passes null to SetPositionAndVisibility. Unlike
    /// ExecuteCloseProcess, it does not invoke the close callback.
    /// </summary>
    public void ForceClose()
    {
      _dummyGizmo.OnGameEntityChangePosition -= OnGameEntityChangePosition;
      _dummyGizmo.SetPositionAndVisibility(null);
    }

    /// <summary>
    /// Holds one component of an entity's global frame as a Vec3 that the axis inputs edit;
    /// OnValueChanged pushes Vec back onto the entity and then notifies the menu. With the
    /// parameterless constructor GameEntity stays null, so reads give zero and writes do nothing.
    /// </summary>
    public class TransformData
    {
      public GameEntity GameEntity;
      public EnumTransform TransformType;
      public float Step;
      public Vec3 Vec;
      private readonly Action _onValueChange;

      public string Label = string.Empty;

      public TransformData() { }

      public TransformData(GameEntity gameEntity, EnumTransform transformType, bool useGameEntityRoot, Action onValueChange)
      {
        // When the root is used, every later read and write targets the root entity.
        GameEntity = useGameEntityRoot ? gameEntity.Root : gameEntity;
        TransformType = transformType;
        _onValueChange = onValueChange;
        Step = MenuHandler.TransformMenu.Step;
        Label = GetLabelByTransformType();
        Vec = GetVec3ByTransformType(GameEntity.GetGlobalFrame());
      }

      private string GetLabelByTransformType()
      {
        return TransformType switch
        {
          EnumTransform.Position => "Position",
          EnumTransform.Rotation => "Rotation",
          EnumTransform.Scale => "Size",
          _ => string.Empty,
        };
      }

      /// <summary>
      /// Rotation comes back in degrees, converted from the frame's Euler angles, and scale is
      /// rounded with RoundVec3. A null entity or an unknown type yields zero.
      /// </summary>
      private Vec3 GetVec3ByTransformType(MatrixFrame matrixFrame)
      {
        if (GameEntity == null) return Vec3.Zero;
        switch (TransformType)
        {
          case EnumTransform.Position:
            return matrixFrame.origin;
          case EnumTransform.Rotation:
            var eulerAngle = matrixFrame.rotation.GetEulerAngles();
            return new Vec3(eulerAngle.x.ConvertToDegree(), eulerAngle.y.ConvertToDegree(), eulerAngle.z.ConvertToDegree(), -1);
          case EnumTransform.Scale:
            return matrixFrame.GetScale().RoundVec3();
        }
        return Vec3.Zero;
      }

      /// <summary>
      /// Writes only the component this instance stands for, then runs the optional callback.
      /// </summary>
      public void OnValueChanged()
      {
        if (GameEntity == null) return;
        switch (TransformType)
        {
          case EnumTransform.Position:
            LifeInCalradia_Housing.Models.DynamicGameEntities.DynamicGameEntity.SetPosition(GameEntity, Vec);
            break;
          case EnumTransform.Rotation:
            LifeInCalradia_Housing.Models.DynamicGameEntities.DynamicGameEntity.SetRotation(GameEntity, Vec, true);
            break;
          case EnumTransform.Scale:
            LifeInCalradia_Housing.Models.DynamicGameEntities.DynamicGameEntity.SetScale(GameEntity, Vec);
            break;
        }
        _onValueChange?.Invoke();
      }

      /// <summary>
      /// Refreshes Vec from a given frame without rebuilding the row.
      /// </summary>
      public void UpdateVec3(MatrixFrame matrixFrame)
      {
        Vec = GetVec3ByTransformType(matrixFrame);
      }
    }

    public enum EnumTransform
    {
      Position,
      Rotation,
      Scale,
    }
  }
}
