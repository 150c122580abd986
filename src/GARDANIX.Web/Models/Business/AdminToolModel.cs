/*
 * Gathers facts for an admin screen: it runs the database upgrade through GARDANIXDatabaseManagers
 * and reports it, and it reads machine details from the network API, the running assembly, the
 * runtime and Linux files under /sys and /proc. ReadFirstLine turns an unreadable file into an
 * empty string, so the readers of those files give empty or zero values instead of throwing on a
 * machine without them. Dispose holds nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using GARDANIX.Web.Models.DataClasses;
using GARDANIXDataBusiness.BusinessLogic;

namespace GARDANIX.Web.Models.Business
{
    public class AdminToolModel : IDisposable
    {
        public UpgradeDBStatusForUI UpgradeDatabase(bool isUpgradingDatabase)
        {
            // StartTime and EndTime are local time, as text in the server's culture format.
            var status = new UpgradeDBStatusForUI { IsUpgradingDatabase = isUpgradingDatabase, StartTime = DateTime.Now.ToString() };
            using (var manager = new GARDANIXDatabaseManagers())
            {
                manager.CreateOrUpgradeDatabase();
            }
            // The report shows the version constant rather than a version read back from the
            // database; if CreateOrUpgradeDatabase throws, no status is returned at all.
            status.UpgradeSteps = "Database version " + GARDANIXDatabaseManagers.CURRENT_DATABASE_VERSION;
            status.UpgradePercent = 100;
            status.EndTime = DateTime.Now.ToString();
            return status;
        }

        public class SimpleMACAddress
        {
            public string Name { get; set; }
            public string MACAddress { get; set; }
        }

        public class SimpleHardwareStatus
        {
            public string MachineName { get; set; }
            public string OSVersion { get; set; }
            public int ProcessorCount { get; set; }
            public string Processor { get; set; }
            public long TotalMemoryMB { get; set; }
        }

        /// <summary>The network cards of this machine that have a hardware address.</summary>
        public IEnumerable<SimpleMACAddress> GetMacAddressList()
        {
            // Loopback cards and cards with an empty hardware address are dropped; the address is
            // written as hex pairs joined by dashes, e.g. 00-1A-2B-3C-4D-5E.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0)
                .Select(n => new SimpleMACAddress { Name = n.Name, MACAddress = BitConverter.ToString(n.GetPhysicalAddress().GetAddressBytes()) })
                .ToList();
        }

        /// <summary>The serial number the firmware reports, or "" where it cannot be read.</summary>
        public string GetNUCSerialNumber()
        {
            return ReadFirstLine("/sys/class/dmi/id/product_serial");
        }

        public string GetInstallationVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string GetInstallationDate()
        {
            // The last write time of the assembly file serves as the installation date, in local
            // time.
            return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString();
        }

        public SimpleHardwareStatus GetHardwareStatus()
        {
            // The first line of /proc/meminfo reads like "MemTotal: 16318480 kB", so the second
            // token is the total in KB; a missing file gives an empty array.
            var memory = ReadFirstLine("/proc/meminfo").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            long totalKB;
            // Processor is the first "model name" value in /proc/cpuinfo, or null without the
            // file; TotalMemoryMB is KB / 1024, e.g. 16318480 KB gives 15936 MB, and 0 when the
            // token is missing or does not parse.
            return new SimpleHardwareStatus
            {
                MachineName = Environment.MachineName,
                OSVersion = Environment.OSVersion.ToString(),
                ProcessorCount = Environment.ProcessorCount,
                Processor = File.Exists("/proc/cpuinfo") ? File.ReadLines("/proc/cpuinfo").Where(l => l.StartsWith("model name")).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault() : null,
                TotalMemoryMB = memory.Length > 1 && long.TryParse(memory[1], out totalKB) ? totalKB / 1024 : 0
            };
        }

        public string GetDBType()
        {
            // Reports the version of the loaded SQLite library, not of any database file.
            return "SQLite " + SQLiteConnection.SQLiteVersion;
        }

        /// <summary>Whether a network connection is up; no outside host is contacted.</summary>
        public static bool CheckForInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// The first line of the file, or an empty string for an empty file or for any read failure
        /// such as a missing path.
        /// </summary>
        private static string ReadFirstLine(string path)
        {
            try
            {
                return File.ReadLines(path).FirstOrDefault() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public void Dispose()
        {
        }
    }
}
