using System;
using System.Collections.Generic;
using Ascent.Airspaces;
using Ascent.Airspaces.Client;
using Ascent.Airspaces.Precise;
using Internal = Ascent.Airspaces.Internal;
using Structures = Ascent.Airspaces.Structures;

namespace Windows_C_Form
{
    /// <summary>
    /// Windows Form for Airspaces management
    /// </summary>
    public class AirspacesForm : System.Windows.Forms.Form
    {
        private GMap.NET.WindowsForms.GMapControl gmapControl;
        private GMap.NET.WindowsForms.GMapOverlay segmentsOverlay;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblOpenAirFileInfo;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.LinkLabel lnkMoreInfo;
        private System.Windows.Forms.Button btnUploadAirspaces;
        private System.Windows.Forms.Panel pnlAirspacesPreview;
        private System.Windows.Forms.LinkLabel lnkUploadAirspaces;
        private System.Windows.Forms.LinkLabel lnkPreviewAirspaces;
        private AirspacesSelectionForm selectionForm = null;
        private System.Windows.Forms.Button btnZoomOut;
        private System.Windows.Forms.Button btnZoomIn;
        private System.Windows.Forms.Panel DownloadingProgressPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar DownloadAirspacesProgressBar;
        private System.Windows.Forms.Label DownloadingWarningLabel;
        private System.ComponentModel.BackgroundWorker AirspacesDownloadBackgroundWorker;
        private System.Windows.Forms.Panel panel1;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Initializes a new instance of the <see cref="AirspacesForm"/> class.
        /// </summary>
        public AirspacesForm()
        {
            try
            {
                InitializeComponent();
                
                // Initialize gmap control
                this.gmapControl = new GMap.NET.WindowsForms.GMapControl();
                this.gmapControl.Bearing = 0F;
                this.gmapControl.CanDragMap = true;
                this.gmapControl.EmptyTileColor = System.Drawing.Color.Navy;
                this.gmapControl.GrayScaleMode = false;
                this.gmapControl.HelperLineOption = GMap.NET.WindowsForms.HelperLineOptions.DontShow;
                this.gmapControl.LevelsKeepInMemmory = 5;
                this.gmapControl.Location = new System.Drawing.Point(16, 19);
                this.gmapControl.MarkersEnabled = true;
                this.gmapControl.MaxZoom = 2;
                this.gmapControl.MinZoom = 2;
                this.gmapControl.MouseWheelZoomType = GMap.NET.MouseWheelZoomType.MousePositionAndCenter;
                this.gmapControl.Name = "gmapControl";
                this.gmapControl.NegativeMode = false;
                this.gmapControl.PolygonsEnabled = true;
                this.gmapControl.RetryLoadTile = 0;
                this.gmapControl.RoutesEnabled = true;
                this.gmapControl.ScaleMode = GMap.NET.WindowsForms.ScaleModes.Integer;
                this.gmapControl.SelectedAreaFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(33)))), ((int)(((byte)(65)))), ((int)(((byte)(105)))), ((int)(((byte)(225)))));
                this.gmapControl.ShowTileGridLines = false;
                this.gmapControl.Size = new System.Drawing.Size(582, 586);
                this.gmapControl.TabIndex = 5;
                this.gmapControl.Zoom = 0;
                this.gmapControl.Dock = System.Windows.Forms.DockStyle.Fill;
                this.gmapControl.MapProvider = GMap.NET.MapProviders.GMapProviders.ArcGIS_World_Topo_Map;
                this.gmapControl.CanDragMap = true;
                this.gmapControl.DragButton = System.Windows.Forms.MouseButtons.Left;
                // Tiles come from the server and are cached locally for later use.
                this.gmapControl.Manager.Mode = GMap.NET.AccessMode.ServerAndCache;
                // These override the 2..2 range set above, and Zoom is assigned after them. The
                // final state is a 0..24 range at zoom 9.
                this.gmapControl.MinZoom = 0;
                this.gmapControl.MaxZoom = 24;
                this.gmapControl.Zoom = 9;

                // add 'segments' route layer to map
                this.segmentsOverlay = new GMap.NET.WindowsForms.GMapOverlay("segments");
                // The overlay is added once. Later visualizations clear its contents rather than
                // replacing it.
                this.gmapControl.Overlays.Add(this.segmentsOverlay);

                // The map shares the preview panel with the link labels and zoom buttons.
                // ShowControls decides which of them is visible.
                this.pnlAirspacesPreview.Controls.Add(this.gmapControl);
                
                // Everything starts hidden until the Load handler queries the device.
                this.ShowControls(false, false, false, false);
            }
            catch
            {
                // If construction fails part-way, the form's resources are released here. The
                // exception is rethrown so the caller still sees it.
                base.Dispose(true);
                throw;
            }
        }

        private void DestroyComponents()
        {
            /* Clean up any resources being used. */
            if ((components != null))
            {
                components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblOpenAirFileInfo = new System.Windows.Forms.Label();
            this.lnkMoreInfo = new System.Windows.Forms.LinkLabel();
            this.pnlAirspacesPreview = new System.Windows.Forms.Panel();
            this.DownloadingProgressPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.DownloadingWarningLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.DownloadAirspacesProgressBar = new System.Windows.Forms.ProgressBar();
            this.btnZoomOut = new System.Windows.Forms.Button();
            this.btnZoomIn = new System.Windows.Forms.Button();
            this.lnkPreviewAirspaces = new System.Windows.Forms.LinkLabel();
            this.lnkUploadAirspaces = new System.Windows.Forms.LinkLabel();
            this.btnUploadAirspaces = new System.Windows.Forms.Button();
            this.AirspacesDownloadBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.pnlAirspacesPreview.SuspendLayout();
            this.DownloadingProgressPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pnlAirspacesPreview, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnUploadAirspaces, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(620, 379);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.lblOpenAirFileInfo);
            this.flowLayoutPanel1.Controls.Add(this.lnkMoreInfo);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 10);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(614, 27);
            this.flowLayoutPanel1.TabIndex = 1;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // lblOpenAirFileInfo
            // 
            this.lblOpenAirFileInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.lblOpenAirFileInfo.AutoSize = true;
            this.lblOpenAirFileInfo.Location = new System.Drawing.Point(3, 0);
            this.lblOpenAirFileInfo.Name = "lblOpenAirFileInfo";
            this.lblOpenAirFileInfo.Size = new System.Drawing.Size(478, 20);
            this.lblOpenAirFileInfo.TabIndex = 0;
            this.lblOpenAirFileInfo.Text = "Uploaded airspace file: italy_asp.txt (uploaded on Tue, 21/01/2017)";
            this.lblOpenAirFileInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lnkMoreInfo
            // 
            this.lnkMoreInfo.AutoSize = true;
            this.lnkMoreInfo.Location = new System.Drawing.Point(487, 0);
            this.lnkMoreInfo.Name = "lnkMoreInfo";
            this.lnkMoreInfo.Size = new System.Drawing.Size(87, 20);
            this.lnkMoreInfo.TabIndex = 1;
            this.lnkMoreInfo.TabStop = true;
            this.lnkMoreInfo.Text = "More info...";
            this.lnkMoreInfo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkMoreInfo_LinkClicked);
            // 
            // pnlAirspacesPreview
            // 
            this.pnlAirspacesPreview.Controls.Add(this.DownloadingProgressPanel);
            this.pnlAirspacesPreview.Controls.Add(this.btnZoomOut);
            this.pnlAirspacesPreview.Controls.Add(this.btnZoomIn);
            this.pnlAirspacesPreview.Controls.Add(this.lnkPreviewAirspaces);
            this.pnlAirspacesPreview.Controls.Add(this.lnkUploadAirspaces);
            this.pnlAirspacesPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlAirspacesPreview.Location = new System.Drawing.Point(3, 43);
            this.pnlAirspacesPreview.Name = "pnlAirspacesPreview";
            this.pnlAirspacesPreview.Size = new System.Drawing.Size(614, 293);
            this.pnlAirspacesPreview.TabIndex = 3;
            // 
            // DownloadingProgressPanel
            // 
            this.DownloadingProgressPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.DownloadingProgressPanel.Controls.Add(this.panel1);
            this.DownloadingProgressPanel.Location = new System.Drawing.Point(9, 87);
            this.DownloadingProgressPanel.Name = "DownloadingProgressPanel";
            this.DownloadingProgressPanel.Size = new System.Drawing.Size(596, 100);
            this.DownloadingProgressPanel.TabIndex = 3;
            this.DownloadingProgressPanel.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.panel1.Controls.Add(this.DownloadingWarningLabel);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.DownloadAirspacesProgressBar);
            this.panel1.Location = new System.Drawing.Point(93, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(410, 100);
            this.panel1.TabIndex = 4;
            // 
            // DownloadingWarningLabel
            // 
            this.DownloadingWarningLabel.AutoSize = true;
            this.DownloadingWarningLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.DownloadingWarningLabel.Location = new System.Drawing.Point(63, 68);
            this.DownloadingWarningLabel.Name = "DownloadingWarningLabel";
            this.DownloadingWarningLabel.Size = new System.Drawing.Size(298, 20);
            this.DownloadingWarningLabel.TabIndex = 5;
            this.DownloadingWarningLabel.Text = "Please do not disconnect the device";
            this.DownloadingWarningLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(65, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(294, 40);
            this.label1.TabIndex = 4;
            this.label1.Text = "Downloading airspaces data from device\r\nThis may take few minutes...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // DownloadAirspacesProgressBar
            // 
            this.DownloadAirspacesProgressBar.Location = new System.Drawing.Point(169, 49);
            this.DownloadAirspacesProgressBar.Name = "DownloadAirspacesProgressBar";
            this.DownloadAirspacesProgressBar.Size = new System.Drawing.Size(86, 18);
            this.DownloadAirspacesProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.DownloadAirspacesProgressBar.TabIndex = 3;
            // 
            // btnZoomOut
            // 
            this.btnZoomOut.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnZoomOut.Location = new System.Drawing.Point(572, 255);
            this.btnZoomOut.Name = "btnZoomOut";
            this.btnZoomOut.Size = new System.Drawing.Size(33, 33);
            this.btnZoomOut.TabIndex = 2;
            this.btnZoomOut.Text = "-";
            this.btnZoomOut.UseVisualStyleBackColor = true;
            this.btnZoomOut.Click += new System.EventHandler(this.btnZoomOut_Click);
            // 
            // btnZoomIn
            // 
            this.btnZoomIn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnZoomIn.Location = new System.Drawing.Point(572, 219);
            this.btnZoomIn.Name = "btnZoomIn";
            this.btnZoomIn.Size = new System.Drawing.Size(33, 33);
            this.btnZoomIn.TabIndex = 2;
            this.btnZoomIn.Text = "+";
            this.btnZoomIn.UseVisualStyleBackColor = true;
            this.btnZoomIn.Click += new System.EventHandler(this.btnZoomIn_Click);
            // 
            // lnkPreviewAirspaces
            // 
            this.lnkPreviewAirspaces.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkPreviewAirspaces.LinkArea = new System.Windows.Forms.LinkArea(0, 10);
            this.lnkPreviewAirspaces.Location = new System.Drawing.Point(33, 117);
            this.lnkPreviewAirspaces.Name = "lnkPreviewAirspaces";
            this.lnkPreviewAirspaces.Size = new System.Drawing.Size(565, 78);
            this.lnkPreviewAirspaces.TabIndex = 1;
            this.lnkPreviewAirspaces.TabStop = true;
            this.lnkPreviewAirspaces.Text = "Click here to preview airspaces uploaded to the device";
            this.lnkPreviewAirspaces.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkPreviewAirspaces.UseCompatibleTextRendering = true;
            this.lnkPreviewAirspaces.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkPreviewAirspaces_LinkClicked);
            // 
            // lnkUploadAirspaces
            // 
            this.lnkUploadAirspaces.LinkArea = new System.Windows.Forms.LinkArea(45, 16);
            this.lnkUploadAirspaces.Location = new System.Drawing.Point(25, 109);
            this.lnkUploadAirspaces.Name = "lnkUploadAirspaces";
            this.lnkUploadAirspaces.Size = new System.Drawing.Size(565, 78);
            this.lnkUploadAirspaces.TabIndex = 0;
            this.lnkUploadAirspaces.TabStop = true;
            this.lnkUploadAirspaces.Text = "No airspaces has been uploaded so far. Click Upload Airspaces to add some";
            this.lnkUploadAirspaces.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkUploadAirspaces.UseCompatibleTextRendering = true;
            this.lnkUploadAirspaces.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkUploadAirspaces_LinkClicked);
            // 
            // btnUploadAirspaces
            // 
            this.btnUploadAirspaces.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUploadAirspaces.Location = new System.Drawing.Point(450, 342);
            this.btnUploadAirspaces.Margin = new System.Windows.Forms.Padding(3, 3, 12, 3);
            this.btnUploadAirspaces.Name = "btnUploadAirspaces";
            this.btnUploadAirspaces.Size = new System.Drawing.Size(158, 33);
            this.btnUploadAirspaces.TabIndex = 2;
            this.btnUploadAirspaces.Text = "Upload Airspaces...";
            this.btnUploadAirspaces.UseVisualStyleBackColor = true;
            this.btnUploadAirspaces.Click += new System.EventHandler(this.btnUploadAirspaces_Click);
            // 
            // AirspacesDownloadBackgroundWorker
            // 
            this.AirspacesDownloadBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.AirspacesDownloadBackgroundWorker_DoWork);
            this.AirspacesDownloadBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.AirspacesDownloadBackgroundWorker_RunWorkerCompleted);
            // 
            // AirspacesForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(620, 379);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AirspacesForm";
            this.Text = "Manage Airspaces";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AirspacesForm_FormClosing);
            this.Load += new System.EventHandler(this.AirspacesForm_Load);
            this.VisibleChanged += new System.EventHandler(this.AirspacesForm_VisibleChanged);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.pnlAirspacesPreview.ResumeLayout(false);
            this.DownloadingProgressPanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Enables the controls.
        /// </summary>
        /// <param name="bEnable">if set to <c>true</c> [b enable].</param>
        private void EnableControls(bool bEnable)
        {
            // The zoom buttons and the map stay usable while a download runs.
            this.lnkMoreInfo.Enabled = bEnable;
            this.btnUploadAirspaces.Enabled = bEnable;
            this.lnkUploadAirspaces.Enabled = bEnable;
            this.lnkPreviewAirspaces.Enabled = bEnable;
        }

        /// <summary>
        /// Shows the controls.
        /// </summary>
        /// <param name="bShowPreviewMessage">if set to <c>true</c> [b show preview message].</param>
        /// <param name="bShowUploadMessage">if set to <c>true</c> [b show upload message].</param>
        /// <param name="bShowMap">if set to <c>true</c> [b show map].</param>
        /// <param name="bShowFileInfo">if set to <c>true</c> [b show file information].</param>
        private void ShowControls(bool bShowPreviewMessage, bool bShowUploadMessage, bool bShowMap, bool bShowFileInfo)
        {
            // The zoom buttons always follow the map's visibility. The file label and the
            // more-info link always appear together.
            this.lnkPreviewAirspaces.Visible = bShowPreviewMessage;
            this.lnkUploadAirspaces.Visible = bShowUploadMessage;
            this.gmapControl.Visible = bShowMap;
            this.btnZoomIn.Visible = bShowMap;
            this.btnZoomOut.Visible = bShowMap;
            this.lblOpenAirFileInfo.Visible = bShowFileInfo;
            this.lnkMoreInfo.Visible = bShowFileInfo;
        }

        /// <summary>
        /// Shows the upload airspaces dialog.
        /// </summary>
        private void ShowUploadAirspacesDialog()
        {
            // ShowDialog blocks until the dialog closes. selectionForm is non-null only while it
            // is open, which FormClosing and VisibleChanged rely on.
            this.selectionForm = new AirspacesSelectionForm();
            this.selectionForm.ShowDialog();
            this.selectionForm.Dispose();
            // Cleared so the closing and visibility handlers never touch a disposed form.
            this.selectionForm = null;

            // refresh form
            this.LoadAirspacesInfo();
        }

        /// <summary>
        /// Handles the Click event of the btnUploadAirspaces control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnUploadAirspaces_Click(object sender, EventArgs e)
        {
            this.ShowUploadAirspacesDialog();
        }

        /// <summary>
        /// Handles the Load event of the AirspacesForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AirspacesForm_Load(object sender, EventArgs e)
        {
            this.LoadAirspacesInfo();
        }

        /// <summary>
        /// Loads the airspaces information.
        /// </summary>
        private void LoadAirspacesInfo()
        {
            // This queries the device each time the form loads and after every upload dialog
            // closes. With no metadata only the upload message is shown.
            Internal.Metadata metadata = this.DeviceManager_GetAirspacesMetadata();
            if (metadata == null)
            {
                this.ShowControls(false, true, false, false);
                return;
            }

            // "D" formats the date in the current culture's long date pattern.
            this.lblOpenAirFileInfo.Text = $"Airspace file: {metadata.OriginalName} (uploaded on {metadata.UploadDate.ToString("D")})";

            // validate file
            string userLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // This directory must match the one built in DeviceManager_DownloadAirspaces and in
            // RunWorkerCompleted. Otherwise a download is stored where this check never looks.
            string airspacesDirPath = System.IO.Path.Combine(userLocalAppDataPath, @"Ascent\asp");
            // The cache file name comes from the metadata. A previous download is reused only when
            // the device's current metadata maps to the same name.
            string binaryPath = System.IO.Path.Combine(airspacesDirPath, Utils.GetBinaryFileName(metadata));
            // A cached download lets the map be drawn without reading the airspaces from the
            // device again.
            if (System.IO.File.Exists(binaryPath))
            {
                // binary file exists (previously downloaded)
                this.ShowControls(false, false, true, true);
                this.VisualizeSegmentsFromBinary(binaryPath);
                return;
            }

            // check if file exists in current directory
            if (System.IO.File.Exists(metadata.OriginalName) == true &&
                this.VerifyIdentity(metadata))
            {
                this.ShowControls(false, false, true, true);
                return;
            }

            // Airspaces exist on the device but no local copy exists, so the preview link is
            // offered to download them.
            this.ShowControls(true, false, false, true);
        }

        /// <summary>
        /// Visualizes internal format binary file segments from the specified bin.
        /// </summary>
        /// <param name="binaryPath">Path to the binary file.</param>
        private void VisualizeSegmentsFromBinary(string binaryPath)
        {
            // clear all segments on the map
            this.segmentsOverlay.Polygons.Clear();
            // All three collections are cleared so repeated loads replace the drawing instead of
            // stacking on it.
            this.segmentsOverlay.Routes.Clear();
            this.segmentsOverlay.Markers.Clear();

            // parse binary file 
            Internal.Metadata metadata;
            var segments = InternalFormatReader.ReadInternalFormat(binaryPath, out metadata);

            // visualize binary segments in Web Mercator projection
            var line = new System.Drawing.Pen(System.Drawing.Color.Blue, 1.0F);
            // The transparent fill leaves only the blue outlines visible over the map.
            var noFill = System.Drawing.Brushes.Transparent;
            // If no polygon segment has points, center keeps this default-constructed value and
            // the map is centred on it.
            LatLong center = new LatLong();


            foreach (var segment in segments)
            {
                // Only polygon segments with at least one graphic point are drawn. Every other
                // segment type is skipped.
                if (segment.NumGraphicPoints > 0 &&
                    segment.SegmentInfo.Type == Structures.SegmentType.Polygon)
                {
                    // create a new polygon
                    List<GMap.NET.PointLatLng> pts = new List<GMap.NET.PointLatLng>();

                    // The cast relies on the Polygon type check above.
                    var polygon = (Internal.Polygon)segment;

                    // With no graphics segments, all points form one closed, unfilled polygon.
                    // Otherwise the points are split into separate open routes, so the outline is
                    // not closed between runs.
                    if (polygon.NumGraphicsSegments == 0)
                    {
                        foreach (var gp in segment.graphicsPoints)
                        {
                            // convert from Web Mercator projection to LatLong
                            var pt = new System.Drawing.PointF((float)gp.X, (float)gp.Y);
                            // Every conversion overwrites center, so after all loops it holds the
                            // last point converted. The map is centred on that point at the end.
                            center = PreciseAlgorithm.WebMercatorInverseProject(pt);
                            var latLong = new GMap.NET.PointLatLng(center.Latitude, center.Longitude);

                            // add a point to the polygon
                            pts.Add(latLong);
                        }

                        // create polygon layer
                        GMap.NET.WindowsForms.GMapPolygon polygonLayer = new GMap.NET.WindowsForms.GMapPolygon(pts, "Segment");
                        polygonLayer.Fill = noFill;
                        polygonLayer.Stroke = line;
                        this.segmentsOverlay.Polygons.Add(polygonLayer);
                    }
                    else
                    {
                        int start = 0;
                        for (int i = 0; i < polygon.NumGraphicsSegments; ++i)
                        {
                            List<GMap.NET.PointLatLng> pts1 = new List<GMap.NET.PointLatLng>();
                            // GraphicsSegmentsIndexes[i] is the inclusive last point index of run
                            // i, and runs are consecutive. For example, indexes {3, 7} give points
                            // 0..3 and 4..7. Points after the last index are not drawn.
                            for (int point = start; point <= polygon.GraphicsSegmentsIndexes[i]; ++point)
                            {
                                // convert from Web Mercator projection to LatLong
                                var pt = new System.Drawing.PointF(
                                    (float)polygon.graphicsPoints[point].X,
                                    (float)polygon.graphicsPoints[point].Y);
                                center = PreciseAlgorithm.WebMercatorInverseProject(pt);
                                var latLong = new GMap.NET.PointLatLng(center.Latitude, center.Longitude);

                                // add a point to the polygon
                                pts1.Add(latLong);
                            }

                            // The next run starts right after this run's inclusive end index.
                            start = polygon.GraphicsSegmentsIndexes[i] + 1;
                            // A route is drawn as an open polyline and never filled.
                            GMap.NET.WindowsForms.GMapRoute route = new GMap.NET.WindowsForms.GMapRoute(pts1, "Route");
                            route.Stroke = line;

                            this.segmentsOverlay.Routes.Add(route);

                        }
                    }
                }
            }

            // center map position at the last point
            GMap.NET.PointLatLng latlongLast = new GMap.NET.PointLatLng(center.Latitude, center.Longitude);
            // This moves the map to the last converted point without changing the zoom level.
            this.gmapControl.Position = latlongLast;
        }

        /// <summary>
        /// Visualizes segments from openair file.
        /// </summary>
        /// <param name="metadata">Airspaces metadata.</param>
        private void VisualizeSegmentsFromOpenAir(Internal.Metadata metadata)
        {
            /*
             * ! Warning
             * ! Currently airspace segments visualization is supported only for binary file format
             * ! User will have to download airspaces from device to be able to preview airspaces
             */
        }

        /// <summary>
        /// Verifies the identity of the airspaces software file.
        /// </summary>
        /// <param name="metadata">Airspaces file metadata.</param>
        /// <returns><c>true</c> if identity verification process was successful; otherwise <c>false</c></returns>
        private bool VerifyIdentity(Internal.Metadata metadata)
        {
            return false;
        }

        /// <summary>
        /// Gets airspaces metadata from the device.
        /// </summary>
        /// <returns>Airspaces metadata object instance.</returns>
        private Internal.Metadata DeviceManager_GetAirspacesMetadata()
        {
            // send read command
            string tempPath = System.IO.Path.GetTempFileName();
            // The second argument is the only difference from the request in
            // DeviceManager_DownloadAirspaces. This one keeps just the metadata and drops the
            // file.
            Module1.sendAirspacesRead(tempPath, 0);

            // get response
            Module1.getResponseData();
            // A nonzero error response yields null. Callers treat null as "no airspaces on the
            // device".
            if (Module1.getErrorResponse() != 0)
            {
                // GetTempFileName creates a zero-byte file on disk, so the temp file is deleted on
                // every path.
                System.IO.File.Delete(tempPath);
                return null;
            }

            // analyze binary file format, then drop the file
            var metadata = InternalFormatReader.ReadInternalFormatMetadata(tempPath);
            System.IO.File.Delete(tempPath);
            return metadata;
        }

        /// <summary>
        /// Downloads the airspaces from the device.
        /// </summary>
        /// <returns>Airspaces metadata object instance.</returns>
        private Internal.Metadata DeviceManager_DownloadAirspaces()
        {
            // send download command
            string tempPath = System.IO.Path.GetTempFileName();
            Module1.sendAirspacesRead(tempPath, 1);

            // get response
            Module1.getResponseData();
            if (Module1.getErrorResponse() != 0)
            {
                System.IO.File.Delete(tempPath);
                return null;
            }

            // analyze binary file format
            var metadata = InternalFormatReader.ReadInternalFormatMetadata(tempPath);

            // store to according to metadata binary file name in corresponding user AppLocal app data directory
            string userLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string airspacesDirPath = System.IO.Path.Combine(userLocalAppDataPath, @"Ascent\asp");
            // This does nothing if the directory already exists.
            System.IO.Directory.CreateDirectory(airspacesDirPath);

            string binaryPath = System.IO.Path.Combine(airspacesDirPath, Utils.GetBinaryFileName(metadata));
            // File.Move throws IOException if a file with this name already exists. On the worker
            // thread that surfaces as e.Error and shows the download error box.
            System.IO.File.Move(tempPath, binaryPath);

            return metadata;
        }

        /// <summary>
        /// Handles LoadLinkClicked event of lnkPreviewAirspaces control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void lnkPreviewAirspaces_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The progress panel, disabled controls, wait cursor and stopped poll timer are all
            // undone only in RunWorkerCompleted. That handler runs on both success and failure, so
            // every step taken here must be reversed there.
            DownloadingProgressPanel.Visible = true;
            //** disable main timer event
            TimerManager.Instance.PollTimer.Enabled = false;

            //** disable controls
            this.EnableControls(false);

            // **set wait cursor
            this.UseWaitCursor = true;

            // **run the download on a background thread
            AirspacesDownloadBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Handles LinkClicked event of lnkMoreInfo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void lnkMoreInfo_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // This queries the device again rather than reusing loaded metadata. If the read
            // fails, nothing is shown.
            var metadata = DeviceManager_GetAirspacesMetadata();
            if (metadata != null)
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("Original file name: " + metadata.OriginalName);
                sb.AppendLine("Uploaded: " + metadata.UploadDate.ToString("f"));
                sb.AppendLine("Number of segments: " + metadata.NumSegments);
                sb.AppendLine("Comments:");
                sb.Append(metadata.Description);
                System.Windows.Forms.MessageBox.Show(sb.ToString(), "Airspaces Details", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Handles Click event of btnZoomIn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void btnZoomIn_Click(object sender, EventArgs e)
        {
            // The constructor sets the allowed zoom range to 0..24.
            gmapControl.Zoom = gmapControl.Zoom + 1;
        }

        /// <summary>
        /// Handles Click event of btnZoomOut control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void btnZoomOut_Click(object sender, EventArgs e)
        {
            gmapControl.Zoom = gmapControl.Zoom - 1;
        }

        /// <summary>
        /// Handles FormClosing event of AirspacesForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
        private void AirspacesForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (this.selectionForm != null)
            {
                this.selectionForm.Close();
            }
        }

        /// <summary>
        /// Handles VisibleChanged event of AirspacesForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void AirspacesForm_VisibleChanged(object sender, EventArgs e)
        {
            // The dialog is hidden whenever this form's visibility changes while the dialog is
            // showing.
            if ((this.selectionForm != null) && (this.selectionForm.Visible == true))
            {
                this.selectionForm.Hide();
            }
        }

        /// <summary>
        /// Handles LinkClicked event of lnkUploadAirspaces control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void lnkUploadAirspaces_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this.ShowUploadAirspacesDialog();
        }

        /// <summary>
        /// Handles DoWork event of AirspacesDownloadBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        private void AirspacesDownloadBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // This runs on the worker thread, so it must not touch controls.
            // DeviceManager_DownloadAirspaces only works with files and the device. Any exception
            // here reaches RunWorkerCompleted as e.Error.
            var metadata = this.DeviceManager_DownloadAirspaces();
            e.Result = metadata;
        }

        /// <summary>
        /// Handles RunWorkerCompleted event of AirspacesDownloadBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        private void AirspacesDownloadBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // **enable main timer event
            TimerManager.Instance.PollTimer.Enabled = true;

            // Reading e.Result when the worker threw raises an exception, so Error is checked
            // first. Both a thrown error and a null metadata (device error response) end in the
            // same message box.
            Internal.Metadata metadata = e.Error == null ? (Internal.Metadata)(e.Result) : null;
            if (e.Error == null &&
                metadata != null)
            {
                this.ShowControls(false, false, true, true);

                string userLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string airspacesDirPath = System.IO.Path.Combine(userLocalAppDataPath, @"Ascent\asp");
                // The path is rebuilt exactly as in DeviceManager_DownloadAirspaces, so it names
                // the file just moved there.
                string binaryPath = System.IO.Path.Combine(airspacesDirPath, Utils.GetBinaryFileName(metadata));
                this.VisualizeSegmentsFromBinary(binaryPath);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("An error occurred during downloading airspaces data.\nPlease make sure the device is connected and try again", " Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            // reset wait cursor
            this.UseWaitCursor = false;

            // **enable controls
            this.EnableControls(true);
            // The panel is hidden last, after the controls are enabled, on both outcomes.
            this.DownloadingProgressPanel.Visible = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DestroyComponents();
                }
                finally
                {
                    // The finally block ensures the base form is disposed even if component
                    // disposal throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

    }
}
