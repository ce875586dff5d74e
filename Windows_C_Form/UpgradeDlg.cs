/*
 * Shows the installed and offered versions of the PC software and the device firmware, and lets
 * the user pick one upgrade option. The caller calls Initialize to clear the state, sets the
 * version strings and flags through the properties, and then shows the dialog. Repopulate turns
 * that state into the title, the label texts, which radio buttons are enabled and checked, and
 * whether OK is enabled. The OK handler turns the checked radio button into dlgResult, which the
 * caller reads after the dialog closes. Beta mode swaps in the beta versions, flags and texts, and
 * adds the manual firmware option.
 */
using System;
using System.Windows.Forms;

namespace Windows_C_Form
{
	public class UpgradeDlg : Form
	{
		/// <summary>
		/// Installed firmware version. It fills the installed-version text and the left side of the
		/// firmware arrow text; it is only shown when a device is connected and upgrade information
		/// exists.
		/// </summary>
		private string firmwareVersion;
		/// <summary>
		/// Installed PC software version, used the same way for the software label and shown
		/// whenever upgrade information exists.
		/// </summary>
		private string ascentControlVersion;
		/// <summary>
		/// Offered versions for the normal channel. They are read only when BetaMode is false, and
		/// only when the matching availability flag is set.
		/// </summary>
		private string newFirmwareVersion;
		private string newAscentControlVersion;
		/// <summary>
		/// Without a connected device, both firmware options stay disabled whatever the other flags
		/// say.
		/// </summary>
		private bool deviceConnected;
		/// <summary>
		/// When false, the software and automatic firmware options are disabled and their labels
		/// say the information is unavailable.
		/// </summary>
		private bool upgradeInfoAvailable;
		private bool firmwareUpdateAvailable;
		private bool softwareUpdateAvailable;
		/// <summary>
		/// Read by Repopulate and set back to false at its end, so it lasts for one repopulate
		/// only.
		/// </summary>
		private bool betaMode;
		/// <summary>
		/// Offered beta versions. They take the place of the normal ones on the right side of the
		/// arrow texts when BetaMode is set.
		/// </summary>
		private string newFirmwareVersionBeta;
		private string newAscentControlVersionBeta;
		/// <summary>
		/// Beta availability flags. In beta mode Repopulate copies them over
		/// FirmwareUpdateAvailable and SoftwareUpdateAvailable.
		/// </summary>
		private bool firmwareUpdateAvailableBeta;
		private bool softwareUpdateAvailableBeta;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.RadioButton rBtnInstallApp;
		private System.Windows.Forms.RadioButton rBtnInstallFWAuto;
		private System.Windows.Forms.RadioButton rBtnInstallFWManual;
		private System.Windows.Forms.Label lbl1InstallApp;
		private System.Windows.Forms.Label lbl2InstallApp;
		private System.Windows.Forms.Label lbl1InstallFWAuto;
		private System.Windows.Forms.Label lbl2InstallFWAuto;
		private System.Windows.Forms.Label lbl1InstallFWManual;
		private System.Windows.Forms.Label lbl2InstallFWManual;
		/// <summary>
		/// Set only by the constructor and the OK handler; the caller reads it after ShowDialog
		/// returns.
		/// </summary>
		public UpgradeDlgResult dlgResult;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.ComponentModel.Container components;

		/// <summary>
		/// All three radio buttons are added straight to the form, so WinForms treats them as one
		/// group and at most one is checked. The group box holds only the four firmware labels.
		/// Both buttons carry a DialogResult, so either one closes a modal dialog; OK's Click
		/// handler sets dlgResult before the caller regains control.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.rBtnInstallApp = new System.Windows.Forms.RadioButton();
			this.rBtnInstallFWAuto = new System.Windows.Forms.RadioButton();
			this.rBtnInstallFWManual = new System.Windows.Forms.RadioButton();
			this.lbl1InstallApp = new System.Windows.Forms.Label();
			this.lbl2InstallApp = new System.Windows.Forms.Label();
			this.lbl1InstallFWAuto = new System.Windows.Forms.Label();
			this.lbl2InstallFWAuto = new System.Windows.Forms.Label();
			this.lbl1InstallFWManual = new System.Windows.Forms.Label();
			this.lbl2InstallFWManual = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();

