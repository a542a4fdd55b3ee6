/*
 * Decodes the reply to a DIG2 blink request; it has no payload, so only the message ID is used.
 */
namespace BatteryCharger
{
  public class DigBlinkResponse : MasqueRxMessage
  {
    public DigBlinkResponse(byte[] message)
        : base(message)
    {
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Dig2 Blink Response", MessageId.ToString("X4"));
      return mes;
    }
  }
}
