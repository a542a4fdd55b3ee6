/*
 * Decodes a DSP firmware version reply: a DSP type byte at offset 4, a DSP index at 5, and an
 * ASCII version string that fills the rest of the payload. Fields are read only when the payload
 * is longer than two bytes; otherwise the version stays null.
 */
using System;
using System.Text;

namespace BatteryCharger
{
  public class DSPFirmwareResponse : MasqueRxMessage
  {
    public enum DSPType { Tx, Rx, Aux, Intercom};
    
    private DSPType m_dspType;
    private byte    m_dspIndex;
    private string  m_asciiVersion;

    #region Constructor

    public DSPFirmwareResponse(byte[] message)
        : base(message)
    {
      if (Length > 2)
      {
        m_dspType = (DSPType)message[4];
        m_dspIndex = message[5];
        // The string takes the payload minus its two leading bytes, so a payload of 8 bytes yields
        // a six-character version.
        m_asciiVersion = Encoding.ASCII.GetString(message, 6, Length - 2);
      }
    }

    #endregion

    #region Properties

    public DSPType Type
    {
      get { return m_dspType; }
    }

    public byte DSPNumber
    {
      get { return m_dspIndex; }
    }

    public string AsciiVersion
    {
      get { return m_asciiVersion; }
    }


    #endregion

    #region ToString

    public override string ToString()
    {
      string mes = string.Format("0x{0} - DSP Version  Type: {1}  DSP #: {2}  Version: {3}",
        MessageId.ToString("X4"), Enum.GetName(typeof(DSPType), m_dspType), m_dspIndex, m_asciiVersion);
      return mes;
    }

    #endregion
  }
}
