using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators
{
    /// <summary>
    /// Apply this to the method of a class that inherits from <see cref="ReactiveObject"/> to create commands. Please
    /// refer to the <see cref="CanExecute"/>, <see cref="OutputScheduler"/> and <see cref="RunInBackground"/>
    /// properties of the attribute (key/value pairs, so you can actually have decorators like this)
    /// <code>
    /// [ReactiveCommand(CanExecute = nameof(CanDoIt), OutputScheduler = nameof(Dispatcher))]
    /// public void DoIt() { }
    ///
    /// public IObservable&lt;bool&gt; CanDoIt =&gt; Observable.Return(true);
    /// public IScheduler Dispatcher { get; set; } = new Dispatcher();
    /// </code>
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveCommandGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    internal sealed class ReactiveCommandAttribute : Attribute
    {
        /// <summary>
        /// Gets initialization only property to specify the member that determines whether the command can execute.
        /// </summary>
        public string CanExecute
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify the member that provides the output scheduler.
        /// </summary>
        public string OutputScheduler
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify whether the command runs in the background.
        /// </summary>
        public bool RunInBackground
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify the access modifier of related fields.
        /// </summary>
        public PropertyAccessModifier AccessModifier
        {
            get;
            init;
        }
    }
}
