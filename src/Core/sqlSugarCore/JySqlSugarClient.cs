using SqlSugar;

namespace BelteLin.Core.sqlSugarCore
{
    /// <summary>
    /// A client for one configured database, known by its key.
    /// </summary>
    public class JySqlSugarClient : SqlSugarClient
    {
        public JySqlSugarClient(SqlSugarDbConnectOption option) : base(option)
        {
            DbKey = option.DbKey;
            Default = option.Default;
        }

        public string DbKey { get; }
        public bool Default { get; }
    }
}
