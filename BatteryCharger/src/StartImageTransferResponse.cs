/*
 * Decodes the device's answer to a start image transfer request: the image type, the device bitmap
 * and a status saying whether it can download, is already downloading or cannot. The three bytes
 * are read from offsets 4 to 6, and only when the payload is exactly three bytes.
 */
using System;

namespace BatteryCharger
{
  public class StartImageTransferResponse : MasqueRxMessage
  {
    private ImageType m_imageType;
    private byte m_devices;
    private DownloadStatus m_downloadStatus;

    #region Constructor

    public StartImageTransferResponse(byte[] message)
        : base(message)
    {
      // With any other length, Status stays at UnableToDownload, its zero value.
      if (Length == 3)
      {
        m_imageType = (ImageType)message[4];
        m_devices = message[5];
        m_downloadStatus = (DownloadStatus)message[6];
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

    public DownloadStatus Status
    {
      get { return m_downloadStatus; }
    }

    #endregion

    #region Enumerations

    /// <summary>
    /// The values 0, 1 and 2 are the raw status bytes read at offset 6.
    /// </summary>
    public enum DownloadStatus { UnableToDownload, OKToDownload, CurrentlyDownloading}

    #endregion

    #region ToString

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Image Transfer Start Status - Image Type: {1}  Device Bitmap: {2}  Download Status:  {3}",
        MessageId.ToString("X4"), Enum.GetName(typeof(ImageType), m_imageType), m_devices.ToString("X4"), Enum.GetName(typeof(DownloadStatus), m_downloadStatus));
      return mes;
    }

    #endregion

  }
}
