/*
 * Names hex file record formats, with zero meaning unknown.
 */
namespace BatteryCharger
{
    public enum HexRecordType
    {
        Unknown = 0,
        IntelHex = 1,
        MotorolaSRecord = 2
    }
}
