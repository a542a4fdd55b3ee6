/*
 * Reads a composite firmware file. Every byte of the file must pass a CRC check. After that comes
 * a raw header of version strings and one fixed-size entry per device, then a Deflate stream of
 * images, each introduced by a bracketed tag of decimal device ids. The constructor checks the
 * CRC, reads the header and scans the decompressed body once, so each device learns the ordinal of
 * the tag that names it. StartParsingImageAtIndex reopens the file and stops just past a chosen
 * tag. GetHexRecord and the methods built on it then pull records from the shared buffer fields
 * until the next tag or the end of the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace Masque1GImageLib
{
    /// <summary>
    /// Keeps one open file and one decompressor at a time. Every image read restarts decompression
    /// from m_compressStartIndex, because a Deflate stream cannot seek back.
    /// </summary>
    public class MasqueCompositeImage : ProgramHexFileInterface
    {
        #region Private Members
        /// <summary>
        /// The tag scanner's state lives in fields, so a tag split across two 1024-byte reads is
        /// still assembled whole.
        /// </summary>
        TagParseState m_tagParseState = TagParseState.Idle;
        string m_currentTag = "";
        List<ProgrammableDeviceInfo> m_deviceList;
        /// <summary>
        /// Number of tags seen during the scan; it is also the count of image indexes that
        /// StartParsingImageAtIndex accepts.
        /// </summary>
        int m_numberOfImages = 0;
        FileStream m_stream;
        DeflateStream m_compressedStream;

        string m_hardwareType;
        string m_hardwareVersion;
        string m_compositeVersion;
        string m_filename;
        bool m_validCRC = false;
        /// <summary>
        /// File offset where the compressed body starts, right after the last device entry; each
        /// image read restarts decompression here.
        /// </summary>
        long m_compressStartIndex;

        /// <summary>
        /// Scratch buffer for the CRC pass, then the decompressed-data window that
        /// StartParsingImageAtIndex fills and GetHexRecord consumes. m_imageBufferIndex is the next
        /// unread byte and m_imageBufferNumBytes is the count of valid bytes.
        /// </summary>
        byte[] m_imageBuffer;
        int m_imageBufferIndex;
        int m_imageBufferNumBytes;
        #endregion

        #region Device Names
        private enum TagParseState { Idle, Parsing };
        /// <summary>
        /// Display names indexed by the numeric device id, in the same order as
        /// HardwareProgrammableDevice; ids outside the 13 entries fall back to the enum's ToString.
        /// </summary>
        private static string[] s_deviceNames = { "Blank", "uC", "FPGA", "Tx 1 DSP", "Tx 2 DSP", "Rx 1 DSP", "Rx 2 DSP", "Rx 3 DSP", "Rx 4 DSP", "Rx 5 DSP", "Rx 6 DSP", "Aux DSP", "Intercom DSP" };
        #endregion

        #region Public Methods
        /// <summary>
        /// When the CRC fails, the file stays open, ValidCRC is false and no devices or images are
        /// loaded, so the caller still has to call Close.
        /// </summary>
        public MasqueCompositeImage(string filename)
        {
            m_filename = filename;

            m_imageBuffer = new byte[4096];
            m_imageBufferIndex = 0;
            m_imageBufferNumBytes = 0;

            m_deviceList = new List<ProgrammableDeviceInfo>();

            m_stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            if (CalculateFileCRC(m_stream) == true)
            {
                m_validCRC = true;
                // The CRC pass read to the end of the file, so rewind before the header is read.
                m_stream.Seek(0, SeekOrigin.Begin);
                // The decompressor wraps the raw stream but pulls nothing until its first Read.
                // LoadImageList can therefore read the header bytes directly from m_stream first,
                // and decompression then begins at the body.
                m_compressedStream = new DeflateStream(m_stream, CompressionMode.Decompress);
                try
                {
                    LoadImageList();
                }
                catch
                {
                    // The caller gets no instance to close, so the file is closed here.
                    Close();
                    throw;
                }
            }
        }

        public bool ValidCRC { get { return m_validCRC; } }

        /// <summary>
        /// Feeds every byte from the stream's current position to its end through the CRC engine in
        /// 4096-byte chunks, and counts the file valid only if the final running value is zero.
        /// </summary>
        private bool CalculateFileCRC(FileStream stream)
        {
            int i;
            bool crcValid = false;

            CRC crcEngine = new CRC();
            uint crc = crcEngine.InitCRCEngine();
            int numBytes = stream.Read(m_imageBuffer, 0, m_imageBuffer.Length);
            while (numBytes > 0)
            {
                for (i = 0; i < numBytes; i++)
                {
                    crc = crcEngine.CalCRCEngine(crc, m_imageBuffer[i]);
                }
                numBytes = stream.Read(m_imageBuffer, 0, m_imageBuffer.Length);
            }
            if (crc == 0)
                crcValid = true;

            return crcValid;
        }

        /// <summary>
        /// The header is read raw: three 12-byte ASCII fields, each cut at its first zero byte,
        /// then a 2-byte device count, then 16 bytes per device. In each device entry, bytes 0-1
        /// hold the id, 2-13 the version string, 14 the image-included flag and 15 the force-load
        /// flag; any non-zero flag byte means true.
        /// </summary>
        private void LoadImageList()
        {
            Int16 numDevices;
            int i;
            int byteBufferIndex = 0;
            int indexOf0;
            byte[] byteBuffer = new byte[400];

            m_stream.Read(byteBuffer, 0, 12);
            m_hardwareType = System.Text.Encoding.ASCII.GetString(byteBuffer, 0, 12);
            indexOf0 = m_hardwareType.IndexOf((char)0);
            if (indexOf0 >= 0)
                m_hardwareType = m_hardwareType.Substring(0, indexOf0);

            m_stream.Read(byteBuffer, 0, 12);
            m_hardwareVersion = System.Text.Encoding.ASCII.GetString(byteBuffer, 0, 12);
            indexOf0 = m_hardwareVersion.IndexOf((char)0);
            if (indexOf0 >= 0)
                m_hardwareVersion = m_hardwareVersion.Substring(0, indexOf0);

            m_stream.Read(byteBuffer, 0, 12);
            m_compositeVersion = System.Text.Encoding.ASCII.GetString(byteBuffer, 0, 12);
            indexOf0 = m_compositeVersion.IndexOf((char)0);
            if (indexOf0 >= 0)
                m_compositeVersion = m_compositeVersion.Substring(0, indexOf0);

            m_stream.Read(byteBuffer, 0, 2);
            // BitConverter uses the machine's byte order; a negative count is rejected before it
            // can size the buffer.
            numDevices = BitConverter.ToInt16(byteBuffer, 0);
            if (numDevices < 0)
                throw new InvalidDataException("Invalid device count in composite image header.");
            // The 400-byte buffer holds 25 entries; larger counts get an exact-size buffer of at
            // most 32767 × 16 bytes.
            if (numDevices * 16 > byteBuffer.Length)
                byteBuffer = new byte[numDevices * 16];

            m_stream.Read(byteBuffer, 0, numDevices * 16);

            for (i = 0; i < numDevices; i++)
            {
                HardwareProgrammableDevice device = (HardwareProgrammableDevice)BitConverter.ToUInt16(byteBuffer, byteBufferIndex);
                byteBufferIndex += 2;
                string version = System.Text.Encoding.ASCII.GetString(byteBuffer, byteBufferIndex, 12);
                byteBufferIndex += 12;
                indexOf0 = version.IndexOf((char)0);
                if (indexOf0 >= 0)
                    version = version.Substring(0, indexOf0);
                bool imageIncluded = (byteBuffer[byteBufferIndex++] > 0) ? true : false;
                bool forceLoad = (byteBuffer[byteBufferIndex++] > 0) ? true : false;
                // Example: id 3 gives "Tx 1 DSP", while id 20 gives "20".
                string deviceName = ((int)device >= 0 && (int)device < s_deviceNames.Length) ? s_deviceNames[(int)device] : device.ToString();
                // The image index starts at -1 and stays so unless a tag in the body names this
                // device.
                m_deviceList.Add(new ProgrammableDeviceInfo(device, deviceName, version, imageIncluded, forceLoad, -1));
            }
            // Must be captured before GetImagePositionIndexes, because that scan lets the
            // decompressor consume the rest of the file.
            m_compressStartIndex = m_stream.Position;
            GetImagePositionIndexes();

            for (i = 0; i < m_deviceList.Count; i++)
                Console.WriteLine("{0} - {1}", m_deviceList[i].Device, m_deviceList[i].ImageIndex);
        }

        /// <summary>
        /// Decompresses the whole body once in 1024-byte reads only to find the tags; afterwards
        /// the decompressor sits at end of stream.
        /// </summary>
        private void GetImagePositionIndexes()
        {
            int numRead;
            byte[] buffer = new byte[1024];

            do
            {
                numRead = m_compressedStream.Read(buffer, 0, buffer.Length);
                if (numRead > 0)
                    ParseForTags(buffer, numRead);
            }
            while (numRead > 0);
        }

        /// <summary>
        /// A '[' starts collecting characters and a ']' ends the tag; each closed tag becomes the
        /// next image ordinal. Example: a body "[1,3]...[2]..." gives uC and Tx1DSP image 0 and
        /// FPGA image 1. While collecting, a '[' is kept as text, and bytes between tags are
        /// ignored.
        /// </summary>
        private void ParseForTags(byte[] buffer, int numberOfBytes)
        {
            int i;

            for (i = 0; i < numberOfBytes; i++)
            {
                //If we are idle search for the start of the tag
                if (m_tagParseState == TagParseState.Idle)
                {
                    if (buffer[i] == '[')
                    {
                        m_tagParseState = TagParseState.Parsing;
                        m_currentTag = "";
                    }
                }
                else
                {
                    if (buffer[i] == ']')
                    {
                        UpdateDevicesIndex(ParseDeviceTypes(m_currentTag), m_numberOfImages);
                        m_numberOfImages++;
                        m_tagParseState = TagParseState.Idle;
                    }
                    else
                    {
                        m_currentTag += (char)buffer[i];
                    }
                }
            }
        }

        /// <summary>
        /// Splits on commas and parses each piece as a decimal int. An empty tag or a non-numeric
        /// piece makes int.Parse throw, which ends construction through the constructor's catch.
        /// Values are cast to the enum without a range check.
        /// </summary>
        private HardwareProgrammableDevice[] ParseDeviceTypes(string tags)
        {
            int i;
            string[] ids;
            ids = tags.Split(",".ToCharArray());
            HardwareProgrammableDevice[] devices = new HardwareProgrammableDevice[ids.Length];
            for (i = 0; i < ids.Length; i++)
            {
                devices[i] = (HardwareProgrammableDevice)int.Parse(ids[i]);
            }
            return devices;
        }

        /// <summary>
        /// Sets the index on every device in m_deviceList that the tag lists; ids not in the header
        /// list are ignored, and a device named by a later tag takes that later index.
        /// </summary>
        private void UpdateDevicesIndex(HardwareProgrammableDevice[] devicesPointingToImage, int index)
        {
            int i;

            for (i = 0; i < m_deviceList.Count; i++)
            {
                ProgrammableDeviceInfo deviceInfo = m_deviceList[i];

                if (devicesPointingToImage.Contains(deviceInfo.Device))
                {
                    deviceInfo.ImageIndex = index;
                }
            }
        }

        public string CompositeVersionStr { get { return m_compositeVersion; } }

        public List<ProgrammableDeviceInfo> Devices { get { return m_deviceList; } }

        /// <summary>
        /// Builds a fresh array with one entry per tag on each call; an entry for an image that no
        /// device points to has a null Devices list.
        /// </summary>
        public DevicesByImageIndex[] GetDevicesByImageIndex
        {
            get
            {
                int i;
                DevicesByImageIndex[] devices = new DevicesByImageIndex[m_numberOfImages];
                for (i = 0; i < m_numberOfImages; i++)
                {
                    devices[i] = new DevicesByImageIndex(m_deviceList, i);
                }
                return devices;
            }
        }

        /// <summary>
        /// For an index outside 0 to m_numberOfImages - 1, returns false and leaves the streams
        /// untouched. Otherwise it reopens the file, restarts decompression at the body and counts
        /// ']' bytes; for index 2 it skips the first two and stops on the third. On success,
        /// m_imageBufferIndex points just past that ']'. That can equal the byte count, in which
        /// case GetHexRecord refills first. Running out of data before the tag returns false.
        /// </summary>
        public bool StartParsingImageAtIndex(int index)
        {
            bool indexFound = false;
            int indexCount = 0;

            if ((index >= 0) && (index < m_numberOfImages))
            {
                if (m_compressedStream != null)
                {
                    m_compressedStream.Close();
                    m_compressedStream = null;
                }

                if (m_stream != null)
                {
                    m_stream.Close();
                    m_stream = null;
                }

                m_stream = new FileStream(m_filename, FileMode.Open, FileAccess.Read);
                m_stream.Seek(m_compressStartIndex, SeekOrigin.Begin);
                m_compressedStream = new DeflateStream(m_stream, CompressionMode.Decompress);
                while (!indexFound && (indexCount <= index))
                {
                    m_imageBufferNumBytes = m_compressedStream.Read(m_imageBuffer, 0, m_imageBuffer.Length);
                    if (m_imageBufferNumBytes == 0)
                        break;
                    m_imageBufferIndex = 0;
                    while (m_imageBufferIndex < (m_imageBufferNumBytes))
                    {
                        if (m_imageBuffer[m_imageBufferIndex] == ']')
                        {
                            if (indexCount == index)
                            {
                                indexFound = true;
                                break;
                            }
                            indexCount++;
                        }
                        m_imageBufferIndex++;
                    }
                }
                if (indexFound)
                    m_imageBufferIndex++;
            }
            return indexFound;
        }

        /// <summary>
        /// Returns how many records passed before the first failure, with error naming that
        /// failure; an index that cannot be found returns 0 with error None. It consumes the image,
        /// so reading its records afterwards needs another StartParsingImageAtIndex.
        /// </summary>
        public int VerifyHexImage(int index, out HexVerificationError error)
        {
            string line;
            bool done;
            int lineCount = 0;

            error = HexVerificationError.None;
            if (StartParsingImageAtIndex(index))
            {
                do
                {
                    line = GetHexRecord(out done);
                    if (line != null)
                    {
                        if (line[0] == ':')
                        {
                            if (CompositeIntelHex.VerifyHexStringRecord(line, out error) == false)
                                break;
                            lineCount++;
                        }
                        else if (char.ToUpper(line[0]) == 'S')
                        {
                            if (CompositeMotorolaSRecord.VerifyHexStringRecord(line, out error) == false)
                                break;
                            lineCount++;
                        }
                    }
                }
                while (done == false);
            }
            return lineCount;
        }

        /// <summary>
        /// Counts records up to the next tag or the end of data, and leaves the read position
        /// there, as VerifyHexImage does.
        /// </summary>
        public int GetNumberOfRecords(int index)
        {
            string line;
            bool done;
            int lineCount = 0;

            if (StartParsingImageAtIndex(index))
            {
                do
                {
                    line = GetHexRecord(out done);
                    if (line != null)
                    {
                        lineCount++;
                    }
                }
                while (done == false);
            }
            return lineCount;
        }

        /// <summary>
        /// Scans from m_imageBufferIndex and refills the shared buffer as needed, so a record may
        /// span refills within one call. Outside a record, a ':' or an 's' or 'S' starts one, and
        /// other bytes such as line ends are skipped. Inside a record, every byte up to a line feed
        /// is kept, so a preceding carriage return stays in the line. A '[' outside a record
        /// returns null with lastRecord true and is left unread. At end of data it returns any
        /// partial record, or else null, also with lastRecord true.
        /// </summary>
        public string GetHexRecord(out bool lastRecord)
        {
            bool lineDetected = false;
            string line = null;
            int i;
            int bufferIndex = 0;
            bool done = false;
            byte b;
            // Starts at 400 bytes and doubles whenever a record outgrows it.
            byte[] buffer = new byte[400];

            lastRecord = false;
            do
            {
                if (m_imageBufferIndex >= m_imageBufferNumBytes)
                {
                    m_imageBufferNumBytes = m_compressedStream.Read(m_imageBuffer, 0, m_imageBuffer.Length);
                    m_imageBufferIndex = 0;
                    if (m_imageBufferNumBytes == 0)
                    {
                        if (bufferIndex > 0)
                            line = Encoding.ASCII.GetString(buffer, 0, bufferIndex);
                        lineDetected = false;
                        lastRecord = true;
                        done = true;
                        break;
                    }
                }

                for (i = m_imageBufferIndex; i < m_imageBufferNumBytes; i++)
                {
                    b = m_imageBuffer[i];
                    if (lineDetected == false)
                    {
                        if ((b == ':') || ((char.ToUpper((char)b) == 'S') && (b != ' ')))
                        {
                            lineDetected = true;
                            bufferIndex = 0;
                            buffer[bufferIndex++] = b;
                        }
                        else if (b == '[')
                        {
                            lastRecord = true;
                            done = true;
                            break;
                        }
                    }
                    else if (lineDetected == true)
                    {
                        // Records end at a line feed.
                        if (b == 0x0A)
                        {
                            if (bufferIndex > 0)
                                line = Encoding.ASCII.GetString(buffer, 0, bufferIndex);
                            lineDetected = false;
                            lastRecord = false;
                            done = true;
                            break;
                        }
                        else
                        {
                            if (bufferIndex >= buffer.Length)
                                Array.Resize(ref buffer, buffer.Length * 2);
                            buffer[bufferIndex++] = b;
                        }
                    }
                }
                // After a break, i still points at the line feed or the '['. The next call skips
                // the line feed, but a '[' stops every later call until StartParsingImageAtIndex
                // runs again.
                m_imageBufferIndex = i;
            }
            while (done == false);
            return line;
        }

        /// <summary>
        /// Picks the converter from the record's first character and returns the byte count it
        /// reports. A null record sets buffer to null and returns 0 with type Unknown, which is how
        /// callers see the end of the image.
        /// </summary>
        public int GetNextLine(ref byte[] buffer, out HexRecordType recordType)
        {
            int bufferLength = 0;
            bool lastRecord = false;
            recordType = HexRecordType.Unknown;
            bool error;

            string line;
            line = GetHexRecord(out lastRecord);
            if (line != null)
            {
                if (line[0] == ':')
                {
                    bufferLength = CompositeIntelHex.ConvertLineToBytes(line, ref buffer, out error);
                    recordType = HexRecordType.IntelHex;
                }
                else if (char.ToUpper(line[0]) == 'S')
                {
                    bufferLength = CompositeMotorolaSRecord.ConvertLineToBytes(line, ref buffer, out error);
                    recordType = HexRecordType.MotorolaSRecord;
                }
            }
            else
            {
                buffer = null;
            }

            return bufferLength;
        }

        /// <summary>
        /// Closes the file and drops both stream references; StartParsingImageAtIndex opens them
        /// again when called.
        /// </summary>
        public void Close()
        {
            if (m_stream != null)
                m_stream.Close();
            m_stream = null;
            m_compressedStream = null;
        }

        public string HardwareType { get { return m_hardwareType; } }
        #endregion
    }

    /// <summary>
    /// Groups the devices whose ImageIndex equals one image ordinal; the list is created only when
    /// at least one device matches.
    /// </summary>
    public class DevicesByImageIndex
    {
        int m_index;
        List<ProgrammableDeviceInfo> m_deviceList;
        internal DevicesByImageIndex(List<ProgrammableDeviceInfo> devices, int index)
        {
            m_index = index;
            for (int i = 0; i < devices.Count; i++)
            {
                if (devices[i].ImageIndex == index)
                {
                    if (m_deviceList == null)
                        m_deviceList = new List<ProgrammableDeviceInfo>();
                    m_deviceList.Add(devices[i]);
                }
            }
        }

        public int Index { get { return m_index; } }
        public List<ProgrammableDeviceInfo> Devices { get { return m_deviceList; } }
    }

    /// <summary>
    /// Holds one device entry from the header; every value is fixed except ImageIndex, which the
    /// body scan sets.
    /// </summary>
    public class ProgrammableDeviceInfo
    {
        HardwareProgrammableDevice m_device;
        string m_deviceName;
        string m_version;
        bool m_imageIncluded;
        bool m_forceLoad;
        int m_imageIndex;

        public ProgrammableDeviceInfo(HardwareProgrammableDevice device, string deviceName, string version, bool imageIncluded,
          bool forceLoad, int imageIndex)
        {
            m_device = device;
            m_deviceName = deviceName;
            m_version = version;
            m_imageIncluded = imageIncluded;
            m_forceLoad = forceLoad;
            m_imageIndex = imageIndex;
        }

        public HardwareProgrammableDevice Device { get { return m_device; } }

        public string DeviceName { get { return m_deviceName; } }

        public string Version { get { return m_version; } }

        public bool ImageIncluded { get { return m_imageIncluded; } }

        public bool ForceLoad { get { return m_forceLoad; } }

        public int ImageIndex { get { return m_imageIndex; } internal set { m_imageIndex = value; } }
    }
}
