/*
 * Runs the phone app against fake loggers and checks the evaluation table and chart, the entered
 * test protocols and the PDF exports. Each test starts its loggers through Logger, which registers
 * them for Dispose and routes their log lines into one shared list. Tests then drive the phone by
 * tapping labels, and judge the results in three ways: counting log lines, counting pixels in
 * screenshots, and reading text that pdftotext extracts from the saved PDFs. Helpers such as
 * ConnectedN7 and EnterProtocol must run in the order the tests use, because each one expects the
 * screen the previous step left open.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using NORDELIX.Device;
using SkiaSharp;

namespace NORDELIX.Tests;

/// <summary>Evaluation (table and chart), test protocol entry and the PDF export of evaluation and protocols.</summary>
public class EvaluationTests : IDisposable
{
    /// <summary>
    /// Every logger started during one test; xUnit builds a new class instance per test, so Dispose
    /// shuts down exactly that test's loggers.
    /// </summary>
    readonly List<LoggerServer> loggers = new();
    /// <summary>
    /// Log lines from every logger of the test; server threads add while the test counts, so all
    /// access locks the list itself.
    /// </summary>
    readonly List<string> log = new();

    public void Dispose() => loggers.ForEach(l => l.Dispose());

    /// <summary>
    /// The Log hook is set before Start so the first lines the logger writes are collected too; the
    /// tests connect through the Port the server reports.
    /// </summary>
    LoggerServer Logger(string kind)
    {
        var logger = new LoggerServer(0, kind);
        logger.Log = line => { lock (log) log.Add(line); };
        logger.Start();
        loggers.Add(logger);
        return logger;
    }

    /// <summary>
    /// Returns a count rather than a yes/no, so a caller can compare counts before and after an
    /// action and tell a new message from an earlier one.
    /// </summary>
    int Logged(string text)
    {
        lock (log) return log.Count(l => l.Contains(text));
    }

    static void Edit(PhoneSession phone, string row, string value)
    {
        phone.Tap(row);
        phone.Type("[Editor]", value);
        phone.Tap("Back32");
    }

    /// <summary>
    /// Taps the element listed right after the one holding the text, which is where switches and
    /// choices follow their labels.
    /// </summary>
    static string TapBelow(PhoneSession phone, string text) => phone.Do($"tap {phone.Find(text) + 1}");

    /// <summary>An N6 over TCP set in the settings: connected.</summary>
    PhoneSession ConnectedN6()
    {
        var phone = new PhoneSession(PhoneSession.Tcp(Logger("N6").Port));
        phone.Tap("Connect128");
        phone.WaitFor("Disconnect32");
        return phone;
    }

    /// <summary>An N7 through a connection (comm module) whose logger class is N7: connected.</summary>
    PhoneSession ConnectedN7()
    {
        var logger = Logger("N7");
        // ConType 0 is set in place of direct TCP; the N7 is reached through a connection entry
        // listed under its address and port.
        var phone = new PhoneSession(new Dictionary<string, object> { ["ConType"] = 0 });
        phone.Tap("Settings32");
        phone.Tap("Verbindungen |");
        phone.Tap("Add32");
        Edit(phone, "IP Adresse", "127.0.0.1");
        Edit(phone, "Port", logger.Port.ToString());
        phone.Tap("Datenlogger |");
        phone.Tap("N7");
        phone.Tap("Back32");
        phone.Tap("Back32");
        phone.Tap("Back32");
        // Four steps back lead from the logger choice to the main page, where Connect128 lists the
        // new connection.
        phone.Tap("Back32");
        phone.Tap("Connect128");
        phone.Tap($"127.0.0.1:{logger.Port}");
        phone.WaitFor("Disconnect32");
        return phone;
    }

    /// <summary>Reads all data, saves them as the app offers, and opens the evaluation.</summary>
    static void ReadAndEvaluate(PhoneSession phone)
    {
        phone.Tap("ReadData128");
        phone.Tap("AlleDaten");
        // The file picker offers a name of its own; Ok32 keeps it, and the evaluation tile is
        // waited for because it appears only once the data are saved.
        phone.WaitFor("FilePickerPage");
        phone.Tap("Ok32");
        phone.WaitFor("Evaluation128");
        phone.Tap("Evaluation128");
        phone.WaitFor("== EvaluationPage");
    }

    /// <summary>Protocol page from the main menu: norm, object, comment, section length; sent to the logger.</summary>
    void EnterProtocol(PhoneSession phone, string group, string norm, Action more = null)
    {
        phone.Tap("DORREVAN128");
        TapBelow(phone, "Forward32"); // the norm row
        TapBelow(phone, norm + " |");
        Assert.Contains($"{group} | {norm}", phone.Screen);
        phone.Tap("Allgemein |");
        Edit(phone, "Pruefobjekt |", "Ring main Zeta");
        phone.Tap("Sonstiges");
        phone.Type("[Editor]", "Comment Quokka");
        phone.Tap("Back32");
        phone.Tap("Back32");
        phone.Tap("Leitungsdaten |");
        phone.Tap("Abschnitt 1 |");
        Edit(phone, "Laenge |", "345");
        phone.Tap("Back32");
        Assert.Contains("345", phone.Screen);
        phone.Tap("Back32");
        // The callback runs with the protocol page open, after the common fields and before the
        // protocol is sent.
        more?.Invoke();
        // The count is taken before sending, so the loop below waits for a new "extension
        // received" line, polling at most 20 s; it returns either way and leaves the check to the
        // caller.
        var sent = Logged("extension received");
        phone.Tap("Forward32");
        phone.Answer("Ja");
        phone.WaitFor("== MainPage");
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (Logged("extension received") == sent && DateTime.UtcNow < deadline)
            phone.Do("wait 0.25");
    }

    static int RedPixels(string png)
    {
        // Counts strongly red pixels (red above 200, green and blue below 80) as a measure of how
        // much curve shows in the chart.
        using var bitmap = SKBitmap.Decode(png);
        return bitmap.Pixels.Count(p => p.Red > 200 && p.Green < 80 && p.Blue < 80);
    }

    /// <summary>
    /// Counts non-white pixels (red below 240) in the top 24 rows from x = 100 onward, where time
    /// mark numbers and leader lines are drawn, leaving out the value axis labels on the left; a
    /// blank band gives 0.
    /// </summary>
    static int TopBand(string png)
    {
        using var bitmap = SKBitmap.Decode(png);
        int n = 0;
        for (int y = 0; y < 24; y++)
            for (int x = 100; x < bitmap.Width; x++)
                if (bitmap.GetPixel(x, y).Red < 240) n++;
        return n;
    }

    static string PdfText(string path)
    {
        // Needs pdftotext on the PATH; "-layout" keeps table columns on one line for the regexes,
        // and "-" writes the text to standard output.
        var info = new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true };
        using var process = Process.Start(info);
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }

    /// <summary>Saves the PDF offered by the print options page; returns the file the phone opened.</summary>
    static string SavePdf(PhoneSession phone)
    {
        phone.Tap("Ok32");
        phone.Answer("Speichern");
        phone.WaitFor("FilePickerPage");
        // The phone appends one line per file it opens; the line count from before saving shows
        // when a new PDF has been opened, and the last line names it.
        var opened = Path.Combine(phone.DataFolder, "opened.txt");
        var before = File.Exists(opened) ? File.ReadAllLines(opened).Length : 0;
        phone.Tap("Ok32");
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while ((File.Exists(opened) ? File.ReadAllLines(opened).Length : 0) == before)
        {
            Assert.True(DateTime.UtcNow < deadline, "the PDF was not opened:\n" + phone.Screen);
            phone.Do("wait 0.25");
        }
        return File.ReadAllLines(opened).Last();
    }

    [Fact]
    public void TableAndChartOfReadDataWithPanAndZoom()
    {
        using var phone = ConnectedN6();
        ReadAndEvaluate(phone);
        Assert.Contains("Temperature [°C]", phone.Screen);
        Assert.Contains("Level [m]", phone.Screen);
        // A table row: date and time, temperature with one decimal, level with two decimals.
        Assert.Matches(@"\[Item\]\s+\S+ \S+\s+\d+\.\d\s+\d+\.\d\d", phone.Screen);

        phone.Tap("Info32");
        Assert.Contains("Minimalwert", phone.Screen);
        phone.Tap("Channels32");
        // Switches channel 1 off, so only the level column may stay in the table.
        TapBelow(phone, "1: Temperature");
        phone.Tap("Back32");
        Assert.DoesNotContain("Temperature [°C]", phone.Screen);
        Assert.Contains("Level [m]", phone.Screen);

        phone.Tap("Graph32");
        var shot = Path.Combine(phone.DataFolder, "chart.png");
        phone.Do($"shot {phone.Find("[Canvas]")} {shot}");
        var red = RedPixels(shot);
        // 500 red pixels is the floor for "a curve is drawn".
        Assert.True(red > 500, $"the chart shows no curve ({red} red pixels)");

        phone.Tap("Refresh32"); // normalize: the curve fills the height
        phone.Tap("Grid32");
        phone.Tap("FontInc32");
        var canvas = phone.Find("[Canvas]");
        phone.Do($"shot {canvas} {shot}");
        var normalized = RedPixels(shot);
        Assert.True(normalized > red, $"normalizing did not stretch the curve ({red} -> {normalized})");

        // A one-finger drag of 150 px to the right moves part of the normalized curve out of view,
        // so fewer red pixels remain.
        phone.Do($"touch {canvas} pressed 100 300");
        phone.Do($"touch {canvas} moved 250 300");
        phone.Do($"touch {canvas} released 250 300");
        phone.Do($"shot {canvas} {shot}");
        var panned = RedPixels(shot);
        Assert.True(panned < normalized, $"panning right did not move part of the curve out ({normalized} -> {panned})");

        phone.Tap("Normalize32"); // maximum range
        // Pointer 1 stays at x = 150 while pointer 2 moves from 250 to 350: the fingers spread
        // apart, which is a zoom-in gesture.
        phone.Do($"touch {canvas} pressed 150 300 1");
        phone.Do($"touch {canvas} pressed 250 300 2");
        phone.Do($"touch {canvas} moved 350 300 2");
        phone.Do($"touch {canvas} released 350 300 2");
        phone.Do($"touch {canvas} released 150 300 1");
        phone.Do($"shot {canvas} {shot}");
        Assert.True(RedPixels(shot) > 500, "after zooming the chart shows no curve");
        Assert.DoesNotContain("ERROR", phone.Screen);
    }

    [Fact]
    public void ProtocolEnteredReachesTheExtensionAndTheEvaluationShowsTimeMarksAndResult()
    {
        using var phone = ConnectedN7();
        EnterProtocol(phone, "W 400-2", "Normalverfahren", () =>
        {
            phone.Tap("Dauer |");
            TapBelow(phone, "Benutzerdefiniert");
            phone.Tap("Hauptpruefung |");
            phone.Pick("[Picker]", "2");
            phone.Do($"pick {phone.Find("[Picker]") + 2} 45");
            phone.Tap("Back32");
            Assert.Contains("Hauptpruefung | 02:45:00", phone.Screen);
            phone.Tap("Back32");
        });
        var extension = ((N7Logger)loggers[0].Logger).Extension;
        // The extension holds 14 durations as 32-bit values from byte 200; one must be the custom
        // main test time, 2 h 45 min = 9900 s.
        Assert.Contains(Enumerable.Range(0, 14).Select(i => BitConverter.ToUInt32(extension, 200 + 4 * i)), v => v == 2 * 3600 + 45 * 60);
        var texts = Encoding.Latin1.GetString(extension);
        Assert.Contains("Ring main Zeta", texts);
        Assert.Contains("Comment Quokka", texts);
        // The section length 345 entered on the protocol page is expected as a 32-bit value at
        // byte 12.
        Assert.Equal(345u, BitConverter.ToUInt32(extension, 12));

        ReadAndEvaluate(phone);
        Assert.True(Logged("read test phases") > 0);
        phone.Tap("TestProtocol32");
        Assert.Contains("W 400-2 | Normalverfahren", phone.Screen);
        Assert.Matches(@"Auswertung \| \S+", phone.Screen);
        phone.Tap("Back32");

        phone.Tap("Graph32");
        phone.Tap("TimeMark32");
        Assert.Contains("[on] | 1: Druckaufbau", phone.Screen);
        phone.Tap("Back32");
        var shot = Path.Combine(phone.DataFolder, "marks.png");
        phone.Do($"shot {phone.Find("[Canvas]")} {shot}");
        // The first time mark is listed as on, yet no mark is drawn until "Anzeigen" is set; this
        // shot is the baseline for the band count.
        var hidden = TopBand(shot);
        phone.Tap("TimeMark32");
        TapBelow(phone, "Anzeigen");
        phone.Tap("Back32");
        phone.Do($"shot {phone.Find("[Canvas]")} {shot}");
        // The marks' numbers and leader lines run through the top margin, right of the value axis labels.
        Assert.True(TopBand(shot) > hidden, "no time mark is drawn");
    }

    [Fact]
    public void PdfOfTableAndGraphicWithLogoIsSavedAndSent()
    {
        using var phone = ConnectedN6();
        ReadAndEvaluate(phone);
        phone.Tap("Graph32");
        var logo = Path.Combine(phone.DataFolder, "logo.png");
        // A chart screenshot serves as the logo image.
        phone.Do($"shot {phone.Find("[Canvas]")} {logo}");

        phone.Tap("SaveFile32");
        Assert.Contains("== PrintOptionsPage", phone.Screen);
        TapBelow(phone, "MitLogo");
        TapBelow(phone, "Erweitert");
        TapBelow(phone, "Minutenwerte");
        // The element two after "MitLogo" is the logo file row; answering with the path picks the
        // file.
        phone.Do($"tap {phone.Find("MitLogo") + 2}");
        phone.Answer(logo);
        Assert.Contains("Logo | (", phone.Screen);
        phone.Tap("Ausrichtung | Hochformat");
        phone.Tap("Querformat");
        phone.Tap("Back32");
        Assert.Contains("Ausrichtung | Querformat", phone.Screen);

        var pdf = SavePdf(phone);
        var text = PdfText(pdf);
        Assert.Contains("Level [m]", text);
        Assert.Contains("Datum Zeit", text);
        // With minute values every time ends in ":00" seconds.
        Assert.Matches(@"\d\d/\d\d/\d{4} \d\d:\d\d:00\s+\d+\.\d\s+\d+\.\d\d", text);

        phone.Tap("SaveFile32");
        phone.Tap("Ok32");
        phone.Answer("Versenden");
        var outbox = Path.Combine(phone.DataFolder, "outbox");
        // Polls at most 120 × 0.25 s = 30 s for the mail outbox folder to appear.
        for (int i = 0; i < 120 && !Directory.Exists(outbox); i++)
            phone.Do("wait 0.25");
        Assert.True(Directory.Exists(outbox), "no mail was composed");
        var mailed = Directory.GetFiles(outbox, "*.pdf", SearchOption.AllDirectories);
        Assert.Single(mailed);
        Assert.Contains("Level [m]", PdfText(mailed[0]));
    }

    [Fact]
    public void PrintedW400AndG469ProtocolsHoldTheEnteredValuesAndResult()
    {
        using var phone = ConnectedN7();
        foreach (var (group, norm) in new[] { ("W 400-2", "Normalverfahren"), ("G 469", "Druckmessverfahren (B 3)") })
        {
            var g469 = group == "G 469";
            // G 469 also gets a test pressure of 14 entered on the test parameter page.
            EnterProtocol(phone, group, norm, g469 ? () => { phone.Tap("Pruefparameter"); Edit(phone, "Pruefdruck |", "14"); phone.Tap("Back32"); } : null);
            ReadAndEvaluate(phone);
            phone.Tap("TestProtocol32");
            Assert.Matches(@"Auswertung \| \S+", phone.Screen);
            if (g469)
            {
                // The data hold no G 469 phases: the main test is picked by hand, from the first record at
                // 15 bar over the test time (a record a minute), so the drop is too large.
                phone.Tap("Auswertung |");
                // The test time is rounded up to whole minutes, for example 00:10:30 gives 11;
                // with one record per minute the end record lies that many rows below the start.
                var minutes = (int)Math.Ceiling(TimeSpan.Parse(Regex.Match(phone.Screen, @"Pruefzeit \| (\S+)").Groups[1].Value).TotalMinutes);
                phone.Tap("Beginn |");
                var start = Regex.Match(phone.Screen, @"(\S+ \S+)\s+15\.00 bar").Groups[1].Value;
                phone.Tap(start);
                phone.Tap("Back32");
                phone.Tap("Ende |");
                phone.Do($"tap {phone.Find(start) + minutes}");
                phone.Tap("Back32");
                phone.Tap("Back32");
                phone.Tap("Back32");
                phone.Tap("TestProtocol32");
                Assert.Contains("Auswertung | NachPruefnormUndicht", phone.Screen);
                phone.Tap("Auswertung |");
                Assert.Contains($"Beginn | {start}", phone.Screen);
                phone.Tap("Back32");
            }
            phone.Tap("SaveFile32");
            var text = PdfText(SavePdf(phone));
            if (g469)
                Assert.Contains("Ergebnis GuW Groesser", text);
            // Only the first word of the norm is looked for, for example "Druckmessverfahren".
            Assert.Contains(norm.Split(' ')[0], text);
            Assert.Contains("Ring main Zeta", text);
            Assert.Contains("Comment Quokka", text);
            Assert.Contains("345", text);
            Assert.Matches(@"Ergebnis\s+\S+", text);
            // Two steps back leave the print options and the evaluation, so the next norm starts
            // from the main page.
            phone.Tap("Back32");
            phone.Tap("Back32");
            phone.WaitFor("== MainPage");
        }
    }
}
