/*
 * Downloads a versions XML file from the update server into a temp file, reads the firmware and
 * ascent-control entries into a VersionInfo, and keeps the result on one shared VersionMonitor.
 * Both the async and blocking entry points start a new WebClient only when the current one is not
 * busy, so a request made during a download does nothing. Both routes end in
 * VersionFileDownloadComplete, which parses the file, deletes it, replaces CurrentVersionInfo
 * (with null on failure) and then calls the caller's callback if one was given.
 */
using System;

using System.Xml;
using System.ComponentModel;
using System.Net;
using System.IO;

namespace Windows_C_Form
{
    /// <summary>
    /// Versions are stored as major*1000+minor and stay 0 when the entry is absent or its version
    /// text does not match the expected format.
    /// </summary>
    public class VersionInfo
    {
        public int ascentControlVersion;
        public string ascentControlUrl;

        public int firmwareVersion;
        public string firmwareUrl;
        public string firmwareNote;
        public UpdateNoteSeverity firmwareNoteSeverity;
    }

    /// <summary>
    /// Passed as the WebClient UserState so the completion handler knows which temp file to read
    /// and delete, and whom to notify.
    /// </summary>
    public class FileDownloadCompleteParam
    {
        public string tempVersionFileName;
        public Action<VersionInfo> callback;

        public FileDownloadCompleteParam(string tempVersionFileName, Action<VersionInfo> callback)
        {
            this.tempVersionFileName = tempVersionFileName;
            this.callback = callback;
        }
    }

    public class VersionMonitor
    {
        static protected VersionMonitor instance = null;
        /// <summary>
        /// Created lazily on first access; the private constructor means this is the only way to
        /// obtain an instance.
        /// </summary>
        static public VersionMonitor Instance
        {
            get
            {
                if (VersionMonitor.instance == null)
                {
                    VersionMonitor.instance = new VersionMonitor();
                }

                return VersionMonitor.instance;
            }
        }

        /// <summary>
        /// The busy check in both entry points relies on this field. A new client replaces it for
        /// each download, and it is cleared after a successful parse.
        /// </summary>
        private WebClient client = null;

        protected VersionInfo currentVersionInfo = null;
        public VersionInfo CurrentVersionInfo
        {
            get
            {
                return this.currentVersionInfo;
            }
        }

        /// <summary>
        /// The callback is raised from the completion event with the parsed info or null. If a
        /// download is already running, the call returns without starting anything, so this
        /// callback is never called.
        /// </summary>
        public void GetCurrentVersionAsync( Action<VersionInfo> callback )
        {
            if (null == this.client || false == this.client.IsBusy)
            {
                string tempVersionFileName = System.IO.Path.GetTempFileName();
                this.client = new WebClient();
                this.client.DownloadFileCompleted += this.VersionFileDownloadComplete;
                this.client.DownloadFileAsync(new Uri("https://updates.example/versions.xml"), tempVersionFileName, new FileDownloadCompleteParam(tempVersionFileName, callback));
            }
        }

        /// <summary>
        /// Runs synchronously and then calls the handler directly with a made-up success event and
        /// no callback, so the result is only visible through CurrentVersionInfo. Download
        /// exceptions reach the caller.
        /// </summary>
        public void GetCurrentVersion()
        {
            if (null == this.client || false == this.client.IsBusy)
            {
                string tempVersionFileName = System.IO.Path.GetTempFileName();
                this.client = new WebClient();
                this.client.DownloadFileCompleted += this.VersionFileDownloadComplete;
                this.client.DownloadFile(new Uri("https://updates.example/versions.xml"), tempVersionFileName);
                this.VersionFileDownloadComplete(this, new AsyncCompletedEventArgs(null, false, new FileDownloadCompleteParam(tempVersionFileName, null)));
            }
        }

        private VersionMonitor()
        {

        }

        private void VersionFileDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            VersionInfo info = null;

            FileDownloadCompleteParam p = (FileDownloadCompleteParam)e.UserState;

            // A failed or cancelled download ends the check too, with no result.
            if (null == e.Error && false == e.Cancelled)
            {
                #region Parsing
                try
                {
                    info = new VersionInfo();
                    System.Text.RegularExpressions.Match m, m2;

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(p.tempVersionFileName);

                    XmlNodeList productNodes = doc.GetElementsByTagName("product");
                    for (int i = 0; i < productNodes.Count; ++i)
                    {
                        // A product without an id attribute throws here; the catch below turns the
                        // whole result into null.
                        if ("h1fw" == productNodes[i].Attributes["id"].Value)
                        {
                            // Expects exactly one digit, a dot and three digits, e.g. "2.015"
                            // gives 2*1000+15 = 2015. "2.15" fails to match, so the version stays
                            // 0 while the URL is still read.
                            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"^(?<version_major>\d)\.(?<version_minor>\d{3})$");
                            m2 = r.Match(productNodes[i].Attributes["version"].Value);
                            if (m2.Success)
                            {
                                int major = int.Parse(m2.Groups["version_major"].Value) * 1000;
                                info.firmwareVersion = int.Parse(m2.Groups["version_minor"].Value) + major;
                            }
                            info.firmwareUrl = productNodes[i].Attributes["url"].Value;
                            if (null != productNodes[i].Attributes["note"])
                            {
                                info.firmwareNote = productNodes[i].Attributes["note"].Value;
                                if (null != productNodes[i].Attributes["note_severity"])
                                {
                                    // Matched case-insensitively; an unknown value leaves the
                                    // severity at the enum default.
                                    Enum.TryParse<UpdateNoteSeverity>(productNodes[i].Attributes["note_severity"].Value, true, out info.firmwareNoteSeverity);
                                }
                            }
                        } 
                        else if ("h1ac" == productNodes[i].Attributes["id"].Value)
                        {
                            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"^(?<version_major>\d)\.(?<version_minor>\d{3})$");
                            m = r.Match(productNodes[i].Attributes["version"].Value);
                            if (m.Success)
                            {
                                int major = int.Parse(m.Groups["version_major"].Value) * 1000;
                                info.ascentControlVersion = int.Parse(m.Groups["version_minor"].Value) + major;
                            }
                            info.ascentControlUrl = productNodes[i].Attributes["url"].Value;
                        }
                    }

                    this.client = null;
                }
                catch(Exception)
                {
                    info = null;
                }
                #endregion
            }
            // Runs whether or not the download or parse succeeded, so no temp file is left behind.
            File.Delete(p.tempVersionFileName);

            // Plant result
            this.currentVersionInfo = info;

            // Do callback
            if (null != p.callback)
            {
                // Runs on whichever thread raised the completion event.
                p.callback(info);
            }
        }
    }
}
