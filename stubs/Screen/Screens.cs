// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: screens with a real list of layers, the screen stack, focus, input restrictions.
using System.Collections.Generic;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;

namespace TaleWorlds.ScreenSystem;

public partial class InputRestrictions
{
    public bool MouseVisibility { get; private set; }
    public InputUsageMask InputUsageMask { get; private set; }
    public bool IsRestricted { get; private set; }

    public void SetInputRestrictions(bool isMouseVisible = true, InputUsageMask mask = InputUsageMask.All)
    {
        MouseVisibility = isMouseVisible;
        InputUsageMask = mask;
        IsRestricted = true;
    }

    public void ResetInputRestrictions()
    {
        MouseVisibility = false;
        InputUsageMask = default;
        IsRestricted = false;
    }
}

public partial class ScreenLayer
{
    public ScreenLayer(int localOrder, string categoryId = "ScreenLayer")
    {
        InputLayerOrder = localOrder;
        CategoryId = categoryId;
    }

    public int InputLayerOrder { get; }
    public string CategoryId { get; }
    public InputContext Input { get; } = new InputContext();
    public InputRestrictions InputRestrictions { get; } = new InputRestrictions();
    public bool IsFocusLayer { get; set; }
    public bool IsHitThisFrame { get; set; }
    public ScreenBase Screen { get; internal set; }
}

public partial class ScreenBase
{
    private readonly List<ScreenLayer> _layers = new List<ScreenLayer>();

    public IReadOnlyList<ScreenLayer> Layers => _layers;

    public void AddLayer(ScreenLayer layer)
    {
        if (layer == null || _layers.Contains(layer))
            return;
        int index = _layers.FindLastIndex(l => l.InputLayerOrder <= layer.InputLayerOrder) + 1;
        _layers.Insert(index, layer);
        layer.Screen = this;
    }

    public void RemoveLayer(ScreenLayer layer)
    {
        if (layer != null && _layers.Remove(layer))
        {
            layer.Screen = null;
            if (ScreenManager.FocusedLayer == layer)
                ScreenManager.FocusedLayer = null;
        }
    }
}

public static partial class ScreenManager
{
    private static readonly List<ScreenBase> _screens = new List<ScreenBase>();

    public static ScreenBase TopScreen => _screens.Count > 0 ? _screens[_screens.Count - 1] : null;
    public static ScreenLayer FocusedLayer { get; internal set; }

    public static void PushScreen(ScreenBase screen)
    {
        // This stub only appends the screen to the stack; unlike the game's ScreenManager, it runs
        // no initialize or activate step on the new screen and does not deactivate the previous
        // top screen.
        if (screen != null)
            _screens.Add(screen);
    }

    public static void PopScreen()
    {
        if (_screens.Count == 0)
            return;
        ScreenBase top = _screens[_screens.Count - 1];
        _screens.RemoveAt(_screens.Count - 1);
        if (FocusedLayer != null && FocusedLayer.Screen == top)
            FocusedLayer = null;
    }

    public static void TrySetFocus(ScreenLayer layer)
    {
        if (layer != null && layer.IsFocusLayer && layer.Screen != null)
            FocusedLayer = layer;
    }
}
