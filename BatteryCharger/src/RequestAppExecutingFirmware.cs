/*
 * Builds a request with no payload that asks which application firmware is executing. On the first
 * call, GetMessage writes the message ID and a zero length with BitConverter and keeps the list
 * for later calls. It returns a new array from that list each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  public class RequestAppExecutingFirmware: MasqueTxMessage
  {
    private List<byte> m_message = null;

    public RequestAppExecutingFirmware()
      : base((ushort)MasqueMessageIdValues.RequestAppExecutingFirmware, 0)
    { }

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
      string mes = string.Format("0x{0} - Request App Executing Firmware", MessageId.ToString("X4"));
      return mes;
    }

  }
}
