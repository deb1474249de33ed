using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators
{
    /// <summary>
    /// Marks a field to generate a bindable derived list property with necessary wrapping code.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    internal sealed class BindableDerivedListAttribute : Attribute
    {
        /// <summary>
        /// Gets initialization only property to specify the access modifier of the generated property.
        /// </summary>
        public PropertyAccessModifier AccessModifier
        {
            get;
            init;
        }
    }
}
