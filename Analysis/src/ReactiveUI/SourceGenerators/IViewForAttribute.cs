using System;
using System.CodeDom.Compiler;

namespace ReactiveUI.SourceGenerators
{
    /// <summary>
    /// Marks a class to generate a RegisterViewsForViewModels method that register code for all views.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class IViewForAttribute<T> : Attribute
    {
        /// <summary>
        /// Gets initialization only property to specify the view registration type.
        /// </summary>
        public SplatRegistrationType RegistrationType
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify the view-model registration type.
        /// </summary>
        public SplatRegistrationType ViewModelRegistrationType
        {
            get;
            init;
        }
    }

    /// <summary>
    /// Marks a class to generate a RegisterViewsForViewModels method that register code for all views.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "3.0.0.0")]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class IViewForAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IViewForAttribute"/> class.
        /// </summary>
        /// <param name="viewModelType">The view model type</param>
        public IViewForAttribute(string viewModelType)
        {
        }

        /// <summary>
        /// Gets initialization only property to specify the view registration type.
        /// </summary>
        public SplatRegistrationType RegistrationType
        {
            get;
            init;
        }

        /// <summary>
        /// Gets initialization only property to specify the view-model registration type.
        /// </summary>
        public SplatRegistrationType ViewModelRegistrationType
        {
            get;
            init;
        }
    }

    /// <summary>
    /// How a view or view model is registered with Splat.
    /// </summary>
    internal enum SplatRegistrationType
    {
        None,
        PerRequest,
        LazySingleton,
        Constant,
    }

    internal static class ReactiveUISourceGeneratorsExtensions
    {
        /// <summary>
        /// Registers source generated views for view models.
        /// </summary>
        /// <param name="resolver">The resolver.</param>
        /// <exception cref="global::System.ArgumentNullException">resolver.</exception>
        [GeneratedCode("ReactiveUI.SourceGenerators.IViewForGenerator", "3.0.0.0")]
        public static void RegisterViewsForViewModelsSourceGenerated(this global::Splat.IMutableDependencyResolver resolver)
        {
            if (resolver is null)
            {
                throw new global::System.ArgumentNullException(nameof(resolver));
            }
        }
    }
}
