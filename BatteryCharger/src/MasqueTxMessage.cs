namespace BatteryCharger
{
  /// <summary>
  /// Base of every request. A frame is the 2-byte id, the 2-byte payload length, then the payload.
  /// </summary>
  public abstract class MasqueTxMessage
  {
    private ushort m_messageId;
    private ushort m_length;

    public MasqueTxMessage(ushort messageId, ushort length)
    {
      m_messageId = messageId;
      m_length = length;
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
      protected set { m_length = value; }
    }

    public abstract byte[] GetMessage { get; }
  }
}
