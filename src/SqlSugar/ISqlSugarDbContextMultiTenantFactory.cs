using BelteLin.Core.sqlSugarCore;

namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// Builds a tenant's client for a database key from the tenant's routes.
    /// </summary>
    public interface ISqlSugarDbContextMultiTenantFactory
    {
        JySqlSugarClient Get(string dbkey, string tenantId = "", string service_code = "");

        JySqlSugarClient GetByTeantId(string dbkey, string tenantId);
    }
}
