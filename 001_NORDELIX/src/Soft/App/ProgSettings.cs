/*
 * Persists user, communication, logger and print options in the device key-value store through
 * Xamarin.Essentials Preferences. Nearly every getter and setter goes straight to the store, so
 * nothing is cached and separate instances see the same values. Keys mostly come from nameof of
 * the property, so renaming a property leaves its stored value behind and it reads its default
 * again; PrintMeasDataMode uses the key "PrintOutputMode" instead, and DlTimeSynchronization
 * shares the DlTimeCorrection key. Enums are stored as ints, by plain cast or through a switch
 * mapping, and Language and XModemMode are views over the LanguageID and XModemModeIndex entries.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORDELIX.Soft.App;

public class ProgSettings
{
    public bool RememberPrinter
    {
        get { return Preferences.Get(nameof(RememberPrinter), false); }
        set { Preferences.Set(nameof(RememberPrinter), value); }
    }

    public int LanguageID
    {
        get { return Preferences.Get(nameof(LanguageID), 0); }
        set { Preferences.Set(nameof(LanguageID), value); }
    }

    /// <summary>
    /// Casts the stored int without a range check, so a number with no matching Language member
    /// comes back as an unnamed enum value rather than failing.
    /// </summary>
    public Language Language
    {
        get { return (Language)LanguageID; }
        set { LanguageID = (int)value; }
    }

    public bool Debugmode
    {
        get { return Preferences.Get(nameof(Debugmode), false); }
        set { Preferences.Set(nameof(Debugmode), value); }
    }

    public string UserID
    {
        get { return Preferences.Get(nameof(UserID), ""); }
        set { Preferences.Set(nameof(UserID), value); }
    }

    /// <summary>
    /// Stored as Base64 of one byte per character: "ab" becomes bytes 97, 98 and the stored text
    /// "YWI=". The getter turns each decoded byte back into the char with the same code.
    /// </summary>
    public string UserPW
    {
        get
        {
            string pw = Preferences.Get(nameof(UserPW), "");
            if (!string.IsNullOrEmpty(pw))
            {
                // Convert.FromBase64String throws FormatException if the stored text is not valid
                // Base64.
                byte[] data = System.Convert.FromBase64String(pw);
                pw = "";
                for (int i = 0; i < data.Length; i++)
                {
                    pw += System.Convert.ToChar(data[i]);
                }
            }
            // An unset or empty stored value yields the empty string.
            return string.IsNullOrEmpty(pw) ? "" : pw;
        }
        set
        {
            string base64 = "";
            // Null and empty passwords store the empty string, which the getter returns unchanged
            // as empty.
            if (!string.IsNullOrEmpty(value) && value.Length > 0)
            {
                byte[] data = new byte[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    // In the default unchecked context the cast keeps only the low eight bits of
                    // each UTF-16 char, so characters above U+00FF do not round-trip: '€' (U+20AC)
                    // is stored as 0xAC and read back as '¬'.
                    data[i] = (byte)value[i];
                }
                base64 = System.Convert.ToBase64String(data);
            }
            Preferences.Set(nameof(UserPW), base64);
        }
    }

    public bool UserActivated
    {
        get { return Preferences.Get(nameof(UserActivated), false); }
        set { Preferences.Set(nameof(UserActivated), value); }
    }

    public bool UserAppTestMode
    {
        get { return Preferences.Get(nameof(UserAppTestMode), false); }
        set { Preferences.Set(nameof(UserAppTestMode), value); }
    }

    public bool UserBootRights
    {
        get { return Preferences.Get(nameof(UserBootRights), false); }
        set { Preferences.Set(nameof(UserBootRights), value); }
    }


    // Communication
    public static bool LockedWhileConnecting
    {
        // Static, unlike most settings here, so it is read through the class. Returns true when
        // nothing has been stored.
        get { return Preferences.Get(nameof(LockedWhileConnecting), true); }
        set { Preferences.Set(nameof(LockedWhileConnecting), value); }
    }

    public static NORDELIX.Com.ConType ConType
    {
        get
        {
            // 2 is the fallback passed to Preferences.Get when the key is unset. The stored int is
            // cast to ConType without a range check.
            int num = 2;
            num = Preferences.Get(nameof(ConType), num);
            return (NORDELIX.Com.ConType)num;
        }
        set { Preferences.Set(nameof(ConType), (int)value); }
    }

    public int Comport
    {
        get { return Preferences.Get(nameof(Comport), 1); }
        set { Preferences.Set(nameof(Comport), value); }
    }

    public NORDELIX.Com.BluetoothType BtType
    {
        get
        {
            // On iOS the getter returns LE without reading the store. The setter still writes the
            // key, so a value set on iOS is stored but never returned there. Elsewhere the unset
            // default is the int 2 cast to the enum.
            if (Device.RuntimePlatform == Device.iOS) return NORDELIX.Com.BluetoothType.LE;
            int num = 2;
            num = Preferences.Get(nameof(BtType), num);
            return (NORDELIX.Com.BluetoothType)num;
        }
        set { Preferences.Set(nameof(BtType), (int)value); }
    }

    public NORDELIX.Com.BluetoothType BtSettingsType
    {
        get
        {
            // Same iOS override as BtType but with its own key, so the two Bluetooth types are
            // stored independently.
            if (Device.RuntimePlatform == Device.iOS) return NORDELIX.Com.BluetoothType.LE;
            int num = 2;
            num = Preferences.Get(nameof(BtSettingsType), num);
            return (NORDELIX.Com.BluetoothType)num;
        }
        set { Preferences.Set(nameof(BtSettingsType), (int)value); }
    }

    public int BtSearchTime
    {
        get { return Preferences.Get(nameof(BtSearchTime), 2000); }
        set { Preferences.Set(nameof(BtSearchTime), value); }
    }

    public bool BtQuicksearch
    {
        // When the key is unset, the default is decided per platform: true on Android, false
        // elsewhere. Once a value is stored, the platform no longer matters.
        get { return Preferences.Get(nameof(BtQuicksearch), (Device.RuntimePlatform == Device.Android)); }
        set { Preferences.Set(nameof(BtQuicksearch), value); }
    }

    public bool BtAutoScan
    {
        // iOS always reports true and ignores the stored value. Other platforms default to true.
        get { return (Device.RuntimePlatform == Device.iOS) ? true : Preferences.Get(nameof(BtAutoScan), true); }
        set { Preferences.Set(nameof(BtAutoScan), value); }
    }

    public bool BtShowAll
    {
        get { return Preferences.Get(nameof(BtShowAll), false); }
        set { Preferences.Set(nameof(BtShowAll), value); }
    }

    public int BtMTU
    {
        // Returns 243 until a value has been stored.
        get { return Preferences.Get(nameof(BtMTU), 243); }
        set { Preferences.Set(nameof(BtMTU), value); }
    }

    public bool BtRemember
    {
        get { return Preferences.Get(nameof(BtRemember), true); }
        set { Preferences.Set(nameof(BtRemember), value); }
    }

    /// <summary>
    /// The four obsolete search settings still read and write their keys; [Obsolete] only makes the
    /// compiler warn where they are used. The two enum ones default to the int -1 cast to
    /// BluetoothType.
    /// </summary>
    [Obsolete]
    public NORDELIX.Com.BluetoothType BtSearchBonded
    {
        get
        {
            int num = (int)-1;
            num = Preferences.Get(nameof(BtSearchBonded), num);
            return (NORDELIX.Com.BluetoothType)num;
        }
        set { Preferences.Set(nameof(BtSearchBonded), (int)value); }
    }

    [Obsolete]
    public NORDELIX.Com.BluetoothType BtSearchConnected
    {
        get
        {
            int num = (int)-1;
            num = Preferences.Get(nameof(BtSearchConnected), num);
            return (NORDELIX.Com.BluetoothType)num;
        }
        set { Preferences.Set(nameof(BtSearchConnected), (int)value); }
    }

    [Obsolete]
    public bool BtSearchAggressive
    {
        get { return Preferences.Get(nameof(BtSearchAggressive), true); }
        set { Preferences.Set(nameof(BtSearchAggressive), value); }
    }

    [Obsolete]
    public bool BtSearchCheckService
    {
        get { return Preferences.Get(nameof(BtSearchCheckService), false); }
        set { Preferences.Set(nameof(BtSearchCheckService), value); }
    }

    public string TcpHost
    {
        get { return Preferences.Get(nameof(TcpHost), ""); }
        set { Preferences.Set(nameof(TcpHost), value); }
    }

    public int TcpPort
    {
        // Returns 9300 until a port has been stored.
        get { return Preferences.Get(nameof(TcpPort), 9300); }
        set { Preferences.Set(nameof(TcpPort), value); }
    }

    public bool TcpRfcMode
    {
        get { return Preferences.Get(nameof(TcpRfcMode), false); }
        set { Preferences.Set(nameof(TcpRfcMode), value); }
    }


    // Logger
    public NORDELIX.Soft.Logger.DeviceSearchSelectMode DlSearchSelectMode
    {
        get
        {
            // Stored as an int with 0 as the unset default, and cast back without checking that a
            // member exists.
            int num = 0;
            num = Preferences.Get(nameof(DlSearchSelectMode), num);
            return (NORDELIX.Soft.Logger.DeviceSearchSelectMode)num;
        }
        set { Preferences.Set(nameof(DlSearchSelectMode), (int)value); }
    }

    /// <summary>
    /// Uses the same enum type as DlSearchSelectMode but its own key, so the two values are stored
    /// separately.
    /// </summary>
    public NORDELIX.Soft.Logger.DeviceSearchSelectMode DlSearchDevClass
    {
        get
        {
            int num = 0;
            num = Preferences.Get(nameof(DlSearchDevClass), num);
            return (NORDELIX.Soft.Logger.DeviceSearchSelectMode)num;
        }
        set { Preferences.Set(nameof(DlSearchDevClass), (int)value); }
    }

    public int DlAddress
    {
        get { return Preferences.Get(nameof(DlAddress), 0); }
        set { Preferences.Set(nameof(DlAddress), value); }
    }

    public int DlBaud
    {
        get { return Preferences.Get(nameof(DlBaud), 9600); }
        set { Preferences.Set(nameof(DlBaud), value); }
    }

    public bool DlTimeCorrection
    {
        get { return Preferences.Get(nameof(DlTimeCorrection), true); }
        set { Preferences.Set(nameof(DlTimeCorrection), value); }
    }

    /// <summary>
    /// Both accessors use the DlTimeCorrection key, so this property and DlTimeCorrection always
    /// read the same stored value, and setting either one changes both. Only this setter also
    /// pushes the value into NORDELIX.DL.Settings.TimeSynchronization.
    /// </summary>
    public bool DlTimeSynchronization
    {
        get { return Preferences.Get(nameof(DlTimeCorrection), true); }
        set { Preferences.Set(nameof(DlTimeCorrection), value); NORDELIX.DL.Settings.TimeSynchronization = value; }
    }

    /// <summary>
    /// The setters in this group also push the value into NORDELIX.DL.Settings immediately. The
    /// getters do not, so that state only matches after a set.
    /// </summary>
    public bool DlReadDataLog
    {
        get { return Preferences.Get(nameof(DlReadDataLog), false); }
        set
        {
            Preferences.Set(nameof(DlReadDataLog), value);
            NORDELIX.DL.Settings.ReadDataLog = value;
        }
    }

    public NORDELIX.DL.PreConfirmationType DlReadDataPreConfType
    {
        get
        {
            int num = 0;
            num = Preferences.Get(nameof(DlReadDataPreConfType), num);
            return (NORDELIX.DL.PreConfirmationType)num;
        }
        set
        {
            Preferences.Set(nameof(DlReadDataPreConfType), (int)value);
            NORDELIX.DL.Settings.ReadDataPreConfirmation.Type = value;
        }
    }

    public int DlReadDataPreConfCount
    {
        get { return Preferences.Get(nameof(DlReadDataPreConfCount), 3); }
        set
        {
            Preferences.Set(nameof(DlReadDataPreConfCount), value);
            NORDELIX.DL.Settings.ReadDataPreConfirmation.Count = value;
        }
    }

    public int DlReadDataPreConfFrom
    {
        get { return Preferences.Get(nameof(DlReadDataPreConfFrom), 2); }
        set
        {
            Preferences.Set(nameof(DlReadDataPreConfFrom), value);
            NORDELIX.DL.Settings.ReadDataPreConfirmation.From = value;
        }
    }

    public bool DlReadDataRequestWithRxReady
    {
        get { return Preferences.Get(nameof(DlReadDataRequestWithRxReady), false); }
        set
        {
            Preferences.Set(nameof(DlReadDataRequestWithRxReady), value);
            // Maps the bool to a request mode number: false gives 0, true gives 1.
            NORDELIX.DL.Settings.ReadDataRequestMode =  (value == false) ? 0 : 1;
        }
    }

    public int DlRestartMode
    {
        // Unlike the settings just above, this setter only stores the value and does not update
        // DL.Settings.
        get { return Preferences.Get(nameof(DlRestartMode), (int)0); }
        set { Preferences.Set(nameof(DlRestartMode), value); }
    }

    public NORDELIX.DL.ReadData.MemorySource DlReadMemory
    {
        get
        {
            // When unset, the int 1 is cast to MemorySource. The setter stores the enum's own int
            // value.
            int num = 1;
            num = Preferences.Get(nameof(DlReadMemory), num);
            return (NORDELIX.DL.ReadData.MemorySource)num;
        }
        set { Preferences.Set(nameof(DlReadMemory), (int)value); }
    }

    public NORDELIX.DL.XModemMode XModemMode
    {
        get
        {
            // Reads through XModemModeIndex, not the enum's numeric values: 1 is Force, 2 is
            // Ignore, and any other index, such as 0 or an out-of-range 7, is Auto.
            switch (this.XModemModeIndex)
            {
                case 1: return NORDELIX.DL.XModemMode.Force;
                case 2: return NORDELIX.DL.XModemMode.Ignore;
                default: return NORDELIX.DL.XModemMode.Auto;
            }
        }
        set
        {
            // Reverse of the getter's mapping. Auto and any value not listed store index 0, so a
            // set followed by a get returns Auto for them.
            switch (value)
            {
                case NORDELIX.DL.XModemMode.Force: this.XModemModeIndex = 1; break;
                case NORDELIX.DL.XModemMode.Ignore: this.XModemModeIndex = 2; break;
                default: this.XModemModeIndex = 0; break;
            }
        }
    }

    /// <summary>
    /// Holds the stored number behind XModemMode; writing 1 here has the same effect as setting
    /// XModemMode to Force.
    /// </summary>
    public int XModemModeIndex
    {
        get { return Preferences.Get(nameof(XModemModeIndex), 0); }
        set { Preferences.Set(nameof(XModemModeIndex), value); }
    }

    public int LastSelectedDriveIndex
    {
        get { return Preferences.Get(nameof(LastSelectedDriveIndex), 0); }
        set { Preferences.Set(nameof(LastSelectedDriveIndex), value); }
    }

    public NORDELIX.DL.Interval OnlineInterval
    {
        get
        {
            // Only Ticks is persisted, as a long under this key, defaulting to the ticks of
            // Intervals.Second. Each get builds a new Interval with only Ticks assigned.
            NORDELIX.DL.Interval interval = new() {
                Ticks = Preferences.Get(nameof(OnlineInterval), NORDELIX.DL.Intervals.Second.Ticks)
            };
            return interval;
        }
        set
        {
            Preferences.Set(nameof(OnlineInterval), value.Ticks);
        }
    }

    public bool OnlineSingleMode
    {
        get { return Preferences.Get(nameof(OnlineSingleMode), false); }
        set { Preferences.Set(nameof(OnlineSingleMode), value); }
    }

    public bool OnlineSingleShowTime
    {
        get { return Preferences.Get(nameof(OnlineSingleShowTime), false); }
        set { Preferences.Set(nameof(OnlineSingleShowTime), value); }
    }

    public bool OnlineMultiShowTime
    {
        get { return Preferences.Get(nameof(OnlineMultiShowTime), true); }
        set { Preferences.Set(nameof(OnlineMultiShowTime), value); }
    }

    public int OnlineColsLandscape
    {
        get { return Preferences.Get(nameof(OnlineColsLandscape), 3); }
        set { Preferences.Set(nameof(OnlineColsLandscape), value); }
    }

    public int OnlineColsPortrait
    {
        get { return Preferences.Get(nameof(OnlineColsPortrait), 2); }
        set { Preferences.Set(nameof(OnlineColsPortrait), value); }
    }

    public int GraphicFontSize
    {
        get { return Preferences.Get(nameof(GraphicFontSize), 16); }
        set { Preferences.Set(nameof(GraphicFontSize), value); }
    }
    /// <summary>
    /// Fixed at true, with no stored key and no setter.
    /// </summary>
    public bool UseStandardEmailApp { get { return true; } }
    public string LastRecipient
    {
        get { return Preferences.Get(nameof(LastRecipient), ""); }
        set { Preferences.Set(nameof(LastRecipient), value); }
    }

    public bool WaitAfterBoot
    {
        get { return Preferences.Get(nameof(WaitAfterBoot), true); }
        set { Preferences.Set(nameof(WaitAfterBoot), value); }
    }

    public bool RestartAfterBoot
    {
        get { return Preferences.Get(nameof(RestartAfterBoot), true); }
        set { Preferences.Set(nameof(RestartAfterBoot), value); }
    }


    // Printer
    public bool PrintExtendedSettings
    {
        get { return Preferences.Get(nameof(PrintExtendedSettings), false); }
        set { Preferences.Set(nameof(PrintExtendedSettings), value); }
    }

    public bool PrintOpenFileAfterSaving
    {
        get { return Preferences.Get(nameof(PrintOpenFileAfterSaving), true); }
        set { Preferences.Set(nameof(PrintOpenFileAfterSaving), value); }
    }

    public PrintMeasDataMode PrintMeasDataMode
    {
        get
        {
            // Uses the key "PrintOutputMode" rather than the property name. Unset reads as 3,
            // GraphicsAndTable, and any int outside -1 to 3 also reads as GraphicsAndTable.
            switch (Preferences.Get("PrintOutputMode", 3))
            {
                case -1: return NORDELIX.Soft.App.PrintMeasDataMode.None;
                case 0: return NORDELIX.Soft.App.PrintMeasDataMode.Table;
                case 1: return NORDELIX.Soft.App.PrintMeasDataMode.Graphic;
                case 2: return NORDELIX.Soft.App.PrintMeasDataMode.Graphics;
                case 3: return NORDELIX.Soft.App.PrintMeasDataMode.GraphicsAndTable;
                default: return NORDELIX.Soft.App.PrintMeasDataMode.GraphicsAndTable;
            }
        }
        set
        {
            // num starts at -1, so an enum value not handled below is stored as -1 and reads back
            // as None.
            int num = -1;
            switch (value)
            {
                case NORDELIX.Soft.App.PrintMeasDataMode.None: num = -1; break;
                case NORDELIX.Soft.App.PrintMeasDataMode.Table: num = 0; break;
                case NORDELIX.Soft.App.PrintMeasDataMode.Graphic: num = 1; break;
                case NORDELIX.Soft.App.PrintMeasDataMode.Graphics: num = 2; break;
                case NORDELIX.Soft.App.PrintMeasDataMode.GraphicsAndTable: num = 3; break;
            }
            Preferences.Set("PrintOutputMode", num);
        }
    }

    public bool PrintProtocol
    {
        get { return Preferences.Get(nameof(PrintProtocol), true); }
        set { Preferences.Set(nameof(PrintProtocol), value); }
    }

    public bool PrintTestResult
    {
        get { return Preferences.Get(nameof(PrintTestResult), true); }
        set { Preferences.Set(nameof(PrintTestResult), value); }
    }

    public PrintMeasDataMode PrintProtocolMeasDataMode
    {
        get
        {
            // Same mapping as PrintMeasDataMode under its own key, but the unset default is -1, so
            // it starts as None.
            switch (Preferences.Get(nameof(PrintProtocolMeasDataMode), (int)(-1)))
            {
                case -1: return NORDELIX.Soft.App.PrintMeasDataMode.None;
                case 0: return NORDELIX.Soft.App.PrintMeasDataMode.Table;
                case 1: return NORDELIX.Soft.App.PrintMeasDataMode.Graphic;
                case 2: return NORDELIX.Soft.App.PrintMeasDataMode.Graphics;
                case 3: return NORDELIX.Soft.App.PrintMeasDataMode.GraphicsAndTable;
                default: return NORDELIX.Soft.App.PrintMeasDataMode.GraphicsAndTable;
            }
        }
        set
        {
            int num = -1;
            switch (value)
            {
                case NORDELIX.Soft.App.PrintMeasDataMode.None: num = -1; break;
                case NORDELIX.Soft.App.PrintMeasDataMode.Table: num = 0; break;
                case NORDELIX.Soft.App.PrintMeasDataMode.Graphic: num = 1; break;
                case NORDELIX.Soft.App.PrintMeasDataMode.Graphics: num = 2; break;
                case NORDELIX.Soft.App.PrintMeasDataMode.GraphicsAndTable: num = 3; break;
            }
            Preferences.Set(nameof(PrintProtocolMeasDataMode), num);
        }
    }

    public int PrintMeanInterval
    {
        get { return Preferences.Get(nameof(PrintMeanInterval), 0); }
        set { Preferences.Set(nameof(PrintMeanInterval), value); }
    }

    public NORDELIX.Sys.Printer.Orientation PrintTableOrientation
    {
        get
        {
            // Unset reads as 0, Portrait. Any stored number other than 0 or 1 reads as Automatic.
            switch (Preferences.Get(nameof(PrintTableOrientation), (int)(0)))
            {
                case 0: return NORDELIX.Sys.Printer.Orientation.Portrait;
                case 1: return NORDELIX.Sys.Printer.Orientation.Landscape;
                default: return NORDELIX.Sys.Printer.Orientation.Automatic;
            }
        }
        set
        {
            // A value outside the three listed members writes nothing, so the previously stored
            // orientation stays in place.
            switch (value)
            {
                case NORDELIX.Sys.Printer.Orientation.Portrait: Preferences.Set(nameof(PrintTableOrientation), 0); break;
                case NORDELIX.Sys.Printer.Orientation.Landscape: Preferences.Set(nameof(PrintTableOrientation), 1); break;
                case NORDELIX.Sys.Printer.Orientation.Automatic: Preferences.Set(nameof(PrintTableOrientation), 2); break;
            }
        }
    }
    public bool PrintTableGrid
    {
        get { return Preferences.Get(nameof(PrintTableGrid), false); }
        set { Preferences.Set(nameof(PrintTableGrid), value); }
    }
    public int PrintTableFontSize
    {
        get { return Preferences.Get(nameof(PrintTableFontSize), 10); }
        set { Preferences.Set(nameof(PrintTableFontSize), value); }
    }

    public int PrintGraphicPerPage
    {
        // Returns 1 until a value has been stored.
        get { return Preferences.Get(nameof(PrintGraphicPerPage), 1); }
        set { Preferences.Set(nameof(PrintGraphicPerPage), value); }
    }
    public NORDELIX.Sys.Printer.Orientation PrintGraphicOrientation
    {
        get
        {
            // Same mapping as the table orientation, but the unset default is 2, Automatic.
            switch (Preferences.Get(nameof(PrintGraphicOrientation), (int)(2)))
            {
                case 0: return NORDELIX.Sys.Printer.Orientation.Portrait;
                case 1: return NORDELIX.Sys.Printer.Orientation.Landscape;
                default: return NORDELIX.Sys.Printer.Orientation.Automatic;
            }
        }
        set
        {
            switch (value)
            {
                case NORDELIX.Sys.Printer.Orientation.Portrait: Preferences.Set(nameof(PrintGraphicOrientation), 0); break;
                case NORDELIX.Sys.Printer.Orientation.Landscape: Preferences.Set(nameof(PrintGraphicOrientation), 1); break;
                case NORDELIX.Sys.Printer.Orientation.Automatic: Preferences.Set(nameof(PrintGraphicOrientation), 2); break;
            }
        }
    }

    public bool PrintGraphicGrid
    {
        get { return Preferences.Get(nameof(PrintGraphicGrid), false); }
        set { Preferences.Set(nameof(PrintGraphicGrid), value); }
    }

    public bool PrintGraphicTimeMarks
    {
        get { return Preferences.Get(nameof(PrintGraphicTimeMarks), false); }
        set { Preferences.Set(nameof(PrintGraphicTimeMarks), value); }
    }

    public bool PrintGraphicMinMaxZoom
    {
        get { return Preferences.Get(nameof(PrintGraphicMinMaxZoom), false); }
        set { Preferences.Set(nameof(PrintGraphicMinMaxZoom), value); }
    }


    public int PrintLogoMode
    {
        get { return Preferences.Get(nameof(PrintLogoMode), 0); }
        set { Preferences.Set(nameof(PrintLogoMode), value); }
    }

    public string PrintLogoPath
    {
        get { return Preferences.Get(nameof(PrintLogoPath), ""); }
        set { Preferences.Set(nameof(PrintLogoPath), value); }
    }

    public int PrintLogoWidth
    {
        // Returns 800 until stored; the height below likewise returns 200.
        get { return Preferences.Get(nameof(PrintLogoWidth), 800); }
        set { Preferences.Set(nameof(PrintLogoWidth), value); }
    }

    public int PrintLogoHeight
    {
        get { return Preferences.Get(nameof(PrintLogoHeight), 200); }
        set { Preferences.Set(nameof(PrintLogoHeight), value); }
    }

    public int PrintLogoRatioMode
    {
        get { return Preferences.Get(nameof(PrintLogoRatioMode), 0); }
        set { Preferences.Set(nameof(PrintLogoRatioMode), value); }
    }
}
