/*
 * Resolves database clients for a key and a tenant id taken from the command line, and prints
 * their settings. It loads appsettings.json from the output directory and registers
 * ConfigDbContextRouter as the source of tenant routes. It adds the configured-database factory,
 * the multi-tenant factory and the repository factory to one collection, then resolves all three
 * from one scope. The tenant id is stored on TenantSharedBridge before the tenant lookups, because
 * the lookup without a tenant argument reads it. Any exception ends the run with its message and
 * exit code 1.
 */
using BelteLin.Core;
using BelteLin.Core.sqlSugarCore;
using BelteLin.DbContext;
using BelteLin.DbContext.Router.Abstractions;
using BelteLin.DbContext.SqlSugar;
using BelteLin.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Example
{
    /// <summary>
    /// Prints the clients the library gives for a database key and a tenant id.
    /// </summary>
    public static class Program
    {
        private class Order
        {
        }

        public static int Main(string[] args)
        {
            // Exactly two arguments are needed; any other count prints the usage line and returns
            // 1 before configuration is read.
            if (args.Length != 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- <dbkey> <tenantId>");
                return 1;
            }

            var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            var services = new ServiceCollection();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddSingleton<IDbContextRouter, ConfigDbContextRouter>();
            var builder = new JTBuilder(services, configuration);
            builder.AddSqlSugarDbContext();
            builder.AddSqlSugarDbContextMultiTenant();
            services.AddSqlSugarDbRepository();

            using (var scope = services.BuildServiceProvider().CreateScope())
            {
                var provider = scope.ServiceProvider;
                try
                {
                    Print("configured", provider.GetRequiredService<ISqlSugarDbContextFactory>().Get(args[0]));
                    // Prints only the key of the client the repository chose: the one marked
                    // Default, else the first one it was given.
                    Console.WriteLine("repository: " + provider.GetRequiredService<ISqlSugarDbRepositoryFactory>().Get<Order>().DbContext.DbKey);
                    var tenants = provider.GetRequiredService<ISqlSugarDbContextMultiTenantFactory>();
                    TenantSharedBridge.Instance.Set(args[1]);
                    Print("tenant", tenants.Get(args[0]));
                    Print("tenant by id", tenants.GetByTeantId(args[0], args[1]));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    return 1;
                }
            }
            return 0;
        }

        private static void Print(string label, JySqlSugarClient client)
        {
            var config = client.CurrentConnectionConfig;
            Console.WriteLine($"{label}: {client.DbKey} {config.DbType} {config.ConnectionString}");
            // This is null when no replicas are configured, so the loop is guarded.
            if (config.SlaveConnectionConfigs != null)
            {
                foreach (var replica in config.SlaveConnectionConfigs)
                {
                    Console.WriteLine($"  replica: {replica.ConnectionString} (HitRate {replica.HitRate})");
                }
            }
        }
    }
}
