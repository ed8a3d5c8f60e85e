/*
 * Runs the phone app against a LoggerServer in N6 mode and checks that settings entered on the
 * pages reach the device, by reading its raw configuration, variable and system-configuration
 * blocks afterwards. Each test builds a Bench. The Bench starts the server, collects every server
 * log line in a locked list and leaves the phone connected on the main page. Tests poll that list
 * for markers such as "restart:" or "wrote extension" before reading device bytes. Files sent to
 * the logger are built here byte by byte: a .kfg from the logger's own blocks, and a .xfg framed
 * with XfgCrc checksums.
 */
using System.Text;
using NORDELIX.Device;

namespace NORDELIX.Tests;

/// <summary>
/// Parameterising a connected N6 logger: restart with new settings, channels and sniff, online
/// values, and configuration / extension files sent to the device.
/// </summary>
public class ConfigureTests
{
    /// <summary>An N6 stand-in with its log kept, and the phone connected to it on the main page.</summary>
    sealed class Bench : IDisposable
    {
        /// <summary>
        /// Port 0 is passed at construction; the port in use is read back from Server.Port when the
        /// phone session is created.
        /// </summary>
        public readonly LoggerServer Server = new(0, "N6");
        /// <summary>
        /// The server's log callback fills this list, and Logged reads it, so every access locks on
        /// the list itself.
        /// </summary>
        public readonly List<string> Log = new();
        public NxLogger Nx => (NxLogger)Server.Logger;
        public PhoneSession Phone;

        /// <summary>
        /// The password is set before Start, so the device asks for it from the first connection;
        /// with the empty default the app goes straight to RestartPage.
        /// </summary>
        public Bench(string password = "")
        {
            // The hook is attached before Start so that no early log line is missed.
            Server.Log = s => { lock (Log) Log.Add(s); };
            Nx.SetPassword(password);
            Server.Start();
            Phone = new PhoneSession(PhoneSession.Tcp(Server.Port));
            // Every test starts connected: connect, then wait for the reconnect button that only
            // the connected main page shows.
            Phone.Tap("Verbinden");
            Phone.WaitFor("NeuVerbinden");
        }

        /// <summary>
        /// This is a substring match, so "restart:" matches whatever text the server logs after it.
        /// </summary>
        public bool Logged(string text) { lock (Log) return Log.Any(l => l.Contains(text)); }

        /// <summary>Waits until the logger has restarted and the app is back on its main page, reconnected.</summary>
        public void WaitForRestart()
        {
            // Polls in quarter-second steps through the phone session for up to 30 seconds.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!Logged("restart:") && DateTime.UtcNow < deadline)
                Phone.Do("wait 0.25");
            // After a timeout the failure message carries the whole log.
            Assert.True(Logged("restart:"), "the logger was not restarted:\n" + string.Join("\n", Log));
            // The app drops back to MainPage on restart and reconnects; tests may read the device
            // or tap again only after both waits.
            Phone.WaitFor("== MainPage ==");
            Phone.WaitFor("NeuVerbinden");
        }

