/*
 * Holds the identity of one attached USB device as the monitor records it: serial number,
 * description, Plug and Play id with backslashes turned into '#', and the vendor and product ids.
 * The constructor sets every value, and the properties only read them.
 */
using System;

namespace BatteryCharger
{
    public class PortInfo
    {
        string m_serialNumber;
        string m_description;
        string m_pnpId;
        int m_vendorId;
        int m_productId;

        public PortInfo(string serialNumber, string description, string pnpId, int vendorId, int productId)
        {
            m_serialNumber = serialNumber;
            m_description = description;
            m_pnpId = pnpId;
            m_vendorId = vendorId;
            m_productId = productId;
        }

        public string SerialNumber
        {
            get { return m_serialNumber; }
        }

        public string Description
        {
            get { return m_description; }
        }

        public string PlugAndPlayId
        {
            get { return m_pnpId; }
        }

        public int ProductId
        {
            get { return m_productId; }
        }

        public int VendorId
        {
            get { return m_vendorId; }
        }

        /// <summary>
        /// Serves as the sort comparison for the monitor's port list, so the list is ordered by
        /// serial number. It uses culture-sensitive string.CompareTo, and a null serial number on x
        /// throws NullReferenceException.
        /// </summary>
        public static int Compare(PortInfo x, PortInfo y)
        {
            return x.SerialNumber.CompareTo(y.SerialNumber);
        }

        public override string ToString()
        {
            return m_serialNumber;
        }
    }
}
