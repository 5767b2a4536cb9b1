/*
 * Holds static UI state shared across the mod: the remembered selection position for each
 * selection menu, and one TransformMenu with the gizmo and placement settings.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Crafting;
using System.Collections.Generic;

namespace LifeInCalradia_Housing.Handlers
{
    public class MenuHandler
    {
        /// <summary>
        /// Holds one remembered category, subcategory and item position for each menu type.
        /// </summary>
        private static readonly Dictionary<MenuSelectType, MenuSelectItem> _menuSelectDict = new();

        public static TransformMenu TransformMenu = new();

        public enum MenuSelectType
        {
            Prefab,
            CraftingCook,
            CraftingWorkbenchWood,
            CraftingForge
        }
        public struct MenuSelectItem
        {
            public int CategoryIndex;
            public int SubCategoryIndex;
            public int ItemIndex;
        }
        public static bool IsFocusEnable;
        public MenuHandler() { }

        /// <summary>
        /// An unknown type gets a zeroed entry, which is stored and returned. The struct is
        /// returned as a copy, so any change has to be written back with SetMenuSelectByType.
        /// </summary>
        public static MenuSelectItem GetMenuSelectByType(MenuSelectType type)
        {
            if (!_menuSelectDict.ContainsKey(type))
            {
                _menuSelectDict.Add(type, new MenuSelectItem());
            }
            return _menuSelectDict[type];
        }

        public static void SetMenuSelectByType(MenuSelectType type, MenuSelectItem menuSelect)
        {
            _menuSelectDict[type] = menuSelect;
        }
    }

    public class TransformMenu
    {
        public enum EnumGizmoPosition
        {
            TOP,
            MIDDLE,
            BOTTOM,
        }

        public const float GIZMO_SCALE_MIN = 0.5f;
        public const float GIZMO_SCALE_MAX = 1.5f;

        public EnumGizmoPosition GizmoPosition = EnumGizmoPosition.TOP;
        public bool IsKeyboardControl = false;
        /// <summary>
        /// Derived from the keyboard flag, so mouse control and keyboard control are never both on.
        /// </summary>
        public bool IsMouseControl => !IsKeyboardControl;
        public bool IsAxisVisible = false;
        public bool IsAdvancedOptionsVisible = false;
        /// <summary>
        /// Starts at the bottom of the 0.5 to 1.5 scale range. Nothing here clamps later
        /// assignments to that range.
        /// </summary>
        public float GizmoScale = GIZMO_SCALE_MIN;
        public float Step = 0.1f;
    }
}
