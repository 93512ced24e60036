/*
 * Tests the multi-tenant client factory, each test on a fresh container, with routes taken from
 * configuration under TenantRouter:Tenants or from RecordingRouter. They cover key and DbType
 * matching, decrypted route connections, the ambient tenant, the exception type for each bad
 * input, router calls per service code, caching in GetByTeantId, and the DataExecuting hook that
 * fills tenant_id.
 */
using BelteLin.Core;
using BelteLin.DbContext.Router.Abstractions;
using BelteLin.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace BelteLin.DbContext.SqlSugar.Tests
{
    public class SqlSugarDbContextMultiTenantTests
    {
        /// <summary>
        /// Encryption is on, with the key set under DbConfig:EncryptionKey, so route and replica
        /// connection strings are ciphertext. Tenant t-get owns one route, order, with one replica;
        /// t-ambient owns only main, which the missing-route test relies on.
        /// </summary>
        private static readonly IConfiguration Routes = SqlSugarDbContextTests.Config(new Dictionary<string, string>
        {
            ["DbConfig:EnableEncryption"] = "true",
            ["DbConfig:EncryptionKey"] = "12345678",
            ["TenantRouter:Tenants:t-get:0:DbKey"] = "order",
            ["TenantRouter:Tenants:t-get:0:DbType"] = "postgresql",
            ["TenantRouter:Tenants:t-get:0:ConnectionString"] = "9VYwSLO9yH9X0K5hxizLwL9OVSLwBIHQ",
            ["TenantRouter:Tenants:t-get:0:SlaveConnectionConfig:0"] = "lOWhAqF3k5UGB+/mIDso1g==",
            ["TenantRouter:Tenants:t-ambient:0:DbKey"] = "main",
            ["TenantRouter:Tenants:t-ambient:0:DbType"] = "MySql",
            ["TenantRouter:Tenants:t-ambient:0:ConnectionString"] = "9VYwSLO9yH9X0K5hxizLwL9OVSLwBIHQ",
        });

        /// <summary>
        /// No routes and no encryption, so RecordingRouter is the only source of routes and its
        /// plain connection strings are used as given.
        /// </summary>
        private static readonly IConfiguration Plain = SqlSugarDbContextTests.Config(new Dictionary<string, string>());

        private static ISqlSugarDbContextMultiTenantFactory Factory(IConfiguration config, IDbContextRouter router = null)
        {
            var services = new ServiceCollection().AddSingleton(config);
            if (router == null)
                services.AddSingleton<IDbContextRouter, ConfigDbContextRouter>();
            else
                services.AddSingleton(router);
            new JTBuilder(services, config).AddSqlSugarDbContextMultiTenant();
            return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ISqlSugarDbContextMultiTenantFactory>();
        }

        /// <summary>
        /// Records what it is asked and gives one route, "main", for any tenant.
        /// </summary>
        private class RecordingRouter : IDbContextRouter
        {
            public int Calls;
            public string AskedServiceCode;

            public string service_code => "orders";

            public List<DbContextRouteInformation> GetDbContextRoute(string tenant_id, string service_code = "")
            {
                Calls++;
                AskedServiceCode = service_code;
                // Puts the tenant id in the connection string, so a test can see which tenant the
                // route was built for.
                return new List<DbContextRouteInformation> { new DbContextRouteInformation { DbKey = "main", DbType = "MySql", ConnectionString = "Server=" + tenant_id } };
            }
        }

        private class Order
        {
            public string tenant_id { get; set; }
        }

        [Fact]
        public void Get_BuildsTheTenantsClientWithDecryptedConnections()
        {
            // The key is given in upper case and DbType is in lower case in configuration, yet
            // both match, so the factory compares them ignoring case.
            var config = Factory(Routes).Get("ORDER", "t-get").CurrentConnectionConfig;

            Assert.Equal(DbType.PostgreSQL, config.DbType);
            Assert.Equal("Server=db;Database=main", config.ConnectionString);
            var replica = Assert.Single(config.SlaveConnectionConfigs);
            Assert.Equal("Server=replica", replica.ConnectionString);
            // No hit rate is configured for the replica, so 10 is what the factory assigns.
            Assert.Equal(10, replica.HitRate);
        }

        [Fact]
        public async Task Get_UsesTheAmbientTenantWhenNoneIsGiven()
        {
            var factory = Factory(Routes);

            // Set runs inside Task.Run, so the AsyncLocal value stays in that flow and the test
            // thread keeps no ambient tenant.
            var client = await Task.Run(() =>
            {
                TenantSharedBridge.Instance.Set("t-ambient");
                return factory.Get("main");
            });

            Assert.Equal("main", client.DbKey);
        }

        [Fact]
        public void Get_ThrowsForAMissingKeyTenantOrRoute()
        {
            var factory = Factory(Routes);

            Assert.Throws<ArgumentNullException>(() => factory.Get(null, "t-ambient"));
            // With no tenant argument and none set on this flow the factory throws
            // ArgumentException. An unknown tenant, or a tenant without the key, throws
            // JyException; Assert.Throws checks the exact type.
            Assert.Throws<ArgumentException>(() => factory.Get("main"));
            Assert.Throws<JyException>(() => factory.Get("main", "t-none"));
            Assert.Throws<JyException>(() => factory.Get("order", "t-ambient"));
        }

        [Fact]
        public void Get_AsksTheRouterOnceForEachServiceCodeWithTheGivenElseItsOwn()
        {
            var router = new RecordingRouter();
            var factory = Factory(Plain, router);

            factory.Get("main", "t-code", "billing");
            // The repeat with the same tenant and service code is answered without asking the
            // router.
            factory.Get("main", "t-code", "billing");
            Assert.Equal(1, router.Calls);
            Assert.Equal("billing", router.AskedServiceCode);

            // Without a service code the router's own code, orders, is used; it differs from
            // billing and so needs a second call.
            factory.Get("main", "t-code");
            Assert.Equal(2, router.Calls);
            Assert.Equal("orders", router.AskedServiceCode);
        }

        [Fact]
        public void GetByTeantId_CachesTheTenantsRouteForTheKey()
        {
            var router = new RecordingRouter();
            var factory = Factory(Plain, router);

            factory.GetByTeantId("MAIN", "t-byid");
            // The second call for the same key and tenant reuses the first route, so the router is
            // asked only once.
            var client = factory.GetByTeantId("MAIN", "t-byid");

            Assert.Equal("Server=t-byid", client.CurrentConnectionConfig.ConnectionString);
            Assert.Equal(1, router.Calls);
        }

        [Fact]
        public void DataExecuting_FillsAnEmptyTenantIdOnInsertAndUpdate()
        {
            var client = Factory(Routes).Get("main", "t-ambient");
            var column = new EntityColumnInfo { PropertyInfo = typeof(Order).GetProperty("tenant_id") };
            // Runs the client's DataExecuting hook on the tenant_id column of a new Order and
            // returns the value the column ends with.
            Func<DataFilterType, string, string> write = (type, value) =>
            {
                var order = new Order { tenant_id = value };
                client.Aop.DataExecuting(value, new DataFilterModel { PropertyName = "tenant_id", OperationType = type, EntityColumnInfo = column, EntityValue = order });
                return order.tenant_id;
            };

            // Empty and null ids are filled with the client's tenant on insert and update. An id
            // that is already set is kept, and deletes are left alone.
            Assert.Equal("t-ambient", write(DataFilterType.InsertByObject, ""));
            Assert.Equal("t-ambient", write(DataFilterType.UpdateByObject, null));
            Assert.Equal("other", write(DataFilterType.InsertByObject, "other"));
            Assert.Null(write(DataFilterType.DeleteByObject, null));
        }
    }
}
