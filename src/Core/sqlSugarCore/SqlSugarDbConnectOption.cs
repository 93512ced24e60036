using SqlSugar;

namespace BelteLin.Core.sqlSugarCore
{
    /// <summary>
    /// One configured database: its connection settings under a key.
    /// </summary>
    public class SqlSugarDbConnectOption : ConnectionConfig
    {
        public string DbKey { get; set; }
        public bool Default { get; set; }
    }
}
