using System.Diagnostics;

namespace AccessControl.Tests;

/// <summary>
/// The app on the device stand-in (stubs/Device), driven by typed commands as a person uses it.
/// Each phone has its own storage, a fresh install unless another phone's storage is given.
/// </summary>
public sealed class Phone : IDisposable
{
    readonly Process _process;

    public string Data { get; }

    /// <summary>The last screen the device drew, with what happened since the one before.</summary>
    public string Screen { get; private set; }

    public Phone(string serviceUrl, string data = null)
    {
        Data = data ?? Directory.CreateTempSubdirectory("phone").FullName;
        var dll = Path.Combine(StandIn.Root, "stubs/Device/bin", StandIn.Configuration, "net10.0/Device.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --data \"{Data}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["APPSERVICE_URL"] = serviceUrl;
        _process = Process.Start(start);
        _process.ErrorDataReceived += (s, e) => { };
        _process.BeginErrorReadLine();
        Screen = Read();
    }

    public Phone(StandIn service, string data = null) : this(service.Url, data)
    {
    }

    /// <summary>Types one command and returns the screen drawn after it.</summary>
    public string Do(string command)
    {
        _process.StandardInput.WriteLine(command);
        _process.StandardInput.Flush();
        Screen = Read();
        Assert.DoesNotContain("\ncrash:", Screen);
        Assert.DoesNotContain("\nerror:", Screen);
        return Screen;
    }

    /// <summary>Types each command in turn and returns the last screen.</summary>
    public string Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            Do(command);
        }
        return Screen;
    }

    string Read()
    {
        var lines = new List<string>();
        string line;
        while ((line = _process.StandardOutput.ReadLine()) != null && line != "== end ==")
        {
            if (!line.StartsWith("> ")) lines.Add(line);
        }
        Assert.True(line != null, "the device stopped:\n" + string.Join("\n", lines));
        return string.Join("\n", lines);
    }

    public void Dispose()
    {
        try
        {
            _process.StandardInput.WriteLine("quit");
            _process.StandardInput.Close();
            if (!_process.WaitForExit(10000)) _process.Kill(true);
        }
        catch (Exception)
        {
        }
        _process.Dispose();
    }
}