        public void Dispose()
        {
            Phone.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>
    /// Reads a zero-terminated Latin-1 string; if no zero byte follows offset, IndexOf returns -1,
    /// the length is negative and GetString throws.
    /// </summary>
    static string Text(byte[] block, int offset) =>
        Encoding.Latin1.GetString(block, offset, Array.IndexOf(block, (byte)0, offset) - offset);

    /// <summary>
    /// Reads two bytes in the machine's byte order, as BitConverter does.
    /// </summary>
    static ushort U16(byte[] block, int offset) => BitConverter.ToUInt16(block, offset);

    /// <summary>CRC of a .xfg part: reflected 16-bit table of 0x4711, preset 1.</summary>
    static ushort XfgCrc(byte[] data)
    {
        // Empty data returns the preset 1 unchanged.
        ushort crc = 1;
        foreach (byte b in data)
        {
            // The eight shift rounds compute the table entry for the low byte of crc xor b, which
            // is then xored into crc shifted right by 8.
            ushort v = (ushort)((crc ^ b) & 0xFF);
            for (int i = 0; i < 8; i++)
                v = (ushort)((v & 1) != 0 ? (v >> 1) ^ 0x4711 : v >> 1);
            crc = (ushort)((crc >> 8) ^ v);
        }
        return crc;
    }

    [Fact]
    public void RestartSendsTheNewSettingsAndTheAppShowsThemAfterReconnecting()
    {
        using var bench = new Bench("4711");
        var phone = bench.Phone;
        phone.Tap("Neustart");
        phone.WaitFor("PasswordPage");
        phone.Type("[Entry]", "4711");
        phone.Tap("Forward32");
        phone.WaitFor("RestartPage");
        phone.Tap("Kurztext");
        phone.Type("[Editor]", "Well 2");
        phone.Tap("Back32");
        phone.Tap("Interval 1");
        phone.Tap("30 s");
        phone.Tap("Back32");
        phone.Toggle("[Switch] on");   // measurement active: off
        phone.Tap("Forward32");
        phone.WaitFor("ACTION SHEET: FrageMessungStarten");
        phone.Answer("Nein");
        phone.WaitFor("ALERT: Neustart");
        phone.Answer("Ja");
        bench.WaitForRestart();

        // The short text sits at configuration offset 218, and interval 1 is stored in seconds at
        // offset 4 (30 for "30 s").
        Assert.Equal("Well 2", Text(bench.Nx.Config, 218));
        Assert.Equal(30, U16(bench.Nx.Config, 4));
        // A start time within a minute of now shows that this restart set it.
        var start = WireLogger.FromMs(WireLogger.Time6(bench.Nx.Vars, 18));
        Assert.InRange(start, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        // Bit 0x8000 of the word at Vars offset 2 stays clear because the measurement switch was
        // turned off.
        Assert.Equal(0, U16(bench.Nx.Vars, 2) & 0x8000);

        // Reopening RestartPage shows whether the app re-read the new values from the device after
        // reconnecting.
        phone.Tap("Neustart");
        phone.Type("[Entry]", "4711");
        phone.Tap("Forward32");
        phone.WaitFor("RestartPage");
        Assert.Contains("Kurztext | Well 2", phone.Screen);
        Assert.Contains("Interval 1 | 30 s", phone.Screen);
        Assert.Contains("Messung ein aus | [off]", phone.Screen);
    }

    [Fact]
    public void AWrongDevicePasswordIsRefused()
    {
        using var bench = new Bench("4711");
        var phone = bench.Phone;
        phone.Tap("Neustart");
        phone.WaitFor("PasswordPage");
        phone.Type("[Entry]", "1234");
        phone.Tap("Forward32");
        // A refused password leaves the app on the password page with the error.
        Assert.Contains("FalschesPasswort", phone.Screen);
        Assert.DoesNotContain("RestartPage", phone.Screen);
    }

    [Fact]
    public void ChannelLimitAndSniffSettingsReachTheLogger()
    {
        using var bench = new Bench();
        var phone = bench.Phone;
        phone.Tap("Neustart");
        phone.WaitFor("RestartPage");
        phone.Tap("Kanaele");
        phone.Tap("2: Level");
        phone.Tap("ObererGrenzwert");
        phone.Type("[Editor]", "5.5");
        phone.Tap("Back32");
        // The limit is shown with two decimals and the unit m, following the channel's settings.
        Assert.Contains("ObererGrenzwert | 5.50 m", phone.Screen);
        phone.Tap("Back32");
        phone.Tap("Back32");
        phone.Tap("Einschaltpegel");
        phone.Toggle("[Switch]");
        phone.Tap("Kanal");
        phone.Tap("2 - Level");
        phone.Tap("Back32");
        phone.Tap("Schwelle");
        phone.Type("[Editor]", "1.5");
        phone.Tap("Back32");
        phone.Tap("Back32");
        Assert.Contains("Einschaltpegel | Aktiviert: 1.50 m", phone.Screen);
        phone.Tap("Forward32");
        phone.WaitFor("ALERT: Neustart");
        phone.Answer("Ja");
        bench.WaitForRestart();

        // Channel 2's upper limit (configuration offset 26 + 24 + 12) is set; sniff: active, on channel 2, level 1.5.
        Assert.NotEqual(0xFFFF, U16(bench.Nx.Config, 26 + 24 + 12));
        Assert.Equal(1, bench.Nx.SysCfg[40]);
        Assert.Equal(2, bench.Nx.SysCfg[41]);
        // The sniff threshold is stored as a float at system-configuration offset 42.
        Assert.Equal(1.5f, BitConverter.ToSingle(bench.Nx.SysCfg, 42));

        phone.Tap("Neustart");
        phone.WaitFor("RestartPage");
        phone.Tap("Kanaele");
        phone.Tap("2: Level");
        Assert.Contains("ObererGrenzwert | 5.50 m", phone.Screen);
    }

    [Fact]
    public void OnlineValuesShowLiveAndAChannelIsSetToZero()
    {
        using var bench = new Bench();
        var phone = bench.Phone;
        phone.Tap("Online");
        phone.WaitFor("Temperature [°C]");
        phone.WaitFor("Level [m]");
        phone.Tap("SinglePanel32");
        phone.Pick("[Picker] 1 Sekunde", "2 Sekunden");
        Assert.DoesNotContain("SetZero32", phone.Screen); // the temperature channel may not be zeroed
        phone.Pick("1: Temperature", "2: Level [m]");
        Assert.DoesNotContain("Temperature [°C]\n", phone.Screen);
        // The value is on the line after the "Level [m]" heading; its last word is parsed with the
        // invariant culture.
        var value = phone.Screen.Split('\n').SkipWhile(l => !l.EndsWith("Level [m]")).ElementAt(1);
        // A nonzero value first makes the later zeroing visible.
        Assert.NotEqual(0.0, double.Parse(value.Trim().Split(' ').Last(), System.Globalization.CultureInfo.InvariantCulture), 2);
        phone.Tap("SetZero32");
        phone.WaitFor("0.00");
        // Both the display and the server log must show the zeroing.
        Assert.True(bench.Logged("channel 2 set to zero"));
    }

    /// <summary>
    /// A .kfg of the simple kind for the N6: 512-byte head (class N5/N6 = 0, serial xor 0x50, with
    /// header and SCR), then one field of configuration (interval 1 set to 2 min), extension and
    /// linearisation.
    /// </summary>
    static string WriteKfg(Bench bench, string serial)
    {
        var nx = bench.Nx;
        var head = new byte[512];
        // Bytes 2..9 hold the given serial xored with 0x50; head[13] = 1 marks a header, which is
        // copied to 14, and the SCR block goes to 89.
        for (int i = 0; i < 8; i++) head[2 + i] = (byte)(serial[i] ^ 0x50);
        head[13] = 1;
        nx.Header.CopyTo(head, 14);
        nx.Scr.CopyTo(head, 89);
        // A 1024-byte field holds configuration at 0, extension at 512 and linearisation at 768.
        var field = new byte[1024];
        nx.Config.CopyTo(field, 0);
        // Interval 1 becomes 120 s, so a transfer shows against the logger's own 60.
        BitConverter.GetBytes((ushort)120).CopyTo(field, 4);
        nx.Extension.CopyTo(field, 512);
        nx.Linearisation.CopyTo(field, 768);
        // The app's file prompt is answered with this path, so the file goes in the phone's data
        // folder.
        var path = Path.Combine(bench.Phone.DataFolder, "well.kfg");
        File.WriteAllBytes(path, head.Concat(field).ToArray());
        return path;
    }

    static void SendKfg(PhoneSession phone, string path)
    {
        phone.Tap("Uebertragen");
        phone.Tap("Konfiguration");
        phone.Tap("Forward32");
        phone.WaitFor("ALERT: Konfiguration");
        phone.Answer("Ja");
        // After the alert is confirmed, the path answers the file prompt that follows.
        phone.Answer(path);
    }

    [Fact]
    public void AConfigurationFileIsSentToTheLogger()
    {
        using var bench = new Bench();
        var phone = bench.Phone;
        // The serial comes from header bytes 16..23, the same device number the logger reports, so
        // the file belongs to this logger.
        SendKfg(phone, WriteKfg(bench, Encoding.ASCII.GetString(bench.Nx.Header, 16, 8)));
        bench.WaitForRestart();

        Assert.Equal(120, U16(bench.Nx.Config, 4));
        phone.Tap("Neustart");
        phone.WaitFor("RestartPage");
        Assert.Contains("Interval 1 | 2 min", phone.Screen);
    }

    [Fact]
    public void AConfigurationFileOfAnotherLoggerIsRefused()
    {
        using var bench = new Bench();
        var phone = bench.Phone;
        SendKfg(phone, WriteKfg(bench, "X6099999"));
        phone.WaitFor("FalscheKonfigurationsdatei");
        // A refused file leaves interval 1 at the logger's 60 s.
        Assert.Equal(60, U16(bench.Nx.Config, 4));
    }

    [Fact]
    public void AnExtensionFileIsSentToTheLogger()
    {
        using var bench = new Bench();
        var nx = bench.Nx;
        // A .xfg: 512-byte head (version 1, device class N6 = 13), its CRC, the extension block, its CRC.
        var head = new byte[512];
        head[0] = 1;
        head[2] = 13;
        // A clone, so nx.Extension changes only if the logger writes the sent block.
        var ext = (byte[])nx.Extension.Clone();
        BitConverter.GetBytes(12u).CopyTo(ext, 66);   // operating pressure 12 bar
        var path = Path.Combine(bench.Phone.DataFolder, "test.xfg");
        // Layout: head, its 2-byte CRC, the extension block, its 2-byte CRC.
        File.WriteAllBytes(path, head.Concat(BitConverter.GetBytes(XfgCrc(head))).Concat(ext).Concat(BitConverter.GetBytes(XfgCrc(ext))).ToArray());

        var phone = bench.Phone;
        phone.Tap("Uebertragen");
        phone.Tap("Erweiterung");
        phone.Tap("Forward32");
        phone.Answer(path);
        // Waits up to 30 s for the server's "wrote extension" log line.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!bench.Logged("wrote extension") && DateTime.UtcNow < deadline)
            phone.Do("wait 0.25");
        phone.WaitFor("== MainPage ==");

        Assert.Equal(12u, BitConverter.ToUInt32(nx.Extension, 66));
        // No alert means the app reported no error for the transfer.
        Assert.DoesNotContain("ALERT", phone.Screen);
    }
}
