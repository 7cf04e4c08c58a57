// Stand-in for the CMS host: service location over the host's IServiceProvider. Not the real CMS.
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation
{
    public enum ServiceInstanceScope { Transient, Scoped, Singleton }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public ServiceConfigurationAttribute(Type serviceType) { ServiceType = serviceType; }
        public Type ServiceType { get; }
        public string FactoryMember { get; set; }
        public ServiceInstanceScope Lifecycle { get; set; }
    }

    public delegate T ServiceAccessor<out T>();

    /// <summary>The host's service provider, as the CMS hands it to code that is not built by dependency injection.</summary>
    public class ServiceLocator : IServiceProvider
    {
        private readonly IServiceProvider _provider;
        public ServiceLocator(IServiceProvider provider) { _provider = provider; }

        public static ServiceLocator Current { get; private set; }

        public static void SetServiceProvider(IServiceProvider provider) => Current = new ServiceLocator(provider);

        public object GetService(Type serviceType) => _provider.GetService(serviceType);

        public T GetInstance<T>() => _provider.GetRequiredService<T>();

        public bool TryGetExistingInstance<T>(out T instance)
        {
            instance = _provider.GetService<T>();
            return instance is not null;
        }
    }

    public static class ServiceProviderExtensions
    {
        public static T GetInstance<T>(this IServiceProvider provider) => provider.GetRequiredService<T>();

        /// <summary>
        /// Registers each class of the assembly marked [ServiceConfiguration] as the CMS does: built by
        /// its static factory member, for the lifecycle the attribute names.
        /// </summary>
        public static IServiceCollection AddServiceConfigurations(this IServiceCollection services, System.Reflection.Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            foreach (var configuration in type.GetCustomAttributes(typeof(ServiceConfigurationAttribute), false).Cast<ServiceConfigurationAttribute>())
            {
                var lifetime = configuration.Lifecycle switch
                {
                    ServiceInstanceScope.Singleton => ServiceLifetime.Singleton,
                    ServiceInstanceScope.Scoped => ServiceLifetime.Scoped,
                    _ => ServiceLifetime.Transient
                };
                var factory = type.GetProperty(configuration.FactoryMember);
                services.Add(new ServiceDescriptor(configuration.ServiceType, _ => factory.GetValue(null), lifetime));
            }
            return services;
        }
    }
}
