/*
 * Shows one transform component, such as position, rotation or size, as a labelled row with three
 * inputs for the X, Y and Z axes. All three inputs are built on the same TransformData instance,
 * so an edit on any axis reaches one shared object.
 */
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels
{
  public class TransformItemVM : ViewModel
  {
    [DataSourceProperty]
    public string Label { get; set; } = string.Empty;

    private MBBindingList<EditDataItemInputTransformVM> _editDataItemInputTransformVMs = new MBBindingList<EditDataItemInputTransformVM>();
    [DataSourceProperty]
    public MBBindingList<EditDataItemInputTransformVM> EditDataItemInputTransformVMs
    {
      get => _editDataItemInputTransformVMs;
      set
      {
        if (value != _editDataItemInputTransformVMs)
        {
          _editDataItemInputTransformVMs = value;
          OnPropertyChangedWithValue(value, nameof(EditDataItemInputTransformVMs));
        }
      }
    }

    /// <summary>
    /// The label is copied from the data, so a row built from TransformData's parameterless
    /// constructor shows an empty label.
    /// </summary>
    public TransformItemVM(TransformMenuVM.TransformData transformData)
    {
      Label = transformData.Label;
      EditDataItemInputTransformVMs.Add(new EditDataItemInputTransformVM("X", "X", transformData));
      EditDataItemInputTransformVMs.Add(new EditDataItemInputTransformVM("Y", "Y", transformData));
      EditDataItemInputTransformVMs.Add(new EditDataItemInputTransformVM("Z", "Z", transformData));
    }
  }
}
