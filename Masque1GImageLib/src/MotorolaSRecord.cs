/*
 * Verifies and decodes Motorola S-record text read line by line through the base class Reader.
 * VerifyHexFile walks every non-comment line and converts it with ConvertLineToBytes. It then
 * checks record size and checksum and tracks expected S2 addresses in m_calculatedAddress,
 * stopping at the first error. The reader is rewound before and after, so later reads of the same
 * stream start at its beginning.
 */
using System;
using System.IO;
using System.Security.Cryptography;


namespace Masque1GImageLib
{
    public class MotorolaSRecord : HexFile
    {
        #region Private Members
        /// <summary>
        /// Next expected 24-bit address; it is reset to 0 for each verification and advanced by
        /// each matching S2 record's data length.
        /// </summary>
        uint m_calculatedAddress;
        #endregion

        #region Public Methods
        public MotorolaSRecord(StreamReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Adds the bytes with 8-bit wraparound. An S-record checksum is the ones' complement of
        /// the sum of count, address and data bytes, so a sum that includes it must give 0xFF.
        /// Callers start at index 1 to skip the type digit.
        /// </summary>
        private bool VerifyChecksum(byte[] data, int startIndex, int numBytes)
        {
            int i;
            bool validChecksum = false;
            byte sum = 0;
            for (i = startIndex; i < (numBytes + startIndex); i++)
            {                
                sum += data[i];
            }
            if (sum == 0xFF)
            {
                validChecksum = true;
            }
            return validChecksum;
        }

        /// <summary>
        /// Only S2 records are checked; buffer[1] is the count, which covers three address bytes,
        /// the data and the checksum. Example: count 0x14 at address 0x001000 means 16 data bytes,
        /// so the next S2 record must start at 0x001010. Other record types return true.
        /// </summary>
        private bool CalculateCompareAddress(byte[] byteBuffer, int numBytes)
        {
            uint address;
            uint numBytesInLine;
            bool validReturn = true;

            if (byteBuffer[0] == 2)
            {
                address = ((uint)(byteBuffer[2])) << 16 | ((uint)byteBuffer[3] << 8) | byteBuffer[4];
                numBytesInLine = (uint)(byteBuffer[1] - 4);
                if (address != m_calculatedAddress)
                {
                    validReturn = false;
                }
                else
                {
                    m_calculatedAddress += numBytesInLine;
                }
            }
            return validReturn;
        }

        public override bool  VerifyHexFile(ref int lineNumber, ref HexVerificationError error)
        {
            byte[] byteBuffer = new byte[1024];
            bool fileValid = true;
            bool lineError;
            int len = 1;

            error = HexVerificationError.None;
            lineNumber = 0;
            m_calculatedAddress = 0;
            Reader.BaseStream.Position = 0;
            Reader.DiscardBufferedData();
 
          string line = Reader.ReadLine();
          while (line != null)
          {
            line = line.Trim();
            if ((line.Length > 0) && (IsLineAComment(line) == false))
            {
              // An S-record is 'S', a type digit and hex pairs, so its length is even; an odd
              // length is reported as LengthMismatch.
              if ((line.Length % 2) == 0)
              {
                len = ConvertLineToBytes(line, ref byteBuffer, out lineError);
                if (lineError == true)
                {
                  error = HexVerificationError.InvalidChar;
                  fileValid = false;
                  break;
                }
                if (len > m_maxRecordSize)
                {
                  error = HexVerificationError.MaxRecordLength;
                  fileValid = false;
                  break;
                }
                if (VerifyChecksum(byteBuffer, 1, (len - 1)) == false)
                {
                  error = HexVerificationError.InvalidChecksum;
                  fileValid = false;
                  break;
                }
              }
              else
              {
                error = HexVerificationError.LengthMismatch;
                fileValid = false;
                break;
              }

              CalculateCompareAddress(byteBuffer, len);

              // Counts only records, not blank or comment lines, so on failure lineNumber equals
              // the number of good records before the bad one.
              lineNumber++;
            }
            line = Reader.ReadLine();
          }
          Reader.BaseStream.Position = 0;
          Reader.DiscardBufferedData();

          return fileValid;
        }

        /// <summary>
        /// Turns "S1130000..." into buffer[0] = 1 (the type digit as a number) and buffer[1] = 0x13
        /// onward. From position 2, characters at even positions give the high nibble and odd
        /// positions the low nibble; the leading 'S' is not checked. The buffer grows to length/2 +
        /// 1 if needed. A non-hex character sets error and returns the bytes decoded so far.
        /// </summary>
        public override int ConvertLineToBytes(string line, ref byte[] buffer, out bool error)
        {
            int i;
            int bufferIndex;
            byte b = 0;

            error = false;
            bufferIndex = 0;
            int bytesNeeded = (line.Length / 2) + 1;
            if ((buffer == null) || (buffer.Length < bytesNeeded))
                Array.Resize(ref buffer, bytesNeeded);
            for (i = 0; i < line.Length; i++)
            {
                if (i == 1)
                {
                    buffer[bufferIndex++] = (byte)(line[i] - '0');
                }
                else if (i > 1)
                {
                    byte nibble;
                    char c;
                    c = char.ToUpper(line[i]);
                    if ((c >= 'A') && (c <= 'F'))
                    {
                        nibble = (byte)((c - 'A') + 10);
                    }
                    else if ((c >= '0') && (c <= '9'))
                    {
                        nibble = (byte)(c - '0');
                    }
                    else
                    {
                        error = true;
                        break;
                    }
                    if ((i % 2) == 0)
                    {
                        b = (byte)(nibble << 4);
                    }
                    else
                    {
                        b |= nibble;
                        buffer[bufferIndex++] = b;
                    }
                }
            }
            return bufferIndex;
        }
        #endregion
    }
}
