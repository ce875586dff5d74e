using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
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

        public void Dispose()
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
        /// <summary>
        /// Runs a test's windows on a thread of their own, as Windows Forms wants.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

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

        public static string Text(Control form, string name)
        {
            return form.Controls.Find(name, true)[0].Text;
        }
    }
}
