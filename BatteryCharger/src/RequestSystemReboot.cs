/*
 * Builds a one-byte request asking the device to reboot, where the byte chooses a normal or a
 * secondary reboot. GetMessage creates the frame on first use and caches it, returning a copy on
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  public class RequestSystemReboot : MasqueTxMessage
  {
    /// <summary>
    /// Normal starts at 1, so Secondary is 2; these numbers are the bytes sent.
    /// </summary>
    public enum RebootType { Normal = 1, Secondary};

    RebootType m_rebootType;

    private List<byte> m_message = null;

    public RequestSystemReboot(RebootType rebootType)
      : base((ushort)MasqueMessageIdValues.RequestSystemReboot, 1)
    {
      m_rebootType = rebootType;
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
          m_message.Add((byte)m_rebootType);
        }
        return m_message.ToArray();
      }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Request System Reboot:  {1}",
        MessageId.ToString("X4"), Enum.GetName(typeof(RebootType), m_rebootType));
      return mes;
    }
  }
}
