// Stand-in for the update service and its generated client (Auto_Updater.AutoUpdateChecker):
// the server can't be had. It answers from a catalogue file whose path is the environment
// variable AUTOUPDATE_CATALOGUE; lines (# starts a comment):
//   product <id> <latest version>
//   registration <CLSID> <end of free upgrades, yyyy-MM-dd>
// No variable or no file means the service is unreachable (WebException).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace Auto_Updater.AutoUpdateChecker
{
    public class ServerProductSend
    {
        public string Id { get; set; }
        public Guid CLSID { get; set; }
    }

    /// <summary>
    /// The service's answer for one product.
    /// </summary>
    public class ServerProduct
    {
        public string Id { get; set; }
        public string LatestVersion { get; set; }

        /// <summary>
        /// End of the free-upgrade period of the sent registration; MinValue when unregistered.
        /// </summary>
        public DateTime UpgradeExpires { get; set; }

        /// <summary>
        /// When upgrade notices are due: a month before the end, on it, a month and three months after.
        /// </summary>
        public DateTime[] NotificationDates { get; set; }
    }

    public class ServerProducts
    {
        public ServerProduct[] Items { get; set; }
    }

    public class Checker
    {
        public ServerProducts GetServerProducts(ServerProductSend[] products)
        {
            string path = Environment.GetEnvironmentVariable("AUTOUPDATE_CATALOGUE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new WebException("The update service is unreachable (no catalogue at '" + path + "').");
            var versions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var expiries = new Dictionary<Guid, DateTime>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(new[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 3 || f[0].StartsWith("#")) continue;
                if (f[0] == "product") versions[f[1]] = f[2];
                else if (f[0] == "registration") expiries[new Guid(f[1])] = DateTime.ParseExact(f[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            var answer = new List<ServerProduct>();
            foreach (ServerProductSend sent in products)
            {
                string latest;
                if (!versions.TryGetValue(sent.Id, out latest)) continue;
                DateTime end;
                if (sent.CLSID == Guid.Empty || !expiries.TryGetValue(sent.CLSID, out end)) end = DateTime.MinValue;
                bool registered = end != DateTime.MinValue;
                answer.Add(new ServerProduct
                {
                    Id = sent.Id,
                    LatestVersion = latest,
                    UpgradeExpires = end,
                    NotificationDates = registered ? new[] {end.AddDays(-30), end, end.AddDays(30), end.AddDays(91)} : new DateTime[0]
                });
            }
            return new ServerProducts {Items = answer.ToArray()};
        }
    }
}
