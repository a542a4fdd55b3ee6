/*
 * Decodes a reply that reports how the receiver handled one firmware record: the record index that
 * arrived, a result code and the last record index taken in order. The payload is read only when
 * the base class reports a nine-byte length. With any other length every field keeps its default,
 * so RcvRecordResult reads as BadChecksum, the zero value.
 */
using System;

namespace BatteryCharger
{
  public class AppFirmwareIntelHexInfoResponse : MasqueRxMessage
  {
    public enum RecordResultType { BadChecksum, OK, RecordOutOfOrder, ProgrammingComplete };

    private uint m_recordIndexReceived;
    private RecordResultType m_rcvRecordResult;
    private uint m_lastRecordReceivedInOrder;

    public AppFirmwareIntelHexInfoResponse(byte[] message)
        : base(message)
    {
      // The nine bytes are a four-byte index at offsets 4 to 7, the result byte at 8 and a
      // four-byte in-order index at 9 to 12.
      if (Length == 9)
      {
        m_recordIndexReceived = BitConverter.ToUInt32(message, 4);
        m_rcvRecordResult = (RecordResultType)message[8];
        m_lastRecordReceivedInOrder = BitConverter.ToUInt32(message, 9);
      }
    }

    public uint RecordIndexReceived { get { return m_recordIndexReceived; } }
    public RecordResultType RcvRecordResult { get { return m_rcvRecordResult; } }
    public uint LastRecordRcvInOrder { get { return m_lastRecordReceivedInOrder; } }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Application Firmware Intel Hex Info Response - Record Index Received: {1}  Received Record Result: {2}  Last Record Received In Order: {3}",
        MessageId.ToString("X4"),
        m_recordIndexReceived.ToString(),
        Enum.GetName(typeof(RecordResultType), m_rcvRecordResult),
        m_lastRecordReceivedInOrder.ToString());
      return mes;
    }


  }
}
