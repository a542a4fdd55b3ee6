/*
 * Decodes a test results reply into a test state byte at offset 4 and a four-byte result word at
 * offsets 5 to 8. Both are read only when the payload is longer than four bytes.
 */
using System;

namespace BatteryCharger
{
  public class TestResultsResponse : MasqueRxMessage
  {
    public enum TestState { Idle, Testing, TestComplete }

    public TestState m_testState;
    public uint m_testResults;

    public TestResultsResponse(byte[] message)
        : base(message)
    {
      if (Length > 4)
      {
        m_testState = (TestState)message[4];
        m_testResults = BitConverter.ToUInt32(message, 5);
      }
    }

    public TestState TestStateValue
    {
      get { return m_testState; }
    }

    public uint Results
    {
      get { return m_testResults; }
    }

    public override string ToString()
    {
      // Only the result word is printed, as eight hex digits; the test state is left out.
      string mes = string.Format("0x{0} - Test Results Response: 0x{1}",
        MessageId.ToString("X4"), m_testResults.ToString("X8"));
      return mes;

    }
  }
}
