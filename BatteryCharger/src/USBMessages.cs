/*
 * Builds the outgoing USB messages as MasqueTxMessage subclasses, each passing a message id and a
 * payload length to the base constructor. On the first read of GetMessage, a subclass writes
 * MessageId and then Length with BitConverter in the machine's byte order, appends its payload and
 * caches the list. Every later read returns a fresh array copy of that cache. Because serializing
 * happens only once, the bytes reflect the field values at the first GetMessage call. ToString
 * gives a one-line description with the id in four hex digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
    /// <summary>
    /// Message id 1189 (0x04A5) with a two-byte payload: the reset type, then the timed reset
    /// value.
    /// </summary>
    public class ResetDSPRequest : MasqueTxMessage
    {
        /// <summary>
        /// The type is sent as the enum's underlying value cast to byte: HoldInReset is 0,
        /// ReleaseFromReset 1 and TimedReset 2.
        /// </summary>
        public enum ResetType { HoldInReset, ReleaseFromReset, TimedReset };

        private ResetType m_resetType;
        /// <summary>
        /// This is a single byte, so the time that ToString shows as milliseconds ranges from 0 to
        /// 255.
        /// </summary>
        private byte m_timedResetValue;

        private List<byte> m_message = null;

        public ResetDSPRequest(ResetType resetType, byte timedResetValue)
            : base(1189, 2)
        {
            m_resetType = resetType;
            m_timedResetValue = timedResetValue;
        }

        public override byte[] GetMessage
        {
            get
            {
                // The list is built once and cached. ToArray still gives each caller its own copy,
                // so changing a returned array does not alter later messages.
                if (m_message == null)
                {
                    m_message = new List<byte>();

                    m_message.AddRange(BitConverter.GetBytes(MessageId));
                    m_message.AddRange(BitConverter.GetBytes(Length));
                    m_message.Add((byte)m_resetType);
                    m_message.Add(m_timedResetValue);
                }

                return m_message.ToArray();
            }
        }

        public override string ToString()
        {
            string retString = String.Format("0x{0} - Reset DSP Request    Type: {1}  Time Value {2} ms",
                this.MessageId.ToString("X4"), m_resetType.ToString(), m_timedResetValue.ToString());
            return retString;
        }
    }

    /// <summary>
    /// Message id 1190 (0x04A6) with an empty payload, so the message is only the id and a length
    /// of 0.
    /// </summary>
    public class DSPResetStateRequest : MasqueTxMessage
    {
        private List<byte> m_message = null;

        public DSPResetStateRequest()
            : base(1190, 0)
        {
        }

        public override byte[] GetMessage
        {
            get
            {
                if (m_message == null)
                {
                    m_message = new List<byte>();

                    m_message.AddRange(BitConverter.GetBytes(MessageId));
                    m_message.AddRange(BitConverter.GetBytes(Length));
                }

                return m_message.ToArray();
            }
        }

        public override string ToString()
        {
            string retString = String.Format("0x{0} - DSP Reset Status Request",
                this.MessageId.ToString("X4"));
            return retString;
        }
    }

    /// <summary>
    /// Message id 1029 (0x0405). The payload is the DSP type byte (Tx 0, Rx 1, Audio 2, Aux 3)
    /// followed by the DSP index.
    /// </summary>
    public class RequestDSPFirmwareVersion : MasqueTxMessage
    {
        public enum DSPType { Tx, Rx, Audio, Aux }

        DSPType m_dspType;
        byte m_dspIndex;

        private List<byte> m_message = null;

        public RequestDSPFirmwareVersion(DSPType type, byte dspIndex)
            : base(1029, 2)
        {
            m_dspType = type;
            m_dspIndex = dspIndex;
        }

        public override byte[] GetMessage
        {
            get
            {
                if (m_message == null)
                {
                    m_message = new List<byte>();

                    m_message.AddRange(BitConverter.GetBytes(MessageId));
                    m_message.AddRange(BitConverter.GetBytes(Length));
                    m_message.Add((byte)m_dspType);
                    m_message.Add(m_dspIndex);
                }

                return m_message.ToArray();
            }
        }

        public override string ToString()
        {
            // Enum.GetName gives the member name; a value cast from outside the enum has no name
            // and formats as empty text.
            string retString = String.Format("0x{0} - Request DSP Firmware Version   Type: {1}  DSP #: {2}",
                this.MessageId.ToString("X4"), Enum.GetName(typeof(DSPType), m_dspType), m_dspIndex);
            return retString;
        }
    }

    /// <summary>
    /// Message id 1105 (0x0451), made of the header only with a length of 0.
    /// </summary>
    public class BootloaderInstalledRequest : MasqueTxMessage
    {
        private List<byte> m_message = null;

        public BootloaderInstalledRequest()
            : base(1105, 0)
        {
        }

        public override byte[] GetMessage
        {
            get
            {
                if (m_message == null)
                {
                    m_message = new List<byte>();

                    m_message.AddRange(BitConverter.GetBytes(MessageId));
                    m_message.AddRange(BitConverter.GetBytes(Length));
                }

                return m_message.ToArray();
            }
        }

        public override string ToString()
        {
            string retString = String.Format("0x{0} - Bootloader Installed Request", this.MessageId.ToString("X4"));
            return retString;
        }
    }

    /// <summary>
    /// Message id 1053 (0x041D), made of the header only with a length of 0.
    /// </summary>
    public class AppFirmwareProgrammingRequest : MasqueTxMessage
    {
        private List<byte> m_message = null;

        public AppFirmwareProgrammingRequest()
            : base(1053, 0)
        {
        }

        public override byte[] GetMessage
        {
            get
            {
                if (m_message == null)
                {
                    m_message = new List<byte>();

                    m_message.AddRange(BitConverter.GetBytes(MessageId));
                    m_message.AddRange(BitConverter.GetBytes(Length));
                }

                return m_message.ToArray();
            }
        }

        public override string ToString()
        {
            string retString = String.Format("0x{0} - App Firmware Programming Request", this.MessageId.ToString("X4"));
            return retString;
        }
    }

    /// <summary>
    /// Message id 1054 (0x041E). The payload is the four-byte record index followed by the record
    /// bytes, so Length is 4 plus the record length; a 16-byte record gives 20.
    /// </summary>
    public class AppFirmwareIntelHexRecord : MasqueTxMessage
    {
        private uint m_recordIndex;
        private byte[] m_hexRecord;
        private int m_recLength;

        private List<byte> m_message = null;

        /// <summary>
        /// The length is cast to ushort, so a record longer than 65531 bytes wraps it. A null
        /// hexRecord throws while the base arguments are computed.
        /// </summary>
        public AppFirmwareIntelHexRecord(uint recordIndex, byte[] hexRecord)
            : base(1054, (ushort)(4 + hexRecord.Length))
        {
            m_recordIndex = recordIndex;
            // The array is kept by reference, not copied, so changes made to it before the first
            // GetMessage appear in the message.
            m_hexRecord = hexRecord;
            m_recLength = hexRecord.Length;
        }

        /// <summary>
        /// Sends only the first recLength bytes of hexRecord, so a buffer larger than the record
        /// can be passed in. A recLength above the array length makes GetMessage throw
        /// IndexOutOfRangeException.
        /// </summary>
        public AppFirmwareIntelHexRecord(uint recordIndex, byte[] hexRecord, int recLength)
            : base(1054, (ushort)(4 + recLength))
        {
            m_recordIndex = recordIndex;
            m_hexRecord = hexRecord;
            m_recLength = recLength;
        }

        public override byte[] GetMessage
        {
            get
            {
                if (m_message == null)
                {
                    m_message = new List<byte>();

                    m_message.AddRange(BitConverter.GetBytes(MessageId));
                    m_message.AddRange(BitConverter.GetBytes(Length));
                    // BitConverter.GetBytes on a uint yields four bytes, which matches the 4 added
                    // to Length.
                    m_message.AddRange(BitConverter.GetBytes(m_recordIndex));
                    for (int i = 0; i < m_recLength; i++ )
                    {
                        m_message.Add(m_hexRecord[i]);
                    }
                }

                return m_message.ToArray();
            }
        }

        public override string ToString()
        {
            string retString = String.Format("0x{0} - App Firmware Intel Hex Record",
                this.MessageId.ToString("X4"), m_recordIndex.ToString(), m_hexRecord.Length);
            return retString;
        }
    }
}
