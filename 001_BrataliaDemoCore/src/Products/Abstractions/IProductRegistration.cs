/*
 * Contract that lets a product add its own services to the shared DI service collection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Bratalia.Demo.Core.Products.Abstractions
{
    public interface IProductRegistration
    {
        void RegisterProductServices(IServiceCollection services);
    }
}
