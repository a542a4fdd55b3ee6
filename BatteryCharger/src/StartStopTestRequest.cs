/*
 * Builds a one-byte request that starts or stops a test. GetMessage writes the message ID and
 * length, then 1 to start or 0 to stop. It builds the frame on the first call and caches it; the
 * flag is fixed at construction, so the cached frame still matches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  public class StartStopTestRequest : MasqueTxMessage
  {
    private bool m_startTest;

    private List<byte> m_message = null;

    public StartStopTestRequest(bool startTest)
      : base((ushort)MasqueMessageIdValues.StartStopTestRequest, 1)
    {
      m_startTest = startTest;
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
          m_message.Add(m_startTest ? (byte)1 : (byte)0);
        }
        return m_message.ToArray();
      }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Start Stop Test Request  Start Test - {1}",
        MessageId.ToString("X4"), m_startTest);
      return mes;
    }
  }
}
