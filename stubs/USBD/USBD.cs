// Stand-in for the charger's USB driver and the charger behind it, one instance a charger, for
// machines without either. It answers each request frame with the reply frame the charger would
// send, built from the request, and sends a charging status frame about once a second while open.
// A frame is the 2-byte id, the 2-byte payload length, then the payload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace USBDriver
{
    public class USBD
    {
        //
        // The charger firmware's own copy of the message ids.
        //
        private enum MessageId : ushort
        {
            RequestDSPFirmwareVersion = 1029,
            AppFirmwareProgrammingRequest = 1053,
            AppFirmwareIntelHexRecord = 1054,
            BootloaderInstalledRequest = 1105,
            ResetDSPRequest = 1189,
            DSPResetStateRequest = 1190,
            RequestSystemReboot = 0x0410,
            TestStateRequest = 0x0420,
            StartStopTestRequest = 0x0421,
            TestResultRequest = 0x0422,
            DigTestResultsRequest = 0x0423,
            DigBlinkRequest = 0x0424,
            AppFirmwareProgrammingResponse = 0x0480,
            AppFirmwareIntelHexInfoResponse = 0x0481,
            BootloaderInstalledResponse = 0x0483,
            RebootSystemResponse = 0x0484,
            DSPFirmwareResponse = 0x0485,
            DSPResetResponse = 0x0486,
            TestStateResponse = 0x0487,
            TestResultsResponse = 0x0488,
            DigBlinkResponse = 0x0489,
            BatteryChargingStatus = 0x048A
        }

        private const byte RecordOK = 1;
        private const byte RecordBadChecksum = 0;
        private const byte RecordProgrammingComplete = 3;
        private const byte ResetHold = 0;
        private const byte ResetTimed = 2;

        private readonly Queue<byte[]> m_toHost = new Queue<byte[]>();
        private bool m_open;
        private Timer m_statusTimer;

        private byte m_testState;
        private long m_lastRecordInOrder = -1;
        private bool m_dspInReset;
        private bool m_dspTimedReset;
        private DateTime m_dspReleaseTime;

        private ushort m_statusNumber;
        private double m_capacityAh;

        public USBD(string pnpDeviceId)
        {
        }

        public bool Open()
        {
            m_open = true;
            m_statusTimer = new Timer(SendChargingStatus, null, 1000, 1000);
            return true;
        }

        /// <summary>
        /// Sends one request frame to the charger, which queues its reply, if it has one.
        /// </summary>
        public void Write(byte[] frame)
        {
            if (!m_open)
                throw new InvalidOperationException("The charger is not open.");

            byte[] reply = Answer((MessageId)BitConverter.ToUInt16(frame, 0), frame.Skip(4).ToArray());
            if (reply != null)
                Send(reply);
        }

        /// <summary>
        /// The charger's next frame, or null when it has sent none.
        /// </summary>
        public byte[] Read()
        {
            lock (m_toHost)
            {
                return m_toHost.Count > 0 ? m_toHost.Dequeue() : null;
            }
        }

        public void Close()
        {
            m_open = false;
            if (m_statusTimer != null)
                m_statusTimer.Dispose();
            m_statusTimer = null;
        }

        private void Send(byte[] frame)
        {
            lock (m_toHost)
            {
                m_toHost.Enqueue(frame);
            }
        }

        private static byte[] Frame(MessageId id, params byte[] payload)
        {
            var frame = new List<byte>(BitConverter.GetBytes((ushort)id));
            frame.AddRange(BitConverter.GetBytes((ushort)payload.Length));
            frame.AddRange(payload);
            return frame.ToArray();
        }

        private byte[] Answer(MessageId id, byte[] payload)
        {
            switch (id)
            {
                case MessageId.AppFirmwareProgrammingRequest:
                    m_lastRecordInOrder = -1;
                    return Frame(MessageId.AppFirmwareProgrammingResponse, 1);
                case MessageId.AppFirmwareIntelHexRecord:
                    return ProgramRecord(BitConverter.ToUInt32(payload, 0), payload.Skip(4).ToArray());
                case MessageId.StartStopTestRequest:
                    m_testState = (byte)(payload[0] != 0 ? 1 : 0);
                    return Frame(MessageId.TestStateResponse, m_testState);
                case MessageId.TestStateRequest:
                    return Frame(MessageId.TestStateResponse, m_testState);
                case MessageId.TestResultRequest:
                case MessageId.DigTestResultsRequest:
                    return Frame(MessageId.TestResultsResponse, new[] { m_testState }.Concat(BitConverter.GetBytes(0u)).ToArray());
                case MessageId.DigBlinkRequest:
                    return Frame(MessageId.DigBlinkResponse);
                case MessageId.BootloaderInstalledRequest:
                    return Frame(MessageId.BootloaderInstalledResponse, 1);
                case MessageId.RequestSystemReboot:
                    // Normal (1) reboots normally, Secondary (2) into the bootloader.
                    return Frame(MessageId.RebootSystemResponse, (byte)(payload[0] == 1 || payload[0] == 2 ? payload[0] : 0));
                case MessageId.RequestDSPFirmwareVersion:
                    return Frame(MessageId.DSPFirmwareResponse, new[] { payload[0], payload[1] }.Concat(Encoding.ASCII.GetBytes("1.0")).ToArray());
                case MessageId.ResetDSPRequest:
                    m_dspInReset = payload[0] == ResetHold || payload[0] == ResetTimed;
                    m_dspTimedReset = payload[0] == ResetTimed;
                    m_dspReleaseTime = DateTime.Now.AddMilliseconds(payload[1]);
                    return DSPResetState();
                case MessageId.DSPResetStateRequest:
                    return DSPResetState();
                default:
                    return null;
            }
        }

        private byte[] DSPResetState()
        {
            // A timed reset lets the DSP go once its time is up.
            bool inReset = m_dspInReset && !(m_dspTimedReset && DateTime.Now >= m_dspReleaseTime);
            return Frame(MessageId.DSPResetResponse, (byte)(inReset ? 1 : 0), (byte)(m_dspTimedReset ? 1 : 0));
        }

        /// <summary>
        /// Takes one Intel hex record, as bytes from the byte count to the checksum.
        /// </summary>
        private byte[] ProgramRecord(uint index, byte[] record)
        {
            byte result;

            if (record.Length < 5 || record.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
            {
                result = RecordBadChecksum;
            }
            else
            {
                if (index == m_lastRecordInOrder + 1)
                    m_lastRecordInOrder = index;
                result = record[3] == 0x01 ? RecordProgrammingComplete : RecordOK;
            }

            return Frame(MessageId.AppFirmwareIntelHexInfoResponse,
                BitConverter.GetBytes(index).Concat(new[] { result }).Concat(BitConverter.GetBytes((uint)Math.Max(m_lastRecordInOrder, 0))).ToArray());
        }

        /// <summary>
        /// Charges at 1.5 A: the capacity grows with the time charged and the voltage with it.
        /// </summary>
        private void SendChargingStatus(object state)
        {
            const double currentAmps = 1.5;
            const double accumulatorLSB = 0.0001;

            if (!m_open)
                return;

            m_capacityAh += currentAmps / 3600.0;
            m_statusNumber++;

            var payload = new List<byte> { 0 };
            payload.AddRange(BitConverter.GetBytes(m_statusNumber));
            payload.AddRange(BitConverter.GetBytes((ushort)(m_capacityAh / accumulatorLSB)));
            payload.AddRange(BitConverter.GetBytes(m_capacityAh));
            payload.AddRange(BitConverter.GetBytes(12.0 + m_capacityAh));
            payload.AddRange(BitConverter.GetBytes(currentAmps));
            payload.AddRange(BitConverter.GetBytes(accumulatorLSB));
            payload.AddRange(BitConverter.GetBytes(25.0));
            Send(Frame(MessageId.BatteryChargingStatus, payload.ToArray()));
        }
    }
}