			SuspendLayout();

			// btnOK
			//
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.btnOK.Location = new System.Drawing.Point(59, 302);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(101, 33);
			this.btnOK.TabIndex = 9;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);

			// btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.btnCancel.Location = new System.Drawing.Point(225, 302);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(101, 33);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;

			// rBtnInstallApp
			//
			this.rBtnInstallApp.AutoSize = true;
			this.rBtnInstallApp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.rBtnInstallApp.Location = new System.Drawing.Point(17, 32);
			this.rBtnInstallApp.Name = "rBtnInstallApp";
			this.rBtnInstallApp.Size = new System.Drawing.Size(272, 24);
			this.rBtnInstallApp.TabIndex = 0;
			this.rBtnInstallApp.TabStop = true;
			this.rBtnInstallApp.Text = "Download PC Installation Software";
			this.rBtnInstallApp.UseVisualStyleBackColor = true;

			// rBtnInstallFWAuto
			//
			this.rBtnInstallFWAuto.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.rBtnInstallFWAuto.Location = new System.Drawing.Point(17, 119);
			this.rBtnInstallFWAuto.Name = "rBtnInstallFWAuto";
			this.rBtnInstallFWAuto.Size = new System.Drawing.Size(350, 46);
			this.rBtnInstallFWAuto.TabIndex = 3;
			this.rBtnInstallFWAuto.TabStop = true;
			this.rBtnInstallFWAuto.Text = "Download and Install Vario Firmware";
			this.rBtnInstallFWAuto.UseVisualStyleBackColor = true;

			// rBtnInstallFWManual
			//
			this.rBtnInstallFWManual.AutoSize = true;
			this.rBtnInstallFWManual.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.rBtnInstallFWManual.Location = new System.Drawing.Point(17, 228);
			this.rBtnInstallFWManual.Name = "rBtnInstallFWManual";
			this.rBtnInstallFWManual.Size = new System.Drawing.Size(245, 24);
			this.rBtnInstallFWManual.TabIndex = 6;
			this.rBtnInstallFWManual.TabStop = true;
			this.rBtnInstallFWManual.Text = "Manually Install Beta Vario Firmware";
			this.rBtnInstallFWManual.UseVisualStyleBackColor = true;

			// lbl1InstallApp
			//
			this.lbl1InstallApp.AutoSize = true;
			this.lbl1InstallApp.Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lbl1InstallApp.ForeColor = System.Drawing.SystemColors.MenuHighlight;
			this.lbl1InstallApp.Location = new System.Drawing.Point(35, 58);
			this.lbl1InstallApp.Name = "lbl1InstallApp";
			this.lbl1InstallApp.Size = new System.Drawing.Size(46, 17);
			this.lbl1InstallApp.TabIndex = 1;
			this.lbl1InstallApp.Text = "label1";

			// lbl2InstallApp
			//
			this.lbl2InstallApp.AutoSize = true;
			this.lbl2InstallApp.Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lbl2InstallApp.Location = new System.Drawing.Point(35, 83);
			this.lbl2InstallApp.Name = "lbl2InstallApp";
			this.lbl2InstallApp.Size = new System.Drawing.Size(46, 17);
			this.lbl2InstallApp.TabIndex = 2;
			this.lbl2InstallApp.Text = "label2";

			// lbl1InstallFWAuto
			//
			this.lbl1InstallFWAuto.AutoSize = true;
			this.lbl1InstallFWAuto.Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lbl1InstallFWAuto.ForeColor = System.Drawing.SystemColors.MenuHighlight;
			this.lbl1InstallFWAuto.Location = new System.Drawing.Point(26, 158);
			this.lbl1InstallFWAuto.Name = "lbl1InstallFWAuto";
			this.lbl1InstallFWAuto.Size = new System.Drawing.Size(46, 17);
			this.lbl1InstallFWAuto.TabIndex = 4;
			this.lbl1InstallFWAuto.Text = "label3";

