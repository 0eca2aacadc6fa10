using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Elvavex.Web.Services;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Runs the LibreTranslate stand-in (stubs/LibreTranslate, built with the solution) on a free port of
    /// 127.0.0.1 and points LibreTranslateService.LibreTranslateUrl at it; stops it on dispose.
    /// </summary>
    public class LibreTranslateStubServer : IDisposable
    {
        private readonly Process process;

        public LibreTranslateStubServer()
        {
            // The stand-in is built in the same configuration as the tests (tests/bin/{Configuration}/net10.0).
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/LibreTranslate/bin", configuration, "net10.0/LibreTranslateStub.dll"));
            if (!File.Exists(dll))
                throw new FileNotFoundException("Build the solution first: the LibreTranslate stand-in is missing.", dll);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var url = $"http://127.0.0.1:{port}";
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url}") { UseShellExecute = false, RedirectStandardOutput = true });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            waitForPort(port);
            LibreTranslateService.LibreTranslateUrl = url + "/translate";
        }

        private static void waitForPort(int port)
        {
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("The LibreTranslate stand-in did not start.");
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit();
            process.Dispose();
        }
    }
}
