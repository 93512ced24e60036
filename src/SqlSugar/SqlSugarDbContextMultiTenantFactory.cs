/*
 * Builds a JySqlSugarClient for a tenant from the database routes that IDbContextRouter returns
 * for it. Each lookup first fills the shared SugarClient cache under a static lock. It then reads
 * the tenant's routes back from that cache, picks the route whose key matches, decrypts connection
 * strings when DbConfig:EnableEncryption is true, and creates a new client. Get caches every route
 * for a tenant and service code, while GetByTeantId caches only the routes of one key under a
 * differently built key. Each returned client fills an empty tenant_id column with the tenant it
 * was built for.
 */
using BelteLin.Core;
using BelteLin.Core.sqlSugarCore;
using BelteLin.DbContext.Router.Abstractions;
using Microsoft.Extensions.Configuration;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq; 

namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// Implement of ISqlSugarDbContextMultiTenantFactory
    /// </summary>
    public class SqlSugarDbContextMultiTenantFactory : ISqlSugarDbContextMultiTenantFactory
    { 
        /// <summary>
        /// The route source, asked only when the cache has no entry for the key.
        /// </summary>
        private readonly IDbContextRouter _dbContextRouter;
        private readonly IConfiguration _config;
        public SqlSugarDbContextMultiTenantFactory(IDbContextRouter dbContextRouter, IConfiguration config) {
            _dbContextRouter = dbContextRouter;
            _config = config;
        }

        /// <summary>
        /// Resolves the tenant, makes sure its routes are cached, then builds a fresh client for
        /// dbkey. Each call returns a new client, not a cached one, and an empty service_code stays
        /// empty in the cache key.
        /// </summary>
        public JySqlSugarClient Get(string dbkey, string tenantId="",string service_code = "")
        {
            if (dbkey == null)
            {
                throw new ArgumentNullException(nameof(dbkey));
            }

            // A blank tenantId falls back to the tenant held by TenantSharedBridge. If that is
            // blank too, the call fails before any routing happens.
            if (string.IsNullOrWhiteSpace(tenantId))
            {
                tenantId = TenantSharedBridge.Instance.Get();
            }

            if (string.IsNullOrWhiteSpace(tenantId))
            {
                throw new ArgumentException("can not find a match dbcontext!");
            }

            // This must run before the lookup below. It loads the tenant's routes into the shared
            // SugarClient cache the first time the tenant is seen with this service code.
            TenantDbConnInit(tenantId, service_code);

            // This key must be built exactly as in TenantDbConnInit, or the lookup misses the
            // cached entry.
            IEnumerable<DbContextRouteInformation> DbContextRoute = SugarClient.Instance.Get(tenantId + "|" + service_code);
            // The cache entry is absent when the router returned no routes, because
            // TenantDbConnInit stores nothing for an empty list.
            if (DbContextRoute == null||!DbContextRoute.Any()) throw new JyException("-1", "未查询到数据库配置信息");

            // Keys match without regard to case, and the first matching route wins when several
            // share a key.
            var DbRouteInformation = DbContextRoute.FirstOrDefault(it => it.DbKey.Equals(dbkey, StringComparison.OrdinalIgnoreCase)); 
            if(DbRouteInformation == null ) throw new JyException("-1", "未查询到数据库配置信息");

            // TryParse leaves enable false when the setting is absent or not a boolean. For
            // example, "true" or "True" turns decryption on, while "1" or a missing value leaves
            // the strings as stored.
            bool enable = false;
            bool.TryParse(_config["DbConfig:EnableEncryption"], out enable);
            var encryptionKey = _config["DbConfig:EncryptionKey"];

            // Every replica gets the same HitRate of 10, so none is weighted above another.
            // Replica strings are decrypted the same way as the main string.
            var slaveConn = new List<SlaveConnectionConfig>();
            if (DbRouteInformation.SlaveConnectionConfig != null && DbRouteInformation.SlaveConnectionConfig.Count > 0)
            {
                foreach (var item in DbRouteInformation.SlaveConnectionConfig)
                {
                    slaveConn.Add(new SlaveConnectionConfig() { ConnectionString = enable ?EncryptionHelper.DESDecrypt(item,encryptionKey) : item, HitRate = 10 });
                }
            }
            
            // DbType is parsed ignoring case, so a route value of "sqlserver" maps to
            // DbType.SqlServer. A name that is not a member of DbType makes Enum.Parse throw.
            var option = new SqlSugarDbConnectOption()
            {
                DbKey = DbRouteInformation.DbKey,               
                Default = DbRouteInformation.Default, 
                ConnectionString = enable ? EncryptionHelper.DESDecrypt(DbRouteInformation.ConnectionString, encryptionKey) : DbRouteInformation.ConnectionString,
                DbType = (DbType)Enum.Parse(typeof(DbType), DbRouteInformation.DbType, true),
                IsAutoCloseConnection = DbRouteInformation.IsAutoCloseConnection,
                SlaveConnectionConfigs = slaveConn
            };
            var client = new JySqlSugarClient(option);
            // Captures the resolved tenantId. For a client built for tenant "t1", inserting or
            // updating an entity by object whose tenant_id is null or empty writes "t1". A
            // non-empty tenant_id is kept, and other operation types are not touched.
            client.Aop.DataExecuting = (oldValue, entityInfo) =>
            {
                if (entityInfo.PropertyName == "tenant_id")
                {
                    if (entityInfo.OperationType == DataFilterType.InsertByObject||entityInfo.OperationType == DataFilterType.UpdateByObject)
                    {
                        var assignVal = entityInfo.EntityColumnInfo.PropertyInfo.GetValue(entityInfo.EntityValue);
                        if (assignVal == null || assignVal.ToString() == "")
                        {
                            entityInfo.SetValue(tenantId);
                        }
                    }
                }
            };
            return client;
        }

        /// <summary>
        /// Shared by both cache-filling methods, so they also wait on each other.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// The lock is static, so across all factory instances only one thread at a time checks and
        /// fills the cache. This keeps concurrent first requests from calling the router twice for
        /// one tenant. This cache is keyed by tenant id and the requested service code, so tenant
        /// "t1" with service code "orders" is cached under "t1|orders", and holds all of the
        /// tenant's routes for that service.
        /// </summary>
        private void TenantDbConnInit( string tenant_id, string service_code = "")
        {
            lock (lockObj)
            {
                if (tenant_id != null)
                {
                    //1.initialize connection
                    string cache_key = tenant_id + "|" + service_code;
                    if (!SugarClient.Instance.exists(cache_key))
                    {
                        // The router's own service_code is used for the fetch when none was given,
                        // but the cache key keeps the empty code: "t1|" rather than "t1|orders".
                        service_code = string.IsNullOrEmpty(service_code) ? _dbContextRouter.service_code : service_code;
                        List<DbContextRouteInformation> DbContextRouteInfo = _dbContextRouter.GetDbContextRoute(tenant_id, service_code);
                        // A null or empty result is not cached, so the router is asked again on
                        // the next call for this tenant.
                        if (DbContextRouteInfo != null && DbContextRouteInfo.Count > 0)
                        {
                            SugarClient.Instance.add(cache_key, DbContextRouteInfo);
                        }
                    }
                }
            }
        }

        #region version 2
        /// <summary>
        /// Follows the same flow as Get, but both arguments are required and no ambient tenant is
        /// used. Routes are fetched by tenant alone, with no service code.
        /// </summary>
        public JySqlSugarClient GetByTeantId(string dbkey, string tenantId)
        {
            if (dbkey == null)
            {
                throw new ArgumentNullException(nameof(dbkey));
            }
            if (tenantId == null)
            {
                throw new ArgumentNullException(nameof(tenantId));
            }

            TenantDbConnInit2(dbkey, tenantId);

            // Uses "-" as the separator, matching TenantDbConnInit2. Tenant "t1" with key "main"
            // reads "t1-main", an entry that holds only routes of that key.
            IEnumerable<DbContextRouteInformation> DbContextRoute = SugarClient.Instance.Get(tenantId+"-"+dbkey);
            if (DbContextRoute == null || !DbContextRoute.Any()) throw new JyException("-1", "未查询到数据库配置信息");

            var DbRouteInformation = DbContextRoute.FirstOrDefault(it => it.DbKey.Equals(dbkey, StringComparison.OrdinalIgnoreCase));
            if (DbRouteInformation == null) throw new JyException("-1", "未查询到数据库配置信息");

            bool enable = false;
            bool.TryParse(_config["DbConfig:EnableEncryption"], out enable);
            var encryptionKey = _config["DbConfig:EncryptionKey"];

            var slaveConn = new List<SlaveConnectionConfig>();
            if (DbRouteInformation.SlaveConnectionConfig != null && DbRouteInformation.SlaveConnectionConfig.Count > 0)
            {
                foreach (var item in DbRouteInformation.SlaveConnectionConfig)
                {
                    slaveConn.Add(new SlaveConnectionConfig() { ConnectionString = enable ? EncryptionHelper.DESDecrypt(item, encryptionKey) : item, HitRate = 10 });
                }
            }

            var option = new SqlSugarDbConnectOption()
            {
                DbKey = DbRouteInformation.DbKey,                
                Default = DbRouteInformation.Default,
        ConnectionString = enable ? EncryptionHelper.DESDecrypt(DbRouteInformation.ConnectionString, encryptionKey) : DbRouteInformation.ConnectionString,
                DbType = (DbType)Enum.Parse(typeof(DbType), DbRouteInformation.DbType, true),
                IsAutoCloseConnection = DbRouteInformation.IsAutoCloseConnection,
                SlaveConnectionConfigs = slaveConn
            };
            var client = new JySqlSugarClient(option);
            // Fills tenant_id the same way as in Get, using the tenantId argument.
            client.Aop.DataExecuting = (oldValue, entityInfo) =>
            {
                if (entityInfo.PropertyName == "tenant_id")
                {
                    if (entityInfo.OperationType == DataFilterType.InsertByObject || entityInfo.OperationType == DataFilterType.UpdateByObject)
                    {
                        var assignVal = entityInfo.EntityColumnInfo.PropertyInfo.GetValue(entityInfo.EntityValue);
                        if (assignVal == null || assignVal.ToString() == "")
                        {
                            entityInfo.SetValue(tenantId);
                        }
                    }
                }
            };
            return client;
        }

        /// <summary>
        /// 获取请求路由数据库连接信息（v1.1.1）
        /// </summary>
        /// <param name="dbkey"></param>
        /// <param name="tenant_id"></param>
        private void TenantDbConnInit2(string dbkey, string tenant_id)
        {
            // Fetches every route of the tenant but caches only those whose key matches dbkey,
            // giving one cache entry per tenant and key. A tenant with no route for dbkey gets no
            // entry, so the router is asked again on the next call.
            lock (lockObj)
            {
                if (tenant_id != null)
                {
                    //1.initialize connection
                    string cache_key = tenant_id + "-" + dbkey;
                    if (!SugarClient.Instance.exists(cache_key))
                    {
                        List<DbContextRouteInformation> DbContextRouteInfo = _dbContextRouter.GetDbContextRoute(tenant_id);
                        if (DbContextRouteInfo != null && DbContextRouteInfo.Count > 0)
                        {
                            var matchedRoutes = DbContextRouteInfo.Where(w => w.DbKey.Equals(dbkey, StringComparison.OrdinalIgnoreCase));
                            if (matchedRoutes != null && matchedRoutes.Count() > 0)
                            {
                                SugarClient.Instance.add(cache_key, matchedRoutes.ToList());
                            } 
                        }
                    }
                }
            }
        }
        #endregion
    }
}
