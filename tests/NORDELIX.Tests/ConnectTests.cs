/*
 * Checks how the app reaches a LoggerServer in N6 mode: by TCP entered in settings or preset, by a
 * Bluetooth entry pointing at the same TCP port, and on a port where nothing listens. xUnit
 * creates a new instance for each test, so each test gets its own server, started in the
 * constructor and disposed afterwards. Server log lines are collected in a locked list. Logged
 * counts exact "connected" and "disconnected" lines to show how many sessions the server saw.
 */
using NORDELIX.Device;

namespace NORDELIX.Tests;

/// <summary>Connecting to a logger, the footer's connection buttons and the name plate.</summary>
public class ConnectTests : IDisposable
{
    readonly LoggerServer logger = new(0, "N6");
    readonly List<string> log = new();
    readonly NxLogger nx;

    public ConnectTests()
    {
        // The hook is attached before Start so that the first connection is counted.
        logger.Log = line => { lock (log) log.Add(line); };
        logger.Start();
        nx = (NxLogger)logger.Logger;
    }

    public void Dispose() => logger.Dispose();

    /// <summary>
    /// Bytes 16..23 of the name plate header, read as ASCII, give the device number that screens
    /// are compared against.
    /// </summary>
    string Serial => System.Text.Encoding.ASCII.GetString(nx.Header, 16, 8);

    int Logged(string text)
    {
        // Lines must match exactly, so "connected" does not also count "disconnected" lines.
        lock (log) return log.Count(l => l == text);
    }

    /// <summary>Taps Connect on a phone set up for TCP and waits for the connected main page.</summary>
    PhoneSession Connected()
    {
        var phone = new PhoneSession(PhoneSession.Tcp(logger.Port));
        phone.Tap("Connect128");
        phone.WaitFor("Disconnect32");
        return phone;
    }

    [Fact]
    public void ConnectOverTcpSetInSettings()
    {
        // No connection preset: type, host and port are entered on the settings pages.
        using var phone = new PhoneSession();
        phone.Tap("Settings32");
        phone.Tap("Typ");
        phone.Tap("Internet/WLAN");
        phone.Do("back");
        phone.Tap("Host");
        phone.Do("type 3 127.0.0.1");
        phone.Do("back");
        phone.Tap("Port");
        phone.Do($"type 3 {logger.Port}");
        Assert.Contains($"Port | {logger.Port}", phone.Do("back"));
        phone.Do("back");
        phone.Tap("Connect128");
        var screen = phone.WaitFor("Disconnect32");
        Assert.Contains("== MainPage", screen);
        Assert.Contains("DL N6    6.0 " + Serial, screen);
        Assert.Contains("ReadData128", screen);
        Assert.Contains("Eject32", screen);
    }

    [Fact]
    public void ConnectOverBluetoothAskingForTheDeviceClass()
    {
        // With DlSearchSelectMode 3, Connect opens SelectionPage. Both paired entries lead to the
        // same TCP port, and only the logger may be listed.
        using var phone = new PhoneSession(new Dictionary<string, object> { ["DlSearchSelectMode"] = 3 },
            $"NORDELIX_BT01=00:11:22:33:44:55@127.0.0.1:{logger.Port}", $"HEADSET=00:11:22:33:44:66@127.0.0.1:{logger.Port}");
        phone.Tap("Connect128");
        Assert.Contains("== SelectionPage", phone.Screen);
        phone.Tap("Datenlogger");
        var list = phone.WaitFor("NORDELIX_BT01");
        Assert.DoesNotContain("HEADSET", list);
        // A device without stored settings opens its editor first; back, and the next tap connects.
        phone.Tap("NORDELIX_BT01");
        phone.Tap("Back32");
        phone.Tap("NORDELIX_BT01");
        var screen = phone.WaitFor("Disconnect32");
        Assert.Contains("DL N6    6.0 " + Serial, screen);
    }

    [Fact]
    public void WrongPortEndsInTheConnectError()
    {
        // Binding to port 0 and stopping again yields a port that nothing listens on.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var phone = new PhoneSession(PhoneSession.Tcp(port));
        phone.Tap("Connect128");
        var screen = phone.WaitFor("ALERT");
        Assert.Contains("Verbindenfehler", screen);
        // Answering the error alert returns to the unconnected page with Connect128.
        Assert.Contains("Connect128", phone.Answer("1"));
    }

    [Fact]
    public void DisconnectReconnectAndEjectFromTheFooter()
    {
        using var phone = Connected();
        phone.Tap("Disconnect32");
        Assert.DoesNotContain("Disconnect32", phone.Screen);
        Assert.Contains("Refresh32", phone.Screen);
        // The server logs the disconnect on its own, so the test waits up to 5 s.
        Assert.True(SpinWait.SpinUntil(() => Logged("disconnected") == 1, 5000));

        phone.Tap("Refresh32");
        phone.WaitFor("Disconnect32");
        // Two sessions now: the first connect and the refresh.
        Assert.Equal(2, Logged("connected"));

        var screen = phone.Tap("Eject32");
        Assert.Contains("Connect128", screen);
        // Eject forgets the device, so its serial leaves the page.
        Assert.DoesNotContain(Serial, screen);
        Assert.True(SpinWait.SpinUntil(() => Logged("disconnected") == 2, 5000));
    }

    [Fact]
    public void NamePlateShowsWhatTheLoggerSent()
    {
        using var phone = Connected();
        var screen = phone.Tap(Serial);
        Assert.Contains("== NamePlatePage", screen);
        Assert.Contains("Version | DL N6    6.0", screen);
        Assert.Contains("Geraetenummer | " + Serial, screen);
        Assert.Contains("Kurztext | Well 1", screen);
        Assert.Contains("Langtext | Stand-in data logger", screen);
        Assert.Contains("Speicher | Internal: 1024 kB", screen);
        // The start time shown is compared with the same time read from the logger's variables.
        var start = WireLogger.FromMs(WireLogger.Time6(nx.Vars, 18));
        Assert.Contains("Messstart | " + start, screen);
    }
}
