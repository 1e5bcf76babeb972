using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace LorroZo.Sockets.Tests
{
    // Runs the stand-in CALVELIX server from stubs/ as its own process on a free port.
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _process;

        public StandInServer()
        {
            Port = FreePort();
            string dll = Path.Combine(AppContext.BaseDirectory, "CalvelixServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + Port) { RedirectStandardOutput = true });
            string line = _process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("Listening"))
            {
                throw new InvalidOperationException("The stand-in server did not start: " + line);
            }
            _process.StandardOutput.ReadToEndAsync();
        }

        public int Port { get; }

        public static string[] Keys
        {
            get { return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "keys.txt")); }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.WaitForExit();
        }
    }
}
