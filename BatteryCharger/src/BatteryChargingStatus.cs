/*
 * Decodes a battery charging status frame into a charger index, a message number, a raw
 * accumulator count and five double readings: capacity, voltage, current, accumulator step and
 * temperature. The constructor fills the fields from fixed offsets. ToString renders them for a
 * log line, and MessageToCSVStr renders the same values as one comma-separated row in the order
 * its summary lists.
 */
using System;

namespace BatteryCharger
{
  public class BatteryChargingStatus : MasqueRxMessage
  {
    private byte   m_chargerIndex;
    private ushort m_messageNumber;
    private ushort m_accumulatorValue;
    private double m_calculatedCapacity;
    private double m_voltage;
    private double m_currentAmps;
    private double m_accumulatorLSB;
    private double m_temperatureInC;

    public BatteryChargingStatus(byte[] message)
        : base(message)
    {
      // The payload needs 45 bytes from offset 4 to 48: the index (1 byte), the message number
      // (2), the accumulator (2) and five eight-byte doubles (40). A shorter payload leaves every
      // reading at zero, and a longer one is accepted with its extra bytes ignored.
      if( Length >= 45 )
      {
        m_chargerIndex = message[4];
        m_messageNumber = BitConverter.ToUInt16(message, 5);
        m_accumulatorValue = BitConverter.ToUInt16(message, 7);
        m_calculatedCapacity = BitConverter.ToDouble(message, 9);
        m_voltage = BitConverter.ToDouble(message, 17);
        m_currentAmps = BitConverter.ToDouble(message, 25);
        m_accumulatorLSB = BitConverter.ToDouble(message, 33);
        m_temperatureInC = BitConverter.ToDouble(message, 41);
      }
    }

    public byte ChargerIndex
    {
      get { return m_chargerIndex; }
    }

    public ushort MessageNumber
    {
      get { return m_messageNumber; }
    }

    public ushort Accumulator
    {
      get { return m_accumulatorValue; }
    }

    public double CalculatedCapacityAh
    {
      get { return m_calculatedCapacity; }
    }

    public double Voltage
    {
      get { return m_voltage; }
    }

    public double CurrentAmps
    {
      get { return m_currentAmps; }
    }

    public double AccumulatorLSB
    {
      get { return m_accumulatorLSB; }
    }

    public double TemperatureInC
    {
      get { return m_temperatureInC; }
    }

    public override string ToString()
    {
      string mes = string.Format("0x{0} - Battery Status - Charger Index: {1}  Message #: {2} Accumulator: {3}  Calc Capacity: {4} Ah  Voltage: {5} V  Current: {6} A  Accumulator LSB: {7} Ah  Temp: {8} C",
      MessageId.ToString("X4"),
      m_chargerIndex.ToString(),
      m_messageNumber.ToString(),
      m_accumulatorValue.ToString(),
      m_calculatedCapacity.ToString("0.000"),
      m_voltage.ToString("0.000"),
      m_currentAmps.ToString("0.000"),
      m_accumulatorLSB.ToString("0.000000"),
      m_temperatureInC.ToString("0.000"));
      return mes;
    }

    /// <summary>
    ///  m_chargerIndex, m_messageNumber, m_accumulatorValue, m_calculatedCapacity, m_voltage, m_currentAmps, m_accumulatorLSB, m_temperatureInC
    /// </summary>
    public string MessageToCSVStr
    {
      get
      {
        // Integers print plainly and doubles print with three decimals, except the accumulator
        // step, which has eight. A voltage of 12.6 therefore becomes 12.600.
        string mesStr = string.Format("{0:D},{1:D},{2:D},{3:F3},{4:F3},{5:F3},{6:F8},{7:F3}", m_chargerIndex, m_messageNumber, m_accumulatorValue,
          m_calculatedCapacity,m_voltage, m_currentAmps, m_accumulatorLSB, m_temperatureInC);
        return mesStr;
      }
    }
  }
}
