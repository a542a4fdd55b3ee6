/*
 * Decodes an error report from application firmware programming: an error code and the start and
 * stop addresses of the range it concerns. Fields are filled only for a nine-byte payload, with
 * the code byte at offset 4 and two four-byte addresses at 5 and 9.
 */
using System;

namespace BatteryCharger
{
  public class AppFirmwareProgrammingError : MasqueRxMessage
  {
    public enum ErrorType { BadSignature };

    private ErrorType m_errorType;
    private uint m_startAddress;
    private uint m_stopAddress;

    public AppFirmwareProgrammingError(byte[] message)
        : base(message)
    {
      if (Length == 9)
      {
        m_errorType = (ErrorType)message[4];
        m_startAddress = BitConverter.ToUInt32(message, 5);
        m_stopAddress = BitConverter.ToUInt32(message, 9);
      }
    }

    public ErrorType Error { get { return m_errorType;}}
    public uint startAddress { get { return m_startAddress; } }
    public uint stopAddress { get { return m_stopAddress; } }

    public override string ToString()
    {
      // Addresses print as eight hex digits, so 0x1000 shows as 00001000.
      string mes = string.Format("0x{0} - Application Firmware Programming Error - Error Type: {1}  Start Address: 0x{2}  Stop Address: 0x{3}",
        MessageId.ToString("X4"), Enum.GetName(typeof(ErrorType), m_errorType), m_startAddress.ToString("X8"), m_stopAddress.ToString("X8"));
      return mes;
    }

  }
}
