using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program keeps its device connection and its poll timer in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ascent.Tests
{
    static class Repo
    {
        /// <summary>A path below the checkout's root, found from this source file.</summary>
        public static string Path(string relative, [CallerFilePath] string thisFile = "")
        {
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(thisFile), "..", relative));
        }
    }

    /// <summary>
    /// Runs a stand-in script from stubs/ until disposed, once it has said that it listens; a
    /// port it listens on ends that line.
    /// </summary>
    public class StandIn : IDisposable
    {
        readonly Process process;
        public readonly int Port;

        public StandIn(string script, string arguments)
        {
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Repo.Path("stubs/" + script) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line = process.StandardOutput.ReadLine();
            int.TryParse(line.Substring(line.LastIndexOf(':') + 1), out Port);
        }

        public virtual void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>The web stand-in, with the library's elevation requests pointed at it.</summary>
    public class WebStandIn : StandIn
    {
        public WebStandIn() : base("web.py", "--port 0")
        {
            Environment.SetEnvironmentVariable("ELEVATION_API_URL", "http://127.0.0.1:" + Port + "/elevation/");
        }
    }

    /// <summary>
    /// The device stand-in on a pipe of its own, which the program is pointed at; what it stores
    /// stays in Store across restarts.
    /// </summary>
    public class DeviceStandIn : StandIn
    {
        public static readonly string Pipe = "test-device-" + Process.GetCurrentProcess().Id;
        public static readonly string Store = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Pipe + "-store")).FullName;

        public DeviceStandIn(string arguments = "") : base("device.py", "--pipe " + Pipe + " --store " + Store + " --hw 2 --fw 1060 " + arguments)
        {
        }

        public static unsafe void PointProgramAtIt()
        {
            Module1.lpszPipename = (char*)Marshal.StringToHGlobalUni(@"\\.\pipe\" + Pipe);
        }

        public static void Clear()
        {
            foreach (string file in Directory.GetFiles(Store))
                File.Delete(file);
        }
    }

    static class Ui
    {
        static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>
        /// Runs a test's windows on the tests' one UI thread, as the program has one (under Mono,
        /// posts to the UI go to the first thread that had windows).
        /// </summary>
        public static void Run(Action body)
        {
            if (thread == null)
            {
                thread = new Thread(() =>
                {
                    foreach (Action next in work.GetConsumingEnumerable())
                        next();
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        static Thread thread;

        /// <summary>
        /// Handles window messages until the condition holds; fails after the timeout.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        public static string Text(Control form, string name)
        {
            return Find<Control>(form, name).Text;
        }

        public static void Click(Control form, string name)
        {
            var control = Find<Control>(form, name);
            if (control is LinkLabel link)
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            else
                ((Button)control).PerformClick();
        }

        /// <summary>
        /// Hands the next window of the given type to handle once it shows, while the caller goes on
        /// to open it (modal windows included).
        /// </summary>
        public static void WhenShown(string typeName, Action<Form> handle)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
                if (form != null)
                {
                    timer.Dispose();
                    handle(form);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Closes the next message box that shows, after calling atShow, and returns a function
        /// that gives its text and the kind of its icon.
        /// </summary>
        public static Func<(string Text, string Icon)> CloseNextMessageBox(Action atShow = null)
        {
            (string, string) seen = (null, null);
            WhenShown("MessageBoxForm", box =>
            {
                atShow?.Invoke();
                Func<string, string> field = name => box.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box).ToString();
                seen = (field("msgbox_text"), field("alert_type"));
                box.DialogResult = DialogResult.OK;
            });
            return () => seen;
        }
    }

    /// <summary>
    /// The web stand-in serving the given versions.xml (null: none) and a firmware file as the
    /// update server, reached through it as the proxy, as the program is with http_proxy; its
    /// certificate is trusted meanwhile, as a user trusts it with cert-sync.
    /// </summary>
    public class UpdateStandIn : StandIn
    {
        public static readonly byte[] Firmware = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        static readonly byte[] Certificate = Convert.FromBase64String(Regex.Match(File.ReadAllText(Repo.Path("stubs/updates.example.pem")), "CERTIFICATE-----(.*?)-----END", RegexOptions.Singleline).Groups[1].Value);
        readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        readonly RemoteCertificateValidationCallback validation = ServicePointManager.ServerCertificateValidationCallback;

        public UpdateStandIn(string versionsXml) : base("web.py", "--port 0 --updates " + Folder(versionsXml))
        {
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || certificate.GetRawCertData().SequenceEqual(Certificate);
        }

        static string Folder(string versionsXml)
        {
            string folder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            if (versionsXml != null)
                File.WriteAllText(System.IO.Path.Combine(folder, "versions.xml"), versionsXml);
            File.WriteAllBytes(System.IO.Path.Combine(folder, "fw.bin"), Firmware);
            return folder;
        }

        public override void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
            ServicePointManager.ServerCertificateValidationCallback = validation;
            base.Dispose();
        }
    }
}
