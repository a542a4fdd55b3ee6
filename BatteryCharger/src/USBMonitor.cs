/*
 * Tracks attached USB devices whose vendor and product ids appear in a configured list, and tells
 * a subscriber when one connects or disconnects. The constructor fills m_ports by querying
 * Win32_USBHub. It then starts a WMI watcher whose create and delete events for CIM_USBDevice run
 * AutoConfigUSB on a background thread; that method updates m_ports under m_lockObject and calls
 * the USBConfigureEvent handler. When the handler reports a failed connect, a Windows Forms timer
 * on the main window's thread retries. The timer rescans until the serial number is listed, then
 * calls the handler on each tick until it succeeds. Close stops both the timer and the watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace BatteryCharger
{
    public class USBMonitor
    {
        /// <summary>
        /// The handler returns true once it has configured the device, and a false return on
        /// connect starts the reconnect timer. The id it receives has '#' in place of backslashes.
        /// </summary>
        public delegate bool ConfigureUSBDDelegate(bool connect, string PNPDeviceId, int vendorId, int productId, string serialNumber);

        public delegate void StartTimerDelegate(string serialNumber);
        public delegate void StopTimerDelegate();

        /// <summary>
        /// Known devices, kept sorted by serial number, with at most one entry per serial number.
        /// The constructor, the WMI thread and timer rescans write to it; the latter two hold
        /// m_lockObject while doing so.
        /// </summary>
        List<PortInfo> m_ports;

        ManagementEventWatcher m_mewWatcher;
        /// <summary>
        /// The first handler added triggers a one-time connect report for a port already in
        /// m_ports, so a device attached before anyone subscribed is still reported.
        /// m_sentConnectedUSBs stops later subscriptions from repeating it. This accessor runs on
        /// the subscriber's thread without taking m_lockObject.
        /// </summary>
        public event ConfigureUSBDDelegate USBConfigureEvent
        {
            add
            {
                bool success = true;
                m_configUSBEvent += value;
                if (!m_sentConnectedUSBs)
                {
                    for (int i = 0; i < m_ports.Count; i++)
                    {
                        success = m_configUSBEvent(true, m_ports[i].PlugAndPlayId,
                            m_ports[i].VendorId, m_ports[i].ProductId,
                            m_ports[i].SerialNumber);
                        break;
                    }
                    m_sentConnectedUSBs = true;
                }
            }
            remove
            {
                m_configUSBEvent -= value;
            }
        }
        ConfigureUSBDDelegate m_configUSBEvent;

        object m_lockObject;

        /// <summary>
        /// This is a Forms timer, so it is started and stopped only on the main window's thread,
        /// through StartAutoConnectTimer and StopAutoConnectTimer. It stays stopped until a connect
        /// fails.
        /// </summary>
        System.Windows.Forms.Timer m_autoSelectTimer = null;
        /// <summary>
        /// The serial number the timer is looking for. m_reconnectDeviceFound becomes true once a
        /// rescan lists it, and m_reconnectInfo then holds that port.
        /// </summary>
        string m_serialNumberToReconnect = "";
        PortInfo m_reconnectInfo;
        bool m_reconnectDeviceFound = false;

        bool m_sentConnectedUSBs = false;

        List<USBVendorIdProductId> m_usbVendorIdProductIdList;
        Control m_mainWindow;

        /// <summary>
        /// These point back to StartAutoConnectTimer and StopAutoConnectTimer, so Control.Invoke
        /// can re-enter them on the main window's thread.
        /// </summary>
        StartTimerDelegate m_startTimerEvent;

        StopTimerDelegate m_stopTimerEvent;

        WqlEventQuery weqQuery = null;

        public USBMonitor(List<USBVendorIdProductId> vendorIdProductIdList, Control mainWindow)
        {
            m_startTimerEvent += StartAutoConnectTimer;
            m_stopTimerEvent += StopAutoConnectTimer;
            m_mainWindow = mainWindow;

            m_usbVendorIdProductIdList = vendorIdProductIdList;

            m_autoSelectTimer = new System.Windows.Forms.Timer();

            m_lockObject = new object();

            m_ports = new List<PortInfo>();
            // Fills m_ports before the watcher starts, so devices already attached are known when
            // the first subscriber is added.
            GetMasqueAutoPorts();

            weqQuery = new WqlEventQuery();
            // __InstanceOperationEvent covers creation, deletion and modification events, and
            // WithinInterval asks WMI to poll for changes every 500 ms.
            weqQuery.EventClassName = "__InstanceOperationEvent";
            weqQuery.WithinInterval = new TimeSpan(0, 0, 0, 0, 500);
            weqQuery.Condition = @"TargetInstance ISA 'CIM_USBDevice'";

            m_mewWatcher = new ManagementEventWatcher(weqQuery);

            m_mewWatcher.EventArrived += new EventArrivedEventHandler(m_mewWatcher_EventArrived);
            
            // From here on, events can arrive on a WMI thread even before any handler is
            // subscribed; AutoConfigUSB then only updates m_ports.
            m_mewWatcher.Start();

            m_autoSelectTimer.Tick += new EventHandler(AutoUSBCheck_Tick);
            // The tick handler is wired up here, but the timer is not started.
            m_autoSelectTimer.Interval = 1000;
        }

        /// <summary>
        /// Adds to m_ports each Win32_USBHub device whose VID and PID are in the list and whose
        /// serial number is not yet known, re-sorting after each add. It returns the live list
        /// itself, not a copy, and removes no entries. Any exception, including one from a device
        /// id with no serial part, silently ends the scan with the ports found so far.
        /// </summary>
        public List<PortInfo> GetMasqueAutoPorts()
        {
            // Win32 Class
            string description = null;
            string pnpId = null;
            try
            {
                int index;
                using (ManagementObjectSearcher q = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_USBHub"))
                using (ManagementObjectCollection results = q.Get())
                using (ManagementObjectCollection.ManagementObjectEnumerator en = results.GetEnumerator())
                {
                    while (en.MoveNext())
                    {
                        ManagementObject mo = (ManagementObject)en.Current;
                        if (mo != null)
                        {
                            pnpId = (string)mo["DeviceId"];
                            for (index = 0; index < m_usbVendorIdProductIdList.Count; ++index)
                            {
                                // VIDPID turns USB\VID_1234&PID_ABCD\SN001 into 1234ABCD, which
                                // after ToUpper must equal the entry's VendorIdProductIdStr
                                // exactly.
                                if (VIDPID(pnpId).ToUpper() == m_usbVendorIdProductIdList[index].VendorIdProductIdStr)
                                {
                                    string serial = SerialNumber(pnpId);
                                    string plugAndPlayId = pnpId.Replace("\\", "#");

                                    if (FindSerialNumberIndex(serial) == -1)
                                    {
                                        m_ports.Add(new PortInfo(serial, description, plugAndPlayId,
                                            m_usbVendorIdProductIdList[index].VendorId,
                                            m_usbVendorIdProductIdList[index].ProductId));

                                        m_ports.Sort(PortInfo.Compare);
                                    }
                                    // The first matching list entry wins. A device already in
                                    // m_ports is skipped, but it still ends the search.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return m_ports;
        }

        /// <summary>
        /// Used with the surprise removal event to configure the USB
        /// after the device driver is installed.
        /// </summary>
        private void AutoConfigUSB(bool connect, string PNPDeviceId, string serialNumber)
        {
            // Runs on the WMI event thread. The lock serializes create and delete events with the
            // timer tick's rescan.
            lock (m_lockObject)
            {
                // Parse the Plug And Play device Id to see if it's the right VID and PID
                string[] substrings = Regex.Split(PNPDeviceId, @"VID_(.{4}).PID_(.{4})\\(.*)");

                // Split keeps the captured groups. For USB\VID_1234&PID_ABCD\SN001 it returns
                // USB\, 1234, ABCD, SN001 and an empty tail, so elements 1 to 3 are the VID, the
                // PID and the serial number.
                for (int index = 0; index < m_usbVendorIdProductIdList.Count; ++index )
                {
                    // This comparison is case-sensitive, unlike VIDPID, which ignores case.
                    // An id with no serial number right after the PID, such as one interface of
                    // a composite device, does not split and matches no entry.
                    if (substrings.Length > 3 && substrings[1] == m_usbVendorIdProductIdList[index].VendorIdStr &&
                        substrings[2] == m_usbVendorIdProductIdList[index].ProductIdStr)
                    {
                        if (connect)
                        {
                            // A device seen before keeps its stored id. A new device is added with
                            // the serial from the id and '#' in place of backslashes, the same
                            // form GetMasqueAutoPorts stores, so the handler gets one id form
                            // either way.
                            int resultingIndex = FindSerialNumberIndex(serialNumber);
                            if (resultingIndex == -1)
                            {
                                PNPDeviceId = PNPDeviceId.Replace(@"\", "#");

                                m_ports.Add(new PortInfo(substrings[3], "", PNPDeviceId,
                                    m_usbVendorIdProductIdList[index].VendorId,
                                    m_usbVendorIdProductIdList[index].ProductId));

                                m_ports.Sort(PortInfo.Compare);
                                resultingIndex = FindSerialNumberIndex(substrings[3]);
                            }
                            else
                            {
                                PNPDeviceId = m_ports[resultingIndex].PlugAndPlayId;
                            }
                        }
                        else
                        {
                            // Removal goes by the serial number in the id. A device that is not in
                            // m_ports is still reported to the handler.
                            int resultingIndex = FindSerialNumberIndex(substrings[3]);

                            if (resultingIndex >= 0)
                            {
                                m_ports.RemoveAt(resultingIndex);
                            }
                            PNPDeviceId = PNPDeviceId.Replace(@"\", "#");
                        }

                        // With no subscriber, only m_ports changes and the timer is left alone.
                        if (m_configUSBEvent != null)
                        {
                            // This pause runs while m_lockObject is held, so timer ticks during it
                            // skip their rescan.
                            if (connect)
                                Thread.Sleep(1000);
                            bool success = m_configUSBEvent(connect, PNPDeviceId,
                                m_usbVendorIdProductIdList[index].VendorId,
                                m_usbVendorIdProductIdList[index].ProductId, serialNumber);

                            if (connect && !success)
                            {
                                // StartAutoConnectTimer moves to the main window's thread through
                                // Invoke, which blocks this thread, still holding the lock, until
                                // the UI thread has run it.
                                StartAutoConnectTimer(serialNumber);
                            }
                            else if (!connect)
                            {
                                // Any disconnect of a listed device stops a pending reconnect,
                                // whatever serial number the timer was waiting for.
                                StopAutoConnectTimer();
                            }
                        }

                        break;
                    }
                }
            }
        }

        // Extract & concatenate the product & vendor IDs from the PNP Device ID
        private string VIDPID(string PNPDeviceID)
        {
            string VIDPID = "";
            string[] substrings = Regex.Split(PNPDeviceID, @"VID_(.{4}).PID_(.{4})", RegexOptions.IgnoreCase);

            // VID and PID are found in elements 1 & 2 of the returned array
            if (substrings.Length > 2)
                VIDPID = substrings[1] + substrings[2];
            // Returns an empty string when the id has no VID and PID part.
            return (VIDPID);
        }

        // Extract the serial number, which is the third part of the Device ID
        private string SerialNumber(string deviceId)
        {
            // The greedy pattern captures the text after the last backslash, as long as there are
            // at least two; USB\VID_1234&PID_ABCD\SN001 gives SN001. With fewer than two
            // backslashes, Split returns one element and reading element 1 throws
            // IndexOutOfRangeException.
            string[] substrings = Regex.Split(deviceId, @".*\\.*\\(.*)", RegexOptions.IgnoreCase);
            return substrings[1];
        }

        /// <summary>
        /// A linear search by exact, case-sensitive serial number that returns -1 when the serial
        /// is absent.
        /// </summary>
        private int FindSerialNumberIndex(string serialNumber)
        {
            int index = -1;
            for (int i = 0; i < m_ports.Count; i++)
            {
                if (m_ports[i].SerialNumber == serialNumber)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        private int FindPortPNPIDIndex(string PNPDeviceID)
        {
            int index = -1;
            for (int i = 0; i < m_ports.Count; i++)
            {
                if (m_ports[i].PlugAndPlayId == PNPDeviceID)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Monitor to connect to device as soon as it's available.
        /// </summary>
        private void AutoUSBCheck_Tick(object sender, EventArgs e)
        {
            // Second phase: the device is listed, so each tick asks the handler to connect until
            // it succeeds, then the timer stops and the search state is cleared.
            if (m_reconnectDeviceFound)
            {
                bool success = m_configUSBEvent(true, m_reconnectInfo.PlugAndPlayId, m_reconnectInfo.VendorId,
                    m_reconnectInfo.ProductId, m_reconnectInfo.SerialNumber);

                if (success)
                {
                    m_autoSelectTimer.Stop();
                    m_serialNumberToReconnect = "";
                    m_reconnectDeviceFound = false;
                }
            }
            else
            {
                // The WMI thread changes m_ports under the lock and holds it while it waits on this
                // thread, so a tick that finds the lock taken leaves the rescan to the next tick.
                if (!Monitor.TryEnter(m_lockObject))
                    return;
                List<PortInfo> newPorts;
                try
                {
                    // This is copied because GetMasqueAutoPorts returns m_ports itself, which the
                    // WMI thread may change once the lock is released.
                    newPorts = new List<PortInfo>(GetMasqueAutoPorts());
                }
                finally
                {
                    Monitor.Exit(m_lockObject);
                }

                // Speed up the timer to get ready to reconnect.
                m_autoSelectTimer.Interval = 500;

                // Trace: after a failed connect the device is still in m_ports, so the first tick
                // finds it, sets the interval back to 1000 ms and marks it found, and the next
                // tick retries the handler. Until the serial is listed, ticks repeat every 500 ms.
                for (int i = 0; i < newPorts.Count; i++)
                {
                    if (newPorts[i].SerialNumber == m_serialNumberToReconnect)
                    {
                        m_reconnectInfo = newPorts[i];
                        m_autoSelectTimer.Interval = 1000;
                        m_reconnectDeviceFound = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Used with the surprise removal event to auto configure 
        /// the port for reconnect.
        /// </summary>
        /// <param name="serialNumber"></param>
        private void StartAutoConnectTimer(string serialNumber)
        {
            // When called from the WMI thread, it re-enters itself on the main window's thread
            // through Invoke, where the Forms timer runs. The fields below are therefore set only
            // on that thread.
            if (m_mainWindow.InvokeRequired)
            {
                m_mainWindow.Invoke(m_startTimerEvent, serialNumber);
            }
            else
            {
                // A restart points the search at the new serial number and puts it back in the
                // first phase.
                m_serialNumberToReconnect = serialNumber;
                m_reconnectDeviceFound = false;
                m_autoSelectTimer.Start();
            }
        }

        private void StopAutoConnectTimer()
        {
            if (m_mainWindow.InvokeRequired)
            {
                m_mainWindow.Invoke(m_stopTimerEvent);
            }
            else
            {
                m_autoSelectTimer.Stop();
            }
        }

        /// <summary>
        /// Monitors the surprise removal and insertion  
        /// </summary>
        private void m_mewWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            bool success = false;
            string pnpDeviceID = "";

            // Only the TargetInstance property is used. Its PNPDeviceID goes to AutoConfigUSB as a
            // connect for a creation event and as a disconnect for a deletion event.
            foreach (PropertyData pd in e.NewEvent.Properties)
            {
                if (pd.Name == "TargetInstance")
                {
                    ManagementBaseObject mbo = ((ManagementBaseObject)(pd.Value));
                    if (mbo != null)
                    {
                        success = true;
                        // The serial number is taken from the PNP id.
                        // Modification events reach this loop too but are ignored.
                        pnpDeviceID = mbo["PNPDeviceID"].ToString();
                        string serialNumber = SerialNumber(pnpDeviceID);

                        if (success)
                        {
                            Console.WriteLine(pnpDeviceID);

                            if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                            {
                                AutoConfigUSB(true, pnpDeviceID, serialNumber);
                            }
                            else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                            {
                                AutoConfigUSB(false, pnpDeviceID, serialNumber);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Disposes the timer and the watcher, so this monitor cannot be restarted afterwards.
        /// </summary>
        public void Close()
        {
            m_autoSelectTimer.Stop();
            m_autoSelectTimer.Dispose();
            m_mewWatcher.Stop();
            m_mewWatcher.Dispose();
        }
    }
}
