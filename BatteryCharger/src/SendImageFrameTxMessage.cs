/*
 * Builds one frame of an image download: a block of record bytes together with the image type,
 * device bitmap, packet number, relative address and record type. The constructor copies the
 * record bytes into its own array and derives the length from them. GetMessage serialises
 * everything once, in field order, and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  public class SendImageFrame : MasqueTxMessage
  {
    private ImageType m_imageType;
    private byte m_devices;
    private uint m_packetNumber;
    private uint m_relativeAddress;
    private byte m_hexRecordType;
    private byte[] m_imageRecord;
    private List<byte> m_message = null;

    /// <summary>
    /// The length is 11 fixed bytes (two single bytes, two four-byte values and the record type
    /// byte) plus numberBytes, so a 16-byte record gives 27.
    /// </summary>
    public SendImageFrame(ImageType type, byte devices, uint packetNumber, uint relativeAddress, HexRecordType recordType, byte[] imageRecord, int numberBytes)
      : base((ushort)MasqueMessageIdValues.SendImageFrame, (ushort)(sizeof(byte) + sizeof(byte) + sizeof(uint) + sizeof(uint) + sizeof(byte) + numberBytes))
    {
      m_imageType = type;
      m_devices = devices;
      m_packetNumber = packetNumber;
      m_relativeAddress = relativeAddress;
      m_hexRecordType = (byte)recordType;
      // Only the first numberBytes bytes of imageRecord are copied, and Array.Copy throws if the
      // source is shorter than that. Because the bytes are copied, later changes to the caller's
      // buffer do not reach the frame.
      m_imageRecord = new byte[numberBytes];
      Array.Copy(imageRecord, m_imageRecord, numberBytes);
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
          m_message.AddRange(BitConverter.GetBytes(m_packetNumber));
          m_message.AddRange(BitConverter.GetBytes(m_relativeAddress));
          m_message.Add(m_hexRecordType);
          m_message.AddRange(m_imageRecord);
        }
        return m_message.ToArray();
      }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Send Image Frame: {1}  Device Bitmap: {2} Packet #: {3}  Relative Address: 0x{4}  Hex Record Type:{5}  Record Length: {6}",
        MessageId.ToString("X4"),Enum.GetName(typeof(ImageType), m_imageType), m_devices.ToString("X4"), m_packetNumber.ToString(),
        m_relativeAddress.ToString("X8"), Enum.GetName(typeof(HexRecordType), m_hexRecordType), m_imageRecord.Length);
      return mes;
    }


  }
}
