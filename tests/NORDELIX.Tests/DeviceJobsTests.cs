using System.Text;
using NORDELIX.Device;

namespace NORDELIX.Tests;

/// <summary>Logbook, firmware update (boot) of an N6 and an N7, and the iModem configuration.</summary>
public class DeviceJobsTests
{
    static void WaitUntil(Func<bool> condition, string what, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException(what + " did not happen within " + seconds + " s");
            Thread.Sleep(100);
        }
    }

    /// <summary>A phone set up for TCP to the logger, connected.</summary>
    static PhoneSession Connected(LoggerServer server, Dictionary<string, object> more = null)
    {
        var settings = PhoneSession.Tcp(server.Port);
        foreach (var kv in more ?? new Dictionary<string, object>())
            settings[kv.Key] = kv.Value;
        var phone = new PhoneSession(settings);
        phone.Tap("Connect128");
        phone.WaitFor("Disconnect32");
        return phone;
    }

    /// <summary>Tile "send to device" -> Update, the restart warning answered, the .bin file picked.</summary>
    static void StartUpdate(PhoneSession phone, string file, string target = null)
    {
        phone.Tap("Boot128");
        phone.Tap("Update");
        phone.Tap("Forward32");
        Assert.Contains("Neustartwarnung", phone.Screen);
        phone.Answer("Ja");
        if (target != null)
        {
            Assert.Contains("-- ACTION SHEET: Modultyp", phone.Screen);
            phone.Answer(target);
        }
        Assert.Contains("-- FILE PICKER", phone.Screen);
        phone.Answer(file);
    }

    static string BootFile(PhoneSession phone, string name, int size)
    {
        var path = Path.Combine(phone.DataFolder, name);
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
        return path;
    }

    [Fact]
    public void LogbookIsReadAndSaved()
    {
        using var server = new LoggerServer(0, "N6");
        server.Start();
        using var phone = Connected(server);
        phone.Tap("Logbook128");

        // The N6 opens on its status log.
        phone.Tap("ReadData32");
        var status = phone.WaitFor("Messung neu gestartet");
        Assert.Contains("ResetAusgeloest", status);
        // Deleting needs boot rights, an extended permission that stays locked.
        Assert.DoesNotContain("Disconnect32", status);

        phone.Tap("SaveFile32");
        phone.Type("[Editor]", "logbook.txt");
        phone.Tap("Ok32");
        var saved = Directory.GetFiles(phone.DataFolder, "logbook.txt", SearchOption.AllDirectories).Single();
        var lines = File.ReadAllLines(saved);
        Assert.StartsWith("DL N6", lines[0]);
        Assert.Contains(lines, l => l.Contains("0x8008") && l.Contains("Messung neu gestartet"));

        phone.Tap("TextMode32");
        phone.Tap("ReadData32");
        phone.WaitFor("Measurement started");
    }

    [Fact]
    public void FirmwareUpdateOfAnN6()
    {
        using var server = new LoggerServer(0, "N6");
        server.Start();
        var nx = (NxLogger)server.Logger;
        using var phone = Connected(server);
        // The N6 boot assistant's rules: hardware version 6 in the SCR picks the flash-mode name
        // "N6x_6" + boot sub-version (0 here) + ".bin", compared case-sensitively with the picked
        // file's name; its size check only asks for a file that is not empty.
        StartUpdate(phone, BootFile(phone, "N6x_60.bin", 10240));
        var result = phone.WaitFor("-- ALERT: Update", 60);
        Assert.Contains("   Ok\n", result);
        Assert.Equal(1, nx.FirmwareUpdates);
        Assert.Equal(10240, nx.FirmwareBytesReceived);
    }

    [Fact]
    public void FirmwareUpdateOfAnN7WithItsTarget()
    {
        using var server = new LoggerServer(0, "N7");
        var n7 = (N7Logger)server.Logger;
        // A plain N7 (an MPK, serial number with 'P', takes "update.tar" instead).
        n7.SetSerialNumber("N7004711");
        server.Start();
        // The N7 is chosen in a connection of the connection manager.
        using var phone = new PhoneSession(new Dictionary<string, object> { ["ConType"] = 0 });
        phone.Tap("Settings32");
        phone.Tap("Verbindungen |");
        phone.Tap("Add32");
        foreach (var (row, value) in new[] { ("IP Adresse", "127.0.0.1"), ("Port", server.Port.ToString()) })
        {
            phone.Tap(row);
            phone.Type("[Editor]", value);
            phone.Do("back");
        }
        phone.Tap("Datenlogger");
        phone.Tap("N7");
        phone.Do("back");
        phone.Tap("Back32");
        phone.Tap("Back32");
        phone.Tap("Back32");
        phone.Tap("Connect128");
        phone.Tap("N7 @0");
        phone.WaitFor("Disconnect32");
        Assert.Contains("-N7 V7.1 N7004711", phone.Screen);

        // The N7 boot assistant's rules: the central module alone (ZM) is "N7_ZM", then "_7" and
        // the header's sub-version 1, then ".bin", compared case-sensitively; any size but 0.
        StartUpdate(phone, BootFile(phone, "N7_ZM_71.bin", 8192), "Zentralmodul (ZM)");
        var result = phone.WaitFor("-- ALERT: Update", 60);
        Assert.Contains("   Ok\n", result);
        Assert.Equal(1, n7.FirmwareUpdates);
        Assert.Equal(8192, n7.FirmwareBytesReceived);
    }

    [Fact]
    public void BootFileOfAnotherNameIsRefused()
    {
        using var server = new LoggerServer(0, "N6");
        server.Start();
        var nx = (NxLogger)server.Logger;
        using var phone = Connected(server);
        StartUpdate(phone, BootFile(phone, "N6x_50.bin", 10240));
        phone.WaitFor("Erwartet: N6x_60.bin");
        // Going on anyway: the boot assistant's own name check refuses the file.
        phone.Answer("Weiter");
        Assert.Contains("[E6]", phone.WaitFor("-- ALERT: Update"));
        Assert.Equal(0, nx.FirmwareUpdates);
    }

    [Fact]
    public void EmptyBootFileIsRefused()
    {
        using var server = new LoggerServer(0, "N6");
        server.Start();
        var nx = (NxLogger)server.Logger;
        using var phone = Connected(server);
        StartUpdate(phone, BootFile(phone, "N6x_60.bin", 0));
        Assert.Contains("[E-8]", phone.WaitFor("-- ALERT: Update"));
        Assert.Equal(0, nx.FirmwareUpdates);
    }

    static string[] ModemTexts(byte[] config)
    {
        var texts = new List<string>();
        var s = new StringBuilder();
        for (int p = 128; p < config.Length && texts.Count < 52; p++)
        {
            if (config[p] == 0) { texts.Add(s.ToString()); s.Clear(); }
            else s.Append((char)config[p]);
        }
        return texts.ToArray();
    }

    [Fact]
    public void ModemConfigurationReachesTheIModem()
    {
        using var server = new LoggerServer(0, "iModem");
        server.Start();
        var modem = (IModemLogger)server.Logger;
        using var phone = Connected(server, new() { ["DlSearchSelectMode"] = 1 });
        phone.Tap("Modem128");
        Assert.Contains("iModem V4.2 M3008150", phone.Screen);

        phone.Tap("PIN");
        phone.Type("[Entry]", "4321");
        phone.Do("back");

        // The battery charge is set on the iModem at once.
        phone.Tap("Batterie");
        phone.Tap("Status");
        phone.Type("[Editor]", "500");
        phone.Do("back");
        phone.Tap("AufXmAhSetzen");
        phone.Answer("Ok");
        Assert.Equal(500, modem.Vars[20] | modem.Vars[21] << 8);
        phone.Tap("Back32");

        phone.Tap("Zeitfenster");
        phone.Tap("Montag");
        phone.Tap("Dauer");
        phone.Pick("[Picker] 15", "30");
        phone.Do("back");
        phone.Tap("Back32");
        phone.Tap("Back32");

        phone.Tap("Empfaenger");
        phone.Tap("Empfaenger 2");
        phone.Tap("Rufnummer");
        phone.Type("[Editor]", "+491709999999");
        phone.Do("back");
        phone.Tap("Back32");
        phone.Tap("Back32");

        phone.Tap("Ereignisse");
        phone.Do($"toggle {phone.Find("Geraetealarm") + 1}");
        phone.Tap("Back32");

        phone.Tap("Forward32");
        WaitUntil(() => ModemTexts(modem.Config)[28] == "4321", "configuration received");
        var texts = ModemTexts(modem.Config);
        Assert.Equal("+491709999999", texts[3]);
        // Monday's first frame (day slot 2 from byte 16): start 08:00, duration 00:30.
        Assert.Equal(new byte[] { 8, 0, 0, 30 }, modem.Config[32..36]);
        // The device alarm (flag 0x08) joins the active events.
        Assert.Equal(0x01 | 0x02 | 0x04 | 0x08, modem.Config[6]);
        Assert.Contains("== MainPage", phone.WaitFor("Modem128"));
    }
}
