using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BelteLin.DependencyInjection
{
    /// <summary>
    /// The services being registered and the configuration they read.
    /// </summary>
    public interface IJTBuilder
    {
        IServiceCollection Services { get; }
        IConfiguration Configuration { get; }
    }
}
