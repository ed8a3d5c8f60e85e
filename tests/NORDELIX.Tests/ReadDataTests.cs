using System.Text.RegularExpressions;
using NORDELIX.Device;

namespace NORDELIX.Tests;

/// <summary>Reading measured data from the logger, saving it, opening a data file and mailing it.</summary>
public class ReadDataTests : IDisposable
{
    /// <summary>
    /// xUnit builds a fresh instance for each test and disposes it afterwards, so each test gets
    /// its own logger; the phone reaches it through Port, not through the 0 passed here.
    /// </summary>
    readonly LoggerServer logger = new(0, "N6");
    readonly List<string> log = new();

    public ReadDataTests()
    {
        // Writes here and reads in Logged take the same lock, so a test never enumerates the list
        // while a line is being added.
        logger.Log = line => { lock (log) log.Add(line); };
        logger.Start();
    }

    public void Dispose() => logger.Dispose();

    /// <summary>
    /// Eight ASCII characters from offset 16 of the logger's header; the name plate row, the "DL N6
    /// 6.0 " device line and the mail subject all carry this text.
    /// </summary>
    string Serial => System.Text.Encoding.ASCII.GetString(((NxLogger)logger.Logger).Header, 16, 8);

    string[] Logged(string text)
    {
        lock (log) return log.Where(l => l.Contains(text)).ToArray();
    }

    /// <summary>
    /// Waiting for Disconnect32 means the connection was made before the test goes on.
    /// </summary>
    PhoneSession Connected()
    {
        var phone = new PhoneSession(PhoneSession.Tcp(logger.Port));
        phone.Tap("Connect128");
        phone.WaitFor("Disconnect32");
        return phone;
    }

    /// <summary>Reads with one of the page's buttons; the app then offers to save (its folder browser).</summary>
    static void Read(PhoneSession phone, string button)
    {
        phone.Tap(button);
        // Reading can take longer than WaitFor's default 30 s, hence 60.
        phone.WaitFor("== FilePickerPage", 60);
    }

    static string[] TableRows(PhoneSession phone)
    {
        phone.Tap("Evaluation128");
        var screen = phone.WaitFor("[Item]");
        phone.Do("back");
        // Each row loses its leading element number, so rows from two screens compare equal even
        // where the numbering differs.
        return screen.Split('\n').Where(l => l.Contains("[Item]")).Select(l => Regex.Replace(l, @"^\s*\d+\s+", "")).ToArray();
    }

    [Fact]
    public void ReadNewDataATimeRangeAndAllData()
    {
        using var phone = Connected();

        // Nothing read yet: new data is everything the logger holds.
        phone.Tap("ReadData128");
        Read(phone, "Nur neue Daten");
        // Cancelling the file picker keeps the read data in the app without writing a file.
        phone.Tap("Cancel32");

        phone.Tap("ReadData128");
        // Noon of yesterday, local time; the name plate's read range must start at this moment as
        // formatted by DateTime's default ToString.
        var from = DateTime.Now.Date.AddDays(-1).AddHours(12);
        phone.Pick("[Date]", from.ToString("yyyy-MM-dd"));
        phone.Pick("[Time]", "12:00");
        Read(phone, "] Ok");
        phone.Tap("Cancel32");
        Assert.Contains("Messdaten (ausgelesen) | " + from, phone.Tap(Serial));
        phone.Do("back");

        phone.Tap("ReadData128");
        Read(phone, "AlleDaten");
        var screen = phone.Tap("Cancel32");
        Assert.Contains("Evaluation128", screen);
        Assert.Contains("SaveFile128", screen);
        Assert.Contains("Upload128", screen);
        var plate = phone.Tap(Serial);
        // All of the logger's data was read: from its first record, give or take the one record the
        // logger may take between the name plate's reading and the data's.
        var device = Regex.Match(plate, @"Messdaten \(Geraet\) \| (.*) / .* / (\d+)");
        var read = Regex.Match(plate, @"Messdaten \(ausgelesen\) \| (.*) / .* / (\d+)");
        Assert.Equal(device.Groups[1].Value, read.Groups[1].Value);
        // One record either way of the device's count is accepted.
        Assert.InRange(int.Parse(read.Groups[2].Value), int.Parse(device.Groups[2].Value) - 1, int.Parse(device.Groups[2].Value) + 1);
    }

