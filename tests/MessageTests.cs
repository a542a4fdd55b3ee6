/*
 * Checks the message classes byte for byte. Requests must serialize to a frame of a 2-byte id, a
 * 2-byte payload length and the payload. Replies built from such frames must decode each field.
 * Frame builds the expected bytes the same way as the USBD class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BatteryCharger.Tests
{
    public class MessageTests
    {
        public static byte[] Frame(ushort id, params byte[] payload)
        {
            var frame = new List<byte>(BitConverter.GetBytes(id));
            frame.AddRange(BitConverter.GetBytes((ushort)payload.Length));
            frame.AddRange(payload);
            return frame.ToArray();
        }

        [Fact]
        public void RequestsAreFramedAsIdLengthAndPayload()
        {
            Assert.Equal(Frame((ushort)MasqueMessageIdValues.TestStateRequest), new TestStateRequest().GetMessage);
            // A timed reset is sent as type 2, with its time, 50, as the one byte after it.
            Assert.Equal(Frame(1189, 2, 50), new ResetDSPRequest(ResetDSPRequest.ResetType.TimedReset, 50).GetMessage);
            Assert.Equal(Frame((ushort)MasqueMessageIdValues.DownloadSerialNumTxMessage, (byte)'C', (byte)'H', (byte)'7'),
                new DownloadSerialNumMessage("CH7").GetMessage);
        }

        [Fact]
        public void RepliesDecodeTheirPayload()
        {
            var payload = new List<byte> { 3 };
            payload.AddRange(BitConverter.GetBytes((ushort)513));
            payload.AddRange(BitConverter.GetBytes((ushort)1000));
            foreach (double value in new[] { 1.5, 12.25, -0.75, 0.00012345, 25.125 })
                payload.AddRange(BitConverter.GetBytes(value));
            var status = new BatteryChargingStatus(Frame((ushort)MasqueMessageIdValues.BatteryChargingStatus, payload.ToArray()));

            // The frame is 4 header bytes, then 1 index byte, two 16-bit values and five doubles:
            // 4 + 1 + 2 + 2 + 40 = 49.
            Assert.Equal(49, Frame((ushort)MasqueMessageIdValues.BatteryChargingStatus, payload.ToArray()).Length);
            Assert.Equal(3, status.ChargerIndex);
            Assert.Equal(513, status.MessageNumber);
            Assert.Equal(1000, status.Accumulator);
            Assert.Equal(12.25, status.Voltage);
            Assert.Equal(25.125, status.TemperatureInC);
            // The CSV prints doubles with three decimals, except the fourth value, which keeps
            // eight.
            Assert.Equal("3,513,1000,1.500,12.250,-0.750,0.00012345,25.125", status.MessageToCSVStr);

            var complete = new ImageDownloadCompleteResponse(Frame((ushort)MasqueMessageIdValues.ImageDownloadComplete,
                new byte[] { 2, 5 }.Concat(BitConverter.GetBytes(70000u)).Concat(BitConverter.GetBytes(0xCAFEF00Du)).ToArray()));
            Assert.Equal(ImageDownloadCompleteResponse.ImageType.FPGA, complete.Type);
            Assert.Equal(70000u, complete.LastRxPacketNumber);
            Assert.Equal(0xCAFEF00Du, complete.CalculatedSignature);

            // A 20-byte payload, shorter than the 45 bytes the status needs, leaves even the
            // fields it covers at zero, while Length still reports 20.
            var shortStatus = new BatteryChargingStatus(Frame((ushort)MasqueMessageIdValues.BatteryChargingStatus, payload.Take(20).ToArray()));
            Assert.Equal(20, shortStatus.Length);
            Assert.Equal(0, shortStatus.MessageNumber);
            Assert.Equal(0.0, shortStatus.Voltage);
        }
    }
}
