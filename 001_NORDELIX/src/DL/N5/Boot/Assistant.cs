/*
 * Boot and update assistant for N5 and N6 loggers. It reads the boot class, subversion, language,
 * memory size and option bits from a connected device. From these it names the firmware file to
 * load and checks that file's size. It then patches the serial number, production date, a system
 * settings byte and a CRC into the file image, and sends it either by XModem or by the standard
 * transfer. DetermineDeviceParameter has to run before DetermineFileName and ApplyChanges, because
 * those read the fields it fills.
 */
using System;
using System.Collections.Generic;

using NORDELIX.Sys;
using NORDELIX.DL.Boot;
using NORDELIX.DL.Device;
using NORDELIX.DL.NX.Boot;
using NORDELIX.DL.MeasData;

namespace NORDELIX.DL.N5.Boot
{
    public class Assistant: NORDELIX.DL.NX.Boot.Assistant
    {
        #region Public

        public List<string> Languages;
        public int MemoryIndex;
        public Boolean Infrared;
        public Boolean SwitchMode;
        public Boolean GraphicDisplay;
        public Boolean ExtConfig;
        public Boolean Milliseconds;

        /// <summary>
        /// Sets the device class to N5. Languages lists ten display entries in the form "code -
        /// name".
        /// </summary>
        public Assistant(Parameter parameter) : base(parameter)
        {
            this.DevClass = NORDELIX.DL.DeviceClass.N5;

            this.Languages = new List<string>(
                new string[]
                {
                    "DE - Deutsch (Deutsch)", "GB - Englisch (English)","PL - Polnisch (Polski)","ES - Spanisch (Español)","HU - Ungarisch (Magyar)","LV - Lettisch (Latviešu)","IT - Italienisch (Italiano)","NL - Holländisch (Nederlands)","SL - Slowenisch (Slovenski)","PO - Portugisisch (Português)"
                }
            );
        }

        /// <summary>
        /// Returns a title for each known boot class and subversion, where -1 gives the board
        /// title. For the N5_4_2, N6 and N6_F2418 classes, unknown subversions give a generated
        /// "major.n" text. Unknown N5 and N5_4_1 subversions, and other boot classes, fall back to
        /// the base class.
        /// </summary>
        public override string VersionTitle(DeviceBootClass bootclass, int subversion = -1)
        {
            switch (bootclass)
            {
                case DeviceBootClass.N5:
                    switch (subversion)
                    {
                        case -1: return "DL N5/x - MSP-Logger (Prototypen)";
                        case 0: return "1.0 N5/4 ohne MMC";
                        case 1: return "3.0 N5/5";
                    }
                    break;

                case DeviceBootClass.N5_4_1:
                    switch (subversion)
                    {
                        case -1: return "DL N5/4 - MSP-Logger (Serien-LP 1)";
                        case 0: return "2.0 N5/4 mit MMC";
                    }
                    break;

                case DeviceBootClass.N5_4_2:
                    switch (subversion)
                    {
                        case -1: return "DL N5/x - MSP-Logger (Serien-LP 2)";
                        case 0: return "4.0 Standard";
                        case 1: return "4.1 Grafikdruck";
                        case 2: return "4.2 Nur Online-Menu";
                        case 3: return "4.3 3-Punkt-Menu: Online, Drucken, Speichern";
                        case 4: return "4.4 RLBK";
                        default: return "4." + subversion.ToString();
                    }

                case DeviceBootClass.N6:
                    switch (subversion)
                    {
                        case -1: return "DL N6/x - MSP-Logger (Serien-LP 2)";
                        case 0: return "4.0 Standard";
                        case 1: return "4.1 Grafikdruck";
                        case 2: return "4.2 Nur Online und SM";
                        case 3: return "4.3 3-Punkt-Menu";
                        case 4: return "4.4 RLBK";
                        default: return "4." + subversion.ToString();
                    }

                case DeviceBootClass.N6_F2418:
                    switch (subversion)
                    {
                        case -1: return "DL N6 (F2418)";
                        case 0: return "5.0 Standard";
                        case 1: return "5.1 Grafikdruck";
                        case 2: return "5.2 Nur Online-Menu";
                        case 3: return "5.3 3-Punkt-Menu";
                        case 4: return "5.4 RLBK";
                        default: return "5." + subversion.ToString();
                    }
            }

            return base.VersionTitle(bootclass, subversion);
        }

