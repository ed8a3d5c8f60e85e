/*
 * Runs the app's Settings pages through PhoneSession and checks both the screen texts and the
 * files the app writes into its data folder. Several tests also check that values survive Restart,
 * which starts a new process on the same folder. Edit and TapBelow are the two row gestures these
 * pages need: one opens a row's editor, the other reaches a row's switch or button, which is the
 * element numbered one past its label.
 */
using NORDELIX.Device;

namespace NORDELIX.Tests;

/// <summary>The app's start, its Settings page and what hangs off it, as a user runs them.</summary>
public class SettingsTests
{
    /// <summary>
    /// Read fresh on each call, so a check after leaving a page sees what the app wrote by then.
    /// </summary>
    static string CommModulesXml(PhoneSession phone) => File.ReadAllText(Path.Combine(phone.DataFolder, "CommModules.xml"));

    /// <summary>Taps the control on the line after the one holding the text (a row's switch or button).</summary>
    static string TapBelow(PhoneSession phone, string text) => phone.Do($"tap {phone.Find(text) + 1}");

    static string Edit(PhoneSession phone, string row, string value)
    {
        // Tapping the row opens its editor; Back32 returns to the list, and the screen returned
        // shows the new value.
        phone.Tap(row);
        phone.Type("[Editor]", value);
        return phone.Tap("Back32");
    }

    [Fact]
    public void AppStartsOnTheMainPageAndSettingsOpenChangeAndClose()
    {
        using var phone = new PhoneSession();
        Assert.Contains("== MainPage ==", phone.Screen);
        Assert.Contains("[Tile] (Connect128.png) | Verbinden", phone.Screen);
        Assert.Contains("[Tile] (LoadFile128.png) | Oeffnen", phone.Screen);

        phone.Tap("Settings32");
        // Synchronisation starts on, and one tap on its switch turns it off.
        Assert.Contains("Synchronisieren (+/- 120 s) | [on]", phone.Screen);
        TapBelow(phone, "Synchronisieren");
        Assert.Contains("Synchronisieren (+/- 120 s) | [off]", phone.Screen);
        phone.Tap("Back32");
        Assert.Contains("== MainPage ==", phone.Screen);

        // Leaving and reopening the page in the same process keeps the off state.
        phone.Tap("Settings32");
        Assert.Contains("Synchronisieren (+/- 120 s) | [off]", phone.Screen);
    }

    [Fact]
    public void SettingsKeepTheirValuesOverARestart()
    {
        using var phone = new PhoneSession();
        phone.Tap("Settings32");
        phone.Tap("Typ");
        phone.Tap("Internet/WLAN");
        phone.Tap("Back32");
        Edit(phone, "Host", "logger.example");
        Edit(phone, "Port", "9444");
        TapBelow(phone, "RfcModus");
        phone.Tap("Back32");

        // Restart ends the process and starts a new one on the same data folder, so these values
        // come back from what the app stored.
        phone.Restart();
        phone.Tap("Settings32");
        Assert.Contains("Typ | Internet/WLAN", phone.Screen);
        Assert.Contains("Host | logger.example", phone.Screen);
        Assert.Contains("Port | 9444", phone.Screen);
        Assert.Contains("RfcModus | [on]", phone.Screen);
    }

    [Fact]
    public void LanguageChosenAtFirstStartAndInSettingsChangesTheCaptions()
    {
        using var logger = new LoggerServer(0, "N6");
        logger.Start();
        var settings = PhoneSession.Tcp(logger.Port);
        // LanguageID 0 replaces the 2 PhoneSession sets by default, and the app then asks for a
        // language with an action sheet before showing its captions.
        settings["LanguageID"] = 0;
        using var phone = new PhoneSession(settings);
        Assert.Contains("ACTION SHEET", phone.Screen);
        Assert.DoesNotContain("Verbinden", phone.Screen);

        phone.Answer("English");
        // After English is chosen the tile still reads Verbinden.
        Assert.Contains("(Connect128.png) | Verbinden", phone.Screen);

        phone.Tap("Connect128");
        phone.WaitFor("Online128");
        phone.Tap("Online128");
        // The Online page's interval picker is the caption checked against the language: here it
        // reads "1 Sekunde", after switching to Polski "1 sekunda".
        Assert.Contains("[Picker] 1 Sekunde ", phone.Screen);
        phone.Tap("Back32");

        phone.Tap("Settings32");
        phone.Tap("Sprache");
        phone.Tap("Polski");
        phone.Tap("Back32");
        Assert.Contains("Sprache | Polski", phone.Screen);
        phone.Tap("Back32");

        phone.Tap("Online128");
        Assert.Contains("[Picker] 1 sekunda ", phone.Screen);
    }

