/*
 * Builds the request that opens an image transfer, naming the image type, the target device bitmap
 * and an ASCII version string. The constructor sets the length from the string. GetMessage lays
 * out the header, the type byte, the bitmap byte and the version text once, and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  public class RequestStartImageTransfer : MasqueTxMessage
  {
    private ImageType m_imageType;
    private byte m_devices;
    private string m_asciiVersion;
    private List<byte> m_message = null;

    /// <summary>
    /// The length is two bytes plus one per character; ASCII encoding writes one byte per
    /// character, so the two counts match. The version "1.2.3" gives a length of 7, and a null
    /// version throws here in the base call.
    /// </summary>
    public RequestStartImageTransfer(ImageType type, byte devices, string asciiVersion)
      : base((ushort)MasqueMessageIdValues.RequestStartImageTransfer, (ushort)(sizeof(byte) + sizeof(byte) + asciiVersion.Length))
    {
      m_imageType = type;
      m_devices = devices;
      m_asciiVersion = asciiVersion;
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
          m_message.Add((byte)m_imageType);
          m_message.Add(m_devices);
          m_message.AddRange(Encoding.ASCII.GetBytes(m_asciiVersion));
        }
        return m_message.ToArray();
      }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Request Start Image Transfer  Image Type: {1}  Device Bitmap: {2}  Version:  {3}",
        MessageId.ToString("X4"), Enum.GetName(typeof(ImageType), m_imageType), m_devices.ToString("X4"), m_asciiVersion);
      return mes;
    }

  }
}
