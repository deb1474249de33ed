using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators
{
    /// <summary>
    /// A attribute to identify that a class contains the source generator code for IReactiveObject.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveObjectGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class IReactiveObjectAttribute : Attribute;
}
