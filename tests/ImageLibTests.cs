/*
 * Tests the image library against files built on the fly in the temp directory: plain Intel and
 * S-record files, the same records behind a one-line header naming device and versions, and a
 * composite binary with a device table, deflated record sections and a trailing CRC. The record
 * arrays and file builders are public and static so the window tests can reuse them to feed a
 * download. Each test opens a file through one of the library's readers and checks its validity
 * and metadata. Several also read the records back and compare them with the text they were made
 * from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Masque1GImageLib;
using Xunit;

namespace BatteryCharger.Tests
{
    using HexRecordType = Masque1GImageLib.HexRecordType;

    public class ImageLibTests
    {
        /// <summary>
        /// Two data records and an end record (type 01). The last byte of each is the checksum that
        /// makes the record's bytes sum to zero modulo 256; for the second, 845 bytes' worth sums
        /// to 0x4D, and 0x4D + 0xB3 = 0x100.
        /// </summary>
        public static readonly string[] IntelRecords =
        {
            ":10010000000102030405060708090A0B0C0D0E0F77",
            ":04011000DEADBEEFB3",
            ":00000001FF"
        };

        /// <summary>
        /// Two S1 data records at 0x2000 and 0x2010, then an S9 end record. The tests build a bad
        /// record by changing a record's last digit, its checksum.
        /// </summary>
        public static readonly string[] SRecords =
        {
            "S1132000202122232425262728292A2B2C2D2E2F54",
            "S1062010010203C3",
            "S9030000FC"
        };

        /// <summary>
        /// The GUID prefix gives every call its own file, so tests may reuse the same name; name
        /// supplies only the ending. The files are left in the temp directory.
        /// </summary>
        public static string TempFile(string name, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
            File.WriteAllText(path, text);
            return path;
        }

        public static string HexImage(string name, IEnumerable<string> records)
        {
            // The first line is the header that Image reads Device, DeviceVersion,
            // ProgrammableDeviceType and ImageVersion from, as the first test checks field by
            // field. The records follow one per line, each ending in a newline.
            return TempFile(name, "// CHARGER1G 1.0 uC 2.3\n" + string.Join("\n", records) + "\n");
        }

        static byte[] Field(string text, int size)
        {
            // Fixed-width ASCII field: the text is copied to the start and the rest stays zero, so
            // "1.0" in 12 bytes leaves nine zero bytes. Text longer than size makes CopyTo throw.
            byte[] field = new byte[size];
            Encoding.ASCII.GetBytes(text).CopyTo(field, 0);
            return field;
        }

        /// <summary>
        /// A composite as the README lays it out: the devices FPGA then uC, the images uC (Intel)
        /// then FPGA (S-records), so the device list runs in another order than the images.
        /// </summary>
        public static string Composite(string[] ucRecords)
        {
            // The header is three 12-byte fields (hardware type, a version, the composite version)
            // and a 16-bit device count, so the device table starts at byte 38.
            var file = new List<byte>();
            file.AddRange(Field("CHARGER1G", 12));
            file.AddRange(Field("1.0", 12));
            file.AddRange(Field("3.1", 12));
            file.AddRange(BitConverter.GetBytes((short)2));
            // Each entry is the device as a 16-bit value, a 12-byte version and two single bytes,
            // 16 bytes in all.
            foreach (var device in new[] { Tuple.Create(HardwareProgrammableDevice.FPGA, "1.1"), Tuple.Create(HardwareProgrammableDevice.uC, "2.3") })
            {
                file.AddRange(BitConverter.GetBytes((ushort)device.Item1));
                file.AddRange(Field(device.Item2, 12));
                file.Add(1);
                file.Add(0);
            }

            // Section [1] holds the uC's Intel records and [2] the S-records. The test expects
            // image index 0 to read as the first section and 1 as the second.
            string body = "[1]\n" + string.Join("\n", ucRecords) + "\n[2]\n" + string.Join("\n", SRecords) + "\n";
            var compressed = new MemoryStream();
            // The using block must end before ToArray, because disposing the DeflateStream writes
            // its final block. leaveOpen keeps the MemoryStream usable after that.
            using (var deflate = new DeflateStream(compressed, CompressionMode.Compress, true))
            {
                byte[] bodyBytes = Encoding.ASCII.GetBytes(body);
                deflate.Write(bodyBytes, 0, bodyBytes.Length);
            }
            file.AddRange(compressed.ToArray());

            // The CRC covers every byte written so far (header, device table and compressed body)
            // and is appended high byte first. ValidCRC checks it, and a test flips one covered
            // byte to break it.
            CRC crc = new CRC();
            uint value = crc.InitCRCEngine();
            foreach (byte b in file)
                value = crc.CalCRCEngine(value, b);
            file.Add((byte)(value >> 8));
            file.Add((byte)value);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        public static byte[] Bytes(string record)
        {
            // Turns record text into bytes by skipping the first character and parsing hex pairs,
            // so ":04011000DEADBEEFB3" gives 9 bytes, 04 through B3. It suits Intel records only:
            // for an S-record, the type digit would pair with the first count digit.
            return Enumerable.Range(0, (record.Length - 1) / 2).Select(i => Convert.ToByte(record.Substring(1 + 2 * i, 2), 16)).ToArray();
        }

        static List<byte[]> ReadAll(ImageInterface image)
        {
            // Collects records until GetNextRecord reports done; the record returned together with
            // done is not kept.
            var records = new List<byte[]>();
            bool done;
            byte[] record = image.GetNextRecord(out done);
            while (!done)
            {
                records.Add(record);
                record = image.GetNextRecord(out done);
            }
            return records;
        }

        [Fact]
        public void IntelImageOpensWithItsDeviceFieldsAndHandsOutItsRecords()
        {
            var image = new Image(HexImage(".hex", IntelRecords));

            Assert.True(image.Open());
            Assert.True(image.Valid);
            Assert.Equal(HexFile.HexFileType.IntelHexRecord, image.FileType);
            Assert.Equal("CHARGER1G", image.Device);
            Assert.Equal("1.0", image.DeviceVersion);
            Assert.Equal("uC", image.ProgrammableDeviceType);
            Assert.Equal("2.3", image.ImageVersion);

            var proxy = new ImageProxy(image);
            // The file has four lines, the header and three records. LineCount reports 4, while
            // ReadAll yields only the three records.
            Assert.Equal(4, proxy.LineCount);
            Assert.Equal(IntelRecords.Select(Bytes), ReadAll(proxy));
            proxy.Close();

            // A record of 255 data bytes is longer than an image may hold: an error, not a throw.
            string longRecord = ":FF000000" + new string('0', 510) + "01";
            // The byte count 0xFF and the checksum 01 sum to 0x100, so the checksum is good and
            // only the length is wrong.
            using (var reader = new StreamReader(HexImage(".hex", new[] { longRecord, IntelRecords[2] })))
            {
                int lines = 0;
                HexFile.HexVerificationError error = HexFile.HexVerificationError.None;
                Assert.False(new IntelHex(reader).VerifyHexFile(ref lines, ref error));
                Assert.Equal(HexFile.HexVerificationError.MaxRecordLength, error);
            }
        }

        [Fact]
        public void SRecordImageIsValidOnlyWithGoodChecksums()
        {
            var good = new Image(HexImage(".hex", SRecords));
            Assert.True(good.Open());
            Assert.True(good.Valid);
            Assert.Equal(HexFile.HexFileType.SRecord, good.FileType);
            good.Close();

            // Only the second record's checksum changes, from C3 to C4. Open still succeeds, and
            // only Valid reports the failure.
            var bad = new Image(HexImage(".hex", new[] { SRecords[0], "S1062010010203C4", SRecords[2] }));
            Assert.True(bad.Open());
            Assert.False(bad.Valid);
            bad.Close();
        }

        [Fact]
        public void CompositeListsItsDevicesAndHandsOutOneImage()
        {
            CRC crc = new CRC();
            uint check = crc.InitCRCEngine();
            foreach (byte b in Encoding.ASCII.GetBytes("123456789"))
                check = crc.CalCRCEngine(check, b);
            // Pins the CRC engine to a known result on the usual nine-digit check string before
            // the engine builds and checks the composite.
            Assert.Equal(0x29B1u, check);

            string path = Composite(IntelRecords);
            var composite = new MasqueCompositeImage(path);

            Assert.True(composite.ValidCRC);
            Assert.Equal("CHARGER1G", composite.HardwareType);
            Assert.Equal("3.1", composite.CompositeVersionStr);
            // Devices keep file order, FPGA then uC, while their image indexes run the other way.
            // So GetDevicesByImageIndex below is ordered by image, uC first.
            Assert.Equal(new[] { HardwareProgrammableDevice.FPGA, HardwareProgrammableDevice.uC }, composite.Devices.Select(d => d.Device).ToArray());
            Assert.Equal(new[] { 1, 0 }, composite.Devices.Select(d => d.ImageIndex));
            Assert.Equal("2.3", composite.Devices[1].Version);

            var byImage = composite.GetDevicesByImageIndex;
            Assert.Equal(2, byImage.Length);
            Assert.Equal(HardwareProgrammableDevice.uC, byImage[0].Devices.Single().Device);
            Assert.Equal(HardwareProgrammableDevice.FPGA, byImage[1].Devices.Single().Device);

            HexVerificationError error;
            // Each image verifies to 3, its record count, with no error.
            Assert.Equal(3, composite.VerifyHexImage(0, out error));
            Assert.Equal(HexVerificationError.None, error);
            Assert.Equal(3, composite.VerifyHexImage(1, out error));
            Assert.Equal(HexVerificationError.None, error);

            var proxy = new CompositeProxy(composite, 0);
            // The section has three record lines and no header line, so LineCount is 3, not 4 as
            // with the ImageProxy.
            Assert.Equal(3, proxy.LineCount);
            Assert.Equal(IntelRecords.Select(Bytes), ReadAll(proxy));
            proxy.Close();

            byte[] file = File.ReadAllBytes(path);
            // Byte 20 lies in the zero padding of the second 12-byte field (bytes 12 to 23,
            // holding "1.0"). Flipping its low bit changes no parsed text but breaks the CRC.
            file[20] ^= 0x01;
            File.WriteAllBytes(path, file);
            var changed = new MasqueCompositeImage(path);
            Assert.False(changed.ValidCRC);
            changed.Close();
        }

        [Fact]
        public void CompositeWithACorruptIntelRecordFailsVerification()
        {
            var composite = new MasqueCompositeImage(Composite(new[] { IntelRecords[0], ":04011000DEADBEEFB4", IntelRecords[2] }));
            HexVerificationError error;

            // The CRC is computed over the file as written, corrupt record included, so it still
            // matches. Only record verification finds the fault, returning 1 with InvalidChecksum.
            Assert.True(composite.ValidCRC);
            Assert.Equal(1, composite.VerifyHexImage(0, out error));
            Assert.Equal(HexVerificationError.InvalidChecksum, error);
            composite.Close();
        }

        [Fact]
        public void PlainRecordFilesVerifyThenReadLineByLine()
        {
            // 100 bytes holds any record here; the largest, the first Intel record, is 21 bytes.
            byte[] buffer = new byte[100];
            HexRecordType type;
            HexVerificationError error = HexVerificationError.None;
            int lines = 0;

            using (var reader = new StreamReader(TempFile(".hex", string.Join("\n", IntelRecords))))
            {
                var intel = new CompositeIntelHex(reader);
                Assert.True(intel.VerifyHexFile(ref lines, ref error));
                Assert.Equal(3, lines);
                // Verifying again after a read starts from the first line.
                intel.GetNextLine(ref buffer, out type);
                Assert.True(intel.VerifyHexFile(ref lines, ref error));
                Assert.Equal(3, lines);
                foreach (string record in IntelRecords)
                {
                    int count = intel.GetNextLine(ref buffer, out type);
                    Assert.Equal(HexRecordType.IntelHex, type);
                    Assert.Equal(Bytes(record), buffer.Take(count));
                }
                // A count of 0 from GetNextLine marks the end of the records.
                Assert.Equal(0, intel.GetNextLine(ref buffer, out type));
            }

            buffer = new byte[100];
            using (var reader = new StreamReader(TempFile(".s19", string.Join("\n", SRecords))))
            {
                var srec = new CompositeMotorolaSRecord(reader);
                Assert.True(srec.VerifyHexFile(ref lines, ref error));
                Assert.Equal(3, lines);
                int count = srec.GetNextLine(ref buffer, out type);
                Assert.Equal(HexRecordType.MotorolaSRecord, type);
                // A parsed S-record starts with its type digit as a byte, then the count 0x13 and
                // the address 0x2000. The count covers the address, data and checksum, so the
                // total is 1 + 1 + 19 = 21 bytes.
                Assert.Equal(new byte[] { 1, 0x13, 0x20, 0x00, 0x20 }, buffer.Take(5));
                Assert.Equal(21, count);
                // Likewise 1 + 1 + 0x06 = 8 and 1 + 1 + 0x03 = 5 for the next two records.
                Assert.Equal(8, srec.GetNextLine(ref buffer, out type));
                Assert.Equal(5, srec.GetNextLine(ref buffer, out type));
                Assert.Equal(0, srec.GetNextLine(ref buffer, out type));
            }

            // Reading after a verification that stopped early starts from the first line too.
            buffer = new byte[100];
            using (var reader = new StreamReader(TempFile(".s19", string.Join("\n", SRecords[0], "S1062010010203C4", SRecords[2]))))
            {
                var srec = new CompositeMotorolaSRecord(reader);
                // Verification stops at the second record, but the read below returns 21, the
                // first record's length, not the second's 8.
                Assert.False(srec.VerifyHexFile(ref lines, ref error));
                Assert.Equal(HexVerificationError.InvalidChecksum, error);
                Assert.Equal(21, srec.GetNextLine(ref buffer, out type));
            }
        }
    }
}
