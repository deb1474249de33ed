using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators
{
    /// <summary>
    /// Converts a method into a property backed with an observable.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ObservableAsPropertyGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    internal sealed class ObservableAsPropertyAttribute : Attribute
    {
        /// <summary>
        /// Gets initialization only property to specify the name of the generated Property.
        /// </summary>
        public string PropertyName
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify whether the generated property is read only.
        /// </summary>
        public bool ReadOnly
        {
            get;
            init;
        } = true;

        /// <summary>
        /// Gets initialization only property to specify inheritance modifier.
        /// </summary>
        public InheritanceModifier Inheritance
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify whether to use the protected modifier.
        /// </summary>
        public bool UseProtected
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify an initial value to be assigned to the backing field.
        /// </summary>
        public string InitialValue
        {
            get;
            init;
        }
    }
}