    [Fact]
    public void ATimeRangeAfterTheLoggersDataGetsTheAppsMessage()
    {
        using var phone = Connected();
        // Find would return only the first picker, so both [Date] elements are located here, in
        // screen order.
        var dates = Regex.Matches(phone.Tap("ReadData128"), @"^\s*(\d+)\s+\[Date\]", RegexOptions.Multiline);
        // Both dates lie a year ahead, after anything the logger holds, so the logger refuses the
        // range and the app shows its alert.
        phone.Do($"pick {dates[0].Groups[1].Value} {DateTime.Now.AddYears(1):yyyy-MM-dd}");
        phone.Do($"pick {dates[1].Groups[1].Value} {DateTime.Now.AddYears(1).AddDays(1):yyyy-MM-dd}");
        phone.Tap("] Ok");
        var screen = phone.WaitFor("ALERT", 60);
        Assert.Contains("Anfangszeit überschreitet gültigen Zeitbereich", screen);
        Assert.Contains("read data: time range refused (3)", Logged("refused").First());
    }

    [Fact]
    public void SaveThenOpenGivesTheSameRecords()
    {
        using var phone = Connected();
        phone.Tap("ReadData128");
        Read(phone, "AlleDaten");
        phone.Type("[Editor]", "Well one.nordelix");
        phone.Tap("Ok32");
        // The typed name ends up at this path inside the session's data folder.
        var path = Path.Combine(phone.DataFolder, "Android", "media", "com.nordelix.app", "Well one.nordelix");
        phone.WaitFor("SaveFile128");
        Assert.True(File.Exists(path));
        var rows = TableRows(phone);
        Assert.True(rows.Length > 2000);

        // Ejecting drops the connection, so the later table comes from the file alone; the absent
        // Disconnect32 confirms no logger is attached.
        phone.Tap("Eject32");
        phone.Tap("LoadFile128");
        phone.Answer(path);
        var screen = phone.WaitFor("Evaluation128");
        Assert.Contains("DL N6    6.0 " + Serial, screen);
        Assert.DoesNotContain("Disconnect32", screen);
        Assert.Equal(rows, TableRows(phone));
    }

    [Fact]
    public void AFileHandedToTheAppIsOpened()
    {
        using var phone = Connected();
        phone.Tap("ReadData128");
        Read(phone, "AlleDaten");
        phone.Tap("Ok32");
        phone.WaitFor("SaveFile128");
        // No name was typed, so the file carries the app's default name and is found as the only
        // .nordelix file anywhere in the data folder.
        var path = Directory.GetFiles(phone.DataFolder, "*.nordelix", SearchOption.AllDirectories).Single();

        // The connected logger is ejected and the file's data takes its place.
        phone.Do("open " + path);
        var screen = phone.WaitFor("Evaluation128");
        Assert.Contains("DL N6    6.0 " + Serial, screen);
        Assert.DoesNotContain("Disconnect32", screen);
        Assert.DoesNotContain("ReadData128", screen);
    }

    [Fact]
    public void AFileOfAnotherKindIsRefused()
    {
        // No logger here: opening a file needs no connection.
        using var phone = new PhoneSession();
        var path = Path.Combine(phone.DataFolder, "notes.txt");
        File.WriteAllText(path, "not measured data");
        phone.Tap("LoadFile128");
        var screen = phone.Answer(path);
        Assert.Contains("NichtUnterstuetzterDateityp", screen);
        Assert.DoesNotContain("Evaluation128", screen);
    }

    [Fact]
    public void EMailTheData()
    {
        using var phone = Connected();
        phone.Tap("ReadData128");
        Read(phone, "AlleDaten");
        phone.Tap("Cancel32");
        var plate = phone.Tap(Serial);
        var range = Regex.Match(plate, @"Messdaten \(ausgelesen\) \| (.*) / (.*) / ").Groups;
        phone.Do("back");

        phone.Tap("Upload128");
        var outbox = Path.Combine(phone.DataFolder, "outbox");
        // The mail shows up as one folder under outbox in the data folder; up to 10 s are allowed
        // for exactly one to appear.
        Assert.True(SpinWait.SpinUntil(() => Directory.Exists(outbox) && Directory.GetDirectories(outbox).Length == 1, 10000));
        var mail = Directory.GetDirectories(outbox).Single();
        var message = File.ReadAllText(Path.Combine(mail, "message.txt"));
        Assert.Contains("Subject: " + Serial + " Messdaten", message);
        Assert.Contains("DL N6    6.0 " + Serial, message);
        // The body holds the read range as shown on the name plate, start and end joined by " - ".
        Assert.Contains(range[1].Value + " - " + range[2].Value, message);
        var attachment = Directory.GetFiles(mail, "*.nordelix").Single();
        Assert.Contains("Attachment: " + Path.GetFileName(attachment), message);
        Assert.True(new FileInfo(attachment).Length > 1000);
    }
}
