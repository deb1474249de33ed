using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators
{
    /// <summary>
    /// Apply this to the backing field of an <see cref="ReactiveUI.ReactiveObject"/> member to create a property with
    /// the relevant change notifications. You may apply the attribute to multiple fields at once as shown here:
    /// <code>
    /// [Reactive] string firstName, lastName;
    /// </code>
    /// Corresponding properties named "FirstName" and "LastName" will be created in the generated partial class.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class ReactiveAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="ReactiveAttribute" /> class.
        /// Also alert the listed properties.
        /// </summary>
        /// <param name="alsoNotify">The also notify.</param>
        public ReactiveAttribute(params string[] alsoNotify)
            => AlsoNotify = alsoNotify;

        /// <summary>
        /// Gets initialization only property to specify the access modifier of the generated setter.
        /// </summary>
        public AccessModifier SetModifier
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify inheritance modifier.
        /// </summary>
        public InheritanceModifier Inheritance
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify whether to include a required modifier for property.
        /// </summary>
        public bool UseRequired
        {
            get;
            init;
        }

        /// <summary>
        /// Gets the name of the properties that are also
        /// notified. Use the name of the generated property (e.g. the one that is public).
        /// </summary>
        public string[] AlsoNotify
        {
            get;
        }
    }
}
