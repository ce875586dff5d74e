using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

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
    /// Runs a stand-in script from stubs/ until disposed; its first line of output ends in the port
    /// it listens on.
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
}
