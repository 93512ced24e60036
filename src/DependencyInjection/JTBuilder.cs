/*
 * Pairs a service collection with the configuration it reads, so registration extensions called on
 * the builder get both; it only keeps the two references it is given.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BelteLin.DependencyInjection
{
    /// <summary>
    /// Implement of IJTBuilder
    /// </summary>
    public class JTBuilder : IJTBuilder
    {
        public JTBuilder(IServiceCollection services, IConfiguration configuration)
        {
            Services = services;
            Configuration = configuration;
        }

        public IServiceCollection Services { get; }
        public IConfiguration Configuration { get; }
    }
}
