using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators
{
    /// <summary>
    /// Apply this to the backing field of a IReactiveObject to generate a collection property:
    /// <code>
    /// [ReactiveCollection] IList&lt;string&gt; entries;
    /// </code>
    /// <para>
    /// Similar to the <see cref="ReactiveAttribute">Reactive</see> attribute, this will generate a corresponding
    /// property called "Entries" in this case.
    /// </para>
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class ReactiveCollectionAttribute : Attribute;
}
