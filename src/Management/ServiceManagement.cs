/*
 * Builds the watched list once and has a timer call Check on every entry. GetStatus returns that
 * same list.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using Server.Models;

namespace Server.Management
{
    /// <summary>
    /// The Windows services named in the WatchedServices setting, checked every minute from
    /// application start.
    /// </summary>
    public static class ServiceManagement
    {
        /// <summary>
        /// For example, "a, ,b" gives two entries, a and b. If the setting is absent, Split is
        /// called on null and this throws.
        /// </summary>
        private static readonly List<WServiceStatus> services = ConfigurationManager.AppSettings["WatchedServices"]
            .Split(',').Where(name => name.Trim().Length > 0).Select(name => new WServiceStatus(name.Trim())).ToList();

        private static Timer timer;

        public static void Start()
        {
            timer = new Timer(state => services.ForEach(service => service.Check()), null, 0, 60000);
        }

        public static ICollection<WServiceStatus> GetStatus()
        {
            return services;
        }
    }
}
