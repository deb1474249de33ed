// Stand-in for Splat.Microsoft.Extensions.DependencyInjection (not served here): Splat's locator
// resolving from a Microsoft DI service provider. Registrations made through Splat itself (ReactiveUI's
// own services) are kept beside the provider and asked first.
using Microsoft.Extensions.DependencyInjection;

namespace Splat.Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Splat resolver over an <see cref="IServiceProvider"/>.
/// </summary>
public class MicrosoftDependencyResolver(IServiceProvider serviceProvider) : ModernDependencyResolver, IDependencyResolver
{
    public new object? GetService(Type? serviceType) => GetService(serviceType, null);

    public new object? GetService(Type? serviceType, string? contract)
    {
        if (serviceType is null) return null;
        return base.HasRegistration(serviceType, contract)
            ? base.GetService(serviceType, contract)
            : contract is null ? serviceProvider.GetService(serviceType) : null;
    }

    public new T? GetService<T>() => (T?)GetService(typeof(T), null);

    public new T? GetService<T>(string? contract) => (T?)GetService(typeof(T), contract);

    public new IEnumerable<object> GetServices(Type? serviceType) => GetServices(serviceType, null);

    public new IEnumerable<object> GetServices(Type? serviceType, string? contract)
    {
        if (serviceType is null) return [];
        return base.HasRegistration(serviceType, contract) || contract is not null
            ? base.GetServices(serviceType, contract)
            : serviceProvider.GetServices(serviceType).OfType<object>();
    }

    public new IEnumerable<T> GetServices<T>() => GetServices(typeof(T), null).Cast<T>();

    public new IEnumerable<T> GetServices<T>(string? contract) => GetServices(typeof(T), contract).Cast<T>();
}

/// <summary>
/// Points Splat's locator at a Microsoft DI service provider.
/// </summary>
public static class ServiceProviderExtensions
{
    public static void UseMicrosoftDependencyResolver(this IServiceProvider serviceProvider)
        => Locator.SetLocator(new MicrosoftDependencyResolver(serviceProvider));
}
