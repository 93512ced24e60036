/*
 * Finds one JySqlSugarClient among all those the container registered, by database key. The
 * container passes every registered client to the constructor, and Get scans them on each call,
 * comparing keys without regard to case.
 */
using BelteLin.Core;
using BelteLin.Core.sqlSugarCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelteLin.DbContext.SqlSugar
{
    /// <summary>
    /// Implement of ISqlSugarDbContextFactory
    /// </summary>
    public class SqlSugarDbContextFactory : ISqlSugarDbContextFactory
    {
        private readonly IEnumerable<JySqlSugarClient> _clients;

        public SqlSugarDbContextFactory(IEnumerable<JySqlSugarClient> clients)
        {
            _clients = clients;
        }

        public JySqlSugarClient Get(string dbkey)
        {
            if (dbkey == null)
            {
                throw new ArgumentNullException(nameof(dbkey));
            }

            // When two clients share a key, such as "Main" and "main", the one registered first is
            // returned.
            var client = _clients
                        .Where(it => it.DbKey.Equals(dbkey, StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault();

            if (client == null)
            {
                throw new ArgumentException($"{dbkey}:can not find a match dbcontext!");
            }

            return client;
        }
    }
}
