using BelteLin.Core.sqlSugarCore;
using System.Collections.Generic;
using System.Linq;

namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// Implement of ISqlSugarDbRepository, on the client marked Default, else the first one.
    /// </summary>
    public class SqlSugarDbRepository<TEntity> : ISqlSugarDbRepository<TEntity> where TEntity : class, new()
    {
        public SqlSugarDbRepository(IEnumerable<JySqlSugarClient> clients)
        {
            DbContext = clients.FirstOrDefault(it => it.Default) ?? clients.FirstOrDefault();
        }

        public JySqlSugarClient DbContext { get; }
    }
}
