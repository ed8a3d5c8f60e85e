using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml.Linq;

// One phone at a time: each drives a whole app process and a logger, and timing matters.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORDELIX.Tests;

/// <summary>
/// The app as a user runs it: the host (stubs/Host, the phone) started as its own process with a fresh data
/// folder, driven one console command at a time. Each command's screen is read up to the echo of a following
/// "wait 0".
/// </summary>
sealed class PhoneSession : IDisposable
{
    Process process;
    readonly List<string> output = new();
    readonly string[] bluetooth;
    int read;

    public string DataFolder { get; }
    public string Screen { get; private set; } = "";

    /// <summary>Starts the phone; settings are the preference values a user would have set before.</summary>
    public PhoneSession(IDictionary<string, object> settings = null, params string[] bluetoothDevices)
    {
        DataFolder = Directory.CreateTempSubdirectory("nordelix-test-").FullName;
        var prefs = new Dictionary<string, object> { ["LanguageID"] = 2 };
        foreach (var kv in settings ?? new Dictionary<string, object>())
            prefs[kv.Key] = kv.Value;
        new XDocument(new XElement("preferences", prefs.Select(kv => new XElement("entry", new XAttribute("key", kv.Key), kv.Value))))
            .Save(Path.Combine(DataFolder, "preferences.xml"));
        bluetooth = bluetoothDevices;
        Launch();
    }

    void Launch()
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "NORDELIX.Host.dll"), "--data", DataFolder })
            info.ArgumentList.Add(a);
        foreach (var bt in bluetooth)
        {
            info.ArgumentList.Add("--bt");
            info.ArgumentList.Add(bt);
        }
        process = Process.Start(info);
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) { output.Add(e.Data); Monitor.PulseAll(output); } };
        process.BeginOutputReadLine();
        Do("wait 0");
    }

    /// <summary>Settings of a TCP connection to the logger stand-in on this machine.</summary>
    public static Dictionary<string, object> Tcp(int port) => new() { ["ConType"] = 3, ["TcpHost"] = "127.0.0.1", ["TcpPort"] = port };

    /// <summary>Runs one command and returns the screen after it.</summary>
    public string Do(string command)
    {
        process.StandardInput.WriteLine(command);
        process.StandardInput.WriteLine("wait 0");
        process.StandardInput.Flush();
        var lines = new List<string>();
        var deadline = DateTime.UtcNow.AddSeconds(90);
        lock (output)
        {
            var echo = false;
            while (true)
            {
                while (read < output.Count)
                {
                    var line = output[read++];
                    if (!echo) { echo = line == "> " + command; continue; }
                    if (line == "> wait 0")
                        return Screen = string.Join("\n", lines);
                    lines.Add(line);
                }
                if (process.HasExited || !Monitor.Wait(output, deadline - DateTime.UtcNow))
                    throw new InvalidOperationException($"no screen after '{command}':\n" + string.Join("\n", lines));
            }
        }
    }

    /// <summary>The number of the first element on the screen whose line holds the text.</summary>
    public int Find(string text)
    {
        foreach (Match m in Regex.Matches(Screen, @"^\s*(\d+)\s+(.*)$", RegexOptions.Multiline))
            if (m.Groups[2].Value.Contains(text, StringComparison.OrdinalIgnoreCase))
                return int.Parse(m.Groups[1].Value);
        throw new InvalidOperationException($"'{text}' is not on the screen:\n{Screen}");
    }

    public string Tap(string text) => Do($"tap {Find(text)}");
    public string Type(string element, string value) => Do($"type {Find(element)} {value}");
    public string Pick(string element, string value) => Do($"pick {Find(element)} {value}");
    public string Toggle(string element) => Do($"toggle {Find(element)}");
    public string Answer(string text) => Do($"answer {text}");

    /// <summary>Waits until the screen holds the text.</summary>
    public string WaitFor(string text, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!Screen.Contains(text, StringComparison.OrdinalIgnoreCase))
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException($"'{text}' did not show within {seconds} s:\n{Screen}");
            Do("wait 0.25");
        }
        return Screen;
    }

    /// <summary>Closes the app and starts it again on the same phone (its storage stays).</summary>
    public string Restart()
    {
        Quit();
        lock (output) { output.Clear(); read = 0; }
        Launch();
        return Screen;
    }

    void Quit()
    {
        try
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(10000))
                process.Kill(true);
        }
        catch (InvalidOperationException) { }
        process.Dispose();
    }

    public void Dispose()
    {
        Quit();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}
