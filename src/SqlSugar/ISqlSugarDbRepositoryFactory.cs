namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// Gives the repository of an entity type.
    /// </summary>
    public interface ISqlSugarDbRepositoryFactory
    {
        ISqlSugarDbRepository<TEntity> Get<TEntity>() where TEntity : class, new();
    }
}
