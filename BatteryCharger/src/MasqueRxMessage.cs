using System;

namespace BatteryCharger
{
  /// <summary>
  /// Base of every reply: reads the 2-byte id and the 2-byte payload length from the frame and
  /// keeps the frame for the payload.
  /// </summary>
  public class MasqueRxMessage
  {
    private ushort m_messageId;
    private ushort m_length;

    protected byte[] m_message;

    public MasqueRxMessage(byte[] message)
    {
      m_message = message;

      // A frame without its whole header leaves the id and length at 0.
      if (message != null && message.Length >= 4)
      {
        m_messageId = BitConverter.ToUInt16(message, 0);
        m_length = BitConverter.ToUInt16(message, 2);
      }
    }

    public ushort MessageId
    {
      get { return m_messageId; }
    }

    /// <summary>
    /// Payload length in bytes, without the 4-byte header.
    /// </summary>
    public ushort Length
    {
      get { return m_length; }
    }
  }
}
