/*
 * Builds the message that closes an image download. It names the image type and device bitmap, the
 * last packet number sent and a checksum. The payload length is fixed, and GetMessage builds the
 * frame once, caches it and returns a copy on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  public class ImageDownloadComplete : MasqueTxMessage
  {
    private ImageType m_imageType;
    private byte m_devices;
    private uint m_lastPacketNumber;
    private uint m_checksum;
    private List<byte> m_message = null;

    /// <summary>
    /// The length 10 counts the image type byte, the device byte and two four-byte values.
    /// </summary>
    public ImageDownloadComplete(ImageType type, byte devices, uint lastPacketNumber, uint checksum)
      : base((ushort)MasqueMessageIdValues.ImageDownloadComplete, 
              10)
    {
      m_imageType = type;
      m_devices = devices;
      m_lastPacketNumber = lastPacketNumber;
      m_checksum = checksum;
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
          // The cast to byte keeps only the low eight bits of the enum value.
          m_message.Add((byte)m_imageType);
          m_message.Add(m_devices);
          m_message.AddRange(BitConverter.GetBytes(m_lastPacketNumber));
          m_message.AddRange(BitConverter.GetBytes(m_checksum));

        }
        return m_message.ToArray();
      }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Image Download Complete: {1}  Device Bitmap: {2}  Last Packet #: {3}  Checksum: 0x{4}",
        MessageId.ToString("X4"), Enum.GetName(typeof(ImageType), m_imageType), m_devices.ToString("X4"), m_lastPacketNumber.ToString(),
        m_checksum.ToString("X8"));
      return mes;
    }


  }
}
