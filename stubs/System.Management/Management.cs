// Stand-in for Windows' WMI (System.Management), whose Mono build only throws NotImplementedException.
// It answers the four WMI classes that Form1 asks for, read from this Linux machine.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return ManagementObjectCollection.Of(className);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string className;

        // Takes "Select * from CLASS".
        public ManagementObjectSearcher(string queryString)
        {
            // Only the last word of the query is kept as the class name, so a WHERE clause is
            // ignored here, unlike WMI, which filters by it.
            className = queryString.Split(' ').Last();
        }

        public ManagementObjectCollection Get()
        {
            return ManagementObjectCollection.Of(className);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        internal static ManagementObjectCollection Of(string className)
        {
            var instances = new ManagementObjectCollection();
            // An unknown class gives an empty collection here, whereas WMI reports an invalid
            // class with a ManagementException.
            switch (className)
            {
                case "Win32_NetworkAdapterConfiguration":
                    foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces().Where(a => a.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    {
                        var addresses = adapter.GetIPProperties().UnicastAddresses.Select(u => u.Address)
                            .OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).ToList();
                        bool ipEnabled = adapter.OperationalStatus == OperationalStatus.Up && addresses.Any(a => a.AddressFamily == AddressFamily.InterNetwork);
                        string mac = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                        instances.Add(new ManagementObject("IPEnabled", ipEnabled, "IPAddress", addresses.Select(a => a.ToString()).ToArray(), "MACAddress", mac));
                    }
                    break;
                case "Win32_Processor":
                    string cpu = Field(File.ReadAllLines("/proc/cpuinfo"), "model name") ?? Field(Lscpu(), "Model name");
                    instances.Add(new ManagementObject("Name", cpu));
                    break;
                case "Win32_PhysicalMemory":
                    long kilobytes = long.Parse(Field(File.ReadAllLines("/proc/meminfo"), "MemTotal").Split(' ')[0]);
                    // A single object carrying the machine's total memory, unlike WMI, which gives
                    // one Win32_PhysicalMemory instance per memory module.
                    instances.Add(new ManagementObject("Capacity", (ulong)kilobytes * 1024));
                    break;
                case "Win32_DiskDrive":
                    foreach (string disk in Directory.GetDirectories("/sys/block").Where(d => Directory.Exists(d + "/device")))
                    {
                        string model = File.Exists(disk + "/device/model") ? File.ReadAllText(disk + "/device/model").Trim()
                            : File.ReadAllLines(disk + "/device/uevent").First(l => l.StartsWith("DRIVER=")).Substring(7);
                        instances.Add(new ManagementObject("Model", model));
                    }
                    break;
            }
            return instances;
        }

        // The value after "name:" on the first line that starts with name, or null.
        private static string Field(IEnumerable<string> lines, string name)
        {
            string line = lines.FirstOrDefault(l => l.StartsWith(name));
            return line == null ? null : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        private static string[] Lscpu()
        {
            var start = new ProcessStartInfo("lscpu") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var lscpu = Process.Start(start))
            {
                return lscpu.StandardOutput.ReadToEnd().Split('\n');
            }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();

        // Takes name, value pairs.
        internal ManagementObject(params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                Properties[(string)namesAndValues[i]] = new PropertyData { Value = namesAndValues[i + 1] };
            }
        }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here, not the
            // ManagementException that WMI throws.
            get { return Properties[propertyName].Value; }
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }
}
