/*
 * Decodes the device's acknowledgement of image frames: the image type, the device bitmap and the
 * last packet number it received. The fields are read only for a six-byte payload, with the type
 * at offset 4, the bitmap at 5 and a four-byte packet number at 6 to 9.
 */
using System;

namespace BatteryCharger
{
  public class ImageReceivedResponse : MasqueRxMessage
  {
    private ImageType m_imageType;
    private byte m_devices;
    private uint m_lastRxPacketNumber;

    #region Constructor

    public ImageReceivedResponse(byte[] message)
        : base(message)
    {
      // Any other length leaves all three fields at their defaults.
      if (Length == 6)
      {
        m_imageType = (ImageType)message[4];
        m_devices = message[5];
        m_lastRxPacketNumber = BitConverter.ToUInt32(message, 6);
      }
    }

    #endregion

    #region Properties

    public ImageType Type
    {
      get { return m_imageType; }
    }

    public byte Devices
    {
      get { return m_devices; }
    }

    public uint LastRxPacketNumber
    {
      get { return m_lastRxPacketNumber; }
    }

    #endregion

    #region ToString

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Image Rx Frame Response - Image Type: {1}  Device Bitmap: {2}  Last Rx Packet Number: {3}",
        MessageId.ToString("X4"), Enum.GetName(typeof(ImageType), m_imageType), m_devices.ToString("X4"), m_lastRxPacketNumber.ToString());
      return mes;
    }

    #endregion
  }
}