    [Fact]
    public void CommModuleIsAddedEditedUsedByTheNextConnectAndDeleted()
    {
        using var logger = new LoggerServer(0, "N6");
        logger.Start();
        // With ConType 0, Connect128 shows a list that later holds the added module.
        using var phone = new PhoneSession(new Dictionary<string, object> { ["ConType"] = 0 });
        phone.Tap("Settings32");
        phone.Tap("Verbindungen |");
        phone.Tap("Add32");
        Edit(phone, "Bezeichnung", "Werkstatt");
        Edit(phone, "IP Adresse", "127.0.0.1");
        phone.Tap("Back32");
        // A new module shows port 9300 until its own port is set.
        Assert.Contains("Werkstatt | 127.0.0.1:9300", phone.Screen);

        phone.Tap("Werkstatt");
        Edit(phone, "Port", logger.Port.ToString());
        phone.Tap("Back32");
        Assert.Contains($"Werkstatt | 127.0.0.1:{logger.Port}", phone.Screen);
        phone.Tap("Back32");
        Assert.Contains("Verbindungen | 1", phone.Screen);
        phone.Tap("Back32");
        // By the time Settings is left, the module's title and port are in CommModules.xml.
        Assert.Contains($"<Port>{logger.Port}</Port>", CommModulesXml(phone));
        Assert.Contains("<Title>Werkstatt</Title>", CommModulesXml(phone));

        phone.Tap("Connect128");
        phone.Tap("Werkstatt");
        phone.WaitFor("Online128");

        phone.Tap("Settings32");
        phone.Tap("Verbindungen |");
        // After Delete32, tapping the control below a module's label removes it from the screen,
        // the count and the file.
        phone.Tap("Delete32");
        TapBelow(phone, "Werkstatt");
        Assert.DoesNotContain("Werkstatt", phone.Screen);
        phone.Tap("Back32");
        Assert.Contains("Verbindungen | 0", phone.Screen);
        Assert.DoesNotContain("Werkstatt", CommModulesXml(phone));
    }

    [Fact]
    public void BluetoothDevicesAreScannedEditedBackedUpDeletedAndRestored()
    {
        // Each --bt value hands the host a scanned device as name=address@endpoint; only the
        // NORDELIX_BT_01 device is expected in the connect list, not the printer.
        using var phone = new PhoneSession(null, "NORDELIX_BT_01=00:11:22:33:44:55@127.0.0.1:9", "Printer=00:11:22:33:44:66@127.0.0.1:9");
        phone.Tap("Connect128");
        phone.WaitFor("Refresh32");
        Assert.Contains("NORDELIX_BT_01 | CL (00:11:22:33:44:55)", phone.Screen);
        Assert.DoesNotContain("Printer", phone.Screen);

        TapBelow(phone, "NORDELIX_BT_01");
        Edit(phone, "Bezeichnung", "Werkbank");
        // The switch below BTA changes the device's kind from CL to BTA, as its row then shows.
        TapBelow(phone, "BTA");
        phone.Tap("Geschwindigkeit");
        // Schnell is stored as ReadSpeed 57600 in BluetoothInfos.xml, checked after the restart.
        phone.Tap("Schnell");
        phone.Tap("Back32");
        phone.Tap("Back32");
        Assert.Contains("Werkbank | BTA (00:11:22:33:44:55)", phone.Screen);
        phone.Tap("Back32");

        phone.Tap("Settings32");
        phone.Tap("Geraete |");
        Assert.Contains("Werkbank | BTA (00:11:22:33:44:55)", phone.Screen);
        phone.Tap("SaveFile32");
        phone.Tap("Ok32");
        // The backup is the only .txt file anywhere in the data folder.
        var backup = Directory.GetFiles(phone.DataFolder, "*.txt", SearchOption.AllDirectories).Single();
        Assert.Contains("CustomName=Werkbank", File.ReadAllText(backup));

        phone.Tap("Delete32");
        TapBelow(phone, "Werkbank");
        Assert.DoesNotContain("Werkbank", phone.Screen);
        phone.Tap("LoadFile32");
        // Restoring from the backup brings the renamed device back with its BTA kind, and it
        // survives the restart below.
        phone.Answer(backup);
        Assert.Contains("Werkbank | BTA (00:11:22:33:44:55)", phone.Screen);
        phone.Tap("Back32");
        Assert.Contains("Geraete | 1", phone.Screen);

        phone.Restart();
        phone.Tap("Settings32");
        phone.Tap("Geraete |");
        Assert.Contains("Werkbank | BTA (00:11:22:33:44:55)", phone.Screen);
        var saved = File.ReadAllText(Path.Combine(phone.DataFolder, "BluetoothInfos.xml"));
        Assert.Contains("<ReadSpeed>57600</ReadSpeed>", saved);
    }

