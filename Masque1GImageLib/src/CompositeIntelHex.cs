/*
 * Reads Intel hex records from a text stream, checks them and converts them to bytes.
 * ConvertLineToBytes decodes one line by skipping its first character and turning each following
 * character pair into a byte. VerifyHexStringRecord uses that decoding to check a line's length
 * parity, characters, checksum and record type. VerifyHexFile runs the check over each line from
 * the start of the stream and rewinds afterwards, so GetNextLine, which converts one line per
 * call, then reads from the first line. The reader is the only state these methods share, and
 * VerifyHexFile casts it to StreamReader.
 */
using System;
using System.Linq;
using System.IO;

namespace Masque1GImageLib
{
    public class CompositeIntelHex : ProgramHexFileInterface
    {
        private TextReader m_reader;

        /// <summary>
        /// The reader is stored before the null check, so a null reader ends construction with a
        /// NullReferenceException carrying a message.
        /// </summary>
        public CompositeIntelHex(StreamReader reader)
        {
            m_reader = reader;

            if (reader == null)
            {
                throw new NullReferenceException("The Intel Hex Stream Reader is Null");
            }
        }

        /// <summary>
        /// Record types 0 through 5 pass and anything larger fails; a byte has no negative values
        /// to reject.
        /// </summary>
        private static bool IsValidRecordType(byte recordType)
        {
            bool isValid = true;

            if (recordType > 5)
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// The sum is kept in a byte, so it wraps modulo 256; a record passes when its bytes,
        /// checksum included, total zero, as in :00000001FF, where 00+00+00+01+FF = 0x100 wraps to
        /// 0.
        /// </summary>
        private static bool VerifyChecksum(byte[] data, int numBytes)
        {
            int i;
            bool verified = true;
            byte checksum = 0;

            for (i = 0; i < numBytes; i++)
            {
                checksum += data[i];
            }

            if (checksum != 0)
            {
                verified = false;
            }

            return verified;
        }

        // Examine the intel hexidecimal record to determine its integrity.

        public static bool VerifyHexStringRecord(string record, out HexVerificationError verifyError)
        {
            bool verified = true;
            int numBytes;
            bool error;
            // Up to 255 data bytes plus count, address, type and checksum; a longer line still fits.
            byte[] data = new byte[Math.Max(260, record.Length / 2)];

            verifyError = HexVerificationError.None;

            // A record is ':' followed by character pairs, so only an odd length is decoded; an
            // even length gives LengthMismatch at once.
            if ((record.Length % 2) == 1)
            {
                // The ':' is skipped, so data[0] holds the byte count, data[1] and data[2] the
                // address and data[3] the record type.
                numBytes = ConvertLineToBytes(record, ref data, out error);

                // The checks run in this order and stop at the first failure, so verifyError names
                // only the first problem found.
                if (error)
                {
                    verifyError = HexVerificationError.InvalidChar;
                    verified = false;
                }
                else if (!VerifyChecksum(data, numBytes))
                {
                    verifyError = HexVerificationError.InvalidChecksum;
                    verified = false;
                }
                else if (!IsValidRecordType(data[3]))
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

        // Examine the hex file and verify it from beginning to end.

        public bool VerifyHexFile(ref int lineNumber, ref HexVerificationError error)
        {
            bool verified = true;
            error = HexVerificationError.None;
            lineNumber = 0;
            StreamReader reader = (StreamReader)m_reader;
            string line;

            // The rewind happens before and after the scan, so that GetNextLine starts from the
            // first line once the scan is done. Text the reader has buffered is dropped each time.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            reader.DiscardBufferedData();
            line = m_reader.ReadLine();

            while (line != null)
            {
                // Counting starts at 1, so on failure lineNumber is the failing line and on
                // success the number of lines read.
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

            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            reader.DiscardBufferedData();

            return verified;
        }

        // Take the hexidecimal character representation of the data and convert it to bytes for easy processing.

        public static int ConvertLineToBytes(string line, ref byte[] buffer, out bool error)
        {
            int i, j;
            byte value = 0x00;

            error = false;

            for (i = 0, j = 0; i < line.Length; ++i)
            {
                // Index 0, the start code, is neither checked nor stored.
                if (i > 0)
                {
                    byte temp;

                    char data = char.ToUpper(line[i]);

                    if (data >= 'A' && data <= 'F')
                    {
                        temp = (byte)(data - 'A' + 0x0A);
                    }
                    else if (data >= '0' && data <= '9')
                    {
                        temp = (byte)(data - '0');
                    }
                    else
                    {
                        // The loop stops at a non-hex character, and the count returned covers
                        // only the bytes completed before it.
                        error = true;
                        break;
                    }

                    // Odd indexes give the high nibble and even indexes complete and store the
                    // byte; for ":1A", index 1 sets 0x10 and index 2 stores 0x1A in buffer[0].
                    if ((i % 2) == 1)
                    {
                        value = (byte)(temp << 4);
                    }
                    else
                    {
                        value |= temp;
                        buffer[j++] = value;
                    }
                }
            }

            // On an even-length line the last character's high nibble is never stored or counted.
            return j;
        }

        /// <summary>
        /// Converts the next unread line into buffer, count, address, type and checksum bytes
        /// included, and always reports the type as IntelHex; buffer must be large enough for the
        /// line.
        /// </summary>
        public int GetNextLine(ref byte[] buffer, out HexRecordType hexRecordType)
        {
            int numBytes = 0;
            bool error = false;

            hexRecordType = HexRecordType.IntelHex;
            string line = m_reader.ReadLine();

            if (line != null)
            {
                numBytes = ConvertLineToBytes(line, ref buffer, out error);
            }
            else
            {
                // At end of stream buffer is set to null and 0 is returned.
                buffer = null;
            }

            return numBytes;
        }
    }
}
