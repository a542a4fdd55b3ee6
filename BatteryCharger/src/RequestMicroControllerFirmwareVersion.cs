/*
 * Builds a request with no payload for the microcontroller firmware version. The header, the
 * message ID followed by a zero length, is assembled on the first GetMessage call and cached. Each
 * call returns its own array copy, so changing the result leaves later calls unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  public class RequestMicroControllerFirmwareVersion : MasqueTxMessage
  {
    private List<byte> m_message = null;

    public RequestMicroControllerFirmwareVersion()
      : base((ushort)MasqueMessageIdValues.RequestMicroControllerFirmwareVersion, 0)
    {}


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
      string mes = string.Format("0x{0} - Request uC Firmware Version", MessageId.ToString("X4"));
      return mes;
    }


  }
}