    [Fact]
    public void ExtendedBluetoothSettingsAreKept()
    {
        using var phone = new PhoneSession();
        phone.Tap("Settings32");
        phone.Tap("ErweiterteEinstellungen");
        Edit(phone, "MTU", "185");
        // One tap turns this switch off, so it starts on.
        TapBelow(phone, "SchwacheSignalstaerkeZulassen");
        phone.Tap("Back32");

        phone.Restart();
        phone.Tap("Settings32");
        phone.Tap("ErweiterteEinstellungen");
        Assert.Contains("MTU | 185", phone.Screen);
        Assert.Contains("SchwacheSignalstaerkeZulassen | [off]", phone.Screen);
    }

    [Fact]
    public void ExtendedPermissionsLoginIsRefusedAndEverythingBehindThemStaysLocked()
    {
        using var phone = new PhoneSession();
        phone.Tap("Settings32");
        phone.Tap("Version");
        phone.Type("[Entry]", "ABC123");
        // The password field is the element numbered one past the Passwort text.
        phone.Do($"type {phone.Find("Passwort") + 1} geheim");
        phone.Tap("Aktivieren");
        // A wrong password raises an alert; after Ok the page still offers Aktivieren and none of
        // the rows behind the login.
        Assert.Contains("FalschesPasswort", phone.Screen);
        phone.Answer("Ok");
        Assert.Contains("Aktivieren", phone.Screen);
        Assert.DoesNotContain("Boot-Rechte", phone.Screen);
        Assert.DoesNotContain("Testeinstellungen", phone.Screen);
        phone.Tap("Back32");
        // The Settings page also keeps the debug and after-update rows hidden.
        Assert.DoesNotContain("Debugmeldungen", phone.Screen);
        Assert.DoesNotContain("Nach Update", phone.Screen);

        // A restart does not unlock them either.
        phone.Restart();
        phone.Tap("Settings32");
        phone.Tap("Version");
        Assert.Contains("Aktivieren", phone.Screen);
        Assert.DoesNotContain("Boot-Rechte", phone.Screen);
    }

    [Fact]
    public void HeaderTogglesBetweenTitleAndBuild()
    {
        using var phone = new PhoneSession();
        phone.Tap("Settings32");
        // The build text is the Version row's value, the part after its first bar.
        var build = phone.Screen.Split('\n').Single(l => l.Contains("[Row] Version |")).Split('|')[1].Trim();
        Assert.DoesNotContain("Standardpfad", phone.Screen);
        phone.Tap("Back32");
        // Element 2 on the Main page is the header, showing the title at first; each tap on
        // Renratix32 swaps it between title and build.
        Assert.Contains("2  NORDELIX-Soft", phone.Screen);

        phone.Tap("Renratix32");
        Assert.Contains("2  " + build, phone.Screen);
        Assert.DoesNotContain("NORDELIX-Soft", phone.Screen);
        phone.Tap("Renratix32");
        Assert.Contains("2  NORDELIX-Soft", phone.Screen);
    }
}