			// lbl2InstallFWAuto
			//
			this.lbl2InstallFWAuto.AutoSize = true;
			this.lbl2InstallFWAuto.Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lbl2InstallFWAuto.Location = new System.Drawing.Point(26, 182);
			this.lbl2InstallFWAuto.Name = "lbl2InstallFWAuto";
			this.lbl2InstallFWAuto.Size = new System.Drawing.Size(46, 17);
			this.lbl2InstallFWAuto.TabIndex = 5;
			this.lbl2InstallFWAuto.Text = "label4";

			// lbl1InstallFWManual
			//
			this.lbl1InstallFWManual.AutoSize = true;
			this.lbl1InstallFWManual.Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lbl1InstallFWManual.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lbl1InstallFWManual.Location = new System.Drawing.Point(26, 247);
			this.lbl1InstallFWManual.Name = "lbl1InstallFWManual";
			this.lbl1InstallFWManual.Size = new System.Drawing.Size(46, 17);
			this.lbl1InstallFWManual.TabIndex = 7;
			this.lbl1InstallFWManual.Text = "label5";

			// lbl2InstallFWManual
			//
			this.lbl2InstallFWManual.AutoSize = true;
			this.lbl2InstallFWManual.Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lbl2InstallFWManual.Location = new System.Drawing.Point(26, 269);
			this.lbl2InstallFWManual.Name = "lbl2InstallFWManual";
			this.lbl2InstallFWManual.Size = new System.Drawing.Size(46, 17);
			this.lbl2InstallFWManual.TabIndex = 8;
			this.lbl2InstallFWManual.Text = "label6";

