/*
 * Tests the update check and the upgrade dialog against a local web server that the program
 * reaches as its proxy. Versions builds a versions.xml with a PC software product and a firmware
 * product. CheckVersions waits for the asynchronous check's callback. WithMainWindow opens Form1
 * on the shared UI thread, optionally with the device, and waits until the check's result matches
 * the given XML. Dialog tests register Ui.WhenShown before clicking the button that opens the
 * modal dialog, so the handler runs inside the dialog's message loop and closes it, and the click
 * returns.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Windows_C_Form;
using Xunit;

namespace Ascent.Tests
{
    public class UpgradeTests
    {
        /// <summary>
        /// h1ac carries the software version and h1fw the firmware version. The note attributes can
        /// be replaced, for example to leave out the severity.
        /// </summary>
        static string Versions(string software, string firmware, string note = "note='Keep the device connected.' note_severity='WARNING'")
        {
            return "<?xml version='1.0'?><versions>" +
                "<product id='h1ac' version='" + software + "' url='https://updates.example/setup.exe'/>" +
                "<product id='h1fw' version='" + firmware + "' url='https://updates.example/fw.bin' " + note + "/></versions>";
        }

        /// <summary>
        /// The server runs only for the check. The callback's result must be the very object the
        /// monitor then holds as CurrentVersionInfo.
        /// </summary>
        static VersionInfo CheckVersions(string versionsXml)
        {
            using (new UpdateStandIn(versionsXml))
            using (var done = new ManualResetEventSlim())
            {
                VersionInfo result = null;
                VersionMonitor.Instance.GetCurrentVersionAsync(info =>
                {
                    result = info;
                    done.Set();
                });
                Assert.True(done.Wait(20000), "no answer from the version check");
                Assert.Same(result, VersionMonitor.Instance.CurrentVersionInfo);
                return result;
            }
        }

        [Fact]
        public void VersionCheckReadsBothProducts()
        {
            var info = CheckVersions(Versions("1.070", "2.005"));

            // "1.070" reads as 1070 and "2.005" as 2005.
            Assert.Equal(1070, info.ascentControlVersion);
            Assert.Equal("https://updates.example/setup.exe", info.ascentControlUrl);
            Assert.Equal(2005, info.firmwareVersion);
            Assert.Equal("https://updates.example/fw.bin", info.firmwareUrl);
            Assert.Equal("Keep the device connected.", info.firmwareNote);
            Assert.Equal(UpdateNoteSeverity.Warning, info.firmwareNoteSeverity);
        }

        [Fact]
        public void VersionCheckKeepsNoBadVersionAndNothingOfAFileThatIsNotXmlOrMissing()
        {
            // "1.07" and "v2" both read as 0, while the URL of the same product is still kept.
            var info = CheckVersions(Versions("1.07", "v2", "note='n'"));
            Assert.Equal((0, 0), (info.ascentControlVersion, info.firmwareVersion));
            Assert.Equal("https://updates.example/fw.bin", info.firmwareUrl);
            // A note without note_severity falls back to Info.
            Assert.Equal(UpdateNoteSeverity.Info, info.firmwareNoteSeverity);

            // Text that is not XML, or no versions.xml at all, gives a null result.
            Assert.Null(CheckVersions("versions: 1.070"));
            Assert.Null(CheckVersions(null));
        }

        /// <summary>
        /// Shows the main window with the update server (null: none that answers with versions)
        /// and the device (or none), and waits for the version check to end.
        /// </summary>
        static void WithMainWindow(string versionsXml, bool device, Action<Form1> test)
        {
            // This must come before Form1 is created, so that the program connects to the device's
            // pipe.
            DeviceStandIn.PointProgramAtIt();
            // With no XML the server still answers, with "not xml", which the check turns into
            // null.
            using (new UpdateStandIn(versionsXml ?? "not xml"))
            using (device ? new DeviceStandIn() : null)
            {
                Ui.Run(() =>
                {
                    using (var main = new Form1())
                    {
                        main.Show();
                        // The monitor is a single instance that outlives tests. The wait requires
                        // the firmware version and software URL of this test's XML, so a result
                        // left over from an earlier test does not end it.
                        Ui.WaitFor(() => (VersionMonitor.Instance.CurrentVersionInfo == null) == (versionsXml == null)
                            && (versionsXml == null || versionsXml.Contains(Form1.FormatVersion(VersionMonitor.Instance.CurrentVersionInfo.firmwareVersion))
                                && versionsXml.Contains(VersionMonitor.Instance.CurrentVersionInfo.ascentControlUrl)), "the version check");
                        test(main);
                        main.Close();
                    }
                });
            }
        }

        /// <summary>
        /// The device reports firmware 1.060, so 1.070 is offered and 1.060 is not. Without a
        /// device, only the firmware line changes.
        /// </summary>
        [Theory]
        [InlineData("1.070", true, "New PC Software Available 1.060 → 1.070", "Vario Firmware Update Available 1.060 → 1.070", true)]
        [InlineData("1.060", true, "Current version 1.060 is already installed", "Current version 1.060 is already installed", false)]
        [InlineData("1.070", false, "New PC Software Available 1.060 → 1.070", "Device not connected", true)]
        [InlineData(null, true, "Upgrade information unavailable", "Upgrade information unavailable", false)]
        public void UpgradeDialogOffersWhatIsNewer(string offered, bool device, string software, string firmware, bool ok)
        {
            WithMainWindow(offered == null ? null : Versions(offered, offered), device, main =>
            {
                (string, bool, string, bool, bool) shown = default;
                Ui.WhenShown("UpgradeDlg", dialog =>
                {
                    shown = (Ui.Text(dialog, "lbl1InstallApp"), Ui.Find<Control>(dialog, "rBtnInstallApp").Enabled,
                        Ui.Text(dialog, "lbl1InstallFWAuto"), Ui.Find<Control>(dialog, "rBtnInstallFWAuto").Enabled,
                        Ui.Find<Control>(dialog, "btnOK").Enabled);
                    // Cancel closes the modal dialog, so the click on btnUpgrade returns.
                    Ui.Click(dialog, "btnCancel");
                });
                Ui.Click(main, "btnUpgrade");

                // Each option is expected to be enabled exactly when its label announces an
                // update.
                Assert.Equal((software, software.StartsWith("New"), firmware, firmware.StartsWith("Vario"), ok), shown);
            });
        }

        [Fact]
        public void PcSoftwareChoiceHandsItsUrlToTheDesktopAndTheProgramGoesOn()
        {
            string opened = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".url");
            string browser = opened + ".sh";
            // The script stands in for the browser and writes the URL it gets, followed by a
            // newline, to the opened file.
            File.WriteAllText(browser, "echo \"$@\" > '" + opened + "'\n");
            string before = Environment.GetEnvironmentVariable("BROWSER");
            Environment.SetEnvironmentVariable("BROWSER", "sh " + browser);
            try
            {
                // The XML comes from stubs/updates, whose software URL is checked below.
                WithMainWindow(File.ReadAllText(Repo.Path("stubs/updates/versions.xml")), true, main =>
                {
                    Ui.WhenShown("UpgradeDlg", dialog =>
                    {
                        Ui.Find<RadioButton>(dialog, "rBtnInstallApp").Checked = true;
                        Ui.Click(dialog, "btnOK");
                    });
                    Ui.Click(main, "btnUpgrade");

                    // echo writes the newline last, so waiting for it keeps a half-written file
                    // from being read.
                    Ui.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).EndsWith("\n"), "the browser");
                    Assert.Equal("https://updates.example/h1ac/pc-software-1.070.txt\n", File.ReadAllText(opened));
                    Assert.True(main.Visible && !main.IsDisposed);
                });
            }
            finally
            {
                // BROWSER is restored even if the test fails, because later tests share the
                // environment.
                Environment.SetEnvironmentVariable("BROWSER", before);
            }
        }

        [Fact]
        public void FirmwareUpgradeSendsTheDownloadToTheDeviceAfterItsNote()
        {
            // The store outlives device restarts, so an earlier test's firmware file is removed
            // first.
            DeviceStandIn.Clear();
            string stored = Path.Combine(DeviceStandIn.Store, "firmware.bin");
            WithMainWindow(Versions("1.070", "1.070"), true, main =>
            {
                Ui.WhenShown("UpgradeDlg", dialog =>
                {
                    Ui.Find<RadioButton>(dialog, "rBtnInstallFWAuto").Checked = true;
                    Ui.Click(dialog, "btnOK");
                });
                // The callback records whether the firmware was already stored when the note
                // appeared. It starts true, so a note that never shows cannot pass the next check.
                bool sentBeforeTheNote = true;
                var note = Ui.CloseNextMessageBox(() => sentBeforeTheNote = File.Exists(stored));
                Ui.Click(main, "btnUpgrade");

                // The severity WARNING shows as a Warning icon.
                Assert.Equal(("Keep the device connected.", "Warning"), note());
                Assert.False(sentBeforeTheNote);
                // The device stores the exact bytes the server served.
                Assert.Equal(UpdateStandIn.Firmware, File.ReadAllBytes(stored));
            });
        }
    }
}
