/*
 * Adapts the generic logbook reader to the N7: only text and status logs are supported, with
 * status as the default. Text and status requests use the TextLog command with 'A' and 'R', and
 * deletion uses 'W'. ReadStatusLog fills the Expected, Received and Error members and passes each
 * checked record to InsertEntry. The remaining members turn an entry's 32-bit status word into
 * flag names and event texts. StatusFlag's index table drives both StatusCount and StatusName,
 * while EventCount and EventsAsText test the same nine event bits.
 */
namespace NORDELIX.DL.N7.Logbook;

using NORDELIX.DL.Logbook;
using NORDELIX.DL.Device;
using System;
using System.Collections.Generic;

//==============================================================================
// Assistant - Hilfsfunktionen für N7-Datalogger
//==============================================================================

class Assistant : NORDELIX.DL.Logbook.Assistant
{
    public Assistant(DeviceClass devclass, Control control, NORDELIX.DL.Storage.DataStorage storage) : base(devclass, control, storage)
    {
        DevClass = DeviceClass.N7;
    }

    public override EntryMode DefaultMode => EntryMode.Status;

    public override bool ModeIsSupported(EntryMode mode) => (mode == EntryMode.Text) || (mode == EntryMode.Status);

    protected override DeviceCommand RequestTextLogCommand(byte address) => new(address, (int)DeviceCommand.Code.TextLog, (byte)'A');

    protected override DeviceCommand RequestStatusLogCommand(byte address) => new(address, (int)DeviceCommand.Code.TextLog, (byte)'R');


    //------------------------------------------------------------------------------
    // Lese Statuslogbuch
    //------------------------------------------------------------------------------

    protected override bool ReadStatusLog(byte address)
    {
        // Counters and the error text are reset so that a failed read does not report values from
        // an earlier read.
        Expected = -1; Received = 0;
        Error = "";
        Control.SetProgress(0);
        bool result;
        byte b = 0;

        try
        {
            result = SendCommand(RequestStatusLogCommand(address));   // R 
            // The record count arrives as two bytes, low byte first. For example, 0x2C and 0x01
            // give 44 + 256 = 300 records.
            result = result && Control.ReadByte(ref b, 0);
            Expected = b;
            result = result && Control.ReadByte(ref b, 0);
            Expected += 256 * b;
            bool Step = result;

            const int bufsize = 6;
            var buf = new byte[bufsize];
            var time = new S104(-1);
            var status = new byte[4];
            // Each record is 6 time bytes, 4 status bytes and 1 checksum byte. The checksum is the
            // byte sum of the first 10 bytes modulo 256, so bytes summing to 0x1F3 must be
            // followed by 0xF3.
            while (Step && (Received < Expected))
            {
                // S17.1 Datensatz lesen (6 + 4 + 1)
                byte csum = 0;
                for (int j = 0; j < 6; j++)
                {
                    // Once Step is false, && skips the remaining ReadByte calls, so no further
                    // bytes are consumed.
                    Step = Step && Control.ReadByte(ref buf[j], 0);
                    csum += buf[j];
                }
                time.NBytes = buf;
                for (int j = 0; j < 4; j++)
                {
                    Step = Step && Control.ReadByte(ref status[j], 0);
                    csum += status[j];
                }
                byte csdev = 0;
                Step = Step && Control.ReadByte(ref csdev, 0);
                // A checksum mismatch ends the loop; the record is neither retried nor inserted.
                Step = Step && (csum == csdev);
                if (Step)
                {
                    Received++;
                    var entry = new Entry
                    {
                        ID = StatusIdOffset + Received,
                        DevClass = DevClass,
                        Mode = EntryMode.Status,
                        Time = time,
                        Status = BitConverter.ToUInt32(status, 0),
                    };
                    InsertEntry(entry);
                    Control.SetProgress(Received / (double)Expected, entry.Time);
                }
            } //while
            // The result is true only if every announced record arrived. Stopping at 299 of 300
            // returns false but keeps the 299 entries already inserted.
            result = (Received == Expected);
        }
        catch (Exception ex)
        {
            result = false;
            Error = ex.Message;
        }
        return result;
    } //ReadStatusLog

