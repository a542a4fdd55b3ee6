using System;
using System.Linq;
using System.IO;

namespace Masque1GImageLib
{
    /// <summary>
    /// S-record counterpart of CompositeIntelHex. It is laid out the same way, but uses different
    /// conversion and checksum rules.
    /// </summary>
    public class CompositeMotorolaSRecord : ProgramHexFileInterface
    {
        private TextReader m_reader;

        public CompositeMotorolaSRecord(StreamReader reader)
        {
            m_reader = reader;

            if (reader == null)
            {
                throw new NullReferenceException("The Motorola S Record Stream Reader is Null");
            }
        }

        /////////////////////////////////////////////////////////////////////////
        // Function: IsValidRecordType
        //
        // Description:
        //  Check to see that the record type is between 0 and 9.
        //  Everything else is invalid.
        //
        // Inputs:
        //  recordType (byte[]) - Byte representation of the record, the first
        //                        byte holds the record type.
        //
        // Outputs:
        //  isValid (bool) - True if a valid record type, otherwise false.
        //
        /////////////////////////////////////////////////////////////////////////

        private static bool IsValidRecordType(byte[] recordType)
        {
            bool isValid = false;

            // recordType[0] is a byte, so the >= 0 test is always true; only the upper bound of 9
            // matters.
            if (recordType.Length >= 1 && (recordType[0] >= 0 && recordType[0] <= 9))
            {
                isValid = true;
            }

            return isValid;
        }

        /////////////////////////////////////////////////////////////////////////////////////
        // Function: VerifyChecksum
        //
        // Description:
        //  Go through all bytes of the record including the checksum and sum them.
        // The low order 8 bits of the sum must be 0xFF.  Notice that it is assumed to
        // start at index 1 and not the first character of the record type because the
        // data is converted into byte representation.
        //
        // Inputs:
        //  data (byte[]) - The byte representation of the motorola s record.
        //  startIndex (int) - Index of the first byte to sum.
        //  numBytes (int) - Number of bytes to sum.
        //
        // Outputs:
        //  verified (bool) - True if successful, otherwise false.
        ///////////////////////////////////////////////////////////////////////////////////

        private static bool VerifyChecksum(byte[] data, int startIndex, int numBytes)
        {
            int i;
            bool verified = false;
            byte checksum = 0;

            // Sums numBytes bytes starting at startIndex, so data must hold at least startIndex +
            // numBytes entries.
            for (i = startIndex; i < (numBytes + startIndex); i++)
            {
                checksum += data[i];
            }

            // S-record checksums are one's complements, so the count, address, data and checksum
            // bytes together give 0xFF modulo 256.
            if (checksum == 0xFF)
            {
                verified = true;
            }

            return verified;
        }

        /////////////////////////////////////////////////////////////////////////
        // Function: VerifyHexStringRecord
        //
        // Description:
        //  This function takes in a line from the S19 file format and verifies
        // it by hand.  It determines that the line has an even length and that
        // every character is legal and only contains 0-9 a-f A-F.  It then
        // verifies the checksum and the record type.
        //
        // Inputs:
        //  record  (string) - A complete line from the s19 file representing all
        //                     the associated characters.
        //
        //  verifyError (HexVerificationError) - The reason why the function failed.
        //
        // Outputs:
        //  verified (bool) - True if verified, otherwise false.
        //
        /////////////////////////////////////////////////////////////////////////

        public static bool VerifyHexStringRecord(string record, out HexVerificationError verifyError)
        {
            bool verified = true;
            int numBytes;
            bool error;
            // Type, count and up to 255 address, data and checksum bytes; a longer line still fits.
            byte[] data = new byte[Math.Max(257, record.Length / 2)];

            verifyError = HexVerificationError.None;

            // An S-record line is 'S', then one type digit, then hex digit pairs, so a well-formed
            // line has an even length. For example, "S9030000FC" has 10 characters.
            if ((record.Length % 2) == 0)
            {
                numBytes = ConvertLineToBytes(record, ref data, out error);

                if (error)
                {
                    verifyError = HexVerificationError.InvalidChar;
                    verified = false;
                }
                else if (!VerifyChecksum(data, 1, numBytes - 1)) // Exclude the record type.
                {
                    verifyError = HexVerificationError.InvalidChecksum;
                    verified = false;
                }
                else if (!IsValidRecordType(data))
                {
                    verifyError = HexVerificationError.InvalidRecType;
                    verified = false;
                }
            }
            else
            {
                verifyError = HexVerificationError.LengthMismatch;
                verified = false;
            }

            return verified;
        }

