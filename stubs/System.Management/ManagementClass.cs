// Stand-in for WMI (System.Management) off Windows: Win32_Processor from /proc/cpuinfo and the
// host name, Win32_DiskDrive from /sys/block.
namespace System.Management
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// A WMI class, whose instances are read from this machine.
    /// </summary>
    public class ManagementClass
    {
        private readonly string _className;

        /// <summary>
        /// Creates the class of the given name.
        /// </summary>
        /// <param name="path">Name of the class: Win32_Processor or Win32_DiskDrive.</param>
        public ManagementClass(string path)
        {
            _className = path;
        }

        /// <summary>
        /// Gets the instances of the class.
        /// </summary>
        /// <returns>The instances.</returns>
        public ManagementObjectCollection GetInstances()
        {
            switch (_className)
            {
                case "Win32_Processor":
                    return GetProcessors();
                case "Win32_DiskDrive":
                    return GetDiskDrives();
                // Only Win32_Processor and Win32_DiskDrive are built in this stub, and any other
                // name throws NotSupportedException, whereas System.Management queries WMI for
                // whatever class the path names.
                default:
                    throw new NotSupportedException(_className + " is not read by this stand-in for WMI");
            }
        }

        private static ManagementObjectCollection GetProcessors()
        {
            // "key : value" lines, one block per logical processor; the first block describes the CPU
            var info = new Dictionary<string, string>();
            uint processors = 0;
            foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }

                string key = line.Substring(0, colon).Trim();
                if (key == "processor")
                {
                    processors++;
                }

                info.TryAdd(key, line.Substring(colon + 1).Trim());
            }

            string maxFreqKHz = ReadText("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq");
            string mhz = maxFreqKHz.Length > 0 ? (ulong.Parse(maxFreqKHz) / 1000).ToString() : Field(info, "cpu MHz").Split('.')[0];
            string cores = Field(info, "cpu cores");
            string[] idKeys = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU variant", "CPU part", "CPU revision" };

            var cpu = new ManagementObject();
            cpu["DeviceID"] = "CPU0";
            cpu["Name"] = Field(info, "model name");
            cpu["NumberOfCores"] = cores.Length > 0 ? uint.Parse(cores) : processors;
            cpu["DataWidth"] = Environment.Is64BitOperatingSystem ? 64u : 32u;
            // MaxClockSpeed is stored as a string of MHz in this stub, whereas WMI gives it as a
            // uint32.
            cpu["MaxClockSpeed"] = mhz;
            // ProcessorId here joins /proc/cpuinfo fields with dashes, unlike WMI, which reports a
            // CPUID-derived hex value.
            cpu["ProcessorId"] = string.Join("-", idKeys.Where(info.ContainsKey).Select(key => info[key]));
            cpu["SystemName"] = Environment.MachineName;
            cpu["UniqueId"] = Field(info, "Serial");
            // One instance is returned here however many sockets the machine has, while WMI gives
            // one Win32_Processor per socket.
            return new ManagementObjectCollection { cpu };
        }

        private static ManagementObjectCollection GetDiskDrives()
        {
            var disks = new ManagementObjectCollection();
            foreach (string block in Directory.GetDirectories("/sys/block").OrderBy(name => name, StringComparer.Ordinal))
            {
                // loop, ram, zram, device-mapper and other virtual block devices live under /devices/virtual
                string devicePath = new DirectoryInfo(block).ResolveLinkTarget(true)?.FullName ?? block;
                if (devicePath.Contains("/devices/virtual/"))
                {
                    continue;
                }

                bool removable = ReadText(Path.Combine(block, "removable")) == "1";
                var capabilities = new List<ushort> { 3 };  // random access
                if (ReadText(Path.Combine(block, "ro")) == "0")
                {
                    capabilities.Add(4);  // supports writing
                }

                if (removable)
                {
                    capabilities.Add(7);  // supports removable media
                }

                string subsystem = new DirectoryInfo(Path.Combine(block, "device", "subsystem")).ResolveLinkTarget(true)?.Name ?? string.Empty;
                string serial = ReadText(Path.Combine(block, "device", "serial"));

                var disk = new ManagementObject();
                disk["Index"] = (uint)disks.Count;
                disk["Model"] = ReadText(Path.Combine(block, "device", "model"));
                disk["SerialNumber"] = serial.Length > 0 ? serial : ReadText(Path.Combine(block, "serial"));
                disk["InterfaceType"] = devicePath.Contains("/usb") ? "USB" : subsystem.ToUpperInvariant();
                disk["MediaType"] = removable ? "Removable Media" : "Fixed hard disk media";
                disk["Capabilities"] = capabilities.ToArray();
                disks.Add(disk);
            }

            return disks;
        }

        private static string Field(Dictionary<string, string> info, string key)
        {
            string value;
            return info.TryGetValue(key, out value) ? value : string.Empty;
        }

        private static string ReadText(string fileName)
        {
            return File.Exists(fileName) ? File.ReadAllText(fileName).Trim() : string.Empty;
        }
    }
}
