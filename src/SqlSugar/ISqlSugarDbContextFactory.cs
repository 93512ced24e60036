using BelteLin.Core.sqlSugarCore;

namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// Gives the client of a configured database by its key.
    /// </summary>
    public interface ISqlSugarDbContextFactory
    {
        JySqlSugarClient Get(string dbkey);
    }
}
