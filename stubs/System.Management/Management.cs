// Stand-in for WMI (System.Management), a Windows host that this machine lacks. It holds only the
// members USBMonitor calls. The attached USB devices are the lines of the text file named by the
// environment variable USB_DEVICES, one PNP device id a line: the Win32_USBHub query gives one
// object a line, and a started event watcher reads the file again every WithinInterval and raises
// __InstanceCreationEvent or __InstanceDeletionEvent for each line added or removed.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Management
{
    internal static class UsbDeviceFile
    {
        /// <summary>
        /// The device ids in the file, or null when it cannot be read.
        /// </summary>
        public static List<string> Read()
        {
            string path = Environment.GetEnvironmentVariable("USB_DEVICES");
            try
            {
                return File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ManagementObject Device(string pnpDeviceId)
        {
            var device = new ManagementObject("Win32_USBHub");
            // Only DeviceID and PNPDeviceID exist on these objects, so reading another
            // Win32_USBHub property, such as Name, throws ManagementException here, whereas WMI
            // returns its value.
            device.Add("DeviceID", pnpDeviceId);
            device.Add("PNPDeviceID", pnpDeviceId);
            return device;
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class ManagementBaseObject
    {
        private readonly List<PropertyData> m_properties = new List<PropertyData>();

        internal ManagementBaseObject(string className)
        {
            ClassPath = new ManagementPath(className);
        }

        internal void Add(string name, object value)
        {
            m_properties.Add(new PropertyData(name, value));
        }

        public ManagementPath ClassPath { get; private set; }

        public IEnumerable<PropertyData> Properties
        {
            get { return m_properties; }
        }

        /// <summary>
        /// Property names are case-insensitive, as in WMI.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                PropertyData property = m_properties.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                    throw new ManagementException("Not found: " + propertyName);
                return property.Value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className)
            : base(className)
        {
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(m_objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> m_objects;
            private int m_index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                m_objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return m_objects[m_index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++m_index < m_objects.Count;
            }

            public void Reset()
            {
                m_index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string m_className;

        /// <summary>
        /// The scope argument is ignored here, whereas WMI connects to the namespace it names. Only
        /// the word after FROM is kept, and a query without it gives an empty class name.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            // "SELECT * FROM <class>"
            string[] words = queryString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int from = Array.FindIndex(words, w => string.Equals(w, "FROM", StringComparison.OrdinalIgnoreCase));
            m_className = (from >= 0 && from + 1 < words.Length) ? words[from + 1] : "";
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            // Any class other than Win32_USBHub gives an empty collection here, whereas WMI would
            // query that class.
            if (string.Equals(m_className, "Win32_USBHub", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string id in UsbDeviceFile.Read() ?? new List<string>())
                    objects.Add(UsbDeviceFile.Device(id));
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    public class WqlEventQuery
    {
        public string EventClassName { get; set; }

        public TimeSpan WithinInterval { get; set; }

        public string Condition { get; set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        private readonly WqlEventQuery m_query;
        private volatile bool m_running;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            m_query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            if (m_running)
                return;
            m_running = true;
            List<string> known = UsbDeviceFile.Read() ?? new List<string>();
            var thread = new Thread(() => Watch(known));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The query's EventClassName and Condition are ignored: each line added to or removed from
        /// the file raises an event, whereas WMI raises only the events that match the query.
        /// </summary>
        private void Watch(List<string> known)
        {
            TimeSpan interval = m_query.WithinInterval > TimeSpan.Zero ? m_query.WithinInterval : TimeSpan.FromSeconds(1);

            while (m_running)
            {
                Thread.Sleep(interval);
                List<string> now = UsbDeviceFile.Read();
                if (now == null)
                    continue;

                foreach (string id in now.Except(known).ToList())
                    Raise("__InstanceCreationEvent", id);
                foreach (string id in known.Except(now).ToList())
                    Raise("__InstanceDeletionEvent", id);
                known = now;
            }
        }

        private void Raise(string eventClass, string pnpDeviceId)
        {
            EventArrivedEventHandler handler = EventArrived;
            if (!m_running || handler == null)
                return;
            var newEvent = new ManagementBaseObject(eventClass);
            newEvent.Add("TargetInstance", UsbDeviceFile.Device(pnpDeviceId));
            handler(this, new EventArrivedEventArgs(newEvent));
        }

        /// <summary>
        /// Stops raising events; it does not wait for a handler that is running.
        /// </summary>
        public void Stop()
        {
            m_running = false;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
