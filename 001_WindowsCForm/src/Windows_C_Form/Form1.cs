using System;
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
        private bool deviceConnected;

        public Form1()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblDeviceStatus = new System.Windows.Forms.Label();
            this.btnManageAirspaces = new System.Windows.Forms.Button();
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
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(360, 110);
            this.Controls.Add(this.lblDeviceStatus);
            this.Controls.Add(this.btnManageAirspaces);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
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
            return string.Format("{0}.{1:000}", version / 1000, version % 1000);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            TimerManager.Instance.PollTimer.Tick += this.PollTimer_Tick;
            TimerManager.Instance.PollTimer.Enabled = true;
            this.PollDevice();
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

        private void PollTimer_Tick(object sender, EventArgs e)
        {
            this.PollDevice();
        }

        private void PollDevice()
        {
            this.deviceConnected = Module1.getDeviceInfo() == 0;
            this.lblDeviceStatus.Text = this.deviceConnected
                ? string.Format("Device connected: hardware version {0}, firmware version {1}", Module1.HWVER, FormatVersion(Module1.FWVER))
                : "No device connected";
        }
    }
}
