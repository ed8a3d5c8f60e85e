/*
 * Holds one project's device data for the configuration file layouts. NORDELIX3 files carry a
 * complete device data template. The other layouts carry raw blocks: configuration at 512 bytes,
 * extension at 256 and linearisation at 256. N6IM adds a 1024-byte iModem block and a 4-byte date.
 * SetData fills Module and iModem from a file block, GetData builds the block again, and
 * ConvertToDeviceData copies Module into a device or a configurator's module.
 */
namespace NORDELIX.DL.NX;

using System;
using NORDELIX.Sys;
using NORDELIX.DL.Device;
using NORDELIX.DL.iModem;

public class KfgFileField : DL.KfgFileField
{
    //==========================================================
    // Die Datenfelder für herkömmliche und N6-KFG-Dateien.
    // Sie sind unabhängige Geräte-Seiten für Multilogger und iModem.
    //
    // Felder für NORDELIX.KFG:   Datenfelder starten mit reinen NX-Datenblöcken
    // Felder für N6IM.KFG:  Abweichende Felder im Theorie-Block starten bei Offset 14 !
    //==========================================================

    public DeviceData Module;                         //herkömmliches Datenfeld
    /// <summary>
    /// Filled by SetData and written by GetData only for the N6IM layout.
    /// </summary>
    public iModem.DeviceConfiguration iModem;           //Datenfeld für alternative N6IM.KFG

    public KfgFileField(DeviceClass devclass) : base(devclass)
    {
        // Konstruktor
        Module = new DeviceData();
        iModem = new iModem.DeviceConfiguration();
    }

