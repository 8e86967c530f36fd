using Bratalia.Demo.Core.Products.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Bratalia.Demo.Core.Services
{
    public static class ProductRegistrationExtensions
    {
        public static IServiceCollection RegisterProduct<T>(this IServiceCollection services)
            where T : class, IProductRegistration
        {
            // Resolves T from a provider built off the collection as it stands, so T must already
            // be registered before this call; that provider is disposed on return.
            using var provider = services.BuildServiceProvider();
            var registration = provider.GetRequiredService<T>();
            registration.RegisterProductServices(services);
            return services;
        }

    }
}
