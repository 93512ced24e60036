/*
 * Registers the SqlSugar services with the dependency container under a chosen lifetime. The
 * single-database path binds a list of connection options from configuration and decrypts them at
 * registration time when enabled. It registers one JySqlSugarClient per option, so
 * SqlSugarDbContextFactory receives them all. The multi-tenant path only registers
 * SqlSugarDbContextMultiTenantFactory, which resolves routes at call time. The IJTBuilder
 * overloads forward their Services and Configuration, and repositories are registered as an open
 * generic.
 */
using BelteLin.Core;
using BelteLin.Core.sqlSugarCore;
using BelteLin.DependencyInjection;
using BelteLin.DbContext.SqlSugar;
using BelteLin.DbContext.Router.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic; 

namespace BelteLin.DbContext
{
    public static class SqlSugarServiceCollectionExtensions
    {
        /// <summary>
        /// Register SqlSugarClient with multi-tenant support and configured database instances.
        /// </summary>
        /// <param name="services">IServiceCollection desc.</param>
        /// <param name="configuration">IConfiguration desc.</param>
        /// <param name="contextLifetime">context lifetime.</param>
        public static IServiceCollection AddSqlSugarDbContextMultiTenant(this IServiceCollection services, IConfiguration configuration, ServiceLifetime contextLifetime = ServiceLifetime.Scoped)
        {
            // Exactly one of the three branches matches a ServiceLifetime value, so the factory is
            // registered once. Even with Scoped or Transient, the factory's lock is static and its
            // route cache is reached through SugarClient.Instance, so both outlive any single
            // factory.
            if (contextLifetime == ServiceLifetime.Singleton)
                services.AddSingleton<ISqlSugarDbContextMultiTenantFactory, SqlSugarDbContextMultiTenantFactory>();
            if (contextLifetime == ServiceLifetime.Scoped)
                services.AddScoped<ISqlSugarDbContextMultiTenantFactory, SqlSugarDbContextMultiTenantFactory>();
            if (contextLifetime == ServiceLifetime.Transient)
                services.AddTransient<ISqlSugarDbContextMultiTenantFactory, SqlSugarDbContextMultiTenantFactory>();
            return services;
        }

        /// <summary>
        /// Register SqlSugarClient with configured database instances.
        /// </summary>
        /// <param name="services">IServiceCollection desc.</param>
        /// <param name="configuration">IConfiguration desc.</param>
        /// <param name="section">Database sections in appsettings.json.</param>
        public static IServiceCollection AddSqlSugarDbContext(this IServiceCollection services, IConfiguration configuration, ServiceLifetime contextLifetime = ServiceLifetime.Scoped, string section = "DbConfig:Db")
        {
            // 1.得到数据库集合
            var list = configuration.GetSection(section).Get<List<SqlSugarDbConnectOption>>();
            // Get returns null when the section is missing, which stops startup with an exception
            // instead of registering no database.
            if (list != null)
            {
                // Encryption settings are read once here, so clients created later use the strings
                // as they stand after this loop.
                var encryptionKey = configuration["DbConfig:EncryptionKey"];
                bool enable = false;
                bool.TryParse(configuration["DbConfig:EnableEncryption"], out enable);
                foreach (var option in list)
                {
                    // 解密
                    if (enable)
                    {
                        // Overwrites the string on the bound option in place, so it is decrypted
                        // once at registration, not each time a client is created.
                        option.ConnectionString = EncryptionHelper.DESDecrypt(option.ConnectionString, encryptionKey);
                    }
                    // The lambda captures this iteration's option, since a foreach variable is new
                    // on each pass. Each option becomes a separate registration of
                    // JySqlSugarClient, so resolving IEnumerable<JySqlSugarClient> yields one
                    // client per option: two entries in DbConfig:Db give the factory two clients.
                    // Resolving a single JySqlSugarClient returns the last one registered.
                    if (contextLifetime == ServiceLifetime.Scoped)
                        services.AddScoped(s => new JySqlSugarClient(option));
                    if (contextLifetime == ServiceLifetime.Singleton)
                        services.AddSingleton(s => new JySqlSugarClient(option));
                    if (contextLifetime == ServiceLifetime.Transient)
                        services.AddTransient(s => new JySqlSugarClient(option));
                }

                // 3.创建对象
                if (contextLifetime == ServiceLifetime.Singleton)
                    services.AddSingleton<ISqlSugarDbContextFactory, SqlSugarDbContextFactory>();
                if (contextLifetime == ServiceLifetime.Scoped)
                    services.AddScoped<ISqlSugarDbContextFactory, SqlSugarDbContextFactory>();
                if (contextLifetime == ServiceLifetime.Transient)
                    services.AddTransient<ISqlSugarDbContextFactory, SqlSugarDbContextFactory>();
            }
            else
            {
                throw new Exception("未配置数据库链接：DbConfig:Db");

            }

            return services;
        }

        /// <summary>
        /// Register SqlSugarClient with configured database instances.
        /// </summary>
        /// <param name="builder">IJTBuilder desc.</param>
        /// <param name="contextLifetime">context lifetime.</param>
        /// <param name="section">Database sections in appsettings.json.</param>
        /// <returns></returns>
        public static IServiceCollection AddSqlSugarDbContext(this IJTBuilder builder, ServiceLifetime contextLifetime = ServiceLifetime.Scoped, string section = "DbConfig:Db")
        {
            // Forwards to the IServiceCollection overload with the builder's services and
            // configuration.
            return AddSqlSugarDbContext(builder.Services, builder.Configuration, contextLifetime, section);
        }

        /// <summary>
        /// Register Tenant for Route, including tenantId,dbtype,dbconnectstring,dbkeys...
        /// </summary>
        /// <param name="builder">IJTBuilder desc.</param>
        /// <param name="contextLifetime">context lifetime,no suggest!it will initalize mutiple times!</param>
        /// <returns></returns>
        public static IServiceCollection AddSqlSugarDbContextMultiTenant(this IJTBuilder builder, ServiceLifetime contextLifetime = ServiceLifetime.Scoped)
        {
            return AddSqlSugarDbContextMultiTenant(builder.Services, builder.Configuration, contextLifetime);
        }

        /// <summary>
        /// Register SqlSugarDbRepository with configured database instances.
        /// </summary>
        /// <param name="services">IServiceCollection desc.</param>
        /// <param name="contextLifetime">context lifetime.</param>
        public static IServiceCollection AddSqlSugarDbRepository(this IServiceCollection services,ServiceLifetime contextLifetime = ServiceLifetime.Scoped)
        {
            // Registers ISqlSugarDbRepository<> as an open generic, so each request for
            // ISqlSugarDbRepository<T> is served by SqlSugarDbRepository<T>.
            if (contextLifetime == ServiceLifetime.Singleton)
                services.AddSingleton(typeof(ISqlSugarDbRepository<>), typeof(SqlSugarDbRepository<>));
            if (contextLifetime == ServiceLifetime.Scoped)
                services.AddScoped(typeof(ISqlSugarDbRepository<>), typeof(SqlSugarDbRepository<>));
            if (contextLifetime == ServiceLifetime.Transient)
                services.AddTransient(typeof(ISqlSugarDbRepository<>), typeof(SqlSugarDbRepository<>));
            // The repository factory is a singleton whatever contextLifetime is passed.
            services.AddSingleton<ISqlSugarDbRepositoryFactory, SqlSugarDbRepositoryFactory>();

            return services;
        }
    }
}
