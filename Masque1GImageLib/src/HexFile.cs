using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace Masque1GImageLib
{
    /// <summary>
    /// Base class for the hex formats. The constructor reads the device information comment, and
    /// the subclasses provide verification and line conversion.
    /// </summary>
    public abstract class HexFile
    {
        //
        // These are populated from the device information comment in the file.
        //

        private string m_device = null;
        private string m_deviceVersion = null;
        private string m_firmwareVersion = null;
        private string m_programmableDeviceType = null;

        //
        // This StreamReader is being passed in by an outside source that handles it.
        //

        private StreamReader m_reader;

        /// <summary>
        /// Longest converted record, in bytes, that IntelHex.VerifyHexFile accepts.
        /// </summary>
        protected readonly int m_maxRecordSize = 42;

        private HexVerificationError m_error = HexVerificationError.None;

        public HexFile(StreamReader reader)
        {
            m_reader = reader;

            if (reader == null)
            {
                throw new NullReferenceException("The Intel Hex Stream Reader is Null");
            }

            // The error starts as NoDeviceInfo and is cleared only when a well-formed device
            // comment is found.
            m_error = HexVerificationError.NoDeviceInfo;

            //
            // Rewind and look for the comment holding the device information
            // before the first record.
            //

            reader.BaseStream.Position = 0;
            // After BaseStream.Position is changed, DiscardBufferedData is needed, or ReadLine
            // would return text buffered from the earlier position.
            reader.DiscardBufferedData();

            bool found;
            string line = m_reader.ReadLine();

            while (line != null)
            {
                line = line.Trim();

                if (IsLineAComment(line))
                {
                    found = RetrieveFileInformation(line, out m_device, out m_deviceVersion, out m_programmableDeviceType, out m_firmwareVersion);

                    if (found)
                    {
                        m_error = HexVerificationError.None;
                    }

                    // Only the first non-blank line is examined. If it is a comment that fails to
                    // parse, no later comment is tried.
                    return;
                }

                // A non-blank line that is not a comment means there is no device header, so the
                // search stops here.
                if (line.Length > 0)
                {
                    return;
                }

                line = m_reader.ReadLine();
            }
        }

        //
        // STATE & METHODS
        //
        /*********************************************************************************/
        // Function: HasValidDeviceInfo
        //
        // Description:
        //  The device information comment should populate all of the class level variables in this
        // class:  m_device, m_device_version, m_firmware_version and m_programmable_device_version.
        //
        // Outputs:
        //  valid (bool) - True if the device has been populated correctly, otherwise false.
        /*********************************************************************************/

        public Boolean HasValidDeviceInfo
        {
            get
            {
                return (m_error != HexVerificationError.NoDeviceInfo);
            }
        }

        protected StreamReader Reader
        {
            get
            {
                return m_reader;
            }
        }

        /// <summary>
        /// Get Device
        /// </summary>

        public string Device
        {
            get { return (this.m_device); }
        }

        /// <summary>
        /// Get Device Version
        /// </summary>

        public string DeviceVersion
        {
            get { return (this.m_deviceVersion); }
        }

        /// <summary>
        /// Get Firmware Version
        /// </summary>

        public string FirmwareVersion
        {
            get { return m_firmwareVersion; }
        }

        public string ProgrammableDeviceType
        {
            get { return (this.m_programmableDeviceType); }
        }

        /*********************************************************************************/
        // Function: IsLineAComment
        //
        // Inputs:
        //  line (string) - A line read in that is extracted from the hex file.
        //
        // Outputs:
        //  comment (bool) - True if the line is a comment, false otherwise.
        /*********************************************************************************/

        public static bool IsLineAComment(string line)
        {
            bool comment = false;

            // The length is checked on the trimmed text, which Substring(0, 2) reads.
            string trimmed = line.Trim();
            if (trimmed.Length > 1 && trimmed.Substring(0, 2) == "//")
            {
                comment = true;
            }

            return comment;
        }

        /*********************************************************************************/
        // Function: RetrieveFileInformation
        //
        // Description:
        //  This routine will take everything after the // that comprises the comment
        // section of the image file and break it down into the specified attributes
        // of the file that is accepted.  If it fails to find the correct sections
        // It will return false as well as null in all of the attributes.  The provided
        // file must be written with only spaces between the various "items".
        //
        // Inputs:
        //  line (string) - The entire line.
        //
        // Outputs:
        //  device (string) - The device name, for example Masque_1G
        //  deviceVersion (string) - The version of the device name.
        //  programmableDeviceType (string) - Remember these files are no longer limited
        //                     to containing PLD.
        //  imageVersion (string) - The version of the PLD image.
        //  success (bool) - True if all the tokens were found and were converted to the
        //                   outputs, otherwise false.
        /*********************************************************************************/

        public bool RetrieveFileInformation(string line, out string device, out string deviceVersion, out string programmableDeviceType, out string imageVersion)
        {
            bool success = false;
            // Split places the four captured groups between the surrounding text pieces. "// Dev
            // 1.0 PLD 2.3" gives an empty piece, the four captures and a trailing piece, which
            // makes six entries.
            Regex r = new Regex(@"[/]{2}" + @"[ \t]*" + @"([^\t ]*)" + @"[ \t]+" + @"([^\t ]*)" + @"[ \t]+" + @"([^ \t]+)" + @"[ \t]+"  + @"([^ \t]{1,12})");
            string[] tokens = r.Split(line.Trim());

            // Fewer than six tokens means the pattern did not match.
            if (tokens.Length >= 6)
            {
                device = tokens[1];
                deviceVersion = tokens[2];
                programmableDeviceType = tokens[3];
                imageVersion = tokens[4];
                success = true;
            }
            else
            {
                //
                // Fail so blank the strings.
                //

                device = null;
                deviceVersion = null;
                imageVersion = null;
                programmableDeviceType = null;
            }

            return success;
        }
        
        /*********************************************************************************/
        // Function: DetermineHexFileType
        //
        // Description:
        //  This routine will skip over the first blank or comment lines looking for either a ':' or
        // the letter s (lower or upper case) which indicates that it is a defined hex file
        // type.
        //
        // Inputs:
        //  reader (StreamReader) - The opened file to examine.
        //
        // Outputs:
        //  type (HexFileType) - Type of hex file, currently supporting Intel and Motorola.
        //
        /*********************************************************************************/

        public static HexFileType DetermineHexFileType(StreamReader reader)
        {
            string line = null;

            HexFileType type = HexFileType.Unknown;

            //
            // Rewind in case they previously opened the file.
            //

            reader.BaseStream.Position = 0;
            reader.DiscardBufferedData();

            //
            // Bypass lines that are entirely invalid.  The first char that is not a space
            // should be either a ':' for Intel hex record or it shoudld be an 'S' or 's' for
            // Motorola 'S' Record.
            //

            line = reader.ReadLine();

            // Blank lines and comment lines are skipped, so the type comes from the first real
            // record.
            while (line != null && (line.Trim().Length == 0 || IsLineAComment(line)))
            {
                line = reader.ReadLine();
            }

            if (line != null)
            {

                line = line.Trim();

                // Trimming a non-empty line that passed the loop test leaves at least one
                // character, so line[0] exists here.
                switch (line[0])
                {
                    case ':':
                        type = HexFileType.IntelHexRecord;
                        break;
                    case 'S':
                    case 's':
                        type = HexFileType.SRecord;
                        break;
                    default:
                        type = HexFileType.Unknown;
                        break;
                }
            }

            // Only the base stream is rewound here, without DiscardBufferedData, so text read
            // during detection can stay in the reader's buffer.
            reader.BaseStream.Position = 0;

            return type;
        }

        public enum HexVerificationError
        {
            None = 0,
            InvalidChecksum = 1,
            LengthMismatch = 2,
            InvalidRecType = 3,
            InvalidChar = 4,
            NoDeviceInfo = 5,
            MaxRecordLength = 6
        }

        public enum HexFileType
        {
            Unknown = 0,
            IntelHexRecord = 1,
            SRecord = 2
        }

        public abstract bool VerifyHexFile(ref int lineNumber, ref HexVerificationError error);

        public abstract int ConvertLineToBytes(string line, ref byte[] buffer, out bool error);
    }
}
