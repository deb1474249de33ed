using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators.WinForms
{
    /// <summary>
    /// Marks a class as a routed control host deriving from the given base type.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.RoutedControlHostGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class RoutedControlHostAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoutedControlHostAttribute"/> class.
        /// </summary>
        /// <param name="baseType">The base type for the generated partial class</param>
        public RoutedControlHostAttribute(string baseType)
        {
        }
    }

    /// <summary>
    /// Marks a class as a view model control host deriving from the given base type.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ViewModelControlHostGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class ViewModelControlHostAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelControlHostAttribute"/> class.
        /// </summary>
        public ViewModelControlHostAttribute(string baseType)
        {
        }
    }
}