        /// <summary>
        /// Matches the numbered subversions listed in VersionTitle: N5 has 0–1, N5_4_1 has only 0,
        /// and the other three classes have 0–4. Any other class gives 0.
        /// </summary>
        public override int SubVersionCount(DeviceBootClass bootclass)
        {
            switch (bootclass)
            {
                case DeviceBootClass.N5: return 2;
                case DeviceBootClass.N5_4_1: return 1;
                case DeviceBootClass.N5_4_2: return 5;
                case DeviceBootClass.N6: return 5;
                case DeviceBootClass.N6_F2418: return 5;
            }
            return 0;
        }

        #endregion Public

        #region Deviceparameter

        /// <summary>
        /// The base routine runs both before and after the N5-specific fields are read. The device
        /// must be an NX Datalogger, otherwise the cast throws.
        /// </summary>
        protected override void DetermineDeviceParameter(Datalogger device)
        {
            base.DetermineDeviceParameter(device);
            var x = (NORDELIX.DL.NX.Datalogger)device;
            this.Parameter.BootClass = DetermineBootClass(x);
            this.Parameter.SubVersion = x.Header.SubVersion;
            this.Parameter.Language = x.DoReadLanguage(device.DevAddress, "DE");

            // Memory size maps to index 3 at 0x75400 or more, 2 at 0x40000 or more, and 1 above
            // 0x10000. Anything up to and including 0x10000 gives 0.
            if (device.DevMemory >= 0x75400)
                this.MemoryIndex = 3;
            else
            {
                if (device.DevMemory >= 0x40000)
                    this.MemoryIndex = 2;
                else
                    this.MemoryIndex = device.DevMemory > 0x10000 ? 1 : 0;
            }

            this.Infrared = x.Header.Infrared;
            this.Milliseconds = x.Header.Milliseconds;
            this.SwitchMode = x.Header.Switch;
            this.ExtConfig = x.Header.XConfig;
            this.GraphicDisplay = x.Header.GraphicDisplay;

            base.DetermineDeviceParameter(device);
        }

        #endregion Deviceparameter

        #region Validate

        public override void ValidateParameter()
        {
            // XModem is used only for N6 and N6_F2418, and only when the operation is not an
            // update.
            this.Parameter.XModem = (!this.Parameter.Update && ((this.BootClass == DeviceBootClass.N6) || (this.BootClass == DeviceBootClass.N6_F2418)));
        }

        #endregion Validate

        #region File handling

