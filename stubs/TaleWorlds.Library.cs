// Stand-in for the game (TaleWorlds.*, SandBox.*, Helpers), not the game: only what the module calls.

using System;

namespace TaleWorlds.Library
{
    public partial struct Color
    {
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class DataSourceProperty : Attribute
    {
    }
    public static partial class Extensions
    {
    }
    public static partial class InformationManager
    {
    }
    public partial class InformationMessage
    {
    }
    public enum InputUsageMask
    {
        /// <summary>
        /// Only All is declared here, with value 0; the game's enum also defines separate
        /// input-type flags.
        /// </summary>
        All,
    }
    public partial class InquiryData
    {
    }
    public partial struct Mat3
    {
    }
    public partial struct MatrixFrame
    {
    }
    public partial class MBBindingList<T> : System.Collections.ObjectModel.Collection<T>, System.Collections.Generic.IReadOnlyList<T>
    {
    }
    public static partial class MBMath
    {
    }
    public partial class TextInquiryData
    {
    }
    public partial struct Vec2
    {
    }
    public partial struct Vec3
    {
    }
    public partial class ViewModel
    {
    }
}

