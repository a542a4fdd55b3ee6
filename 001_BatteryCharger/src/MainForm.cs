using System;
using System.Collections.Generic;
using System.Windows.Forms;
using USBDriver;

namespace BatteryCharger
{
    public partial class MainForm : Form
    {
        USBMonitor m_usbMonitor = null;

        //
        // The charger that is open, and its serial number.
        //
        USBD m_charger = null;
        string m_chargerSerialNumber = null;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            List<USBVendorIdProductId> chargers = new List<USBVendorIdProductId>();
            chargers.Add(new USBVendorIdProductId(0x04D8, 0x000A));

            m_usbMonitor = new USBMonitor(chargers, this);
            // The first subscriber is told at once about a charger that is already attached.
            m_usbMonitor.USBConfigureEvent += new USBMonitor.ConfigureUSBDDelegate(USBConfigure);
            UpdateChargerList();
        }

        /// <summary>
        /// Opens the charger on a connect and closes it on a removal. USBMonitor calls it on the
        /// WMI watcher's thread too, so the work is handed to the window's thread.
        /// </summary>
        private bool USBConfigure(bool connect, string PNPDeviceId, int vendorId, int productId, string serialNumber)
        {
            if (InvokeRequired)
            {
                if (IsDisposed)
                    return false;
                return (bool)Invoke(new USBMonitor.ConfigureUSBDDelegate(USBConfigure), connect, PNPDeviceId, vendorId, productId, serialNumber);
            }

            bool success = true;

            if (connect)
            {
                success = Connect(PNPDeviceId, serialNumber);
            }
            else if (serialNumber == m_chargerSerialNumber)
            {
                Disconnect();
            }

            UpdateChargerList();
            return success;
        }

        private bool Connect(string PNPDeviceId, string serialNumber)
        {
            Disconnect();

            USBD charger = new USBD(PNPDeviceId);
            if (!charger.Open())
                return false;

            m_charger = charger;
            m_chargerSerialNumber = serialNumber;
            return true;
        }

        private void Disconnect()
        {
            if (m_charger != null)
            {
                m_charger.Close();
                m_charger = null;
                m_chargerSerialNumber = null;
            }
        }

        /// <summary>
        /// Lists the attached chargers, the connected one selected.
        /// </summary>
        private void UpdateChargerList()
        {
            comboBoxChargers.Items.Clear();

            foreach (PortInfo port in m_usbMonitor.GetMasqueAutoPorts())
            {
                comboBoxChargers.Items.Add(port);
                if (port.SerialNumber == m_chargerSerialNumber)
                    comboBoxChargers.SelectedItem = port;
            }
        }

        private void comboBoxChargers_SelectionChangeCommitted(object sender, EventArgs e)
        {
            PortInfo port = comboBoxChargers.SelectedItem as PortInfo;

            if (port != null && port.SerialNumber != m_chargerSerialNumber)
                Connect(port.PlugAndPlayId, port.SerialNumber);
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_usbMonitor != null)
                m_usbMonitor.Close();
            Disconnect();
        }
    }
}
