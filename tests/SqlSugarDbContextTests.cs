/*
 * Tests the configured-database factory built from in-memory configuration, mostly two databases
 * under DbConfig:Db where the second is marked Default. They cover key lookup regardless of case
 * and the exception types for unknown keys, null keys and missing configuration. They also cover
 * decryption of connection strings, reading another section through a builder, the registration
 * lifetime, and which database a repository picks.
 */
using BelteLin.Core.sqlSugarCore;
using BelteLin.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System;
using System.Collections.Generic;
using Xunit;

namespace BelteLin.DbContext.SqlSugar.Tests
{
    public class SqlSugarDbContextTests
    {
        /// <summary>
        /// Shared with the multi-tenant tests, which build their configuration through it.
        /// </summary>
        internal static IConfiguration Config(Dictionary<string, string> values)
        {
            return new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        }

        /// <summary>
        /// Only order is Default, and it is listed second, so a repository that lands on order
        /// shows that Default wins over list order.
        /// </summary>
        private static readonly Dictionary<string, string> TwoDatabases = new Dictionary<string, string>
        {
            ["DbConfig:Db:0:DbKey"] = "main",
            ["DbConfig:Db:0:DbType"] = "MySql",
            ["DbConfig:Db:0:ConnectionString"] = "Server=main",
            ["DbConfig:Db:1:DbKey"] = "order",
            ["DbConfig:Db:1:DbType"] = "PostgreSQL",
            ["DbConfig:Db:1:ConnectionString"] = "Server=order",
            ["DbConfig:Db:1:Default"] = "true",
        };

        private static ISqlSugarDbContextFactory Factory(Dictionary<string, string> values)
        {
            var services = new ServiceCollection();
            services.AddSqlSugarDbContext(Config(values));
            return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ISqlSugarDbContextFactory>();
        }

        [Fact]
        public void Get_ReturnsTheConfiguredClientForAKeyInAnyCase()
        {
            // Asked for ORDER, the factory returns the client whose DbKey is order, so keys match
            // ignoring case and the stored key keeps its configured case.
            var client = Factory(TwoDatabases).Get("ORDER");

            Assert.Equal("order", client.DbKey);
            Assert.Equal("Server=order", client.CurrentConnectionConfig.ConnectionString);
            Assert.Equal(DbType.PostgreSQL, client.CurrentConnectionConfig.DbType);
        }

        [Fact]
        public void Get_ThrowsForAnUnknownOrNullKey()
        {
            var factory = Factory(TwoDatabases);

            // An unknown key throws ArgumentException and a null key throws ArgumentNullException;
            // Assert.Throws requires these exact types.
            Assert.Throws<ArgumentException>(() => factory.Get("missing"));
            Assert.Throws<ArgumentNullException>(() => factory.Get(null));
        }

        [Fact]
        public void AddSqlSugarDbContext_ThrowsWhenTheSectionIsMissing()
        {
            var config = Config(new Dictionary<string, string>());

            // Assert.Throws<Exception> requires the base Exception itself, and it must be thrown
            // during registration rather than later when the factory is resolved.
            Assert.Throws<Exception>(() => new ServiceCollection().AddSqlSugarDbContext(config));
        }

        [Fact]
        public void AddSqlSugarDbContext_DecryptsConnectionStringsWhenEncryptionIsOn()
        {
            // Decryption runs when DbConfig:EnableEncryption is true, using the key from
            // DbConfig:EncryptionKey; the assertion holds the expected plain text.
            var client = Factory(new Dictionary<string, string>
            {
                ["DbConfig:EnableEncryption"] = "true",
                ["DbConfig:EncryptionKey"] = "12345678",
                ["DbConfig:Db:0:DbKey"] = "main",
                ["DbConfig:Db:0:ConnectionString"] = "9VYwSLO9yH9X0K5hxizLwL9OVSLwBIHQ",
            }).Get("main");

            Assert.Equal("Server=db;Database=main", client.CurrentConnectionConfig.ConnectionString);
        }

        [Fact]
        public void AddSqlSugarDbContext_OnABuilderReadsTheGivenSection()
        {
            var services = new ServiceCollection();
            var config = Config(new Dictionary<string, string>
            {
                ["Other:Db:0:DbKey"] = "report",
                ["Other:Db:0:DbType"] = "Sqlite",
            });
            // The section path, Other:Db, is given whole, and a transient registration can be
            // resolved from the root provider.
            new JTBuilder(services, config).AddSqlSugarDbContext(ServiceLifetime.Transient, "Other:Db");

            var client = services.BuildServiceProvider().GetRequiredService<ISqlSugarDbContextFactory>().Get("report");

            Assert.Equal(DbType.Sqlite, client.CurrentConnectionConfig.DbType);
        }

        [Fact]
        public void AddSqlSugarDbContext_FollowsTheLifetime()
        {
            var singleton = new ServiceCollection().AddSqlSugarDbContext(Config(TwoDatabases), ServiceLifetime.Singleton).BuildServiceProvider();
            var first = singleton.CreateScope().ServiceProvider.GetRequiredService<ISqlSugarDbContextFactory>();

            // With a singleton lifetime, two scopes return the same factory instance.
            Assert.Same(first, singleton.CreateScope().ServiceProvider.GetRequiredService<ISqlSugarDbContextFactory>());
            // A lifetime value outside the enum registers nothing at all.
            Assert.Empty(new ServiceCollection().AddSqlSugarDbContext(Config(TwoDatabases), (ServiceLifetime)7));
        }

        private class Order
        {
        }

        [Fact]
        public void RepositoryFactory_GivesARepositoryOnTheDefaultDatabase()
        {
            var services = new ServiceCollection().AddSqlSugarDbContext(Config(TwoDatabases)).AddSqlSugarDbRepository();

            var repository = services.BuildServiceProvider().GetRequiredService<ISqlSugarDbRepositoryFactory>().Get<Order>();

            // The repository uses order, the Default entry, even though main comes first.
            Assert.Equal("order", repository.DbContext.DbKey);
        }
    }
}
