using System;
using System.Linq;
using System.IO;

namespace Masque1GImageLib
{
    /// <summary>
    /// Intel hex reader that rewinds and verifies using the StreamReader shared with the base
    /// class.
    /// </summary>
    public class IntelHex : HexFile
    {
        public IntelHex(StreamReader reader)
            : base(reader)
        {
        }

        /////////////////////////////////////////////////////////////////////////
        // Function: VerifyHexFile
        //
        // Description:
        //  This function starts from the beginning of the open file and goes
        // line by line verifying the contents.  Blank lines and comment lines
        // are skipped.  Any other line must have an odd length and is converted
        // and checked for illegal characters and its record length.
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
        
        public override bool VerifyHexFile(ref int lineNumber, ref HexVerificationError error)
        {
            bool verified = true;
            bool intelHexLineError = false;
            error = HexVerificationError.None;
            lineNumber = 0;
            int numBytes;
            byte[] data; // Sized to each line, so a line of any length is converted and checked.

            Reader.BaseStream.Position = 0;
            // The rewind must go with DiscardBufferedData, so that the scan starts at the first
            // line and not at buffered text.
            Reader.DiscardBufferedData();

            

            string line = Reader.ReadLine();

            while (line != null)
            {
                // Comment lines are skipped. A non-empty line with an even length is no record.
                if (line.Length > 0 && !HexFile.IsLineAComment(line))
                {
                    if ((line.Length % 2) == 1)
                    {
                        data = new byte[line.Length / 2];
                        numBytes = ConvertLineToBytes(line, ref data, out intelHexLineError);

                        if (intelHexLineError)
                        {
                            error = HexVerificationError.InvalidChar;
                            verified = false;
                            break;
                        }
                        else if (numBytes > m_maxRecordSize)
                        {
                            error = HexVerificationError.MaxRecordLength;
                            verified = false;
                            break;
                        }
                    }
                    else
                    {
                        error = HexVerificationError.LengthMismatch;
                        verified = false;
                        break;
                    }
                }
                
                //
                // Keep going.
                //
                line = Reader.ReadLine();
                // lineNumber counts every line read, blank and comment lines included, so it is
                // the total line count on success and the failing line's index on error.
                lineNumber++;
            }

            // The stream is rewound again so that GetNextHexRecord starts reading from the top.
            Reader.BaseStream.Position = 0;
            Reader.DiscardBufferedData();

            return verified;
        }

        public override int ConvertLineToBytes(string line, ref byte[] buffer, out bool error)
        {

            int i, j;
            byte value = 0x00;

            error = false;

            for (i = 0, j = 0; i < line.Length; ++i)
            {
                // The ':' at index 0 is skipped. Odd and even indices give the high and low
                // nibbles, so ":10" gives 0x10.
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
                        error = true;
                        break;
                    }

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

            return j;

        }
    }
}
