/*
 * Decodes a reply saying whether the device is ready for an application firmware download. The
 * flag is read only for a one-byte payload, and any nonzero byte at offset 4 counts as true.
 */
using System;

namespace BatteryCharger
{
  public class AppFirmwareProgrammingResponse : MasqueRxMessage
  {
    private bool m_readyToDownload;

    public AppFirmwareProgrammingResponse(byte[] message)
        : base(message)
    {
      if (Length == 1)
      {
        m_readyToDownload = BitConverter.ToBoolean(message, 4);
      }
    }

    public bool ReadyToDownload {get {return m_readyToDownload;}}

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Application Firmware Programming Response - Ready To Download: {1}",
        MessageId.ToString("X4"), m_readyToDownload.ToString() );
      return mes;

    }

  }
}
