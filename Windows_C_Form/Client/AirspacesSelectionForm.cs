/*
 * Lets the user pick an OpenAir file, previews its header comments and uploads it to the device as
 * a temporary binary airspaces file. Browsing or typing changes txtFileName, whose TextChanged
 * handler refills the comment box, and the upload reads both boxes. The device exchange must run
 * in order: sendAirspacesWrite opens the pipe and writes the request, getResponseData reads and
 * parses the reply, and getErrorResponse then reads its error number.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Ascent.Airspaces.Client
{
    /// <summary>
    /// AirspacesForm's upload dialog: choose an OpenAir file, see its header comments, and upload
    /// it to the device in the binary airspaces format.
    /// </summary>
    public class AirspacesSelectionForm : Form
    {
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox txtComments;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.Button btnCancel;

        public AirspacesSelectionForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Upload is the AcceptButton, so Enter starts an upload, and Cancel's DialogResult closes
        /// the modal dialog with no handler of its own.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblFileName = new System.Windows.Forms.Label();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtComments = new System.Windows.Forms.TextBox();
            this.btnUpload = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblFileName
            //
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(12, 15);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Text = "OpenAir file:";
            //
            // txtFileName
            //
            this.txtFileName.Location = new System.Drawing.Point(100, 12);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(300, 20);
            this.txtFileName.TabIndex = 0;
            this.txtFileName.TextChanged += new System.EventHandler(this.txtFileName_TextChanged);
            //
            // btnBrowse
            //
            this.btnBrowse.Location = new System.Drawing.Point(406, 10);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(82, 24);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            //
            // txtComments
            //
            this.txtComments.Location = new System.Drawing.Point(12, 44);
            this.txtComments.Multiline = true;
            this.txtComments.Name = "txtComments";
            this.txtComments.ReadOnly = true;
            this.txtComments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtComments.Size = new System.Drawing.Size(476, 150);
            this.txtComments.TabIndex = 2;
            //
            // btnUpload
            //
            this.btnUpload.Location = new System.Drawing.Point(300, 204);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(90, 28);
            this.btnUpload.TabIndex = 3;
            this.btnUpload.Text = "Upload";
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(398, 204);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 28);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            //
            // AirspacesSelectionForm
            //
            this.AcceptButton = this.btnUpload;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(500, 244);
            this.Controls.Add(this.lblFileName);
            this.Controls.Add(this.txtFileName);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtComments);
            this.Controls.Add(this.btnUpload);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AirspacesSelectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Upload Airspaces";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "OpenAir files (*.txt)|*.txt|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.txtFileName.Text = dialog.FileName;
                }
            }
        }

        private void txtFileName_TextChanged(object sender, EventArgs e)
        {
            // Runs on each keystroke as well as after browsing, so a partial or wrong path empties
            // the box.
            this.txtComments.Text = File.Exists(this.txtFileName.Text) ? OpenAir.OpenAir.LoadHeaderComments(this.txtFileName.Text) : string.Empty;
        }

        /// <summary>
        /// Converts the file to a temporary binary airspaces file (original name: the file's name;
        /// description: its header comments) and sends it to the device, then closes. A
        /// conversion or device error is shown and the dialog stays open.
        /// </summary>
        private void btnUpload_Click(object sender, EventArgs e)
        {
            // GetTempFileName already creates an empty file, so it is deleted both after a failed
            // conversion and once the reply has been read.
            string binaryPath = Path.GetTempFileName();
            try
            {
                InternalFormatWriter.WriteOpenAirToInternalFormat(this.txtFileName.Text, Path.GetFileName(this.txtFileName.Text), binaryPath, this.txtComments.Text, out _);
            }
            catch (Exception ex)
            {
                File.Delete(binaryPath);
                MessageBox.Show("The file could not be converted:\n" + ex.Message, " Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Module1.sendAirspacesWrite(binaryPath);
            // Reads until the device closes the pipe, so the file is deleted only after the device
            // is done with it.
            Module1.getResponseData();
            File.Delete(binaryPath);
            // The value is -1 when no reply came, for example when the pipe could not be opened,
            // so a missing device ends up here too.
            if (Module1.getErrorResponse() != 0)
            {
                MessageBox.Show("An error occurred during uploading airspaces data.\nPlease make sure the device is connected and try again", " Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.Close();
        }
    }
}