        /// <summary>
        /// Builds the file name as prefix, subversion, "_", language and ".bin", with "DE" used
        /// when the language is empty. For example N6_F2418 with subversion 3 and language "GB"
        /// gives "N6_53_GB.bin". N5 uses "N5_30_" for subversion 1 and "N5_10_" otherwise, and
        /// other boot classes give "*bin".
        /// </summary>
        public override String DetermineFileName()
        {
            String result = "*bin";

            switch (this.Parameter.BootClass)
            {
                case DeviceBootClass.N5:
                    result = (this.Parameter.SubVersion == 1 ? "N5_30_" : "N5_10_");
                    result += (this.Parameter.Language == "" ? "DE" : this.Parameter.Language);
                    result += ".bin";
                    break;
                case DeviceBootClass.N5_4_1:
                case DeviceBootClass.N5_4_2:
                case DeviceBootClass.N6:
                case DeviceBootClass.N6_F2418:
                    switch (this.Parameter.BootClass)
                    {
                        case DeviceBootClass.N5_4_1: result = "N5_2"; break;
                        case DeviceBootClass.N5_4_2: result = "N5_4"; break;
                        case DeviceBootClass.N6: result = "N6_4"; break;
                        case DeviceBootClass.N6_F2418: result = "N6_5"; break;
                        default: result = "N5_0"; break;
                    }
                    result += this.Parameter.SubVersion + "_";
                    result += (this.Parameter.Language == "" ? "DE" : this.Parameter.Language);
                    result += ".bin";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Sizes are checked only for updates: firmware 2.2.1 or later needs exactly 48128 bytes
        /// and older firmware 32768. Any other operation accepts any size.
        /// </summary>
        public override bool FileSizeCheck(long size)
        {
            if (this.Parameter.Update)
            {
                long fileSize = this.Parameter.Firmware.CompareTo(new Version(2, 2, 1)) >= 0 ? 48128L : 32768L;
                return size == fileSize;
            }
            return true;
        }

        #endregion File handling

        #region Update Data

        public override ErrorCode ApplyChanges()
        {
            if (!ApplyChanges(this.BootFile)) return ErrorCode.InvalidParameters;
            return ErrorCode.OK;
        }

        /// <summary>
        /// Patches the loaded boot image in place. Any exception, such as a missing serial number
        /// or an image too short for these offsets, gives false.
        /// </summary>
        private bool ApplyChanges(BootFileInfo file)
        {
            try
            {
                String sn = this.Parameter.SerialNumber;

                while (sn.Length < 7) sn = "0" + sn;
                if (sn.Length > 7)
                    sn = sn.Substring(sn.Length - 7);
                for (int i = 0; i < 7; i++) file.Data[17 + i] = (byte)sn[i];

                byte sys_set;

                // Memory index 0–3 fills the low three bits as 0, 1, 3 or 7. The flags add 8 for
                // milliseconds, 0x10 for infrared, 0x20 for switch mode, 0x40 for extended config
                // and 0x80 for graphic display. For example index 2 with infrared and graphic
                // display gives 0x93.
                switch (this.MemoryIndex)
                {
                    case 0: sys_set = (byte)0; break;
                    case 1: sys_set = (byte)1; break;
                    case 2: sys_set = (byte)3; break;
                    case 3: sys_set = (byte)7; break;
                    default: sys_set = (byte)0; break;
                }

                if (this.Infrared) sys_set |= 0x10;
                if (this.Milliseconds) sys_set |= 8;
                if (this.SwitchMode) sys_set |= 0x20;
                if (this.ExtConfig) sys_set |= 0x40;
                if (this.GraphicDisplay) sys_set |= 0x80;

                file.Data[37] = sys_set;
                // The production date goes into bytes 24–25 as a year in BitConverter byte order,
                // with the month at 26 and the day at 27.
                Array.Copy(BitConverter.GetBytes((ushort)this.Parameter.ProdDate.Year), 0, file.Data, 24, 2);
                file.Data[26] = (byte)this.Parameter.ProdDate.Month;
                file.Data[27] = (byte)this.Parameter.ProdDate.Day;

                // Seed, start address and image version are read from the image itself, at offsets
                // 30, 32 and 34–36.
                ushort uiSeed = BitConverter.ToUInt16(file.Data, 30);
                ushort uiStartAdr = BitConverter.ToUInt16(file.Data, 32);
                Version ver = new Version(file.Data[34], file.Data[35], file.Data[36]);

                // Images of version 2.2.1 or later use a fixed CRC length of 48192 - 64 - 4096 =
                // 44032. Older ones use the image length minus 2112.
                int Len = (ver.CompareTo(new Version(2, 2, 1)) >= 0) ? (48192 - 64 - 4096) : (file.Data.Length - 2048 - 64);

                CrcTable16 ctable = new CrcTable16(uiSeed);

                // The CRC is computed after the patches above and is stored as two bytes at offset
                // 28.
                Array.Copy(BitConverter.GetBytes(ctable.BuildCrc(file.Data, uiStartAdr, 64, Len)), 0, file.Data, 28, 2);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The XModem flag is set by ValidateParameter. The XModem path also passes the configured
        /// speed, and the standard path does not.
        /// </summary>
        public override ErrorCode SendUpdate(Datalogger device, byte addr, BootFileInfo file)
        {
            if (this.Parameter.XModem)
            {
                return this.SendUpdateXModem(device, addr, file.Data, this.Parameter.Speed);
            }
            return this.SendUpdateStandard(device, addr, file.Data);
        }

        #endregion Update Data
    }
}
