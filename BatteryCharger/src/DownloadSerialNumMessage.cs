/*
 * Builds a message that writes a serial number to the device as UTF-8 text after the message ID
 * and length. The constructor sets the length, and GetMessage builds and caches the frame once.
 * The text is appended only when that length is nonzero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  public class DownloadSerialNumMessage : MasqueTxMessage
  {
    private string m_serialNumber = null;

    private List<byte> m_message = null;

    public DownloadSerialNumMessage(string serialNumber)
      : base((ushort)MasqueMessageIdValues.DownloadSerialNumTxMessage, 0)
    {
      // A null or empty serial leaves the length at zero, so the frame is the header alone and
      // ToString shows a blank serial.
      if (serialNumber != null  && (serialNumber.Length > 0))
      {
        m_serialNumber = serialNumber;
        // Length counts the UTF-8 bytes of the payload.
        Length = (ushort)Encoding.UTF8.GetByteCount(m_serialNumber);
      }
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
          if (Length > 0)
          {
            m_message.AddRange(Encoding.UTF8.GetBytes(m_serialNumber));
          }
        }
        return m_message.ToArray();
      }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Download Serial Number: {1} ", 
        MessageId.ToString("X4"),
        m_serialNumber != null ? m_serialNumber : "");
      return mes;
    }
  }
}
