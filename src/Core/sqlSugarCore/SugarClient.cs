/*
 * Keeps lists of tenant routes in one process-wide instance, under string keys the caller chooses.
 * Entries are added or replaced, and this class never removes them; concurrent callers share them
 * through ConcurrentDictionary.
 */
using BelteLin.DbContext.Router.Abstractions;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BelteLin.Core.sqlSugarCore
{
    /// <summary>
    /// The process-wide cache of tenant routes.
    /// </summary>
    public class SugarClient
    {
        private readonly ConcurrentDictionary<string, List<DbContextRouteInformation>> _routes = new ConcurrentDictionary<string, List<DbContextRouteInformation>>();

        public static SugarClient Instance { get; } = new SugarClient();

        public bool exists(string key)
        {
            return _routes.ContainsKey(key);
        }

        public void add(string key, List<DbContextRouteInformation> routes)
        {
            // Indexer assignment overwrites an existing entry, so the last add for a key wins.
            _routes[key] = routes;
        }

        /// <summary>
        /// Returns the routes cached under key, or null.
        /// </summary>
        public List<DbContextRouteInformation> Get(string key)
        {
            _routes.TryGetValue(key, out var routes);
            return routes;
        }
    }
}
