using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace AccessControl.Tests;

/// <summary>
/// Runs the web service stand-in (stubs/AppService) on a free loopback port with fresh seed data.
/// </summary>
public sealed class StandIn : IDisposable
{
    public static readonly string Root = FindRoot();
    readonly Process _process;

    public string Url { get; }

    public StandIn()
    {
        Url = $"http://127.0.0.1:{FreePort()}/appservice/";
        var dll = Path.Combine(Root, "stubs/AppService/bin", Configuration, "net10.0/AppService.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url.Replace("/appservice/", "")}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(dll),
        };
        _process = Process.Start(start);
        _process.OutputDataReceived += (s, e) => { };
        _process.ErrorDataReceived += (s, e) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        var until = DateTime.Now.AddSeconds(30);
        while (DateTime.Now < until)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", new Uri(Url).Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("the service stand-in did not start");
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

#if DEBUG
    public const string Configuration = "Debug";
#else
    public const string Configuration = "Release";
#endif

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "AccessControl.sln")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    public void Dispose()
    {
        if (!_process.HasExited)
        {
            _process.Kill(true);
        }
        _process.WaitForExit();
        _process.Dispose();
    }
}
