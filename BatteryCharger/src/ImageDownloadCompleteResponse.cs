/*
 * Decodes the device's answer to an image download completion message: image type, device bitmap,
 * the last packet number it received and the signature it calculated. The constructor reads these
 * only when the payload is exactly ten bytes. ToString prints the bitmap as four hex digits, so 3
 * shows as 0003, and prints the signature as eight hex digits.
 */
using System;

namespace BatteryCharger
{
  public class ImageDownloadCompleteResponse : MasqueRxMessage
  {
    /// <summary>
    /// The fields, the cast and Enum.GetName all use this nested ImageType, in which 0 is TxDSP, 1
    /// is RxDSP and 2 is FPGA.
    /// </summary>
    public enum ImageType { TxDSP, RxDSP, FPGA };

    private ImageType m_imageType;
    private byte m_devices;
    private uint m_lastRxPacketNumber;
    private bool m_successfulDownload;
    private uint m_calculatedSignature;

    #region Constructor

    public ImageDownloadCompleteResponse(byte[] message)
        : base(message)
    {
      // Any other length leaves the type at TxDSP and the numbers at zero.
      if (Length == 10)
      {
        m_imageType = (ImageType)message[4];
        m_devices = message[5];
        // The packet number takes four bytes, 6 to 9.
        m_lastRxPacketNumber = BitConverter.ToUInt32(message, 6);
        // The signature is read from offset 10, after the four-byte packet number.
        m_calculatedSignature = BitConverter.ToUInt32(message, 10);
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

    public uint CalculatedSignature
    {
      get { return m_calculatedSignature; }
    }


    #endregion

    #region ToString

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Image Download Complete Response - Image Type: {1}  Device Bitmap: {2}  Last Rx Packet Number: {3}   Calculate Signature: 0x{4}",
        MessageId.ToString("X4"), Enum.GetName(typeof(ImageType), m_imageType), m_devices.ToString("X4"), 
        m_lastRxPacketNumber.ToString(), m_calculatedSignature.ToString("X8"));
      return mes;
    }

    #endregion
  }
}
