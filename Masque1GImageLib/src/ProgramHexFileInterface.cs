/*
 * Declares the line-reading contract the composite image implements, plus enums for device ids,
 * record formats and verification failures.
 */
namespace Masque1GImageLib
{
  interface ProgramHexFileInterface
    {
        int GetNextLine(ref byte[] buffer, out HexRecordType recordType);
    }

    public enum HardwareProgrammableDevice {None, uC, FPGA, Tx1DSP, Tx2DSP, Rx1DSP, Rx2DSP, Rx3DSP, Rx4DSP, Rx5DSP, Rx6DSP, AuxDSP, ICOMDSP};

    public enum HexRecordType {Unknown, IntelHex, MotorolaSRecord};

    public enum HexVerificationError {None, InvalidChecksum, LengthMismatch, InvalidRecType, InvalidChar, MaxRecordLength};
}
