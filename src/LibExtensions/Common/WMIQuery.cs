/*
 * Gathers disk, processor and Ethernet adapter details from WMI and the network stack once per
 * process, and exposes them through a lazily created singleton. The private constructor starts a
 * background task that runs InitHddInfo, InitCPUInfo and InitMacInfo in that order, filling sorted
 * lists and picking the first entry of each list as the "lowest" one. Every public getter first
 * waits on a manual-reset event that the task sets when it finishes, whether it succeeded or not.
 * A thread abort sets a flag that skips the remaining steps. Property reads go through helpers
 * that turn failures into empty or zero values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Keysight.SA.Ccl.Common
{
    internal class WMIQuery
    {
        /// <summary>
        /// Set by HandleThreadAbortException after an abort; the background task checks it before
        /// each Init step, so an abort skips the steps still to come.
        /// </summary>
        private bool _initThreadAborted;
        /// <summary>
        /// The first entries of _hddInfo, _cpuInfo and _nicInfo. Each stays null when its list is
        /// empty or its step never ran.
        /// </summary>
        private InstDiskDriveInfo _lowestFixedDisk = null;
        private InstCpuInfo _lowestCpu = null;
        private NetworkInterface _lowestMacAddress = null;

        public static WMIQuery Instance
        {
            get
            {
                // Double-checked locking. The unlocked test avoids the lock once the instance
                // exists. The second test inside the lock stops two threads that both saw null
                // from each building an instance, which would start a second query task.
                if (_instance == null)
                {
                    lock (_stateLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new WMIQuery();
                        }
                    }
                }

                return _instance;
            }
        }

        public InstDiskDriveInfo MainHddInfo
        {
            get
            {
                // Blocks with no timeout until the background task sets the event. Call
                // WaitForInitialization first to bound the wait. The result is null when no fixed,
                // non-USB disk was found.
                _initializationComplete.WaitOne();
                return _lowestFixedDisk; }
        }

        public IEnumerable<InstDiskDriveInfo> HddInfo
        {
            get {
                _initializationComplete.WaitOne();
                // Returns a copy in ascending Index order, so callers cannot change the cached
                // list.
                return new List<InstDiskDriveInfo>(_hddInfo.Values);
            }
        }

        public InstCpuInfo MainCpuInfo 
        { 
            get
            {
                _initializationComplete.WaitOne();
                return _lowestCpu;
            }
        }

        public IEnumerable<InstCpuInfo> CpuInfo
        {
            get { 
                _initializationComplete.WaitOne();
                // Returns a copy ordered by DeviceId, the key of _cpuInfo.
                return new List<InstCpuInfo>(_cpuInfo.Values);
            }
        }

        public string LowestMacAddress
        {
            get
            {
                _initializationComplete.WaitOne();
                // Returns "" when no Ethernet adapter was recorded. Otherwise it returns the
                // address as PhysicalAddress.ToString formats it: hex digits with no separators.
                if (_lowestMacAddress == null)
                {
                    return "";
                }
                return _lowestMacAddress.GetPhysicalAddress().ToString();
            }
        }

        public IEnumerable<NetworkInterface> NicInfo {  
            get { 
                _initializationComplete.WaitOne();
                return new List<NetworkInterface>(_nicInfo.Values);
            }
        }

        /// <summary>
        /// Returns true once initialization has ended, including when it ended in failure. Returns
        /// false if timeoutMs passes first.
        /// </summary>
        public bool WaitForInitialization(int timeoutMs)
        {
            return _initializationComplete.WaitOne(timeoutMs);
        }

        /// <summary>
        /// Manual-reset, so once it is set every later WaitOne returns at once, for any number of
        /// callers.
        /// </summary>
        private ManualResetEvent _initializationComplete = new ManualResetEvent(false);

        #region Private Members

        private WMIQuery()
        {
            _initThreadAborted = false;
            // The constructor returns at once while the queries run on a thread-pool task.
            Task.Factory.StartNew(() => {
                try
                {
                    if (!_initThreadAborted) { InitHddInfo(); }
                    if (!_initThreadAborted) { InitCPUInfo(); }
                    if (!_initThreadAborted) { InitMacInfo(); }
                }
                catch (ThreadAbortException tae)
                {
                    HandleThreadAbortException(tae, "WMI Query");
                }
                catch (Exception ex)
                {
                    // Each Init method catches its own ordinary exceptions, so this handler only
                    // sees exceptions thrown outside those try blocks.
                    DiagUtils.ReportException(GetType().Name + "Initialization", ex, "Error getting system info");
                }
                finally
                {
                    try
                    {
                        // Inside finally so the event is set on every path, including failure.
                        // Otherwise every getter would block forever.
                        _initializationComplete.Set();
                    }
                    catch { }
                }
            });
        }

        private void InitMacInfo()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only Ethernet-type adapters are recorded; wireless, loopback and other
                    // adapter types are skipped.
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        string macAddr = nic.GetPhysicalAddress().ToString(); 
                        // Keyed by MAC string. When several adapters report the same address, the
                        // first one is kept unless it is not Up and a later one is Up.
                        if (_nicInfo.ContainsKey(macAddr))
                        {
                            // Offload nics can share a single MAC Address...
                            // If teamed, we want the one which is Up...
                            NetworkInterface macInfo = _nicInfo[macAddr];
                            if (macInfo.OperationalStatus != OperationalStatus.Up &&
                                nic.OperationalStatus == OperationalStatus.Up)
                            {
                                _nicInfo[macAddr] = nic;
                            }
                        }
                        else
                        {
                            _nicInfo.Add(macAddr, nic);
                        }
                    }
                }
            }
            catch(ThreadAbortException tae)
            {
                HandleThreadAbortException(tae, "WMI NIC");
                return;
            }
            catch (Exception ex)
            {
                DiagUtils.ReportException(GetType().Name + "InitMacInfo()", ex, "Error getting MAC info");
            }

            // calc lowest mac to the alpha-numeric mac
            _lowestMacAddress = null;
            // _nicInfo is sorted by key, so the first pair holds the smallest address string, and
            // the loop stops after one pair. Example: with keys "001122334455" and "00AABBCCDDEE",
            // the first is chosen.
            foreach (var pair in _nicInfo)
            {
                _lowestMacAddress = pair.Value;
                DiagUtils.ReportDebugMessage(String.Format("Lowest MAC Address: {0}, Name: {1}", pair.Key, pair.Value.Name),
                                           "NIC", System.Diagnostics.TraceLevel.Info);
                break;
            }
        }

        private void InitCPUInfo()
        {
            try
            {
                // Enumerates every Win32_Processor instance WMI reports.
                ManagementClass managementClass = new ManagementClass("Win32_Processor");
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject wmiObj in instances)
                {
                    InstCpuInfo cpuInfo = new InstCpuInfo(wmiObj);
                    // The first processor with a given DeviceId wins. A later duplicate is
                    // dropped, so Add never meets an existing key.
                    if (!_cpuInfo.ContainsKey(cpuInfo.DeviceId))
                    {
                        DebugPrintWmiObj("CPU", wmiObj);
                        _cpuInfo.Add(cpuInfo.DeviceId, cpuInfo);
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                HandleThreadAbortException(tae, "WMI CPU");
                return;
            }
            catch (Exception ex)
            {
                DiagUtils.ReportException(GetType().Name + "InitCPUInfo()", ex, "Error getting CPU info");
            }

            // calc main CPU (which is the lowest)
            _lowestCpu = null;
            // The first pair in DeviceId order becomes the main CPU. For example, "CPU0" sorts
            // ahead of "CPU1".
            foreach (var pair in _cpuInfo)
            {
                _lowestCpu = pair.Value;
                DiagUtils.ReportDebugMessage("Main CPU: " + pair.Value.ToString(),
                                           "WMI CPU", System.Diagnostics.TraceLevel.Info);
                break;
            }
        }

        private void InitHddInfo()
        {   
            // Every drive is sorted by Index before filtering. A duplicate Index makes Add throw;
            // the generic catch reports it, and the filter loop below does not run.
            SortedList<uint, InstDiskDriveInfo> allHddInfo = new SortedList<uint, InstDiskDriveInfo>();

            try
            {   
                ManagementObjectSearcher driveQuery = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                ManagementObjectCollection instances = driveQuery.Get();
                foreach (ManagementObject wmiObj in instances)    
                { 
                    DebugPrintWmiObj("HDD", wmiObj);
                    InstDiskDriveInfo driveInfo = new InstDiskDriveInfo(wmiObj);
                    allHddInfo.Add(driveInfo.Index, driveInfo);
                }

                foreach (var kvp in allHddInfo)
                {
                    var driveInfo = kvp.Value;
                    // InterfaceType was upper-cased in GetHddInfo, so "usb" in any case is
                    // excluded. Removable comes from capability 7.
                    if (!driveInfo.InterfaceType.Contains("USB") && !driveInfo.Removable)
                    {
                        _hddInfo.Add(driveInfo.Index, driveInfo);                        
                        DiagUtils.ReportDebugMessage(driveInfo.ToString(), "WMI HDD", System.Diagnostics.TraceLevel.Info);
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                HandleThreadAbortException(tae, "WMI HDD");
                return;
            }
            catch (Exception ex)
            {
                DiagUtils.ReportException(GetType().Name + "InitHddInfo()", ex, "Error getting Hard Disk info");
            }

            _lowestFixedDisk = null;
            // The first pair has the lowest Index among fixed disks. Example: index 0 on USB,
            // index 1 on SATA and index 2 on SATA give index 1.
            foreach (var pair in _hddInfo)
            {
                _lowestFixedDisk = pair.Value;
                DiagUtils.ReportDebugMessage("Lowest HDD: " + pair.Value.ToString(),
                                           "WMI HDD", System.Diagnostics.TraceLevel.Info);
                break;
            }
        }

        private void HandleThreadAbortException(ThreadAbortException tae, string category)
        {
            // On .NET Framework an abort is raised again at the end of each catch block, so the
            // same abort also reaches the handler in the constructor's task. This early return
            // keeps it logged once.
            if (_initThreadAborted)
            {
                return;
            }
            try
            {
                var msg = DiagUtils.FormatMessage("WMIQuery thread aborted while getting system data",
                    "Ignoring as normal when shutting down before initialization complete", tae);
                DiagUtils.ReportDebugMessage(msg, category, System.Diagnostics.TraceLevel.Info);
            }
            catch { }
            _initThreadAborted = true;
        }

        private static void DebugPrintWmiObj(string category, ManagementObject wmiObj)
        {
            // The property dump runs only with verbose tracing on, so most runs skip walking every
            // WMI property.
            if (!DiagUtils.DebugSwitch.TraceVerbose)
            {
                return;
            }

            foreach (PropertyData p in wmiObj.Properties)
            {
                System.Diagnostics.Debug.WriteLine(String.Format("{0}: {1}", p.Name, p.Value), category);
            }
        }

        /// <summary>
        /// Returns "" when the property is null or reading it throws, for example for a property
        /// the class lacks. ThreadAbortException is thrown again so the bare catch cannot absorb
        /// it.
        /// </summary>
        private static string GetWmiObjectPropertyAsString(ManagementObject wmiObject, string propertyName)
        {
            string val = string.Empty;
            try
            {
                object tempVal = wmiObject.GetPropertyValue(propertyName);
                if (tempVal != null)
                {
                    val = tempVal.ToString();
                }
            } 
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch { }
            return val;
        }

        /// <summary>
        /// Returns 0 for null, for a non-IConvertible value, or when conversion fails. A negative
        /// value or one above uint.MaxValue makes Convert throw OverflowException, which is caught
        /// here.
        /// </summary>
        private static uint GetWmiObjectPropertyAsUint(ManagementObject wmiObject, string propertyName)
        {
            uint val = 0;
            try
            {
                object tempVal = wmiObject.GetPropertyValue(propertyName);
                if (tempVal != null && tempVal is IConvertible)
                {
                    val = Convert.ToUInt32(tempVal);
                }
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch { }
            return val;
        }

        /// <summary>
        /// Copy of one Win32_Processor instance's properties. A null wmiObj leaves the strings null
        /// and the numbers 0.
        /// </summary>
        internal class InstCpuInfo
        {
            #region Public Members

            public uint DataWidth { get; private set; }
            public string DeviceId { get; private set; }
            public string MaxClockSpeed { get; private set; }
            public string Name { get; private set; }
            public uint NumberOfCores { get; private set; }
            public string ProcessorId { get; private set; }
            public string SystemName { get; private set; }
            public string UniqueId { get; private set; }
            

            public InstCpuInfo(ManagementObject wmiObj)
            {
                if (wmiObj != null)
                {
                    GetCpuInfo(wmiObj);
                }
            }

            #endregion

            #region Private Members

            private void GetCpuInfo(ManagementObject wmiObj)
            {
                DataWidth = WMIQuery.GetWmiObjectPropertyAsUint(wmiObj, "DataWidth");
                DeviceId = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "DeviceID");
                MaxClockSpeed = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "MaxClockSpeed");
                Name = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "Name");
                NumberOfCores = WMIQuery.GetWmiObjectPropertyAsUint(wmiObj, "NumberOfCores");
                ProcessorId = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "ProcessorId");
                SystemName = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "SystemName");
                UniqueId = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "UniqueId");

            }

            #endregion

            /// <summary>
            /// Example output shape: "Name; DeviceId; MaxClockSpeed=...; # Cores=...;
            /// ProcessorId=...; SystemName=...; UniqueId=...".
            /// </summary>
            public override string ToString()
            {
                StringBuilder cpuInfoStr = new StringBuilder();
                cpuInfoStr.Append(Name);
                cpuInfoStr.Append("; ");
                cpuInfoStr.Append(DeviceId);
                cpuInfoStr.Append("; ");
                cpuInfoStr.AppendFormat("MaxClockSpeed={0}", MaxClockSpeed);
                cpuInfoStr.Append("; ");
                cpuInfoStr.AppendFormat("# Cores={0}", NumberOfCores);
                cpuInfoStr.Append("; ");
                cpuInfoStr.AppendFormat("ProcessorId={0}", ProcessorId);
                cpuInfoStr.Append("; ");
                cpuInfoStr.AppendFormat("SystemName={0}", SystemName);
                cpuInfoStr.Append("; ");
                cpuInfoStr.AppendFormat("UniqueId={0}", UniqueId);
                return cpuInfoStr.ToString();
            }
        }

        /// <summary>
        /// Copy of one Win32_DiskDrive instance, used by InitHddInfo to pick fixed, non-USB disks.
        /// A null wmiObj leaves the defaults: Index 0 and Removable false.
        /// </summary>
        internal class InstDiskDriveInfo
        {
            #region Public Members

            public uint Index { get; private set; }
            public string InterfaceType { get; private set; }
            public string MediaType { get; private set; }
            public string Model { get; private set; }
            public string SerialNumber { get; private set; }
            public bool Removable { get; private set; }

            public InstDiskDriveInfo(ManagementObject wmiObj)
            {
                if (wmiObj != null)
                {
                    GetHddInfo(wmiObj);
                }
            }

            #endregion

            #region Private Members

            private void GetHddInfo(ManagementObject wmiObj)
            {
                Index = WMIQuery.GetWmiObjectPropertyAsUint(wmiObj, "Index");
                MediaType = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "MediaType");
                Model = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "Model");
                SerialNumber = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "SerialNumber");
                // Upper-cased so the "USB" test in InitHddInfo ignores case.
                InterfaceType = WMIQuery.GetWmiObjectPropertyAsString(wmiObj, "InterfaceType").ToUpper();

                this.Removable = false;
                try
                {
                    // If the value is not a ushort[], the cast throws; the bare catch absorbs it
                    // and Removable stays false.
                    ushort[] capabilities = (ushort[])wmiObj.GetPropertyValue("Capabilities");
                    if (capabilities != null)
                    {
                        foreach (ushort cap in capabilities)
                        {
                            if (cap == 7) //Removable Media
                            {
                                this.Removable = true;
                                break;
                            }
                        }
                    }
                }
                catch (ThreadAbortException tae)
                {
                    throw tae;
                }
                catch { }
            }

            #endregion

            /// <summary>
            /// Example output shape: "#1; model; serial; SCSI; Fixed; media type".
            /// </summary>
            public override string ToString()
            {
                StringBuilder hddInfoStr = new StringBuilder();
                hddInfoStr.Append("#");
                hddInfoStr.Append(Index);
                hddInfoStr.Append("; ");
                hddInfoStr.Append(Model);
                hddInfoStr.Append("; ");
                hddInfoStr.Append(SerialNumber);
                hddInfoStr.Append("; ");
                hddInfoStr.Append(InterfaceType);
                if (Removable)
                {
                    hddInfoStr.Append("; Removable");
                }
                else
                {
                    hddInfoStr.Append("; Fixed");
                }
                hddInfoStr.Append("; ");
                hddInfoStr.Append(MediaType);
                return hddInfoStr.ToString();
            } 
        }

        #endregion

        #region private data

        // singleton class members
        static private volatile object _stateLock = new object();
        static private volatile WMIQuery _instance = null;
        #endregion

        /// <summary>
        /// Holds only drives that passed the fixed, non-USB filter, keyed and ordered by Index.
        /// </summary>
        private SortedList<uint, InstDiskDriveInfo> _hddInfo = new SortedList<uint, InstDiskDriveInfo>();
        private SortedList<string, InstCpuInfo> _cpuInfo = new SortedList<string, InstCpuInfo>();
        /// <summary>
        /// Keyed by MAC string, holding one adapter per address.
        /// </summary>
        private SortedList<string, NetworkInterface> _nicInfo = new SortedList<string, NetworkInterface>();

        
    }
}
