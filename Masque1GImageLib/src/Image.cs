using System;
using System.Linq;
using System.IO;

namespace Masque1GImageLib
{
    /// <summary>
    /// Opens an image file, detects its format, verifies it, and then hands out records one at a
    /// time.
    /// </summary>
    public class Image
    {
        //
        // The path to the file.
        //
        private string m_pathname;

        //
        // The file that is open for read.
        //
        private StreamReader m_reader;

        private TextReader m_textReader;

        //
        // What type of file this is intel or motorola.
        //
        private HexFile.HexFileType m_hexFileType;

        //
        // Defines the read and file member functions
        // for the actual file stream. Either IntelHex
        // or Motorola
        //
        private HexFile m_hexFile;

        //
        // Number of lines in this image.
        //
        private int m_lineCount;

        //
        // Placed in and array to prevent from creating a new array
        // every call.
        //
        private byte[] m_readBuffer;

        //
        // True if this image is valid to use.
        //
        private bool m_valid = false;

        //
        // These are the values that are available from the prefix of the
        // first two lines.  Both of those lines at the top of the file together.
        //
        private string m_device = "";
        private string m_deviceVersion = "";
        private string m_programableDeviceType = "";
        private string m_imageVersion = "";

        ////////////////////////////////////////////////////////////
        // Function: Image
        //
        // Description:
        //     Stores the path of the file for the host to read.
        //     The file is not opened until Open() is called.
        // Inputs:
        //     pathname (string) - The path to the file that the host
        //                         desire to read.
        ////////////////////////////////////////////////////////////// 
        public Image(string pathname)
        {
            m_pathname = pathname;
            // The shared buffer is 100 bytes, so any record line that converts to more than 100
            // bytes would overflow it.
            m_readBuffer = new byte[100];
        }

        ////////////////////////////////////////////////////////////
        // Function: Open
        //
        // Inputs:
        //     None
        // Outputs:
        //     true - Successful, file has opened.
        //     false - Failure, the member m_reader will not been allocated.
        ///////////////////////////////////////////////////////////// 
        public bool Open()
        {
            bool success = false;

            try
            {
                m_reader = new StreamReader(m_pathname);

                if (m_reader != null)
                {
                    m_textReader = m_reader;

                    // Detection runs before any HexFile is built, and an unknown type closes the
                    // file with success left false.
                    m_hexFileType = HexFile.DetermineHexFileType(m_reader);

                    if (m_hexFileType == HexFile.HexFileType.Unknown)
                    {
                        m_reader.Close();
                        m_reader = null;
                    }
                    else
                    {
                        if (m_hexFileType == HexFile.HexFileType.IntelHexRecord)
                        {
                            // The HexFile constructor rewinds the reader and reads the device
                            // comment from the same reader that is used here.
                            m_hexFile = new IntelHex(m_reader);
                            success = true;
                        }
                        else
                        {
                            m_hexFile = new MotorolaSRecord(m_reader);
                            success = true;
                        }

                        if (success)
                        {
                            HexFile.HexVerificationError error = HexFile.HexVerificationError.None;

                            // m_lineCount receives the number of lines read by VerifyHexFile,
                            // counting blank and comment lines too. Open can return true while
                            // Valid is false.
                            m_valid = m_hexFile.VerifyHexFile(ref m_lineCount, ref error);
                        }
                    }
                }
            }
            catch
            {
                if (m_reader != null)
                {
                    m_reader.Close();
                    m_reader = null;

                    if (m_hexFile != null)
                    {
                        m_hexFile = null;
                    }
                }
            }
         
            return success;
        }

        /********************************************************************************/
        // Function: FileType
        //
        // Description:
        //  Returns the file type of the opened image at this instance.
        //
        //  Remember that this will return base type which is either
        // Intel or Motorola.  These are the only implementations available.
        //
        // Inputs:
        //  None
        //
        // Outputs:
        //  type (HexFileType) - The type that was successfully opened.
        //
        /********************************************************************************/

        public HexFile.HexFileType FileType
        {
            get { return m_hexFileType; }
        }

