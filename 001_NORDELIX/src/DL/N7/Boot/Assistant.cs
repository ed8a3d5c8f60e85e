/*
 * Supplies the N7 side of the firmware update: version titles, boot class and transfer mode taken
 * from the connected device, the update file name, the image transfer and a readiness check
 * afterwards. DetermineDeviceParameter stores BootClass, SubVersion, TargetMode and XModem in
 * Parameter. DetermineFileName and SendUpdate then read those fields, so that call has to come
 * first. SendUpdate uses an XModem transfer when the device firmware is 2.1.13 or later. Otherwise
 * it streams the image byte by byte with a 16-bit checksum handshake every 512 bytes.
 * Parameter.Speed sets the transfer baud rate, and the byte-wise path restores the previous rate
 * when it ends.
 */
using System;
using NORDELIX.DL.Device;
using NORDELIX.DL.Boot;
using NORDELIX.DL.NX;

namespace NORDELIX.DL.N7.Boot;

public class Assistant : NORDELIX.DL.Boot.Assistant
{
    public Assistant(Parameter parameter) : base(parameter)
    {
        DevClass = DeviceClass.N7;
    }

    /// <summary>
    /// A subversion of -1 gives the full device title, which depends on the boot class. Values 0 to
    /// 11 have named variants. Any other non-negative value falls back to "7.&lt;n&gt;", so 15
    /// gives "7.15". Any other negative value gives the Multilogger title whatever the boot class.
    /// </summary>
    public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1) // subversion -1: complete title
    {
        switch (subversion)
        {
            case -1:    // complete title
                return (bootclass == DeviceBootClass.N7_MPK)? "DL N7 - MPK" : "DL N7 - Multilogger";

            case 0:
                return "7.0 Prototyp";
            case 1:
                return "7.1 Basisversion";
            case 2:
                return "7.2 RLBK-Version";
            case 3:
                return "7.3 RLBK-Version mit BT";
            case 4:
                return "7.4 EnVIstOr";
            case 5:
                return "7.5 Ex1";
            case 6:
                return "7.6 HBA (Horizontalbohranlagen)";
            case 7:
                return "7.7 XPort";
            case 8:
                return "7.8 N7/100";
            case 9:
                return "7.9 TF";
            case 10:
                return "7.10 BAT";    
            case 11:
                return "7.11 mit WLAN-Modul";

            default:
                return (subversion >= 0)? "7." + subversion.ToString() : "DL N7 - Multilogger";
        }
    }

    /// <summary>
    /// Fixed at 100 for both N7 boot classes.
    /// </summary>
    public override int SubVersionCount(DeviceBootClass bootclass) => 100;

    /// <summary>
    /// The MPK flag in the device's SCR selects the MPK boot class, which later makes
    /// DetermineFileName choose "update.tar".
    /// </summary>
    public static DeviceBootClass DetermineBootClass(Datalogger device) =>
        (device.SCR.IsMPK)? DeviceBootClass.N7_MPK : DeviceBootClass.N7;

    protected override void DetermineDeviceParameter(DL.Device.Datalogger device)
    {
        base.DetermineDeviceParameter(device);
        // Throws InvalidCastException if the device is not an N7 Datalogger.
        Datalogger N7 = (Datalogger)device;

        Parameter.BootClass = DetermineBootClass(N7);
        Parameter.SubVersion = N7.Header.Subversion;
        // With TargetMode 0, DetermineFileName builds an "N7_ZD..." name and the byte-wise sender
        // uses the 'W' command.
        Parameter.TargetMode = 0;
        // XModem is chosen for firmware 2.1.13 or later; a header reporting 2.1.12 keeps the
        // byte-wise protocol.
        Parameter.XModem = N7.Header.Firmware.CompareTo(new Version(2, 1, 13)) >= 0;
        base.DetermineDeviceParameter(device);
    }

    public override string DetermineFileName()
    {
        string result;

        // The MPK boot class wins over everything else. TargetMode 2 comes next and only
        // distinguishes subversion 8. Every other case builds a name from the mode prefix and the
        // subversion.
        if (Parameter.BootClass == DeviceBootClass.N7_MPK)
            result = "update.tar";
        else if (Parameter.TargetMode == 2)
            result = (Parameter.SubVersion != 8)? "N7_DM_SD.BIN" : "N7_DM_78.BIN";
        else
        {
            // TargetMode 0 gives "N7_ZD"; any other mode that reaches this branch gives "N7_ZM".
            result = (Parameter.TargetMode == 0)? "N7_ZD" : "N7_ZM";
            // Subversion 0 or below gives "N7_ZD_SD.bin" and 3 gives "N7_ZD_73.bin". From 10
            // upward no underscore is inserted, so 11 gives "N7_ZD711.bin".
            if (Parameter.SubVersion <= 0)
                result += "_SD";
            else if ((Parameter.SubVersion > 0) && (Parameter.SubVersion <= 9))
                result += "_7" + Parameter.SubVersion.ToString();
            else
                result += "7" + Parameter.SubVersion.ToString();
            result += ".bin";
        }

        return result;
    }

    /// <summary>
    /// Parameter.XModem must already have been set by DetermineDeviceParameter.
    /// </summary>
    public override ErrorCode SendUpdate(DL.Device.Datalogger device, byte addr, BootFileInfo file) =>
        Parameter.XModem? SendUpdateXModem(device, addr, file.Data) : SendUpdateStandard(device, addr, file.Data);

    /// <summary>
    /// The sequence is: send the FileAccess command, send 6 bytes of block info and wait for a zero
    /// reply byte, switch the baud rate, then stream the data. After each 512 bytes, and after the
    /// last byte, it sends the block checksum and waits for a zero reply. The first failure ends
    /// the loop. The original baud rate and a progress of 1 are restored on every path, including
    /// exceptions.
    /// </summary>
    protected ErrorCode SendUpdateStandard(Device.Datalogger device, byte addr, byte[] data)
    {
        ErrorCode result = ErrorCode.OK;
        byte Data;
        long i, Expected;
        ushort Checksum;

        device.Control.SetProgress(0);

        // baud-rate merken
        int BaudOriginal = device.Control.CurrentBaud;

        try
        {
            // The baud code is the rate divided by 100, sent low byte first. For example, 115200
            // gives 1152 (0x0480), sent as 0x80 then 0x04. A negative Speed falls back to the
            // current rate.
            int BaudCode = ((Parameter.Speed >= 0)? Parameter.Speed : BaudOriginal) / 100;
            byte[] BootBuf = new byte[6];
            BootBuf[0] = (byte)(BaudCode & 0x00FF);
            BootBuf[1] = (byte)((BaudCode & 0xFF00) >> 8);
            // The length field is the data length minus 512, as four little-endian bytes. A
            // 66048-byte image announces 65536, sent as 00 00 01 00, although the loop below
            // streams all 66048 bytes.
            i = data.Length - 512;
            BootBuf[2] = (byte)(i & 0xFF);
            BootBuf[3] = (byte)((i & 0xFF00) >> 8);
            BootBuf[4] = (byte)((i & 0xFF0000) >> 16);
            BootBuf[5] = (byte)((i & 0xFF000000) >> 24);

            // Kommando an N7 schicken
            Data = ((Parameter.TargetMode == 2)? (byte)'D' : (byte)'W');
            // The command byte is 'D' for TargetMode 2 and 'W' for every other mode.
            var c = new DeviceCommand(addr, (int)DeviceCommand.Code.FileAccess, Data);
            if (device.SendCommand(c))
            {
                // Block-Info schicken
                if (device.Control.SendDataEx(BootBuf, 6, 3000) == 6)
                {
                    // Antwort vom N7 empfangen
                    Data = 0xFF;
                    // Any non-zero reply byte counts as SendError; no reply at all gives
                    // ReceiveError.
                    if (device.Control.ReadByte(ref Data, 0))
                    {
                        // Fehlerabfrage
                        if (Data != 0)
                            result = ErrorCode.SendError;
                    }
                    else
                        result = ErrorCode.ReceiveError;
                }
                else
                    result = ErrorCode.SendError;
            }
            else
                result = ErrorCode.NoAnswer;

            // The baud rate is switched only after the device has accepted the block info.
            if (result == ErrorCode.OK)
            {
                // Baudrate auf Updaten umschalten
                device.Control.ChangeBaud(Parameter.Speed);
                device.Control.Delay(500);

                Expected = data.Length;
                i = 0;
                Checksum = 0;
                ulong nChunk = 512;
                // The index i advances only after SendHiLo succeeds, so a send failure stops the
                // loop without skipping a byte.
                while ((i < Expected) && (result == ErrorCode.OK))
                {
                    Data = data[i];
                    // The checksum is a 16-bit byte sum that wraps modulo 65536 and is reset after
                    // each acknowledged block, so it covers only the current block.
                    Checksum += Data;

                    // Datenblock an N7 schicken
                    if (device.Control.IsCancelled)
                        result = ErrorCode.Cancelled;
                    else
                    if (device.Control.SendHiLo(Data))
                    {
                        // Datenzähler und Blockcounter erhöhen
                        i++;
                        // The block counter starts at 512 and is reset to 512 only after a zero
                        // reply.
                        nChunk--;
                        // The checksum handshake runs when the block counter reaches zero
                        // or at the last byte.
                        if ((nChunk == 0) || (i == Expected))
                        {
                            // Cancellation is checked again here so that a cancelled transfer does
                            // not send a checksum.
                            if (device.Control.IsCancelled)
                                result = ErrorCode.Cancelled;
                            else
                            {
                                // Block auf N7 übertragen
                                device.Control.Delay(6);
                                // The checksum goes out low byte first; a block summing to 0x1234
                                // sends 0x34 and then 0x12.
                                Data = (byte)(Checksum & 0x00FF);
                                device.Control.SendByte(Data);

                                Data = (byte)((Checksum >> 8) & 0x00FF);
                                device.Control.SendByte(Data);

                                // Antwort vom N7 empfangen
                                Data = 0xFF;
                                // A non-zero reply to a block checksum gives TransferError; no
                                // reply gives ReceiveError.
                                if (device.Control.ReadByte(ref Data, 0))
                                {
                                    // Fehlerabfrage
                                    if (Data == 0)
                                    {
                                        // Blockcounter und Checksumme zurücksetzen
                                        nChunk = 512;
                                        Checksum = 0;
                                    }
                                    else
                                        result = ErrorCode.TransferError;
                                }
                                else
                                    result = ErrorCode.ReceiveError;
                            }
                        }
                        // Fortschritt anzeigen und Rest der Datei holen
                        device.Control.SetProgress((double)i / (double)Expected);
                    }
                    else
                        result = ErrorCode.SendError;
                } // while
            }
        }
        catch
        {
            // Any exception becomes ErrorCode.Error. The baud restore that follows still runs,
            // because it sits outside the try block.
            result = ErrorCode.Error;
        }

        // Baud-Rate wiederherstellen
        device.Control.ChangeBaud(BaudOriginal);
        device.Control.SetProgress(1);
        return result;
    } // SendUpdateStandard

    /// <summary>
    /// The transfer uses the FileAccess command with 'X' and XModem mode 3, at Parameter.Speed,
    /// with a cancel token from the device control. A false result and any exception both become
    /// TransferError.
    /// </summary>
    protected ErrorCode SendUpdateXModem(DL.Device.Datalogger device, byte addr, byte[] data)
    {
        try
        {
            var prm = new XModemSendParams
            {
                DevClass = DevClass,
                Command = new DeviceCommand(addr, (int)DeviceCommand.Code.FileAccess, (byte)'X'),
                Mode = 3, // xmPlain
                Speed = Parameter.Speed,
                Token = device.Control.CreateCancelToken(),
            };
            if (device.DoSendViaXModem(prm, data))
                return ErrorCode.OK;
        }
        catch { }
        return ErrorCode.TransferError;
    }

    /// <summary>
    /// The device counts as ready when an N7 header can be read. The header read here is discarded,
    /// and both a failed read and an exception give false.
    /// </summary>
    public override bool CheckReadiness(DL.Device.Datalogger device)
    {
        try
        {
            Datalogger N7 = (Datalogger)device;
            DeviceHeader h = new DeviceHeader();
            return N7.DoReadHeader(device.DevAddress, true, false, h);
        }
        catch { }
        return false;
    }
}
