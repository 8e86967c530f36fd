/*
 * Binds the shared initialization config provider to this product's RegisterTable, and adds no
 * behaviour of its own.
 */
using Bratalia.Demo.Core.Products.Base;
using Bratalia.Demo.Core.Services.Configuration;

namespace VCNL36829UM
{
    public class InitializationConfigProvider : InitializationConfigProvider<RegisterTable>
    {
        public InitializationConfigProvider(IGenericConfigurationService<RegisterTable> configurationService)
            : base(configurationService)
        {
        }
    }
}
