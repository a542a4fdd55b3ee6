/*
 * Decodes a DSP reset state reply into two flags: in reset and timed reset. They are read only
 * from a payload of two or more bytes, where a nonzero byte at offset 4 or 5 means true.
 */
namespace BatteryCharger
{
  public class DSPResetResponse : MasqueRxMessage
  {
    public bool m_inReset;
    public bool m_timedReset;

    public DSPResetResponse(byte[] message)
        : base(message)
    {
      if (Length > 1)
      {
        m_inReset = message[4] > 0;
        m_timedReset = message[5] > 0;
      }
    }

    public bool IsInReset
    {
      get { return m_inReset; }
    }

    public bool IsTimedReset
    {
      get { return m_timedReset; }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - DSP Reset State Response:  InReset: {1}  TimedReset: {2}",
        MessageId.ToString("X4"), m_inReset.ToString(), m_timedReset.ToString());
      return mes;

    }
  }
}
