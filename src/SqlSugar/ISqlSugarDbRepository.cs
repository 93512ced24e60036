using BelteLin.Core.sqlSugarCore;

namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// A repository of one entity type and the client it works on.
    /// </summary>
    public interface ISqlSugarDbRepository<TEntity> where TEntity : class, new()
    {
        JySqlSugarClient DbContext { get; }
    }
}
