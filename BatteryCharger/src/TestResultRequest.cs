/*
 * Builds a test result request whose payload length is zero, so its serialized form is only the
 * message id bytes followed by the length bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BatteryCharger
{
  /// <summary>
  /// Request with an empty payload for test results.
  /// </summary>
  public class TestResultRequest : MasqueTxMessage
  {
    private bool m_startTest;

    private List<byte> m_message = null;

    public TestResultRequest()
      : base((ushort)MasqueMessageIdValues.TestResultRequest, 0)
    {
    }


    public override byte[] GetMessage
    {
      get
      {
        // The byte list is built on the first read and kept, and each read returns a new array
        // from ToArray.
        if (m_message == null)
        {
          m_message = new List<byte>();
          // BitConverter writes in the machine's byte order.
          m_message.AddRange(BitConverter.GetBytes(MessageId));
          m_message.AddRange(BitConverter.GetBytes(Length));
        }
        return m_message.ToArray();
      }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Test Result Request",
        MessageId.ToString("X4"), m_startTest);
      return mes;
    }
  }
}
