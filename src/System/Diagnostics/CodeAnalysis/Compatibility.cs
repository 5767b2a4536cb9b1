/*
 * Declares three internal attribute classes under the framework's code-analysis namespace so
 * nullable-analysis annotations compile here. DoesNotReturn goes on methods; AllowNull and
 * DisallowNull go on fields, properties and parameters. The compiler recognizes them by full name,
 * so they need no members.
 */
using System;
namespace System.Diagnostics.CodeAnalysis {
    // Normally defined in netstandard2.1 but not netframework
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [ExcludeFromCodeCoverage, DebuggerNonUserCode]
    sealed class DoesNotReturnAttribute : Attribute {  }
    [AttributeUsage(
        AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter,
        AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage, DebuggerNonUserCode]
    sealed class DisallowNullAttribute : Attribute { }
    [AttributeUsage(
        AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter,
        AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage, DebuggerNonUserCode]
    sealed class AllowNullAttribute : Attribute { }
}
