/*
 * Decodes a test state reply holding a single state: idle, testing or test complete. Any nonempty
 * payload supplies the state from byte 4; an empty payload leaves it at Idle.
 */
namespace BatteryCharger
{
  public class TestStateResponse : MasqueRxMessage
  {
    public enum TestState { Idle, Testing, TestComplete }

    public TestState m_testState;

    public TestStateResponse(byte[] message)
        : base(message)
    {
      if (Length > 0)
      {
        m_testState = (TestState)message[4];
      }
    }

    public TestState TestStateValue
    {
      get { return m_testState; }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Test State Response: {1}",
        MessageId.ToString("X4"), m_testState.ToString());
      return mes;

    }
  }
}
