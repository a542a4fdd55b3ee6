/*
 * Tests the USB monitor against device lists read from a text file named by the USB_DEVICES
 * environment variable. That variable is process-wide, so every test that sets it joins one
 * collection with parallel runs disabled. The test lists the devices, subscribes to arrival and
 * removal calls, then rewrites the file and waits for the calls each change should raise.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BatteryCharger.Tests
{
    /// <summary>
    /// Tests that set USB_DEVICES, the WMI stand-in's device list, run one at a time.
    /// </summary>
    [CollectionDefinition("USB_DEVICES", DisableParallelization = true)]
    public class UsbDevicesCollection
    {
    }

    [Collection("USB_DEVICES")]
    public class USBMonitorTests
    {
        public const string Charger1 = @"USB\VID_04D8&PID_000A\CH0001";
        const string Charger2 = @"USB\VID_04D8&PID_000A\CH0002";
        const string OtherDevice = @"USB\VID_1234&PID_5678\KB0001";
        const string OtherDeviceInterface = @"USB\VID_1234&PID_5678&MI_00\7&1A2B&0&0000";

        /// <summary>
        /// Points USB_DEVICES at a new file holding these device ids.
        /// </summary>
        public static string AttachDevices(params string[] ids)
        {
            // The variable is set for the whole process, so it applies to any monitor created
            // afterwards, until the next call replaces it.
            string path = ImageLibTests.TempFile(".txt", string.Join("\n", ids) + "\n");
            Environment.SetEnvironmentVariable("USB_DEVICES", path);
            return path;
        }

        /// <summary>
        /// Replaces the file in one step, as the watcher may read it at any time.
        /// </summary>
        static void Rewrite(string path, params string[] ids)
        {
            // File.Replace swaps in the whole new list at once, so the watcher never reads a
            // half-written file.
            File.WriteAllText(path + ".new", string.Join("\n", ids) + "\n");
            File.Replace(path + ".new", path, null);
        }

        [Fact]
        public void ChargersAreListedAndTheirArrivalAndRemovalReported()
        {
            string devices = AttachDevices(Charger1, OtherDevice);
            var calls = new BlockingCollection<string>();
            // Only the pair 0x04D8/0x000A counts as a charger, so OtherDevice is not listed.
            var monitor = new USBMonitor(new List<USBVendorIdProductId> { new USBVendorIdProductId(0x04D8, 0x000A) }, new Control());

            try
            {
                // The serial number is the part of the id after the PID.
                Assert.Equal(new[] { "CH0001" }, monitor.GetMasqueAutoPorts().Select(p => p.SerialNumber).ToArray());

                monitor.USBConfigureEvent += (connect, pnpDeviceId, vendorId, productId, serialNumber) =>
                {
                    calls.Add(string.Join(" ", connect, pnpDeviceId, vendorId, productId, serialNumber));
                    return true;
                };
                string call;
                // Subscribing reports the charger already present at once, so a zero wait is
                // enough. The id arrives with its backslashes as #, and the ids arrive in decimal:
                // 0x04D8 = 1240 and 0x000A = 10.
                Assert.True(calls.TryTake(out call, 0));
                Assert.Equal(@"True USB#VID_04D8&PID_000A#CH0001 1240 10 CH0001", call);

                // An interface of a composite device has no serial number after the PID.
                Rewrite(devices, Charger1, OtherDevice, OtherDeviceInterface, Charger2);
                // Only Charger2 is new. The wait allows up to ten seconds for the watcher to
                // notice the rewritten file.
                Assert.True(calls.TryTake(out call, 10000));
                Assert.Equal(@"True USB#VID_04D8&PID_000A#CH0002 1240 10 CH0002", call);
                Assert.Equal(new[] { "CH0001", "CH0002" }, monitor.GetMasqueAutoPorts().Select(p => p.SerialNumber).ToArray());

                Rewrite(devices, OtherDevice, Charger2);
                Assert.True(calls.TryTake(out call, 10000));
                Assert.Equal(@"False USB#VID_04D8&PID_000A#CH0001 1240 10 CH0001", call);
                Assert.Equal(new[] { "CH0002" }, monitor.GetMasqueAutoPorts().Select(p => p.SerialNumber).ToArray());
                // No further call comes within a second, so neither change raised any call beyond
                // the one taken.
                Assert.False(calls.TryTake(out call, 1000));
            }
            finally
            {
                monitor.Close();
            }
        }
    }
}
