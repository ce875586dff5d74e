using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Ascent.Airspaces;
using Ascent.Airspaces.Precise;
using GMap.NET.WindowsForms;
using Windows_C_Form;
using Xunit;

namespace Ascent.Tests
{
    public class AirspacesWindowTests : IClassFixture<WebStandIn>
    {
        static readonly string Alps = Repo.Path("tests/data/alps.txt");
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty folder;
        /// PreviewDownloadsTheAirspacesAndDrawsThem relies on it holding only the one preview file.
        /// </summary>
        readonly string localData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public AirspacesWindowTests()
        {
            // LoadShowsWhetherTheDeviceHoldsAirspaces expects a device with nothing uploaded at
            // first, so this reset runs before every test.
            DeviceStandIn.Clear();
            DeviceStandIn.PointProgramAtIt();
            // The user's local application data folder, where previews are kept.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localData);
        }

        /// <summary>
        /// The "* comments" text written here is what MoreInfoShowsTheFileDetails expects at the
        /// end of the details. An error response of 0 is the device's acceptance of the write.
        /// </summary>
        static void Upload()
        {
            string binary = Path.GetTempFileName();
            InternalFormatWriter.WriteOpenAirToInternalFormat(Alps, null, binary, "* comments", out _);
            using (new DeviceStandIn())
            {
                Module1.sendAirspacesWrite(binary);
                Module1.getResponseData();
                Assert.Equal(0, Module1.getErrorResponse());
            }
        }

        static void WithWindow(Action<AirspacesForm> test)
        {
            using (new DeviceStandIn())
            {
                Ui.Run(() =>
                {
                    using (var form = new AirspacesForm())
                    {
                        form.Show();
                        test(form);
                        form.Close();
                    }
                });
            }
        }

        static bool Shown(AirspacesForm form, string name)
        {
            // In Windows Forms, Visible is false whenever a parent is hidden, so this is true only
            // if the control is actually on screen in the shown form.
            return Ui.Find<System.Windows.Forms.Control>(form, name).Visible;
        }

        static string Uploaded(string name)
        {
            // The expected label uses today's UTC date in the current culture's long date format
            // ("D"), since each test uploads on the same day it checks.
            return "Airspace file: " + name + " (uploaded on " + DateTime.UtcNow.ToString("D") + ")";
        }

        static void Preview(AirspacesForm form)
        {
            // The timer is switched on first so that the test can see the preview stop it while
            // the panel shows and start it again afterwards.
            TimerManager.Instance.PollTimer.Enabled = true;
            Ui.Click(form, "lnkPreviewAirspaces");
            // The panel is checked right after the click, before any wait, so the download must
            // still be running when the click returns.
            Assert.True(Shown(form, "DownloadingProgressPanel"));
            Assert.False(TimerManager.Instance.PollTimer.Enabled);
            Ui.WaitFor(() => !Shown(form, "DownloadingProgressPanel"), "the download");
            Assert.True(TimerManager.Instance.PollTimer.Enabled);
        }

        [Fact]
        public void LoadShowsWhetherTheDeviceHoldsAirspaces()
        {
            WithWindow(form =>
            {
                Assert.True(Shown(form, "lnkUploadAirspaces"));
                Assert.StartsWith("No airspaces has been uploaded so far", Ui.Text(form, "lnkUploadAirspaces"));
                Assert.False(Shown(form, "lblOpenAirFileInfo"));
            });

            Upload();
            WithWindow(form =>
            {
                Assert.Equal(Uploaded("alps.txt"), Ui.Text(form, "lblOpenAirFileInfo"));
                Assert.True(Shown(form, "lnkPreviewAirspaces"));
                Assert.False(Shown(form, "lnkUploadAirspaces"));
            });
        }

        [Fact]
        public void UploadSendsTheChosenFileToTheDevice()
        {
            // The file is copied under another name so that the label can be seen to take the
            // chosen file's name and not "alps.txt".
            string file = Path.Combine(localData, "several.txt");
            File.Copy(Alps, file);
            WithWindow(form =>
            {
                string comments = null;
                // The handler is registered before the click that opens the dialog. What it
                // records is read only after that click has returned.
                Ui.WhenShown("AirspacesSelectionForm", dialog =>
                {
                    Ui.Find<System.Windows.Forms.TextBox>(dialog, "txtFileName").Text = file;
                    // The comments box is read after the file name has been set and before the
                    // upload. It should then hold the header comments of the file.
                    comments = Ui.Text(dialog, "txtComments");
                    Ui.Click(dialog, "btnUpload");
                });
                Ui.Click(form, "btnUploadAirspaces");

                Assert.Equal(Ascent.Airspaces.OpenAir.OpenAir.LoadHeaderComments(file), comments);
                Assert.Equal(Uploaded("several.txt"), Ui.Text(form, "lblOpenAirFileInfo"));
            });
        }