        /*********************************************************************************/
        // Function: Device
        //
        // Description:
        //  This will return the device name associated with this image.  This is the first
        // token of the device information comment at the top of the file.
        //
        // Inputs:
        //  None
        //
        // Outputs:
        //  device (string) - The device name, for example Masque-1G.
        /*********************************************************************************/

        public string Device
        {
            // These properties use m_hexFile, which is null before a successful Open and after
            // Close, so calling them then throws.
            get { return m_hexFile.Device; }
        }

        /*********************************************************************************/
        // Function: DeviceVersion
        //
        // Description:
        //  This is the "host" version number.  This host is the interface in between the
        // OEM and the outside world.  
        //
        // Inputs:
        //  None
        //
        // Outputs:
        //  deviceVersion (string) - The device version of the host.
        /*********************************************************************************/

        public string DeviceVersion
        {
            get 
            {
                return m_hexFile.DeviceVersion;
            }
        }

        /*********************************************************************************/
        // Function: ProgrammableDeviceType
        //
        // Description:
        //  The type of the device that is programmed with this image, as given in the
        // device information comment.
        //
        // Inputs:
        //  None
        //
        // Outputs:
        //  programableDeviceType (string) - The designation for the programablbe device.
        //
        /*********************************************************************************/

        public string ProgrammableDeviceType
        {
            get 
            {
                return m_hexFile.ProgrammableDeviceType;
            }
        }

        public string ImageVersion
        {
            get 
            {
                //
                // The name for this is different in m_hexFile so this property is changed
                // to reflect the change.
                //
                return m_hexFile.FirmwareVersion;
            }
        }

        /*********************************************************************************/
        // Function: Valid
        //
        // Description:
        //  If the open call returned true and this is true the image has been successfully
        // validated at least as far as this dll can test it.
        //
        // Inputs:
        //  None
        //
        // Outputs:
        //  valid (bool) - True if successfully verified.
        /*********************************************************************************/

        public bool Valid
        {
            get { return m_valid; }
        }


        ///////////////////////////////////////////////////////////////////////////
        // Function: GetNextHexRecord
        //
        // Description:
        //  Returns the next hex record given verified by the HexFile class.
        //
        // Inputs:
        //  done (out bool) - This is set to true when there are no more
        //                    hex lines to read.
        //
        // Outputs:
        //  record (byte[]) - A buffer containing the next record.  This is a
        //                    copy of a class level buffer.
        //
        ///////////////////////////////////////////////////////////////////////////

        public byte[] GetNextHexRecord(out bool done)
        {
            byte[] record = null;
            string line;
            bool validRecord = false;

            done = false;

            if (m_hexFile != null)
            {
                // Blank and comment lines are skipped, so each call returns one data record, or
                // null with done set once the file ends.
                do
                {
                    line = m_reader.ReadLine();

                    if (line != null)
                    {
                        line = line.Trim();
                        if (line.Length > 0 && !HexFile.IsLineAComment(line))
                        {
                            bool error;
                            // The conversion error flag is ignored; a line with a bad character
                            // gives whatever bytes were converted before it.
                            int numBytes = m_hexFile.ConvertLineToBytes(line, ref m_readBuffer, out error);

                            // A copy of exactly numBytes bytes is returned, so m_readBuffer can be
                            // reused on the next call.
                            record = new byte[numBytes];
                            Array.Copy(m_readBuffer, record, numBytes);
                            validRecord = true;
                        }
                        else
                        {
                            validRecord = false;
                        }
                    }
                    else
                    {
                        done = true;
                    }
                } while (line != null && !validRecord);
            }

            return record;
        }

        /// <summary>
        /// For use by host when sending data, helps reduce time.
        /// </summary>
        /// 
        public int LineCount
        {
            get
            {
                return m_lineCount;
            }
        }

        /////////////////////////////////////////////////////////
        // Function: Close
        //
        // Description:
        //     Closes the reader object on this image and frees
        //     up the file context.
        //
        // Inputs:
        //     None
        //
        // Outputs:
        //     Image file is closed.
        /////////////////////////////////////////////////////////

        public void Close()
        {
            if (m_reader != null)
            {
                m_reader.Close();
            }

            // m_reader is closed but not set to null, so GetNextHexRecord stops working only
            // through the null check on m_hexFile.
            m_hexFile = null;
        }
    }
}
