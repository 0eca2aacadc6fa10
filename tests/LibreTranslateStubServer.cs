using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Configuration;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Runs the LibreTranslate stand-in (stubs/LibreTranslate, built with the solution) at the address of the
    /// example's setting Elvavex:LibreTranslateUrl (127.0.0.1); stops it on dispose.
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

            // The address that the example's settings point machine translation at.
            var settings = new ConfigurationBuilder().AddJsonFile(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../example/appsettings.json"))).Build();
            var url = new Uri(settings["Elvavex:LibreTranslateUrl"]);
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url.GetLeftPart(UriPartial.Authority)}") { UseShellExecute = false, RedirectStandardOutput = true });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            waitForPort(url.Port);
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
