/*
 * Lets a user drive one USB battery charger from a window. USBMonitor reports chargers with the
 * listed vendor and product id arriving and leaving, and USBConfigure moves each report to the
 * window's thread before opening or closing m_charger, so all form state is touched on one thread.
 * Send writes the request picked in the combo box, and a 100 ms timer drains and logs the
 * charger's replies. Charging-status replies go to a CSV file, while firmware replies drive a
 * download handshake: a programming request, record 0 on a ready reply, the next record on each OK
 * reply, and an end on anything else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Masque1GImageLib;
using USBDriver;

namespace BatteryCharger
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Created in MainForm_Load; UpdateChargerList reads it, so it must not run before Load.
        /// </summary>
        USBMonitor m_usbMonitor = null;

        //
        // The charger that is open, and its serial number.
        //
        USBD m_charger = null;
        string m_chargerSerialNumber = null;

        //
        // The image being downloaded, null when none is, and the index of the record sent last.
        //
        ImageInterface m_downloadImage = null;
        /// <summary>
        /// Set to 0 when the charger reports it is ready, then raised by one for each acknowledged
        /// record.
        /// </summary>
        uint m_recordIndex;

        public MainForm()
        {
            InitializeComponent();

            comboBoxRequests.Items.AddRange(new object[]
            {
                new TestStateRequest(),
                new StartStopTestRequest(true),
                new StartStopTestRequest(false),
                new TestResultRequest(),
                new DigTestResultsRequest(),
                new DigBlinkRequest(),
                new BootloaderInstalledRequest(),
                new AppFirmwareProgrammingRequest(),
                new RequestSystemReboot(RequestSystemReboot.RebootType.Normal),
                new RequestSystemReboot(RequestSystemReboot.RebootType.Secondary),
                new DSPResetStateRequest(),
                new RequestSerialNumber(),
                new RequestMicroControllerFirmwareVersion(),
                new RequestAppExecutingFirmware()
            });
            // Adds one version request for each DSPType value and one reset request for each
            // ResetType value.
            foreach (RequestDSPFirmwareVersion.DSPType dspType in Enum.GetValues(typeof(RequestDSPFirmwareVersion.DSPType)))
                comboBoxRequests.Items.Add(new RequestDSPFirmwareVersion(dspType, 0));
            foreach (ResetDSPRequest.ResetType resetType in Enum.GetValues(typeof(ResetDSPRequest.ResetType)))
                comboBoxRequests.Items.Add(new ResetDSPRequest(resetType, 100));
            // Keeps a selection at all times, so btnSend_Click always has a request to send.
            comboBoxRequests.SelectedIndex = 0;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            List<USBVendorIdProductId> chargers = new List<USBVendorIdProductId>();
            chargers.Add(new USBVendorIdProductId(0x04D8, 0x000A));

            // The monitor is assigned before the subscription because USBConfigure, which may run
            // during the subscription, calls UpdateChargerList.
            m_usbMonitor = new USBMonitor(chargers, this);
            // The first subscriber is told at once about a charger that is already attached.
            m_usbMonitor.USBConfigureEvent += new USBMonitor.ConfigureUSBDDelegate(USBConfigure);
            // Fills the list even when no charger is attached, since USBConfigure is then never
            // called.
            UpdateChargerList();
        }

        /// <summary>
        /// Opens the charger on a connect and closes it on a removal. USBMonitor calls it on the
        /// WMI watcher's thread too, so the work is handed to the window's thread.
        /// </summary>
        private bool USBConfigure(bool connect, string PNPDeviceId, int vendorId, int productId, string serialNumber)
        {
            // Invoke blocks the watcher thread until the window's thread has run this method, so
            // its result still goes back to USBMonitor.
            if (InvokeRequired)
            {
                // Once the window is disposed, Invoke cannot run, so the report is refused.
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

            // Runs after both a failed and a successful connect, so the list always matches the
            // attached devices.
            UpdateChargerList();
            return success;
        }

        private bool Connect(string PNPDeviceId, string serialNumber)
        {
            // Closes any open charger and ends its download first, so at most one charger is open;
            // if Open then fails, no charger is left open.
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
            // The image is closed even when no charger is open.
            EndDownload();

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
            // If no port carries the open charger's serial number, nothing ends up selected.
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

            // Choosing the charger that is already open does nothing; if Connect fails, no charger
            // is open afterwards.
            if (port != null && port.SerialNumber != m_chargerSerialNumber)
                Connect(port.PlugAndPlayId, port.SerialNumber);
        }

        private void Send(MasqueTxMessage request)
        {
            // Without an open charger, the request is dropped and nothing is logged.
            if (m_charger != null)
            {
                m_charger.Write(request.GetMessage);
                Log(request.ToString());
            }
        }

        private void Log(string text)
        {
            listBoxLog.Items.Add(text);
            // Scrolls so that the newest line is visible.
            listBoxLog.TopIndex = listBoxLog.Items.Count - 1;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            MasqueTxMessage request = comboBoxRequests.SelectedItem as MasqueTxMessage;

            if (request != null)
                Send(request);
        }

        private void btnSendSerialNumber_Click(object sender, EventArgs e)
        {
            // The box's text is sent as typed, even when it is empty.
            Send(new DownloadSerialNumMessage(textBoxSerialNumber.Text));
        }

        /// <summary>
        /// Makes the reply class that the frame's message id names; null for an id it does not know.
        /// </summary>
        internal static MasqueRxMessage Decode(byte[] frame)
        {
            // A base message is built only to read the id. BitConverter follows the machine's byte
            // order, so on a little-endian machine a frame starting 80 04 gives 0x0480
            // (AppFirmwareProgrammingResponse). Frames shorter than 4 bytes give id 0, which
            // matches no case.
            switch ((MasqueMessageIdValues)new MasqueRxMessage(frame).MessageId)
            {
                case MasqueMessageIdValues.AppFirmwareProgrammingResponse: return new AppFirmwareProgrammingResponse(frame);
                case MasqueMessageIdValues.AppFirmwareIntelHexInfoResponse: return new AppFirmwareIntelHexInfoResponse(frame);
                case MasqueMessageIdValues.AppFirmwareProgrammingError: return new AppFirmwareProgrammingError(frame);
                case MasqueMessageIdValues.BootloaderInstalledResponse: return new BootloaderInstalledResponse(frame);
                case MasqueMessageIdValues.RebootSystemResponse: return new RebootSystemResponse(frame);
                case MasqueMessageIdValues.DSPFirmwareResponse: return new DSPFirmwareResponse(frame);
                case MasqueMessageIdValues.DSPResetResponse: return new DSPResetResponse(frame);
                case MasqueMessageIdValues.TestStateResponse: return new TestStateResponse(frame);
                case MasqueMessageIdValues.TestResultsResponse: return new TestResultsResponse(frame);
                case MasqueMessageIdValues.DigBlinkResponse: return new DigBlinkResponse(frame);
                case MasqueMessageIdValues.BatteryChargingStatus: return new BatteryChargingStatus(frame);
                default: return null;
            }
        }

        /// <summary>
        /// Reads the charger's frames, logs each reply and hands it on.
        /// </summary>
        private void timerRead_Tick(object sender, EventArgs e)
        {
            byte[] frame;

            // Reads until Read returns null, so every frame that is waiting is handled in one
            // tick.
            while (m_charger != null && (frame = m_charger.Read()) != null)
            {
                MasqueRxMessage reply = Decode(frame);
                // Frames with an unknown id are dropped without a log line.
                if (reply == null)
                    continue;

                Log(reply.ToString());

                // Each status adds one line to the file in the working directory; these replies
                // never reach the download handling.
                if (reply is BatteryChargingStatus)
                    File.AppendAllText("BatteryChargingStatus.csv", ((BatteryChargingStatus)reply).MessageToCSVStr + Environment.NewLine);
                else if (m_downloadImage != null)
                    DownloadReply(reply);
            }
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            // The dialog is disposed on every path; a cancel or a missing image starts nothing.
            using (SelectImageToDownloadDlg dlg = new SelectImageToDownloadDlg())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.Image != null)
                    StartDownload(dlg.Image);
            }
        }

        /// <summary>
        /// Asks the charger to take an application image; its records follow once it is ready.
        /// </summary>
        internal void StartDownload(ImageInterface image)
        {
            // The form owns the image from here: a running download is ended first, and with no
            // charger open the image is closed at once.
            EndDownload();

            if (m_charger == null)
            {
                image.Close();
                return;
            }

            m_downloadImage = image;
            // Keeps Maximum at least 1 even for an image with no lines.
            progressBarDownload.Maximum = Math.Max(image.LineCount, 1);
            progressBarDownload.Value = 0;
            Send(new AppFirmwareProgrammingRequest());
        }

        private void DownloadReply(MasqueRxMessage reply)
        {
            if (reply is AppFirmwareProgrammingResponse)
            {
                // A ready reply starts from record 0, including when the charger sends it a second
                // time; a not-ready reply ends the download.
                if (((AppFirmwareProgrammingResponse)reply).ReadyToDownload)
                {
                    m_recordIndex = 0;
                    SendNextRecord();
                }
                else
                {
                    EndDownload();
                }
            }
            else if (reply is AppFirmwareIntelHexInfoResponse)
            {
                AppFirmwareIntelHexInfoResponse.RecordResultType result = ((AppFirmwareIntelHexInfoResponse)reply).RcvRecordResult;

                if (result == AppFirmwareIntelHexInfoResponse.RecordResultType.OK)
                {
                    // After record 0 is acknowledged, the index becomes 1 and the next record goes
                    // out as record 1.
                    m_recordIndex++;
                    SendNextRecord();
                }
                else
                {
                    // Only ProgrammingComplete fills the bar; any other result ends the download
                    // where the bar stands.
                    if (result == AppFirmwareIntelHexInfoResponse.RecordResultType.ProgrammingComplete)
                        progressBarDownload.Value = progressBarDownload.Maximum;
                    EndDownload();
                }
            }
            else if (reply is AppFirmwareProgrammingError)
            {
                EndDownload();
            }
        }

        private void SendNextRecord()
        {
            bool done;
            // The image returns its records in its own order; m_recordIndex is only the number
            // sent with each one.
            byte[] record = m_downloadImage.GetNextRecord(out done);

            // When the image runs out, the download ends here without sending anything further to
            // the charger.
            if (done || record == null)
            {
                EndDownload();
                return;
            }

            Send(new AppFirmwareIntelHexRecord(m_recordIndex, record));
            // For example, with LineCount 50, sending record 49 sets the bar to 50; later indexes
            // stay clamped at 50.
            progressBarDownload.Value = Math.Min((int)m_recordIndex + 1, progressBarDownload.Maximum);
        }

        private void EndDownload()
        {
            // Can be called any number of times; each call after the first does nothing.
            if (m_downloadImage != null)
            {
                m_downloadImage.Close();
                m_downloadImage = null;
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The monitor is closed first, so no connect report can reopen a charger after
            // Disconnect.
            if (m_usbMonitor != null)
                m_usbMonitor.Close();
            Disconnect();
        }
    }
}
