using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fusion.MobileHealthFund.Tests
{
    /// <summary>
    /// Runs the fund's API stand-in on a free loopback port for the tests, and keeps what it prints
    /// (its SMS and emails carry the one-time codes).
    /// </summary>
    public sealed class ApiStandIn : IDisposable
    {
        readonly Process _process;
        /// <summary>
        /// Every output and error line in arrival order; the read events fire on other threads, so
        /// each access locks the list.
        /// </summary>
        readonly List<string> _output = new List<string>();

        public string BaseUrl { get; }

        public ApiStandIn()
        {
            // Port 0 lets the operating system pick a free port; the listener is stopped at once
            // so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/api/v1";

            var root = AppContext.BaseDirectory;
            // Walks up from the test output folder to the folder that holds the solution file.
            while (!File.Exists(Path.Combine(root, "Fusion.MobileHealthFund.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            var server = Directory.GetFiles(Path.Combine(root, "stubs", "HealthFundApi", "bin"), "HealthFundApi.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            var start = new ProcessStartInfo("dotnet", $"\"{server}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(server),
            };
            start.Environment["FUND_API_PORT"] = port.ToString();
            _process = Process.Start(start);
            // Handlers are attached before reading starts so no line is lost; a null line marks
            // the end of the stream.
            _process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_output) _output.Add(e.Data); };
            _process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_output) _output.Add(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            var clock = Stopwatch.StartNew();
            using var http = new System.Net.Http.HttpClient();
            while (true)
            {
                try
                {
                    // Any HTTP response counts as ready, since GetAsync does not throw on an error
                    // status; only a failed request lands in the catch.
                    http.GetAsync(BaseUrl + "/Settings").Result.Dispose();
                    break;
                }
                catch when (clock.Elapsed < TimeSpan.FromSeconds(60) && !_process.HasExited)
                {
                    // Retries every 200 ms; once 60 seconds pass or the process exits, the filter
                    // no longer matches and the exception leaves the constructor.
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>The last one-time code the stand-in sent.</summary>
        public string LastCode()
        {
            lock (_output)
            {
                // Takes the word after "code is" in the newest line that has one, e.g. "your code
                // is 4821" gives "4821"; Last throws if no code has been printed yet.
                return _output.Select(l => Regex.Match(l, @"code is (\w+)")).Last(m => m.Success).Groups[1].Value;
            }
        }

        /// <summary>How many requests the stand-in has answered for a route, e.g. "GET /api/v1/Settings".</summary>
        public int Requests(string route)
        {
            lock (_output)
            {
                // The route must be followed by " ->" or a query string, so "GET /api/v1/Settings"
                // counts "GET /api/v1/Settings?x=1" but not "GET /api/v1/Settings/2".
                return _output.Count(l => l.Contains(" " + route + " ->") || l.Contains(" " + route + "?"));
            }
        }

        public void Dispose()
        {
            // Kills the whole process tree; the exception comes when the process has already
            // exited.
            try { _process.Kill(true); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
