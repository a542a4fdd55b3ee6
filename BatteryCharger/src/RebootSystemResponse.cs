/*
 * Decodes the reply to a reboot request into one status: unable to reboot, normal reboot or
 * bootloader reboot.
 */
using System;

namespace BatteryCharger
{
  public class RebootSystemResponse : MasqueRxMessage
  {
    public enum RebootStatusType { UnableToReboot, NormalReboot, BootloaderReboot };

    private RebootStatusType m_rebootStatus;

    public RebootSystemResponse(byte[] message)
        : base(message)
    {
      if (Length == 1)
      {
        // The status byte is taken at offset 4 of the inherited m_message, not of the constructor
        // argument, and only for a one-byte payload.
        m_rebootStatus = (RebootStatusType)m_message[4];
      }
    }

    public RebootStatusType RebootStatus { get { return m_rebootStatus; } }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Reboot System Response - Reboot Status: {1}",
        MessageId.ToString("X4"), Enum.GetName(typeof(RebootStatusType), m_rebootStatus));
      return mes;

    }

  }
}
