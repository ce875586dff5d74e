/*
 * Keeps the device status current by polling on the shared poll timer from load until close, and
 * opens the airspaces and upgrade dialogs. PollDevice updates deviceConnected and the label, and
 * the upgrade dialog reads them later. Upgrading compares VersionMonitor's latest versions with
 * Module1.GUIVER and FWVER. It then either opens the application's download link or downloads
 * firmware into a temp file and sends it through the device pipe, reading the reply before
 * checking its error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Windows_C_Form
{
    /// <summary>
    /// The main window: shows the device's state, asked on every tick of the poll timer, and
    /// opens the program's screens.
    /// </summary>
    public class Form1 : Form
    {
        private Label lblDeviceStatus;
        private Button btnManageAirspaces;
        private Button btnUpgrade;
        /// <summary>
        /// Holds the result of the last poll, not the device state at the moment of a click.
        /// </summary>
        private bool deviceConnected;

        public Form1()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblDeviceStatus = new System.Windows.Forms.Label();
            this.btnManageAirspaces = new System.Windows.Forms.Button();
            this.btnUpgrade = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblDeviceStatus
            //
            this.lblDeviceStatus.Location = new System.Drawing.Point(12, 12);
            this.lblDeviceStatus.Name = "lblDeviceStatus";
            this.lblDeviceStatus.Size = new System.Drawing.Size(336, 40);
            this.lblDeviceStatus.TabIndex = 0;
            this.lblDeviceStatus.Text = "No device connected";
            //
            // btnManageAirspaces
            //
            this.btnManageAirspaces.Location = new System.Drawing.Point(12, 64);
            this.btnManageAirspaces.Name = "btnManageAirspaces";
            this.btnManageAirspaces.Size = new System.Drawing.Size(160, 33);
            this.btnManageAirspaces.TabIndex = 1;
            this.btnManageAirspaces.Text = "Manage Airspaces...";
            this.btnManageAirspaces.UseVisualStyleBackColor = true;
            this.btnManageAirspaces.Click += new System.EventHandler(this.btnManageAirspaces_Click);
            //
            // btnUpgrade
            //
            this.btnUpgrade.Location = new System.Drawing.Point(188, 64);
            this.btnUpgrade.Name = "btnUpgrade";
            this.btnUpgrade.Size = new System.Drawing.Size(160, 33);
            this.btnUpgrade.TabIndex = 2;
            this.btnUpgrade.Text = "Upgrade...";
            this.btnUpgrade.UseVisualStyleBackColor = true;
            this.btnUpgrade.Click += new System.EventHandler(this.btnUpgrade_Click);
            //
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(360, 110);
            this.Controls.Add(this.lblDeviceStatus);
            this.Controls.Add(this.btnManageAirspaces);
            this.Controls.Add(this.btnUpgrade);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Windows_C_Form";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Versions are kept as integers with three decimals: 1060 is "1.060".
        /// </summary>
        internal static string FormatVersion(int version)
        {
            // The remainder is zero-padded to three digits, so 2005 gives "2.005" and 2050 gives
            // "2.050".
            return string.Format("{0}.{1:000}", version / 1000, version % 1000);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The handler is added here and removed in Form1_FormClosed, so polling runs only
            // while this form is open.
            TimerManager.Instance.PollTimer.Tick += this.PollTimer_Tick;
            TimerManager.Instance.PollTimer.Enabled = true;
            // Polls once at once so the label is right before the first tick.
            this.PollDevice();
            // btnUpgrade_Click reads the result later through CurrentVersionInfo and handles it
            // being null.
            VersionMonitor.Instance.GetCurrentVersionAsync(null);
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            TimerManager.Instance.PollTimer.Enabled = false;
            TimerManager.Instance.PollTimer.Tick -= this.PollTimer_Tick;
        }

        private void btnManageAirspaces_Click(object sender, EventArgs e)
        {
            using (var form = new AirspacesForm())
            {
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Offers what the update server has that is newer than the program and the device have,
        /// and carries out the choice.
        /// </summary>
        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            // Read once per click; when it is null, no new versions or update flags are set on the
            // dialog.
            VersionInfo info = VersionMonitor.Instance.CurrentVersionInfo;
            UpgradeDlgResult result;
            using (var dlg = new UpgradeDlg())
            {
                dlg.Initialize();
                dlg.UpgradeInfoAvailable = info != null;
                dlg.DeviceConnected = this.deviceConnected;
                dlg.AscentControlVersion = FormatVersion(Module1.GUIVER);
                dlg.FirmwareVersion = FormatVersion(Module1.FWVER);
                if (info != null)
                {
                    dlg.NewAscentControlVersion = FormatVersion(info.ascentControlVersion);
                    dlg.NewFirmwareVersion = FormatVersion(info.firmwareVersion);
                    // Only a strictly higher version is offered, so equal versions offer nothing.
                    dlg.SoftwareUpdateAvailable = info.ascentControlVersion > Module1.GUIVER;
                    dlg.FirmwareUpdateAvailable = info.firmwareVersion > Module1.FWVER;
                }
                dlg.ShowDialog(this);
                result = dlg.dlgResult;
            }

            // Only these two results act; any other choice does nothing.
            if (result == UpgradeDlgResult.ApplicationUpgrade)
            {
                // Mono hands no URL to the desktop itself: on Unix, xdg-open opens it in the browser.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    Process.Start("xdg-open", info.ascentControlUrl);
                }
                else
                {
                    Process.Start(info.ascentControlUrl);
                }
            }
            else if (result == UpgradeDlgResult.FirmwareUpgradeAuto)
            {
                this.UpgradeFirmware(info);
            }
        }

        /// <summary>
        /// Shows the firmware's note, if any, then downloads the firmware and sends it to the
        /// device.
        /// </summary>
        private void UpgradeFirmware(VersionInfo info)
        {
            if (info.firmwareNote != null)
            {
                // Critical maps to the error icon, Warning to the warning icon, and any other
                // severity to information.
                MessageBoxIcon icon = info.firmwareNoteSeverity == UpdateNoteSeverity.Critical ? MessageBoxIcon.Error
                    : info.firmwareNoteSeverity == UpdateNoteSeverity.Warning ? MessageBoxIcon.Warning
                    : MessageBoxIcon.Information;
                MessageBox.Show(info.firmwareNote, "Firmware Upgrade", MessageBoxButtons.OK, icon);
            }

            // The empty temp file is overwritten by the download and deleted on a download failure
            // or after the device's reply.
            string firmwarePath = Path.GetTempFileName();
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(info.firmwareUrl, firmwarePath);
                }
            }
            catch (WebException ex)
            {
                File.Delete(firmwarePath);
                MessageBox.Show("The firmware could not be downloaded:\n" + ex.Message, " Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Module1.sendFirmwareWrite(firmwarePath);
            Module1.getResponseData();
            File.Delete(firmwarePath);
            // A result of -1 means no reply at all, which also counts as an error.
            if (Module1.getErrorResponse() != 0)
            {
                MessageBox.Show("An error occurred during upgrading the firmware.\nPlease make sure the device is connected and try again", " Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void PollTimer_Tick(object sender, EventArgs e)
        {
            this.PollDevice();
        }

        private void PollDevice()
        {
            // getDeviceInfo returns 0 only when the reply's error is 0, and only then are HWVER
            // and FWVER refreshed, so the label shows fresh versions.
            this.deviceConnected = Module1.getDeviceInfo() == 0;
            this.lblDeviceStatus.Text = this.deviceConnected
                ? string.Format("Device connected: hardware version {0}, firmware version {1}", Module1.HWVER, FormatVersion(Module1.FWVER))
                : "No device connected";
        }
    }
}
