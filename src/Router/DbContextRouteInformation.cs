using System.Collections.Generic;

namespace BelteLin.DbContext.Router.Abstractions
{
    /// <summary>
    /// One database of a tenant, with its read replicas.
    /// </summary>
    public class DbContextRouteInformation
    {
        public string DbKey { get; set; }
        public bool Default { get; set; }
        public string ConnectionString { get; set; }
        public string DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public List<string> SlaveConnectionConfig { get; set; }
    }
}