			// groupBox1
			//
			this.groupBox1.Controls.Add(this.lbl2InstallFWManual);
			this.groupBox1.Controls.Add(this.lbl1InstallFWAuto);
			this.groupBox1.Controls.Add(this.lbl1InstallFWManual);
			this.groupBox1.Controls.Add(this.lbl2InstallFWAuto);
			this.groupBox1.Location = new System.Drawing.Point(9, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(364, 285);
			this.groupBox1.TabIndex = 11;
			this.groupBox1.TabStop = false;

			// UpgradeDlg
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(385, 343);
			this.Controls.Add(this.lbl2InstallApp);
			this.Controls.Add(this.lbl1InstallApp);
			this.Controls.Add(this.rBtnInstallFWManual);
			this.Controls.Add(this.rBtnInstallFWAuto);
			this.Controls.Add(this.rBtnInstallApp);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBox1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(new System.ComponentModel.ComponentResourceManager(typeof(UpgradeDlg)).GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpgradeDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Upgrade";
			this.Load += new System.EventHandler(this.UpgradeDlg_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
		protected override void Dispose(bool disposing)
		{
			// Container disposal runs inside try so base.Dispose still runs if it throws.
			if (disposing)
			{
				try
				{
					this.InitializeComponent_Dispose();
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			// Finalizer path: only the base class cleanup runs, and the component container is not
			// touched.
			base.Dispose(false);
		}
		private void InitializeComponent_Dispose()
		{
			global::System.ComponentModel.Container container = this.components;
			// components is never assigned, so this returns at once.
			if (container == null)
			{
				return;
			}
			container.Dispose();
		}
		/// <summary>
		/// These accessors only store values, with no check and no redraw. A change shows up only
		/// after the next Repopulate, whether called directly, through Initialize, or on Load.
		/// </summary>
		public string FirmwareVersion
		{
			get
			{
				return this.firmwareVersion;
			}
			set
			{
				this.firmwareVersion = value;
			}
		}
		public string AscentControlVersion
		{
			get
			{
				return this.ascentControlVersion;
			}
			set
			{
				this.ascentControlVersion = value;
			}
		}
		public string NewFirmwareVersion
		{
			get
			{
				return this.newFirmwareVersion;
			}
			set
			{
				this.newFirmwareVersion = value;
			}
		}
		public string NewAscentControlVersion
		{
			get
			{
				return this.newAscentControlVersion;
			}
			set
			{
				this.newAscentControlVersion = value;
			}
		}
		public bool DeviceConnected
		{
			get
			{
				return this.deviceConnected;
			}
			set
			{
				this.deviceConnected = value;
			}
		}
		public bool UpgradeInfoAvailable
		{
			get
			{
				return this.upgradeInfoAvailable;
			}
			set
			{
				this.upgradeInfoAvailable = value;
			}
		}
		public bool FirmwareUpdateAvailable
		{
			get
			{
				return this.firmwareUpdateAvailable;
			}
			set
			{
				this.firmwareUpdateAvailable = value;
			}
		}
		public bool SoftwareUpdateAvailable
		{
			get
			{
				return this.softwareUpdateAvailable;
			}
			set
			{
				this.softwareUpdateAvailable = value;
			}
		}
		public bool BetaMode
		{
			get
			{
				return this.betaMode;
			}
			set
			{
				this.betaMode = value;
			}
		}
		public string NewFirmwareVersionBeta
		{
			get
			{
				return this.newFirmwareVersionBeta;
			}
			set
			{
				this.newFirmwareVersionBeta = value;
			}
		}
		public string NewAscentControlVersionBeta
		{
			get
			{
				return this.newAscentControlVersionBeta;
			}
			set
			{
				this.newAscentControlVersionBeta = value;
			}
		}
		public bool FirmwareUpdateAvailableBeta
		{
			get
			{
				return this.firmwareUpdateAvailableBeta;
			}
			set
			{
				this.firmwareUpdateAvailableBeta = value;
			}
		}
		public bool SoftwareUpdateAvailableBeta
		{
			get
			{
				return this.softwareUpdateAvailableBeta;
			}
			set
			{
				this.softwareUpdateAvailableBeta = value;
			}
		}
		/// <summary>
		/// If InitializeComponent or the defaults throw, initialized stays false and the partly built
		/// form is disposed before the exception leaves the constructor.
		/// </summary>
		public UpgradeDlg()
		{
			bool initialized = false;
			try
			{
				this.InitializeComponent();
				// The fields already start as false; these lines restate that starting state
				// together with the result.
				this.SoftwareUpdateAvailable = false;
				this.FirmwareUpdateAvailable = false;
				this.DeviceConnected = false;
				// Initialize does not reset dlgResult, so a reused dialog keeps the last OK choice
				// until OK is pressed again.
				this.dlgResult = UpgradeDlgResult.NoUpgrade;
				initialized = true;
			}
			finally
			{
				if (!initialized)
				{
					base.Dispose(true);
				}
			}
		}
		/// <summary>
		/// Resets every version string to empty and every flag to false, then redraws, so a reused
		/// dialog shows no values from its last use.
		/// </summary>
		public void Initialize()
		{
			this.FirmwareVersion = string.Empty;
			this.AscentControlVersion = string.Empty;
			this.NewFirmwareVersion = string.Empty;
			this.NewAscentControlVersion = string.Empty;
			this.UpgradeInfoAvailable = false;
			this.FirmwareUpdateAvailable = false;
			this.SoftwareUpdateAvailable = false;
			this.DeviceConnected = false;
			this.BetaMode = false;
			this.FirmwareUpdateAvailableBeta = false;
			this.SoftwareUpdateAvailableBeta = false;
			this.NewFirmwareVersionBeta = string.Empty;
			this.NewAscentControlVersionBeta = string.Empty;
			this.Repopulate();
		}
		public void Repopulate()
		{
			// One format serves both the software label and the firmware label whenever no update
			// is offered.
			string installedFormat = "Current version {0} is already installed";
			string newVersion;
			string softwareFormat;
			string firmwareFormat;
			if (this.BetaMode)
			{
				softwareFormat = "New Beta PC Software Available {0} → {1}";
				firmwareFormat = "Vario Beta Firmware Update Available {0} → {1}";
				// In beta mode the beta flags overwrite the normal availability flags and are not
				// restored, so a later non-beta Repopulate still sees the beta values.
				this.SoftwareUpdateAvailable = this.SoftwareUpdateAvailableBeta;
				this.FirmwareUpdateAvailable = this.FirmwareUpdateAvailableBeta;
				// Both branches set the radio texts and the title, so a dialog shown in beta mode
				// and then repopulated in normal mode gets its normal texts back.
				this.rBtnInstallApp.Text = "Download Beta PC Installation Software";
				this.rBtnInstallFWAuto.Text = "Download and Install Beta Vario Firmware";
				this.Text = "Upgrade BETA";
			}
			else
			{
				softwareFormat = "New PC Software Available {0} → {1}";
				firmwareFormat = "Vario Firmware Update Available {0} → {1}";
				this.rBtnInstallApp.Text = "Download PC Installation Software";
				this.rBtnInstallFWAuto.Text = "Download and Install Vario Firmware";
				this.Text = "Upgrade";
			}
			// The app option starts disabled and is enabled only when upgrade information exists
			// and a software update is flagged.
			this.rBtnInstallApp.Enabled = false;
			this.lbl1InstallApp.Enabled = false;
			this.lbl1InstallApp.Text = string.Format(installedFormat, this.AscentControlVersion);
			// The second app label is hidden here and nothing in this class shows it again.
			this.lbl2InstallApp.Visible = false;
			// Example: with UpgradeInfoAvailable false and SoftwareUpdateAvailable true, the
			// option stays disabled and the label reads "Upgrade information unavailable".
			if (this.UpgradeInfoAvailable)
			{
				if (this.SoftwareUpdateAvailable)
				{
					this.rBtnInstallApp.Enabled = true;
					this.lbl1InstallApp.Enabled = true;
					// BetaMode is still set at this point because it is only cleared at the end of
					// the method.
					if (this.BetaMode)
					{
						newVersion = this.NewAscentControlVersionBeta;
					}
					else
					{
						newVersion = this.NewAscentControlVersion;
					}
					// Example: installed "1.2" and offered "1.3" give "New PC Software Available
					// 1.2 → 1.3".
					this.lbl1InstallApp.Text = string.Format(softwareFormat, this.AscentControlVersion, newVersion);
				}
				else
				{
					this.lbl1InstallApp.Text = string.Format(installedFormat, this.AscentControlVersion);
				}
			}
			else
			{
				this.lbl1InstallApp.Text = "Upgrade information unavailable";
			}
			// The automatic firmware controls are reset first so that each outcome below only has
			// to enable what applies.
			this.rBtnInstallFWAuto.Enabled = false;
			this.lbl1InstallFWAuto.Enabled = false;
			this.lbl1InstallFWAuto.Text = string.Empty;
			this.lbl2InstallFWAuto.Enabled = false;
			this.lbl2InstallFWAuto.Visible = false;
			// Firmware offers need a connected device first and upgrade information second; either
			// one missing disables the automatic option and shows the reason instead of versions.
			if (this.DeviceConnected)
			{
				if (this.UpgradeInfoAvailable)
				{
					if (this.FirmwareUpdateAvailable)
					{
						this.rBtnInstallFWAuto.Enabled = true;
						this.lbl1InstallFWAuto.Enabled = true;
						if (this.BetaMode)
						{
							newVersion = this.NewFirmwareVersionBeta;
						}
						else
						{
							newVersion = this.NewFirmwareVersion;
						}
						// Example: installed "2.0" and offered "2.1" in normal mode give "Vario
						// Firmware Update Available 2.0 → 2.1".
						this.lbl1InstallFWAuto.Text = string.Format(firmwareFormat, this.FirmwareVersion, newVersion);
					}
					else
					{
						this.lbl1InstallFWAuto.Text = string.Format(installedFormat, this.FirmwareVersion);
					}
				}
				else
				{
					this.lbl1InstallFWAuto.Text = "Upgrade information unavailable";
				}
			}
			else
			{
				this.lbl1InstallFWAuto.Text = "Device not connected";
			}
			// The manual option needs no upgrade information and no availability flag, only beta
			// mode and a device.
			if (this.BetaMode)
			{
				this.rBtnInstallFWManual.Visible = true;
				this.lbl1InstallFWManual.Visible = true;
				this.rBtnInstallFWManual.Enabled = true;
				this.lbl1InstallFWManual.Enabled = true;
				this.lbl1InstallFWManual.Text = "Click OK to select firmware file";
				this.lbl2InstallFWManual.Visible = false;
				// The manual option stays visible in beta mode but is disabled without a device,
				// since the firmware file would have no target.
				if (!this.DeviceConnected)
				{
					this.lbl1InstallFWManual.Text = "Device not connected";
					this.rBtnInstallFWManual.Enabled = false;
					this.lbl1InstallFWManual.Enabled = false;
				}
			}
			else
			{
				// In normal mode the manual row is hidden and disabled, so the selection and the
				// OK check below never see it.
				this.rBtnInstallFWManual.Visible = false;
				this.lbl1InstallFWManual.Visible = false;
				this.lbl2InstallFWManual.Visible = false;
				this.rBtnInstallFWManual.Enabled = false;
				this.lbl1InstallFWManual.Enabled = false;
				this.lbl2InstallFWManual.Enabled = false;
			}
			// Selects the first enabled option in the order app, automatic firmware, manual
			// firmware; if none is enabled, no radio button is checked here.
			if (this.rBtnInstallApp.Enabled)
			{
				// Checking one button unchecks the others in the same container. If no option is
				// enabled, a button checked in an earlier pass keeps its state, but OK is disabled
				// below.
				this.rBtnInstallApp.Checked = true;
			}
			else if (this.rBtnInstallFWAuto.Enabled)
			{
				this.rBtnInstallFWAuto.Checked = true;
			}
			else if (this.rBtnInstallFWManual.Enabled)
			{
				this.rBtnInstallFWManual.Checked = true;
			}
			// OK is enabled only when at least one option can be chosen, so OK never confirms a
			// dialog with nothing selectable.
			if (this.rBtnInstallApp.Enabled || this.rBtnInstallFWAuto.Enabled || this.rBtnInstallFWManual.Enabled)
			{
				this.btnOK.Enabled = true;
			}
			else
			{
				this.btnOK.Enabled = false;
			}
			// BetaMode is cleared at the end of every repopulate, so a caller must set it again
			// before each Initialize or Repopulate; Load calls Repopulate once more, so a beta
			// dialog shows the normal texts once it is opened unless BetaMode is set again in
			// between.
			this.BetaMode = false;
		}
		/// <summary>
		/// The result defaults to NoUpgrade from the constructor; if no radio button is checked,
		/// the previous value is kept. Cancel has no handler and leaves dlgResult unchanged.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			// At most one of these can be checked because they share a container, so the order of
			// the tests only decides which one is tried first.
			if (this.rBtnInstallApp.Checked)
			{
				this.dlgResult = UpgradeDlgResult.ApplicationUpgrade;
				return;
			}
			if (this.rBtnInstallFWAuto.Checked)
			{
				this.dlgResult = UpgradeDlgResult.FirmwareUpgradeAuto;
				return;
			}
			if (this.rBtnInstallFWManual.Checked)
			{
				this.dlgResult = UpgradeDlgResult.FirmwareUpgradeManually;
			}
		}
		/// <summary>
		/// Repopulates on Load so properties set after Initialize but before ShowDialog are
		/// reflected.
		/// </summary>
		private void UpgradeDlg_Load(object sender, EventArgs e)
		{
			// Load comes after the caller has set the properties, so this pass reflects them; it
			// also uses whatever BetaMode holds at that moment.
			this.Repopulate();
		}
	}
}
