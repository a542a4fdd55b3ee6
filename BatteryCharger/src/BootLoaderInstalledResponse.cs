/*
 * Decodes a reply saying whether a bootloader is installed. Any nonempty payload makes byte 4 the
 * answer, with nonzero meaning installed; an empty payload leaves the flag false.
 */
namespace BatteryCharger
{
  public class BootloaderInstalledResponse : MasqueRxMessage
  {

    private bool m_installed = false;

    public BootloaderInstalledResponse(byte[] message)
        : base(message)
    {
      if (Length>0)
      {
        m_installed = message[4] > 0;
      }
    }

    public bool Installed
    {
      get { return m_installed; }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Bootloader Installed - Installed: {1}",
      MessageId.ToString("X4"), m_installed.ToString());
      return mes;
    }

  }
}
