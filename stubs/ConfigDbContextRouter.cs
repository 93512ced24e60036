// Stand-in for the tenant route service, which is not available here. It serves each tenant's
// routes from the configuration section TenantRouter:Tenants:{tenant_id}.
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;

namespace BelteLin.DbContext.Router.Abstractions
{
    /// <summary>
    /// An IDbContextRouter that reads the tenants' routes from configuration.
    /// </summary>
    public class ConfigDbContextRouter : IDbContextRouter
    {
        private readonly IConfiguration _config;

        public ConfigDbContextRouter(IConfiguration config)
        {
            _config = config;
        }

        public string service_code => _config["TenantRouter:ServiceCode"];

        /// <summary>
        /// Returns the tenant's routes, or null when the tenant has none.
        /// </summary>
        public List<DbContextRouteInformation> GetDbContextRoute(string tenant_id, string service_code = "")
        {
            return _config.GetSection("TenantRouter:Tenants:" + tenant_id).Get<List<DbContextRouteInformation>>();
        }
    }
}