    /// <summary>
    /// The exact type must be this namespace's DeviceData, so subclasses are rejected; any other
    /// type returns false without copying.
    /// </summary>
    public override bool ConvertToDeviceData(KfgFileParams prm, DL.Device.DeviceData devdata)
    {
        // Projektdaten ins aktuelle Geräteobjekt schreiben
        if (devdata.GetType() == typeof(DeviceData))
        {
            var device = (DeviceData)devdata;
            // NORDELIX3 files copy the whole module. Other versions copy header and SCR only when
            // the file has a header, and always copy configuration, extension and linearisation.
            if (prm.Version == KfgFileVersion.NORDELIX3)
                device.CopyFrom(Module);
            else
            {
                if (prm.WithHeader)
                {
                    device.Header.CopyFrom(Module.Header, true);
                    device.SCR.CopyFrom(Module.SCR, true);
                }

                Module.Header.SerialNumber = prm.SerialNumber;
                device.Configuration.CopyFrom(Module.Configuration, true);
                device.Extension.CopyFrom(Module.Extension, true);
                device.Linearisation.CopyFrom(Module.Linearisation, true);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Accepts only this namespace's Configurator type exactly, and forwards its Module to the
    /// device overload.
    /// </summary>
    public override bool ConvertToDeviceData(KfgFileParams prm, DL.Configurator configurator)
    {
        // Projektdaten in den Konfiguration-Editor übernehmen
        if (configurator.GetType() == typeof(Configurator))
            return ConvertToDeviceData(prm, ((Configurator)configurator).Module);
        return false;
    }

    public override string ShortText => Module.Configuration.ShortText;

    //-------------------------------------------------------------
    // Projekt einlesen
    //-------------------------------------------------------------
    public override void SetData(KfgFileParams prm, Sys.DataStruct block)
    {
        // Copies at most the template's size from the block, so a shorter block leaves the rest of
        // the template untouched. DevClass and Date are both taken from the template.
        if (prm.Version == KfgFileVersion.NORDELIX3)
        {
            // Daten für normales NORDELIX.KFG
            var devdata = new DeviceDataTemplate();
            devdata.CopyFrom(block.Data, 0, 0, Math.Min(block.Size, devdata.Size));
            Module.ApplyTemplate(devdata);
            DevClass = devdata.DevClass;
            Date = devdata.Date;
        }
        else
        {
            // Daten für N6IM.KFG
            Date = new DateTime(0);
            // With a header, the header is taken from prm.Data at offset 14 and the SCR at offset
            // 89, and the header version then selects N6 or N5.
            int blockindex = 0;
            if (prm.WithHeader)
            {
                blockindex = 14;
                Array.Copy(prm.Data, blockindex, Module.Header.Data, 0, Module.Header.Size); blockindex = 89;
                Array.Copy(prm.Data, blockindex, Module.SCR.Data, 0, Module.SCR.Size);
                DevClass = Module.Header.IsN6() ? DeviceClass.N6 : DeviceClass.N5;
            } //if
            if (prm.Version == KfgFileVersion.N6IM)
            {
                // The N6IM layout forces N6, overriding the class chosen from the header.
                DevClass = DeviceClass.N6;
                Array.Copy(block.Data, blockindex, Module.Configuration.Data, 0, Module.Configuration.Size); blockindex += 512;
                Array.Copy(block.Data, blockindex, Module.Extension.Data, 0, Module.Extension.Size); blockindex += 256;
                Array.Copy(block.Data, blockindex, Module.Linearisation.Data, 0, Module.Linearisation.Size); blockindex += 256;
                Array.Copy(block.Data, blockindex, iModem.Data, 0, iModem.Size); blockindex += 1024;
                // The date follows the four data blocks as a 16-bit year, a month byte and a day
                // byte; with blockindex 0 it starts at 512 + 256 + 256 + 1024 = 2048.
                Date = Core.EncodeDate(block.GetUInt16(blockindex), block.Data[blockindex + 2], block.Data[blockindex + 3]);
            } //if
            else
            {
                // The other layouts read the three blocks at fixed offsets 0, 512 and 768, whether
                // or not a header was present.
                Array.Copy(block.Data, 0, Module.Configuration.Data, 0, 512);
                Array.Copy(block.Data, 512, Module.Extension.Data, 0, 256);
                Array.Copy(block.Data, 768, Module.Linearisation.Data, 0, 256);
            }
        } //else
    } //SetData

    /// <summary>
    /// NORDELIX3 returns the filled template with Date set; the raw layouts are built below.
    /// </summary>
    public override DataStruct GetData(KfgFileVersion vers)
    {
        if (vers == KfgFileVersion.NORDELIX3)
        {
            // Daten in normales NORDELIX.KFG
            DeviceDataTemplate devdata = Module.FillTemplate(null);
            devdata.Date = Date;
            return devdata;
        }

        // Daten für N6IM.KFG
        int n;
        DataStruct result;
        if (vers == KfgFileVersion.N6IM)
        {
            n = 0;
            // Only the first 2052 bytes of the 3584-byte block are written here: 2048 bytes of
            // data followed by the 4-byte date.
            result = new DataStruct(3584);
            Array.Copy(Module.Configuration.Data, 0, result.Data, n, Module.Configuration.Size); n += 512;
            Array.Copy(Module.Extension.Data, 0, result.Data, n, Module.Extension.Size); n += 256;
            Array.Copy(Module.Linearisation.Data, 0, result.Data, n, Module.Linearisation.Size); n += 256;
            // After this copy n is 2048, where the year word, month byte and day byte are written
            // in the order SetData reads them.
            Array.Copy(iModem.Data, 0, result.Data, n, iModem.Size); n += 1024;
            // Datum
            result.SetUInt16(n, Core.RangeWord(Date.Year)); result.Data[n + 2] = Core.RangeByte(Date.Month); result.Data[n + 3] = Core.RangeByte(Date.Day);
        }
        else
        {
            // nur reines NX-KFG
            result = new DataStruct(1024);
            // A 1024-byte block with the same offsets that SetData reads for non-N6IM files.
            Array.Copy(Module.Configuration.Data, 0, result.Data, 0, 512);
            Array.Copy(Module.Extension.Data, 0, result.Data, 512, 256);
            Array.Copy(Module.Linearisation.Data, 0, result.Data, 768, 256);
        }
        return result;
    } //GetData
    
} //class KfgFileField