    /// <summary>
    /// Deletion sends 'W' followed by the byte 1. The result is true as soon as the command is
    /// accepted; the outcome of the second send is not checked.
    /// </summary>
    protected override bool DeleteStatusLog(byte address)
    {
        try
        {
            var sendcmd = new DeviceCommand(address, (int)DeviceCommand.Code.TextLog, (byte)'W');
            if (SendCommand(sendcmd))
            {
                Control.SendByte(1);
                return true;
            }
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Status 0x2A is shown as "0x0000002A"; a null entry gives an empty string.
    /// </summary>
    public override string StatusAsText(Entry entry) => (entry != null)? "0x" + entry.Status.ToString("X8") : "";

    /// <summary>
    /// Seven status flags, matching StatusFlag indices 0 to 6, for every entry.
    /// </summary>
    public override int StatusCount(Entry entry = null) => 7;

    public override uint StatusFlag(int index)
    {
        switch (index)
        {
            case 0: return (uint)LogbookFlag.Measering;
            case 1: return (uint)LogbookFlag.MMC;
            case 2: return (uint)LogbookFlag.MMCinit;
            case 3: return (uint)LogbookFlag.Alarm;
            case 4: return (uint)LogbookFlag.Battery;
            case 5: return (uint)LogbookFlag.ExtPower;
            case 6: return (uint)LogbookFlag.Modem;
            default: return 0;
        }
    } //StatusFlag

    /// <summary>
    /// The name is looked up through StatusFlag, so an index outside 0 to 6 maps to flag 0.
    /// </summary>
    public override string StatusName(int index)
    {
        var flag = (LogbookFlag)StatusFlag(index);
        switch (flag)
        {
            case LogbookFlag.Measering: return Localization.Text(IDS.Abk_Messung, true);
            case LogbookFlag.MMC: return "MMC";
            case LogbookFlag.MMCinit: return Localization.Text(IDS.MMC_Init, true);
            case LogbookFlag.Alarm: return Localization.Text(IDS.Alarm, true);
            case LogbookFlag.Battery: return "BAT";
            case LogbookFlag.ExtPower: return Localization.Text(IDS.Abk_externeSpannung, true);
            case LogbookFlag.Modem: return Localization.Text(IDS.Modem, true);
            default: return "";
        }
    } //StatusName

    /// <summary>
    /// Counts how many of the nine event bits are set; a null entry gives 0. EventsAsText adds one
    /// text for each of the same bits, so the two results agree in length.
    /// </summary>
    public override int EventCount(Entry entry)
    {
        int result = 0;
        if (entry != null)
        {
            if ((entry.Status & (uint)LogbookFlag.MeasEvent) > 0) result++;
            if ((entry.Status & (uint)LogbookFlag.UpperLimit) > 0) result++;
            if ((entry.Status & (uint)LogbookFlag.LowerLimit) > 0) result++;
            if ((entry.Status & (uint)LogbookFlag.MMCevent) > 0) result++;
            if ((entry.Status & (uint)LogbookFlag.SMSsend) > 0) result++;
            if ((entry.Status & (uint)LogbookFlag.SMSrecv) > 0) result++;
            if ((entry.Status & (uint)LogbookFlag.Params) > 0) result++;
            if ((entry.Status & (uint)LogbookFlag.Restart) > 0) result++;
            if ((entry.Status & (uint)LogbookFlag.Reset) > 0) result++;
        } //if
        return result;
    } //EventCount
    
    public override List<string> EventsAsText(Entry entry)
    {
        // The low four bits carry the channel number; status 0x...5 names channel 5 in the limit
        // and MMC texts. The upper and lower limit events share one alarm text.
        uint channel = (entry != null)? entry.Status & 0x0F : 0;
        var result = new List<string>();
        if (entry != null)
        {
            if ((entry.Status & (uint)LogbookFlag.MeasEvent) > 0) result.Add(Localization.Text(IDS.Messung_ein_aus, true));
            if ((entry.Status & (uint)LogbookFlag.UpperLimit) > 0) result.Add(string.Format(Localization.Text(IDS.Kanal_x_loest_Alarm_aus, true), channel));
            if ((entry.Status & (uint)LogbookFlag.LowerLimit) > 0) result.Add(string.Format(Localization.Text(IDS.Kanal_x_loest_Alarm_aus, true), channel));
            if ((entry.Status & (uint)LogbookFlag.MMCevent) > 0) result.Add(Localization.Text(IDS.MMC_SD_Ereignis, true) + " " + channel.ToString());
            if ((entry.Status & (uint)LogbookFlag.SMSsend) > 0) result.Add(Localization.Text(IDS.SMS_senden, true));
            if ((entry.Status & (uint)LogbookFlag.SMSrecv) > 0) result.Add(Localization.Text(IDS.SMS_empfangen, true));
            if ((entry.Status & (uint)LogbookFlag.Params) > 0) result.Add(Localization.Text(IDS.Parameteraenderung, true));
            if ((entry.Status & (uint)LogbookFlag.Restart) > 0) result.Add(Localization.Text(IDS.Messung_neu_gestartet, true));
            if ((entry.Status & (uint)LogbookFlag.Reset) > 0) result.Add(Localization.Text(IDS.ResetAusgeloest, true));
        } //if
        return result;
    } //EventsAsText

} //Assistant
