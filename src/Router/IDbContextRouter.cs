using System.Collections.Generic;

namespace BelteLin.DbContext.Router.Abstractions
{
    /// <summary>
    /// The tenant route service: which databases a tenant uses.
    /// </summary>
    public interface IDbContextRouter
    {
        string service_code { get; }

        List<DbContextRouteInformation> GetDbContextRoute(string tenant_id, string service_code = "");
    }
}