        [Fact]
        public void UploadOfAFileThatIsNotOpenAirShowsAnErrorAndSendsNothing()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "not an airspace\n");
            WithWindow(form =>
            {
                // The message box is armed before the click that raises it. Its text is read later
                // through the returned function, once the box has come and gone.
                Func<(string Text, string Icon)> error = null;
                bool stayedOpen = false;
                Ui.WhenShown("AirspacesSelectionForm", dialog =>
                {
                    Ui.Find<System.Windows.Forms.TextBox>(dialog, "txtFileName").Text = file;
                    error = Ui.CloseNextMessageBox();
                    Ui.Click(dialog, "btnUpload");
                    // This is read between the failed upload and Cancel: the dialog must still be
                    // open after the error, and Cancel then closes it.
                    stayedOpen = dialog.Visible;
                    Ui.Click(dialog, "btnCancel");
                });
                Ui.Click(form, "btnUploadAirspaces");

                Assert.StartsWith("The file could not be converted", error().Text);
                Assert.True(stayedOpen);
                // The upload link still shows, so the device still reports that it holds no
                // airspaces.
                Assert.True(Shown(form, "lnkUploadAirspaces"));
            });
        }

        [Fact]
        public void MoreInfoShowsTheFileDetails()
        {
            Upload();
            WithWindow(form =>
            {
                var text = Ui.CloseNextMessageBox();
                Ui.Click(form, "lnkMoreInfo");
                // The click returns before the details box has appeared, hence the wait for its
                // text.
                Ui.WaitFor(() => text().Text != null, "the details");

                Assert.Contains("Original file name: alps.txt", text().Text);
                Assert.Contains("Uploaded: " + DateTime.UtcNow.ToString("D"), text().Text);
                // alps.txt holds three segments: a polygon, a circle and an arc, as
                // ConversionTests checks.
                Assert.Contains("Number of segments: 3", text().Text);
                Assert.EndsWith("Comments:" + Environment.NewLine + "* comments", text().Text);
            });
        }

        [Fact]
        public void PreviewDownloadsTheAirspacesAndDrawsThem()
        {
            Upload();
            WithWindow(form =>
            {
                Preview(form);

                // The preview must leave exactly one file anywhere under the folder the
                // constructor set, and that file must read back as internal format with the
                // uploaded name.
                var metadata = InternalFormatReader.ReadInternalFormatMetadata(Directory.GetFiles(localData, "*", SearchOption.AllDirectories).Single());
                Assert.Equal("alps.txt", metadata.OriginalName);
                var map = Ui.Find<GMapControl>(form, "gmapControl");
                Assert.True(map.Visible);
                Assert.Equal(3, map.Overlays.Single().Polygons.Count);
                var last = map.Overlays.Single().Polygons.Last().Points.Last();
                // The map is centred on the last point of the last polygon, which lies within 0.1
                // degree of 47 N, 8 E.
                Assert.Equal((last.Lat, last.Lng), (map.Position.Lat, map.Position.Lng));
                Assert.True(new LatLong(47, 8).Equals(new LatLong(last.Lat, last.Lng), 0.1));
            });
        }

        [Fact]
        public void PreviewWithoutTheDeviceShowsAnError()
        {
            // WithWindow is not used here because the device must be present while the form loads
            // and then gone before the preview starts.
            Upload();
            var device = new DeviceStandIn();
            Ui.Run(() =>
            {
                using (var form = new AirspacesForm())
                {
                    form.Show();
                    device.Dispose();
                    var error = Ui.CloseNextMessageBox();
                    // Preview's own checks still pass on failure: the panel hides and the timer is
                    // switched back on even when the download fails.
                    Preview(form);
                    Assert.StartsWith("An error occurred during downloading airspaces data", error().Text);
                    Assert.False(Shown(form, "gmapControl"));
                    form.Close();
                }
            });
        }

        /// <summary>
        /// The box around what is drawn in the stroke's blue, relative to the map's centre.
        /// </summary>
        static RectangleF Drawing(GMapControl map)
        {
            using (var bitmap = new Bitmap(map.Width, map.Height))
            {
                // Each pixel is tested against the exact ARGB value of Color.Blue and then shifted
                // by half the control's size. For example, in a 400 px wide map, column 250
                // becomes +50.
                map.DrawToBitmap(bitmap, new Rectangle(0, 0, map.Width, map.Height));
                var blue = (from x in Enumerable.Range(0, map.Width)
                            from y in Enumerable.Range(0, map.Height)
                            where bitmap.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb()
                            select new PointF(x - map.Width / 2f, y - map.Height / 2f)).ToList();
                // Without blue pixels, Min and Max would throw on the empty list.
                Assert.NotEmpty(blue);
                return RectangleF.FromLTRB(blue.Min(p => p.X), blue.Min(p => p.Y), blue.Max(p => p.X), blue.Max(p => p.Y));
            }
        }

        [Fact]
        public void ZoomGrowsAndShrinksTheDrawingAroundTheCentre()
        {
            Upload();
            WithWindow(form =>
            {
                Preview(form);
                var map = Ui.Find<GMapControl>(form, "gmapControl");
                // From 9 down to 5, where all of it fits on the map, then up to 6.
                for (int i = 0; i < 4; i++)
                    Ui.Click(form, "btnZoomOut");
                var small = Drawing(map);
                Ui.Click(form, "btnZoomIn");
                var large = Drawing(map);

                Assert.Equal(6, map.Zoom);
                Assert.InRange(large.Width / small.Width, 1.8, 2.2);
                Assert.InRange(large.Height / small.Height, 1.8, 2.2);
                Assert.InRange(large.Left / small.Left, 1.8, 2.2);
                Assert.InRange(large.Bottom / small.Bottom, 1.8, 2.2);
            });
        }
    }
}
