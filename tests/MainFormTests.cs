/*
 * Drives the main window and the image dialog in-process against the USBD class, which answers
 * each request and sends a status about once a second. The tests check what reaches the window's
 * log, progress bar and CSV file. No message loop runs for the form, so the tests pump events
 * themselves until a condition holds or time runs out. A WinForms timer fills in and closes the
 * modal windows that the dialog opens. Each test gets a new form, a charger list of one, and its
 * own temporary working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Masque1GImageLib;
using Xunit;

namespace BatteryCharger.Tests
{
    /// <summary>
    /// The main window with both stand-ins, connected to the one charger of USB_DEVICES.
    /// </summary>
    [Collection("USB_DEVICES")]
    public class MainFormTests : IDisposable
    {
        readonly string m_workingDirectory = Environment.CurrentDirectory;
        readonly MainForm m_form;

        public MainFormTests()
        {
            USBMonitorTests.AttachDevices(USBMonitorTests.Charger1);
            // A fresh working directory for each test keeps one test's relative
            // BatteryChargingStatus.csv out of another's. Dispose puts the old directory back.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            m_form = new MainForm();
            m_form.Show();
        }

        public void Dispose()
        {
            m_form.Close();
            Environment.CurrentDirectory = m_workingDirectory;
        }

        T Control<T>(string name) where T : Control
        {
            return Control<T>(m_form, name);
        }

        static T Control<T>(Form form, string name) where T : Control
        {
            // Find searches nested controls too, and Single throws unless exactly one control has
            // the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        static IEnumerable<Control> AllControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }

        /// <summary>
        /// Presses Browse; in the modal windows it opens, the file is chosen and any message closed.
        /// </summary>
        static void Browse(Form dialog, string path)
        {
            // A WinForms timer ticks on the UI thread, so it keeps firing inside the modal loop
            // that the Browse click starts. It is disposed only after that click returns.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Message boxes are closed unread, so after a rejected file only the
                        // dialog's own state is left to check.
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            form.Close();
                            continue;
                        }
                        // The file name box is taken to be the one plain, editable ComboBox in the
                        // window.
                        AllControls(form).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                        AllControls(form).OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                    }
                };
                timer.Start();
                Control<Button>(dialog, "btnBrowse").PerformClick();
            }
        }

        string[] Log
        {
            get { return Control<ListBox>("listBoxLog").Items.Cast<object>().Select(o => o.ToString()).ToArray(); }
        }

        bool PumpUntil(Func<bool> condition, int seconds = 10)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            // DoEvents lets the form handle queued work, such as charger frames and timers,
            // between checks. The final call reports whether the condition held, not whether time
            // ran out.
            while (!condition() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }

        void Download(params string[] records)
        {
            var image = new Image(ImageLibTests.HexImage(".hex", records));
            Assert.True(image.Open());
            // Starts the download directly, without going through the dialog.
            m_form.StartDownload(new ImageProxy(image));
        }

        [Fact]
        public void DownloadSendsEveryRecordUntilComplete()
        {
            Download(ImageLibTests.IntelRecords);

            // The USBD class answers an end record (type 01) with ProgrammingComplete and any
            // other record with a good checksum with RecordOK. So completion means all three
            // records went through.
            Assert.True(PumpUntil(() => Log.Any(l => l.Contains("Result: ProgrammingComplete"))));
            Assert.Contains(Log, l => l.Contains("Ready To Download: True"));
            Assert.Equal(3, Log.Count(l => l.Contains("App Firmware Intel Hex Record")));
            // Index 2 is the end record, the third one sent, and the progress bar is expected to
            // be full.
            Assert.Contains("Record Index Received: 2  Received Record Result: ProgrammingComplete", Log.Last(l => l.Contains("Intel Hex Info")));
            var progress = Control<ProgressBar>("progressBarDownload");
            Assert.Equal(progress.Maximum, progress.Value);
        }

        [Fact]
        public void DialogKeepsOnlyAnImageForThisChargerFromTheLastFileChosen()
        {
            using (var dialog = new SelectImageToDownloadDlg())
            {
                dialog.Show();
                string image = ImageLibTests.HexImage(".hex", ImageLibTests.IntelRecords);

                Browse(dialog, image);
                Assert.IsType<ImageProxy>(dialog.Image);
                // A file that is not an image drops the image chosen before and disables OK.
                Browse(dialog, ImageLibTests.TempFile(".txt", "text"));
                Assert.Null(dialog.Image);
                Assert.False(Control<Button>(dialog, "btnOK").Enabled);

                Browse(dialog, image);
                // A records file without the header line is not kept as an image for this charger,
                // so the earlier choice is dropped again.
                Browse(dialog, ImageLibTests.TempFile(".hex", string.Join("\n", ImageLibTests.IntelRecords)));
                Assert.Null(dialog.Image);
            }
        }

        [Fact]
        public void DownloadStopsAtARecordWithABadChecksum()
        {
            Download(ImageLibTests.IntelRecords[0], ":04011000DEADBEEFB4", ImageLibTests.IntelRecords[2]);

            Assert.True(PumpUntil(() => Log.Any(l => l.Contains("Result: BadChecksum"))));
            // Waits one second for a third record to be sent. It is expected not to be, because
            // the download stops at the bad record, index 1.
            Assert.False(PumpUntil(() => Log.Count(l => l.Contains("App Firmware Intel Hex Record")) > 2, 1));
            Assert.Contains("Record Index Received: 1  Received Record Result: BadChecksum", Log.Last(l => l.Contains("Intel Hex Info")));
        }

        [Fact]
        public void RequestFromTheWindowComesBackDecoded()
        {
            var requests = Control<ComboBox>("comboBoxRequests");
            requests.SelectedItem = requests.Items.Cast<object>().Single(r => r.ToString().EndsWith("Start Test - True"));
            Control<Button>("btnSend").PerformClick();

            // The USBD class sets its test state to 1 on a nonzero Start/Stop request and replies
            // with that state, which the log shows as Testing.
            Assert.True(PumpUntil(() => Log.Any(l => l.Contains("Test State Response: Testing"))));
        }

        [Fact]
        public void ChargingStatusIsAddedToTheCsvFile()
        {
            // The status comes from the USBD timer about a second after opening. The relative path
            // resolves in this test's own directory.
            Assert.True(PumpUntil(() => File.Exists("BatteryChargingStatus.csv")));
            string line = File.ReadAllLines("BatteryChargingStatus.csv").First();

            // Eight fields, the same count as the status CSV line that MessageTests checks.
            Assert.Equal(8, line.Split(',').Length);
            Assert.Contains(Log, l => l.Contains("Battery Status"));
        }
    }
}
