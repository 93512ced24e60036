/*
 * Returns the repository of any entity type by resolving ISqlSugarDbRepository<TEntity> from the
 * provider handed to its constructor, so each repository has whatever lifetime that provider
 * registered; GetRequiredService throws when the type has no registration.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// Implement of ISqlSugarDbRepositoryFactory, resolving repositories from the container.
    /// </summary>
    public class SqlSugarDbRepositoryFactory : ISqlSugarDbRepositoryFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public SqlSugarDbRepositoryFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public ISqlSugarDbRepository<TEntity> Get<TEntity>() where TEntity : class, new()
        {
            return _serviceProvider.GetRequiredService<ISqlSugarDbRepository<TEntity>>();
        }
    }
}
