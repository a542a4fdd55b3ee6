// Stand-in for the charger's USB driver, one instance a charger, for machines without the charger
// or its driver. It takes the request frames written to it and, so far, gives no frames back.
using System.Collections.Generic;

namespace USBDriver
{
    public class USBD
    {
        private readonly string m_pnpDeviceId;
        private readonly Queue<byte[]> m_toHost = new Queue<byte[]>();
        private bool m_open;

        public USBD(string pnpDeviceId)
        {
            m_pnpDeviceId = pnpDeviceId;
        }

        public bool Open()
        {
            m_open = true;
            return true;
        }

        /// <summary>
        /// Sends one request frame to the charger.
        /// </summary>
        public void Write(byte[] frame)
        {
            if (!m_open)
                throw new System.InvalidOperationException("The charger is not open.");
        }

        /// <summary>
        /// The charger's next frame, or null when it has sent none.
        /// </summary>
        public byte[] Read()
        {
            lock (m_toHost)
            {
                return m_open && m_toHost.Count > 0 ? m_toHost.Dequeue() : null;
            }
        }

        public void Close()
        {
            m_open = false;
        }
    }
}