        /////////////////////////////////////////////////////////////////////////
        // Function: VerifyHexFile
        //
        // Description:
        //  This function starts from the beginning of the open file and goes
        // line by line verifying the contents.  Every line is assumed to be
        // an s-19 record.
        //
        // Inputs:
        //  lineNumber (ref int) - The logical last line number verified.
        //
        //  error (ref HexVerificationError) - The reason why this call failed
        //                                     to verify.
        //
        // Outputs:
        //  verified (bool) - True if successful, otherwise false.
        //
        /////////////////////////////////////////////////////////////////////////

        public bool VerifyHexFile(ref int lineNumber, ref HexVerificationError error)
        {
            bool verified = true;
            error = HexVerificationError.None;
            lineNumber = 0;
            // This cast requires the reader passed to the constructor to be a StreamReader, which
            // the constructor's parameter type guarantees.
            StreamReader reader = (StreamReader)m_reader;
            string line;

            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            reader.DiscardBufferedData();
            line = m_reader.ReadLine();

            while (line != null)
            {
                lineNumber++;
                verified = VerifyHexStringRecord(line, out error);

                if (!verified)
                {
                    break;
                }
                else
                {
                    line = m_reader.ReadLine();
                }
            }

            // As in the Intel version, the rewind drops any text the StreamReader has buffered.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            reader.DiscardBufferedData();

            return verified;
        }

        /////////////////////////////////////////////////////////////////////////
        // Function: ConvertLineToBytes
        //
        // Description:
        //  It takes the hex string given and converts it into bytes.  The 'S' is
        // skipped and the record type character gets a byte all to itself and does
        // not use the high order nibble.  Every following pair of characters
        // becomes one byte.
        //
        // Inputs:
        //  line (string) - S-19 record without characters with carriage return or line feed.
        //  buffer (ref byte[]) - Converted hex string.
        //  error (out bool) - true if an illegal character was detected, otherwise false.
        //
        // Outputs:
        //  numBytes (int) - Number of converted bytes.
        //
        /////////////////////////////////////////////////////////////////////////////////
        
        public static int ConvertLineToBytes(string line, ref byte[] buffer, out bool error)
        {
            int i, j;
            byte value = 0x00;

            error = false;

            //
            // The first char in the motorola S-19 record does not get added.
            //

            for(i = 0, j = 0; i < line.Length; ++i)
            {
                // Index 0 is the 'S' and is skipped. Index 1 is the record type digit and gets a
                // byte of its own, with no validation, so "S1" gives 0x01.
                if (i == 1)
                {
                    buffer[j++] = (byte)(line[i] - '0');
                }

                // From index 2 on, even indices are high nibbles and odd indices are low nibbles.
                // For example, "S113" gives the bytes 0x01 and 0x13.
                if (i > 1)
                {
                    byte temp;

                    char data = char.ToUpper(line[i]);

                    if (data >= 'A' && data <= 'F')
                    {
                        temp = (byte) (data - 'A' + 0x0A);
                    }
                    else if (data >= '0' && data <= '9')
                    {
                        temp = (byte) (data - '0');
                    }
                    else
                    {
                        error = true;
                        break;
                    }

                  if ((i % 2) == 0)
                  {
                    value = (byte) (temp << 4);
                  }
                  else
                  {
                      value |= temp;
                      buffer[j++] = value;
                  }
                }
            }

            // The count includes the record type byte. A line of length n gives 1 + (n - 2) / 2
            // bytes.
            return j;
        }

        /////////////////////////////////////////////////////////////////////////////////
        // Function: GetNextLine
        //
        // Description:
        // Returns ASCII to Hexidecimal values.  This includes the record type and length
        // Returns 0 if no more lines to read.
        // Inputs:
        //  buffer (ref byte[]) - Receives the converted line, null if no more lines.
        //
        // Outputs:
        //  numBytes (int) - Number of converted bytes.  0 if no more.
        //
        /////////////////////////////////////////////////////////////////////////////////
        public int GetNextLine(ref byte[] buffer, out HexRecordType hexRecordType)
        {
            // numBytes stays 0 at end of input, which callers read as done.
            int numBytes = 0;
            bool error = false;

            hexRecordType = HexRecordType.MotorolaSRecord;
            string line = m_reader.ReadLine();

            if (line != null)
            {
                numBytes = ConvertLineToBytes(line, ref buffer, out error);
            }
            else
            {
                buffer = null;
            }

            return numBytes;
        }
    }
}
