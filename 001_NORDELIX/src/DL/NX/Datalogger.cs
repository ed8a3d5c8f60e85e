/*
 * Drives one N5 or N6 data logger over a command link and moves its memory images to and from
 * files. All parameter blocks sit in the shared Module object. The properties read through it,
 * DoConnect fills it block by block after the header has set the device class, and the send
 * methods write single blocks back, some after their CRC is rebuilt. Block reads share one
 * pattern: an optional command, a fixed-length block, then one byte that must equal the wrapped
 * byte sum. The channel layout in Configuration sets record lengths, build infos and channel
 * infos, which the file loaders and savers use to split and pack records.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NORDELIX.DL.Device;
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.Logbook;
using NORDELIX.DL.ReadData;
using NORDELIX.DL.Storage;
using NORDELIX.DL.Parameterisation;
using NORDELIX.Sys;
using Result = NORDELIX.DL.IOUtils.Result;
using ErrorCode = NORDELIX.DL.IOUtils.ErrorCode;

namespace NORDELIX.DL.NX
{
    /// <summary>
    /// Adds the N5/N6 protocol details to the device base: command codes, block transfers, the
    /// choice between SCR and Header fields for N6, and the file layouts of versions 2.0 and 2.1.
    /// </summary>
    public class Datalogger : NORDELIX.DL.Device.Datalogger
    {
        /// <summary>
        /// Owns every parameter block of the device, and DevClass as well. The block properties
        /// below read through it, so data written into Module, for example by DoLoadFromKfgFile, is
        /// seen by all of them at once.
        /// </summary>
        public DeviceData Module;
        public DeviceHeader Header
        {
            get { return Module.Header; }
        }

        public DeviceSystemControl SCR
        {
            get { return Module.SCR; }
        }

        public DeviceSystemConfiguration SysCfg
        {
            get { return Module.SysCfg; }
        }

        public DeviceVariables Variables
        {
            get { return Module.Variables; }
        }

        public DeviceConfiguration Configuration
        {
            get { return Module.Configuration; }
        }

        public DeviceExtension Extension
        {
            get { return Module.Extension; }
        }

        public DeviceCalibration Linearisation
        {
            get { return Module.Linearisation; }
        }

        public ExtendedVariables ExtVars
        {
            get { return Module.ExtVars; }
        }

        /// <summary>
        /// Only creates the empty block container; the device is not contacted until DoConnect runs
        /// or a file load fills the blocks.
        /// </summary>
        public Datalogger(DL.Control AControl)
            : base(AControl)
        {
            Module = new DeviceData();
        }

        /// <summary>
        /// Reads the header of the device at addr into a scratch object and compares it with the
        /// header held here, so the stored parameters stay untouched. A failed read, a bad checksum
        /// or any difference in content returns false.
        /// </summary>
        public override bool IdentityCheck(byte addr)
        {
            Control.ReportActivity(ActivityID.IdentityCheck);
            DeviceHeader h = new DeviceHeader();
            return DoReadHeader(addr, true, false, h) && Header.Equals(h);
        }

        /// <summary>
        /// Resets all eight blocks, ExtVars included. The file loaders call this first when their
        /// options ask for ResetParams.
        /// </summary>
        public override void ResetDeviceParameters()
        {
            Header.Reset();
            SCR.Reset();
            SysCfg.Reset();
            Variables.Reset();
            Configuration.Reset();
            Extension.Reset();
            Linearisation.Reset();
            ExtVars.Reset();
        }

        /// <summary>
        /// The base class calls this to create its Configurator; the casts in ApplyParameterisation
        /// and SendParameterisation rely on it being this NX type.
        /// </summary>
        protected override NORDELIX.DL.Configurator CreateConfigurator()
        {
            return new Configurator(this);
        }

        /// <summary>
        /// Uses the configurator created by CreateConfigurator, so the cast holds as long as that
        /// method is not changed.
        /// </summary>
        public override void ApplyParameterisation(Parameterisation.Info parameter)
        {
            ApplyParameterisation(parameter, (Configurator)Configurator);
        }

        /// <summary>
        /// Copies one block from the configurator into the live blocks, chosen by parameter.ID. An
        /// ID without a case changes nothing. Only the local copy is updated; nothing is sent to
        /// the device here.
        /// </summary>
        public void ApplyParameterisation(Parameterisation.Info parameter, Configurator cfg)
        {
            switch (parameter.ID)
            {
                case Parameterisation.ID.Header:
                    Header.CopyFrom(cfg.Header, true);
                    break;

                case Parameterisation.ID.SCR:
                    SCR.CopyFrom(cfg.SCR, true);
                    break;

                case Parameterisation.ID.SysCfg:
                    SysCfg.CopyFrom(cfg.SysCfg, true);
                    break;

                case Parameterisation.ID.Variables:
                    Variables.CopyFrom(cfg.Variables, true);
                    break;

                case Parameterisation.ID.Configuration:
                    Configuration.CopyFrom(cfg.Configuration, true);
                    break;

                case Parameterisation.ID.Extension:
                    Extension.CopyFrom(cfg.Extension, true);
                    break;

                case Parameterisation.ID.Linearisation:
                    Linearisation.CopyFrom(cfg.Linearisation, true);
                    break;
            }
        }

        public override bool SendParameterisation(ref Parameterisation.Info parameter, ProgressRange progressrange)
        {
            return SendParameterisation(ref parameter, progressrange, (Configurator)Configurator);
        }

        /// <summary>
        /// Sends one block to the device at DevAddress and records the outcome in
        /// parameter.Success. Header and Variables have no case here and go to the base class. The
        /// progress range is handed down so the caller can show this block's share of a longer job.
        /// </summary>
        public bool SendParameterisation(ref Parameterisation.Info parameter, ProgressRange progressrange, Configurator cfg)
        {

            // The CRC parameters come from SCR for N6 and from Header otherwise, so for an N6 the
            // SCR must have been read or loaded before any block is sent.
            ushort polynom = (DevClass == DeviceClass.N6 ? SCR.Polynomial : Header.Polynomial);
            ushort preset = (DevClass == DeviceClass.N6 ? SCR.Preset : Header.Preset);

            CrcTable16 crctab = new CrcTable16(polynom);

            switch (parameter.ID)
            {
                case Parameterisation.ID.SCR:
                    // SCR, SysCfg and Configuration carry a CRC in the block. It is rebuilt over
                    // all but the last two bytes with the device polynomial and preset before
                    // sending, so the sent CRC matches data edited in the configurator.
                    cfg.SCR.CRC = crctab.BuildCrc(cfg.SCR.Data, preset, cfg.SCR.Size - 2);
                    parameter.Success = DoSendSCR(DevAddress, cfg.SCR, progressrange);
                    return parameter.Success;

                case Parameterisation.ID.SysCfg:
                    cfg.SysCfg.CRC = crctab.BuildCrc(cfg.SysCfg.Data, preset, cfg.SysCfg.Size - 2);
                    parameter.Success = DoSendSysCfg(DevAddress, cfg.SysCfg, progressrange);
                    return parameter.Success;

                case Parameterisation.ID.Configuration:
                    cfg.Configuration.CRC = crctab.BuildCrc(cfg.Configuration.Data, preset, cfg.Configuration.Size - 2);
                    // ForceBootConfirmation is passed only for Configuration; DoSendConfiguration
                    // shows how it changes the confirmation byte.
                    parameter.Success = DoSendConfiguration(DevAddress, cfg.Configuration, progressrange, parameter.ForceBootConfirmation);
                    return (parameter.Success);

                // Extension and Linearisation are sent as they are; no CRC is rebuilt for them
                // here.
                case Parameterisation.ID.Extension:
                    parameter.Success = DoSendExtension(DevAddress, cfg.Extension, progressrange);
                    return parameter.Success;

                case Parameterisation.ID.Linearisation:
                    parameter.Success = DoSendLinearisation(DevAddress, cfg.Linearisation, progressrange);
                    return parameter.Success;
            }
            return base.SendParameterisation(ref parameter, progressrange);
        }

        /// <summary>
        /// Restarts measuring by writing a new Variables block whose stored range is emptied and
        /// whose times are moved up to ACurrentTime. The local Variables are replaced only after
        /// the device accepts the block; any exception gives false and leaves them unchanged.
        /// </summary>
        public override bool Restart(DateTime ACurrentTime, bool AApplyNew = false)
        {
            try
            {
                // Works on a copy so that a failed send leaves Variables as they were.
                DeviceVariables vars = new DeviceVariables();
                S104 ot;
                // New settings from the configurator are used only when asked for and when the
                // configurator is for the same device class; otherwise the current Variables are
                // the base.
                if (AApplyNew && Configurator != null && Configurator.DevClass == DevClass)
                {
                    Configurator c = (Configurator)Configurator;
                    vars.CopyFrom(c.Variables, true);
                }
                else
                {
                    vars.CopyFrom(Variables, true);
                }
                // ot is the new device time; StartTime may not lie before it.
                ot = new S104() { DateTime = ACurrentTime };
                vars.CurrentTime = ot.NBytes;
                S104 st = new S104() { NBytes = vars.StartTime };
                // Example: a StartTime an hour before ACurrentTime is raised to ACurrentTime; a
                // StartTime in the future is kept as it is.
                if (st < ot)
                {
                    vars.StartTime = ot.NBytes;
                    st = new S104() { NBytes = vars.StartTime };
                }
                // st holds the StartTime after the clamp above. If StartTime was moved up to now,
                // DataFrom is compared against the new start.
                S104 df = new S104() { NBytes = vars.DataFrom };
                if (df < st)
                {
                    vars.DataFrom = st.NBytes;
                    df = new S104() { NBytes = vars.DataFrom };
                }
                // Together the clamps keep StartTime <= DataFrom <= DataUntil, with StartTime at
                // or after the new current time.
                S104 du = new S104() { NBytes = vars.DataUntil };
                if (du < df)
                    vars.DataUntil = df.NBytes;
                try
                {
                    // OzFrom is advanced by MeasCount and kept below 1,000,000,000. The sum is
                    // formed in a long so it cannot overflow, and the remainder fits the uint
                    // field. Example: 999999990 + 25 gives 1000000015, stored as 15.
                    long oz = vars.OzFrom;
                    oz += vars.MeasCount;
                    oz %= 1000000000;
                    vars.OzFrom = (uint)oz;
                }
                catch
                {
                    // If the arithmetic throws, OzFrom falls back to 0.
                    vars.OzFrom = 0;
                }
                // Setting the start address to the end address and the count to zero leaves the
                // device with an empty stored range.
                vars.MemAdrFrom = vars.MemAdrUntil;
                vars.MeasCount = 0;
                // The send uses the whole progress range 0..1 and the longer confirmation timeouts
                // set in DoSendVariables.
                if (DoSendVariables(DevAddress, vars, new ProgressRange(0d, 1d)))
                {
                    Variables.CopyFrom(vars, true);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        //Datenlogger Eigenschaften
        public override NORDELIX.DL.Specialization.Specialization Specialization
        {
            // A new Specialization is built on each read from the current DevClass and Extension,
            // so it follows later changes to either.
            get { return new NORDELIX.DL.Specialization.Specialization(DevClass, Extension); }
        }

        /// <summary>
        /// Stored on Module; DoConnect and DoLoadFromKfgFile set it from the header, and the N6
        /// branches throughout this class read it.
        /// </summary>
        public override DeviceClass DevClass
        {
            get { return Module.DevClass; }
            set { Module.DevClass = value; }
        }

        public override byte DevAddress
        {
            // The bus address comes from the Configuration block, so it is only meaningful once
            // Configuration is read or loaded; every command built with DevAddress uses it.
            get { return Configuration.Address; }
        }

        public override string DevName
        {
            // DevName and DevLabel come from Header for both classes, unlike the serial number
            // below.
            get { return Header.DevName; }
        }

        public override string DevLabel
        {
            get { return Header.DevLabel; }
        }

        public override string SerialNumber
        {
            // N6 devices keep the serial number in SCR; other classes take it from Header.
            get { return DevClass == DeviceClass.N6 ? SCR.SerialNumber : Header.SerialNumber; }
        }

        public override System.Version Version
        {
            // Built from the two Header version bytes; Firmware below uses the three firmware
            // bytes, which BootConfAvailable tests.
            get { return new System.Version(Header.Version, Header.SubVersion, 0, 0); }
        }

        public override System.Version Firmware
        {
            get { return new System.Version(Header.FwMain, Header.FwSub, Header.FwRev, 0); }
        }
        public override DateTime ProdDate
        {
            // For N6 the production date comes from SCR, as the serial number does.
            get { return DevClass == DeviceClass.N6 ? SCR.ProdDate : Header.ProdDate; }
        }

        public override long DevMemory
        {
            get
            {
                //Sonderbehandlung für N6 HwVers 6 -> SCR
                if (DevClass == DeviceClass.N6 && SCR.HwVers == 6)
                {
                    return SCR.DevMemory;
                }
                // MemFlag is taken from SCR for N6 and from Header otherwise.
                int md = DevClass == DeviceClass.N6 ? SCR.MemFlag : Header.MemFlag;
                // MemFlag encodes memory size in bytes. Values 0..6 give 64 KiB*(md+1), so md 3
                // gives 262144. Value 7 is a fixed special size. For N6 with HwVers 6, SCR reports
                // its size directly instead.
                return md == 7 ? 507904 : 64 * 1024 * (md + 1);
            }
            set
            {
                //Sonderbehandlung für N6 HwVers 6 -> SCR
                if (DevClass == DeviceClass.N6 && SCR.HwVers == 6)
                {
                    DeviceSystemControl scr = SCR;
                    // Only exact sizes map to a flag. Example: 1048576 sets MemFlag 4; 65536, and
                    // any size not listed, set 0.
                    switch (value)
                    {
                        case 65536: scr.MemFlag = 0; break;
                        case 131072: scr.MemFlag = 1; break;
                        case 262144: scr.MemFlag = 2; break;
                        case 524288: scr.MemFlag = 3; break;
                        case 1048576: scr.MemFlag = 4; break;
                        case 2097152: scr.MemFlag = 5; break;
                        case 3145728: scr.MemFlag = 6; break;
                        case 3984589: scr.MemFlag = 7; break;
                        default: scr.MemFlag = 0; break;
                    }
                    // Returns early so the general mapping below does not overwrite SCR.MemFlag.
                    return;
                }

                int md = 0;
                // 507904 is the fixed size the getter returns for flag 7, so this pair converts
                // back and forth.
                if (value == 507904)
                {
                    md = 7;
                }
                else
                {
                    // The loop tests only i = 0..6, which covers 64..448 KiB. Value 7 is handled
                    // above. Any size that is not listed leaves md at 0.
                    for (int i = 0; i < 7; i++)
                    {
                        if ((i + 1) * 64 * 1024 == value)
                        {
                            md = i;
                        }
                    }
                }
                // The flag goes to the same block the getter reads: SCR for N6, Header otherwise.
                if (DevClass == DeviceClass.N6)
                {
                    SCR.MemFlag = md;
                }
                else
                {
                    Header.MemFlag = md;
                }
            }
        }
        public override long UsedMemory
        {
            // Taken directly from Variables.UsedMem, so it reflects the last Variables read or
            // load.
            get { return Variables.UsedMem; }
        }


        public override string LongText
        {
            get
            {
                return Configuration.LongText;
            }
            set
            {
                Configuration.LongText = value;
            }
        }

        public override string ShortText
        {
            get
            {
                return Configuration.ShortText;
            }
            set
            {
                Configuration.ShortText = value;
            }
        }

        public override string Password
        {
            get { return Configuration.Password; }
        }

        public override bool ExtensionAvailable
        {
            get { return DevClass == DeviceClass.N6 ? SCR.ExtensionAvailable : Header.ExtensionAvailable; }
            // The setter writes both SCR and Header so the value is the same whichever block the
            // getter reads.
            set { Header.ExtensionAvailable = SCR.ExtensionAvailable = value; }
        }

        public override bool TestParameterAvailable
        {
            // False whenever no extension is present, whatever the extension block holds.
            get { return ExtensionAvailable && Extension.TestParameter; }
        }

        public override Interval Interval1
        {
            // The stored Interval1 is scaled by 10000 into Interval ticks; the setter divides by
            // 10000 and truncates, and the result must fit a ushort. Example: stored 60 gives
            // 600000 ticks; 650000 ticks stores 65.
            get { return new Interval(Configuration.Interval1 * 10000); }
            set { Configuration.Interval1 = (ushort)(value.Ticks / 10000); }
        }

        public override Interval Interval2
        {
            // Interval2 uses a factor of 10 instead. Example: stored 1000 gives 10000 ticks; the
            // record loaders use the same factor when they step by Interval2.
            get { return new Interval(Configuration.Interval2 * 10); }
            set { Configuration.Interval2 = (ushort)(value.Ticks / 10); }
        }

        public override int BatState
        {
            get { return Variables.BatState; }
        }

        public override DateTime BatDate
        {
            get { return Configuration.BatDate; }
        }

        public override BatteryMode BatMode
        {
            get
            {
                // Only N6 devices can report a rechargeable battery, through an SCR flag; every
                // other case is standard.
                if (DevClass == DeviceClass.N6 && SCR.Rechargeable)
                {
                    return BatteryMode.Rechargeable;
                }
                return BatteryMode.Standard;
            }
        }

        public override bool BatEmpty
        {
            get
            {
                // Counts as empty when all five current limits in Configuration are zero; one
                // non-zero limit makes it false.
                return Configuration.ImaxStandby == 0 && Configuration.ImaxRS232 == 0
                        && Configuration.ImaxLCD == 0 && Configuration.ImaxAnalog == 0 && Configuration.ImaxDigital == 0;
            }
        }

        public override string Sensorlabel
        {
            get { return Configuration.Sensorlabel; }
        }

        public override string StructureString
        {
            get { return Configuration.StructureString; }
        }

        public override S104 MeasDataFrom
        {
            get
            {
                // MeasDataFrom and MeasDataUntil are shifted by Common.MeasTimeOffset; MeasStart
                // and DevTime below are returned without that offset.
                S104 r = new S104(0) { NBytes = Variables.DataFrom };
                r.Ticks += Common.MeasTimeOffset;
                return r;
            }
        }

        public override S104 MeasDataUntil
        {
            get
            {
                S104 r = new S104(0) { NBytes = Variables.DataUntil };
                r.Ticks += Common.MeasTimeOffset;
                return r;
            }
        }

        public override S104 MeasStart
        {
            get { return new S104(-1) { NBytes = Variables.StartTime }; }
            // The setters store the raw time bytes back into Variables; nothing reaches the device
            // until the block is written.
            set { Variables.StartTime = value.NBytes; }
        }

        public override S104 DevTime
        {
            get { return new S104(-1) { NBytes = Variables.CurrentTime }; }
            set { Variables.CurrentTime = value.NBytes; }
        }

        public override MeasDataInfo MeasDataInfo
        {
            get
            {
                // Combines start, offset-corrected range and record count from the current
                // Variables.
                MeasDataInfo res = new MeasDataInfo();
                res.Start = MeasStart;
                res.From = MeasDataFrom;
                res.Until = MeasDataUntil;
                res.Count = Variables.MeasCount;
                return res;
            }
        }

        /// <summary>
        /// Declares which features exist and which are usable on this device; IDs not listed fall
        /// back to the base class.
        /// </summary>
        public override PropState GetPropState(PropID id)
        {
            PropState res;
            switch (id)
            {
                case PropID.Ping:
                    res = new PropState() { Available = true, Enabled = true };
                    break;

                case PropID.Memory:
                    // Memory access is available but enabled only while Variables reports an
                    // active measurement.
                    res = new PropState() { Available = true, Enabled = Variables.MeasActive };
                    break;
                
                case PropID.Online:
                    res = new PropState() { Available = true, Enabled = true };
                    break;

                case PropID.Restart:
                    res = new PropState() { Available = true, Enabled = true };
                    break;

                case PropID.TimeWithMSecs:
                    // Milliseconds need the SCR flag and an Interval2 that is not a whole multiple
                    // of 1000. Example: 1500 enables it, 2000 does not.
                    res = new PropState() { Available = true, Enabled = SCR.GetFlag(ScrFlag.MSecs) && Configuration.Interval2 % 1000 != 0 };
                    break;

                case PropID.CanReadDataViaXModem:
                    // XModem data reading depends solely on the header capability.
                    res = new PropState() { Available = Header.CanReadDataViaXModem, Enabled = Header.CanReadDataViaXModem };
                    break;

                case PropID.SetToZero:
                    res = new PropState() { Available = true, Enabled = true };
                    break;

                case PropID.LogBook:
                    res = new PropState() { Available = true, Enabled = true };
                    break;

                case PropID.DORREVAN:
                    // Test parameters and IEC need an extension; IEC is enabled only for extension
                    // version 3.
                    res = new PropState() { Available = ExtensionAvailable, Enabled = Extension.TestParameter };
                    break;

                case PropID.IEC:
                    res = new PropState() { Available = ExtensionAvailable, Enabled = Extension.Version == 3 };
                    break;

                case PropID.SniffSysCfg:
                    // Sniffing exists only on N6 devices whose SCR reports a system configuration;
                    // its enabled state is read from SysCfg.
                    res = new PropState() { Available = DevClass == DeviceClass.N6 && SCR.SysCfgAvailable, Enabled = SysCfg.SniffActive };
                    break;

                case PropID.Adjustment:
                    // Adjustment is enabled once at least one channel slot is used; impulse slots
                    // count twice in ChannelCount.
                    res = new PropState() { Available = true, Enabled = ChannelCount > 0 };
                    break;

                case PropID.XModemUpdate:
                    // XModem update is offered and enabled for N6 only.
                    res = new PropState() { Available = DevClass == DeviceClass.N6, Enabled = DevClass == DeviceClass.N6 };
                    break;

                default:
                    res = base.GetPropState(id);
                    break;

            }
            return res;
        }

        public override void ApplyTemplate(ExtendedDeviceInfo data)
        {
            if (data != null)
            {
                // A null template leaves ExtVars unchanged; otherwise the copy length is the
                // smaller of the two sizes, so neither buffer is overrun.
                ExtVars.CopyFrom(data.Data, 0, 0, Math.Min(ExtVars.Size, data.Size));
            }
        }

        public override ExtendedDeviceInfo FillTemplate(ExtendedDeviceInfo data)
        {
            // A missing template is created before filling; the returned object is the one filled,
            // whether new or passed in.
            if (data == null)
            {
                data = new ExtendedDeviceInfo();
            }
            data.CopyFrom(ExtVars.Data, 0, 0, Math.Min(ExtVars.Size, data.Size));
            return data;
        }


        /// <summary>
        /// N5 devices get a raw ping frame, with a full header read as fallback; other classes use
        /// the base ping.
        /// </summary>
        protected override bool DoPing(int timeout)
        {
            // special treatment for N5 only
            if (DevClass == DeviceClass.N5)
            {
                // Address byte with the high bit set, then 0x7E; the other raw frames in this
                // class mark the address the same way.
                byte[] cmd = { (byte)(DevAddress | 0x80), 0x7E };
                byte dev = 0xFF;
                bool res = false;
                try
                {
                    // Both buffers are cleared first so a stale byte cannot be taken as the reply.
                    Control.PurgeComm(true, true);
                    Control.SendDataEx(cmd, 2, 2000);
                    // The ping counts as answered only when a byte arrives that equals the device
                    // address.
                    res = Control.ReadByte(ref dev, 0xFF, 1000) && dev == DevAddress;
                    bool read = true;
                    byte bt = 0;
                    // Further bytes are drained until none arrives within 100, so leftovers do not
                    // disturb the next command.
                    while (read)
                    {
                        read = Control.ReadByte(ref bt, 0, 100);
                    }
                }
                catch
                {
                }
                // An unanswered or failed ping, exceptions included, is retried after a 500 delay
                // as a header read into a scratch object, whose checksum test decides the result.
                if (!res)
                {
                    NORDELIX.Sys.Core.Delay(500);
                    res = DoReadHeader(DevAddress, true, false, new DeviceHeader());
                }
                return res;
            }
            return base.DoPing(timeout);
        }

        /// <summary>
        /// Reads the whole device state in a fixed order: header, then for N6 the SCR and system
        /// configuration, Variables, Configuration, boot sub-version, extension, linearisation, and
        /// finally an optional clock adjustment. Each later mandatory read runs only while res is
        /// still true, progress climbs from 0 to 1, and cancellation between steps returns false at
        /// once.
        /// </summary>
        protected override bool DoConnect(byte address)
        {
            Control.ReportActivity(ActivityID.ConnectWithDevice);
            bool res = true;
            SetProgress(0);
            // The header must come first: it sets DevClass, which decides the SCR reads below and
            // the SCR or Header field choice used by other members.
            res = res && DoReadHeader(address, true, false, Header);
            Module.DevClass = Header.IsN6() ? DeviceClass.N6 : DeviceClass.N5;

            if (Control.IsCancelled)
            {
                return false;
            }
            //N6 special
            ExtVars.SysCfgLoaded = false;
            // SCR is read only for N6. SysCfg is read only if SCR announces it, and its outcome
            // sets SysCfgLoaded without failing the connection.
            if (DevClass == DeviceClass.N6)
            {
                SetProgress(0.11);
                res = res && DoReadSCR(address, true, false, SCR);
                if (SCR.SysCfgAvailable)
                {
                    SetProgress(0.165);
                    ExtVars.SysCfgLoaded = DoReadSysCfg(address, true, false, SysCfg);
                }
            }

            SetProgress(0.22);
            if (Control.IsCancelled)
            {
                return false;
            }
            // DoReadVars replaces this stamp right after its command is sent, so the time used for
            // DevTimeDifference is taken just before the data bytes are read.
            Common.VarsReadTime = new S104() { DateTime = Control.Now };
            res = res && DoReadVars(address, true, false, Variables);
            // DevTimeDifference is PC time minus device time in S104 ticks, positive when the
            // device clock is behind; it is 0 if the read failed.
            Common.DevTimeDifference = res ? Common.VarsReadTime.Ticks - DevTime.Ticks : 0;

            SetProgress(0.33);
            if (Control.IsCancelled)
            {
                return false;
            }
            res = res && DoReadConfig(address, true, false, Configuration);

            SetProgress(0.66);
            if (Control.IsCancelled)
            {
                return false;
            }

            //N6 special
            ExtVars.BootSub = Header.SubVersion;
            // BootSub defaults to the header sub-version and is replaced by a direct query only
            // for N6 firmware 3.0.39 or later, and only if that query succeeds. Example: firmware
            // 3.0.38 keeps the header value.
            if (res && DevClass == DeviceClass.N6)
            {
                Version vers = new Version(Header.FwMain, Header.FwSub, Header.FwRev, 0);
                Version vmin = new Version(3, 0, 39, 0);
                byte subvers;
                if (vers.CompareTo(vmin) >= 0 && DoReadBootSub(address, true, false, out subvers))
                {
                    ExtVars.BootSub = subvers;
                }
            }

            SetProgress(0.70);
            if (Control.IsCancelled)
            {
                return false;
            }
            ExtVars.ExtensionLoaded = false;
            // ExtensionLoaded records whether the extension block was really read; a failed read
            // does not fail the connection.
            if (res && ExtensionAvailable)
            {
                ExtVars.ExtensionLoaded = DoReadExtension(address, true, false, Extension);
            }

            SetProgress(0.85);
            if (Control.IsCancelled)
            {
                return false;
            }
            ExtVars.LinearisationLoaded = false;
            // N6 devices always read linearisation; N5 devices only when the header reports an
            // extension or the setting forces it. Like the extension read, a failure only clears
            // the loaded flag and leaves res unchanged.
            if (DevClass == DeviceClass.N6)
            {
                ExtVars.LinearisationLoaded = res && DoReadLinearisation(address, true, false, Linearisation);
            }
            else if (Header.ExtensionAvailable || Settings.AlwaysReadN5Linearisation)
            {
                ExtVars.LinearisationLoaded = res && DoReadLinearisation(address, true, false, Linearisation);
            }

            SetProgress(0.99);
            if (Control.IsCancelled)
            {
                return false;
            }
            // The clock adjustment compares against the stamp taken at the Variables read; its
            // result is ignored, so a failed sync does not fail the connection.
            if (Control.TimeSynchronization)
            {
                SynchronizeDeviceTime(Common.VarsReadTime);
            }
            SetProgress(1);
            return res;
        }

        //Datenlogger Transfer
        private bool SendViaXModemActive(byte ACommand)
        {
            bool active;
            // The XModem path is forced on or off by setting; in the default mode it is chosen
            // only over a Bluetooth connection in low-energy mode.
            switch (Settings.XModemMode)
            {
                case XModemMode.Force:
                    active = true;
                    break;

                case XModemMode.Ignore:
                    active = false;
                    break;

                default:
                    // Without a communication device the default mode never chooses XModem.
                    if(Control.CommDevice==null)
                    {
                        active=false;
                    }
                    else
                    {
                        active = Control.CommDevice.ConType == NORDELIX.Com.ConType.BT
                            && Control.CommDevice.LowEnergyMode;
                    }
                    break;
            }
            // Only the Configuration (0x04), Extension (0x06) and Linearisation (0x10) command
            // codes can go via XModem, and only on N6. Example: forced mode on an N5 still returns
            // false.
            bool cmd = (ACommand == 0x04) || (ACommand == 0x06) || (ACommand == 0x10);
            cmd = cmd && DevClass == DeviceClass.N6;
            return active && cmd;
        }


        protected override DeviceCommand UpdateCommand
        {
            // Same address, command and confirmation bytes that SendParameterViaXModem uses for
            // parameter blocks.
            get { return new DeviceCommand(DevAddress, 0x1E, 0x58); }
        }

        private bool SendParameterViaXModem(byte AAddress, DeviceStruct AData, ushort AMode, ProgressRange AProgressRange)
        {
            // Builds the XModem transfer for one block: the callers here pass Mode 0 or 5 for
            // Configuration, 1 for Extension and 2 for Linearisation. The whole Data buffer of
            // AData is sent with its Size, at the command baud, and the transfer can be cancelled
            // through the token.
            XModemSendParams par = new XModemSendParams()
            {
                DevClass = DevClass,
                Command = new DeviceCommand(AAddress, 0x1E, 0x58),
                Mode = AMode,
                Speed = Control.CommandBaud,
                ProgressRange = AProgressRange,
                Token = this.Control.CreateCancelToken()
            };
            return DoSendViaXModem(par, AData.Data, AData.Size);
        }

        public static bool BootConfAvailable(System.Version firmware)
        {
            // True only for firmware 2.2.x with build 33 or higher. Example: 2.2.33 and 2.2.50
            // qualify; 2.3.40 and 3.0.39 do not.
            return firmware.Major == 2 && firmware.Minor == 2 && firmware.Build >= 33;
        }

        public static byte SendConfirmation(System.Version firmware, bool force)
        {
            // && binds tighter than ||, so this reads (Bootmode and NX_BootConfAllowed) or force,
            // and then needs qualifying firmware as well. Example: force on firmware 2.2.40 gives
            // 'B'; any setting on firmware 3.0 gives 'W'.
            if ((Settings.Bootmode && Settings.NX_BootConfAllowed || force) && BootConfAvailable(firmware))
            {
                return (byte)'B';
            }
            return (byte)'W';
        }

        public byte SendConfirmation(bool force)
        {
            // Same rule as the static overload, with the firmware taken from the current Header.
            if ((Settings.Bootmode && Settings.NX_BootConfAllowed || force) && BootConfAvailable(Header.Firmware))
            {
                return (byte)'B';
            }
            return (byte)'W';
        }

        /// <summary>
        /// Reads the header block, sending its command first when ASendCmd is set; with ASendCmd
        /// false the caller has already sent it. The length comes from AData.Data, every byte is
        /// added into a byte that wraps, and the trailing byte must match. Example: 0xF0 and 0x20
        /// give a checksum of 0x10. After a failed byte the loop stops reading, fills the remaining
        /// bytes with the last value and returns false.
        /// </summary>
        public bool DoReadHeader(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceHeader AData)
        {
            Control.ReportActivity(ActivityID.ReadHeader);
            try
            {
                bool res;
                DeviceCommand cmd = new DeviceCommand(AAddress, 0x00, 0x00);
                //Kommando-Sequenz senden
                if (ASendCmd)
                {
                    res = SendCommand(cmd, AReadOnly);
                }
                else
                {
                    res = true;
                }

                //Header empfangen
                byte bt = 0, chk = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    res = res && Control.ReadByte(ref bt, 0);
                    chk += bt;
                    AData.Data[i] = bt;
                }
                res = res && Control.ReadByte(ref bt, 0);
                res = res && bt == chk;
                return res;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the boot sub-version as one raw byte with no checksum; AData starts at 0 and any
        /// exception returns false.
        /// </summary>
        public bool DoReadBootSub(byte AAddress, bool ASendCmd, bool AReadOnly, out byte AData)
        {
            AData = 0;
            try
            {
                DeviceCommand cmd = new DeviceCommand(AAddress, 30, 0x54);
                return (!ASendCmd || SendCommand(cmd, AReadOnly)) && Control.ReadByte(ref AData, 0);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same read pattern as DoReadHeader with the SCR command; DoConnect calls it only for N6.
        /// </summary>
        public bool DoReadSCR(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceSystemControl AData)
        {
            Control.ReportActivity(ActivityID.ReadSCR);
            try
            {
                bool res;
                DeviceCommand cmd = new DeviceCommand(AAddress, 0x14, 0x52);
                //Kommando-Sequenz senden
                if (ASendCmd)
                {
                    res = SendCommand(cmd, AReadOnly);
                }
                else
                {
                    res = true;
                }

                //Datenblock empfangen
                byte bt = 0, chk = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    res = res && Control.ReadByte(ref bt, 0);
                    chk += bt;
                    AData.Data[i] = bt;
                }
                res = res && Control.ReadByte(ref bt, 0);
                res = res && bt == chk;
                return res;
            }
            catch
            {
                return false;
            }
        }

        public bool DoSendSCR(byte AAddress, DeviceSystemControl AData, ProgressRange AProgressRange)
        {
            Control.ReportActivity(ActivityID.SendSCR);
            // SCR is written through the buffered hi/lo transfer; its confirmation byte follows
            // the boot-mode rule in SendConfirmation.
            DeviceCommand cmd = new DeviceCommand(AAddress, 0x14, SendConfirmation(false));
            return DoSendViaHiLoBuffered(cmd, AData, true, AProgressRange, 200);
        }

        public bool DoReadSysCfg(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceSystemConfiguration AData)
        {
            Control.ReportActivity(ActivityID.ReadSysCfg);
            try
            {
                bool res;
                // The send step below is written as !ASendCmd || SendCommand, which behaves like
                // the if/else of the other reads.
                DeviceCommand cmd = new DeviceCommand(AAddress, 0x14, 0x49);
                //Kommando-Sequenz senden
                res = !ASendCmd || SendCommand(cmd, AReadOnly);

                //Datenblock empfangen
                byte bt = 0, chk = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    res = res && Control.ReadByte(ref bt, 0);
                    chk += bt;
                    AData.Data[i] = bt;
                }
                res = res && Control.ReadByte(ref bt, 0);
                res = res && bt == chk;
                return res;
            }
            catch
            {
                return false;
            }
        }

        public bool DoSendSysCfg(byte AAddress, DeviceSystemConfiguration AData, ProgressRange AProgressRange)
        {
            Control.ReportActivity(ActivityID.SendSysCfg);
            // SysCfg is written with the fixed confirmation byte 0x53 rather than the
            // SendConfirmation result.
            DeviceCommand cmd = new DeviceCommand(AAddress, 0x14, 0x53);
            return DoSendViaHiLoBuffered(cmd, AData, true, AProgressRange, 200);
        }

        /// <summary>
        /// Same read pattern; besides filling AData it records Common.VarsReadTime once the command
        /// is out, which callers use to relate device time to PC time.
        /// </summary>
        public bool DoReadVars(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceVariables AData)
        {
            Control.ReportActivity(ActivityID.ReadVariables);
            try
            {
                bool res;
                DeviceCommand cmd = new DeviceCommand(AAddress, 0x02, 0x52);
                //Kommando-Sequenz senden
                if (ASendCmd)
                {
                    res = SendCommand(cmd, AReadOnly);
                }
                else
                {
                    res = true;
                }
                Common.VarsReadTime = new S104() { DateTime = Control.Now };

                //Datenblock empfangen
                byte bt = 0, chk = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    res = res && Control.ReadByte(ref bt, 0);
                    chk += bt;
                    AData.Data[i] = bt;
                }
                res = res && Control.ReadByte(ref bt, 0);
                res = res && bt == chk;
                return res;
            }
            catch
            {
                return false;
            }
        }

        public bool DoSendVariables(byte AAddress, DeviceVariables AData, ProgressRange AProgressRange)
        {
            Control.ReportActivity(ActivityID.SendVariables);
            SendHiLoTimeouts timeouts = SendHiLoTimeouts.Default();
            // Variables writes use the default hi/lo timeouts with longer confirmation waits.
            timeouts.WaitConf = 250;
            timeouts.ReadConf = 500;
            DeviceCommand cmd = new DeviceCommand(AAddress, 0x02, 0x57);
            return DoSendViaHiLoBuffered(cmd, AData, true, AProgressRange, timeouts);
        }

        /// <summary>
        /// Refreshes Variables from the device and recomputes the clock difference the same way
        /// DoConnect does; on failure the difference becomes 0.
        /// </summary>
        public override bool ReadCurrentVariables()
        {
            Common.VarsReadTime = new S104() { DateTime = Control.Now };
            bool res = DoReadVars(DevAddress, true, false, Variables);
            Common.DevTimeDifference = res ? Common.VarsReadTime.Ticks - DevTime.Ticks : 0;
            return res;
        }

        /// <summary>
        /// Same read pattern with the configuration command; DevAddress and every channel-derived
        /// value depend on this block.
        /// </summary>
        public bool DoReadConfig(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceConfiguration AData)
        {
            Control.ReportActivity(ActivityID.ReadConfiguration);
            try
            {
                bool res;
                DeviceCommand cmd = new DeviceCommand(AAddress, 0x04, 0x52);
                //Kommando-Sequenz senden
                if (ASendCmd)
                {
                    res = SendCommand(cmd, AReadOnly);
                }
                else
                {
                    res = true;
                }

                //Datenblock empfangen
                byte bt = 0, chk = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    res = res && Control.ReadByte(ref bt, 0);
                    chk += bt;
                    AData.Data[i] = bt;
                }
                res = res && Control.ReadByte(ref bt, 0);
                res = res && bt == chk;
                return res;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes Configuration after choosing the confirmation byte: SendConfirmation gives 'B' or
        /// 'W', and in boot mode or when forced a device that answers a query with 1 also gets 'B'.
        /// Then either the XModem path or the buffered hi/lo transfer carries the block; any
        /// exception gives false.
        /// </summary>
        public bool DoSendConfiguration(byte AAddress, DeviceConfiguration AData, ProgressRange AProgressRange, bool AForceBootConfirmation)
        {

            try
            {
                Control.ReportActivity(ActivityID.SendConfiguration);
                byte bt = 0;
                byte confirmation = (byte)'W';
                ushort parna = 0;

                confirmation = SendConfirmation(AForceBootConfirmation);
                DeviceCommand cmd;
                // The device query is tried only when boot confirmation is wanted but the firmware
                // rule did not already grant it.
                if ((Settings.Bootmode || AForceBootConfirmation) && confirmation != (byte)'B')
                {
                    cmd = new DeviceCommand(AAddress, 0x02, 0x3F);
                    // The query counts as a yes only if the command succeeds and the single reply
                    // byte is 1; any other reply keeps the earlier byte.
                    if (SendCommand(cmd, false, true, true) && Control.ReadByte(ref bt, 0) && bt == 1)
                    {
                        confirmation = (byte)'B';
                        // parna becomes the XModem mode; it stays 0 unless the device accepted the
                        // query, then 5.
                        parna = 5;
                    }
                }

                // On the XModem path the confirmation byte is not used; only parna carries the
                // boot choice.
                if (SendViaXModemActive(0x04))
                {
                    return SendParameterViaXModem(AAddress, AData, parna, AProgressRange);
                }
                // Otherwise the confirmation byte is the third command byte of the hi/lo transfer.
                cmd = new DeviceCommand(AAddress, 0x04, confirmation);
                return DoSendViaHiLoBuffered(cmd, AData, true, AProgressRange, 1000);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same read pattern with command 6; DoConnect calls it only when an extension is present.
        /// </summary>
        public bool DoReadExtension(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceExtension AData)
        {
            Control.ReportActivity(ActivityID.ReadExtension);
            try
            {
                bool res;
                DeviceCommand cmd = new DeviceCommand(AAddress, 6, 0x52);
                //Kommando-Sequenz senden
                if (ASendCmd)
                {
                    res = SendCommand(cmd, AReadOnly);
                }
                else
                {
                    res = true;
                }

                //Datenblock empfangen
                byte bt = 0, chk = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    res = res && Control.ReadByte(ref bt, 0);
                    chk += bt;
                    AData.Data[i] = bt;
                }
                res = res && Control.ReadByte(ref bt, 0);
                res = res && bt == chk;
                return res;
            }
            catch
            {
                return false;
            }
        }

        public bool DoSendExtension(byte AAddress, DeviceExtension AData, ProgressRange AProgressRange)
        {
            try
            {
                Control.ReportActivity(ActivityID.SendExtension);
                // On N6 with XModem active the extension goes with mode 1; otherwise the hi/lo
                // transfer with the SendConfirmation byte.
                if (SendViaXModemActive(0x06))
                {
                    return SendParameterViaXModem(AAddress, AData, 1, AProgressRange);
                }
                DeviceCommand cmd = new DeviceCommand(AAddress, 6, SendConfirmation(false));
                return DoSendViaHiLoBuffered(cmd, AData, true, AProgressRange, 250);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same read pattern with the linearisation command 0x10.
        /// </summary>
        public bool DoReadLinearisation(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceCalibration AData)
        {
            Control.ReportActivity(ActivityID.ReadLinearisation);
            try
            {
                bool res;
                DeviceCommand cmd = new DeviceCommand(AAddress, 0x10, 0x52);
                //Kommando-Sequenz senden
                if (ASendCmd)
                {
                    res = SendCommand(cmd, AReadOnly);
                }
                else
                {
                    res = true;
                }

                //Datenblock empfangen
                byte bt = 0, chk = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    res = res && Control.ReadByte(ref bt, 0);
                    chk += bt;
                    AData.Data[i] = bt;
                }
                res = res && Control.ReadByte(ref bt, 0);
                res = res && bt == chk;
                return res;
            }
            catch
            {
                return false;
            }
        }

        public bool DoSendLinearisation(byte AAddress, DeviceCalibration AData, ProgressRange AProgressRange)
        {
            try
            {
                Control.ReportActivity(ActivityID.SendLinearisation);
                if (SendViaXModemActive(0x10))
                {
                    // Linearisation goes via XModem with mode 2 when SendViaXModemActive allows
                    // it.
                    return SendParameterViaXModem(AAddress, AData, 2, AProgressRange);
                }
                DeviceCommand cmd = new DeviceCommand(AAddress, 0x10, SendConfirmation(false));
                return DoSendViaHiLoBuffered(cmd, AData, true, AProgressRange, 250);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adjusts the device clock only for moderate drift. delta is device time minus timeSystem
        /// in units of Ticks/10000, and only 5 &lt; |delta| &lt;= 120 sends a frame. Smaller drift
        /// returns true without sending, and larger drift is left alone and also returns true.
        /// </summary>
        private bool SynchronizeDeviceTime(S104 timeSystem)
        {
            try
            {
                S104 timeDev = new S104() { NBytes = Variables.CurrentTime };
                long delta = timeDev.Ticks / 10000 - timeSystem.Ticks / 10000;
                if (Math.Abs(delta) > 5 && Math.Abs(delta) <= 120)
                {
                    Control.ReportActivity(ActivityID.TimeSync);
                    DeviceCommand cmd = new DeviceCommand(DevAddress, 0x1C, 0x57);
                    byte[] bcmd = new byte[6];
                    // Frame: address with the high bit set, command, confirmation, the sync code,
                    // the signed delta and a zero byte; the command sequence is then sent again
                    // and must succeed.
                    bcmd[0] = (byte)(cmd.Address | 0x80);
                    bcmd[1] = cmd.Command;
                    bcmd[2] = cmd.Confirmation;
                    bcmd[3] = 0x21; //Synchronization of time between 5 and 120 seconds
                    // |delta| is at most 120, so it fits a signed byte. Example: -30 is sent as
                    // 0xE2.
                    bcmd[4] = (byte)(sbyte)delta;
                    bcmd[5] = 0;
                    // Success needs all six bytes written within 3000 and the follow-up command
                    // accepted.
                    return Control.SendDataEx(bcmd, bcmd.Length, 3000) == bcmd.Length && SendCommand(cmd, true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Counts value streams, not slots: each used slot counts once and an impulse slot twice,
        /// for counter and flow. Example: one analog and one impulse slot give 3. The Active flag
        /// is not considered here.
        /// </summary>
        public override int ChannelCount
        {
            get
            {
                DeviceChannel ch;
                int res = 0;
                for (int i = 0; i < 8; i++)
                {
                    ch = Configuration.GetChannel(i);
                    if (ch.Used)
                    {
                        res++;
                        if (ch.SensorType == SensorType.Impulse)
                        {
                            res++;
                        }
                    }
                }
                return res;
            }
        }

        public override int RecordDataLength
        {
            get
            {
                DeviceChannel ch;
                int rdlen = 0;
                for (int i = 0; i < 8; i++)
                {
                    ch = Configuration.GetChannel(i);
                    // Bytes per record: the ResInBytes of every slot that is both used and active,
                    // summed across all eight slots.
                    if (ch.Used && ch.Active)
                    {
                        rdlen += ch.ResInBytes;
                    }
                }
                return rdlen;
            }
        }

        public override int RecordLength
        {
            get
            {
                int rdlen = RecordDataLength;
                // Adds the 8 bytes that precede the data of each record in the file packets and
                // blocks, six of which hold the time.
                return rdlen + 8;
            }
        }

        /// <summary>
        /// Builds BuildInfos in slot order, counter before flow for impulse slots, matching
        /// CreateChannelInfos. Startindex is the running byte offset into the record; an entry with
        /// ByteLen 0 takes no bytes and keeps its default Startindex. Example: if the first entry
        /// has ByteLen 2 and the next 4, their Startindex values are 0 and 2.
        /// </summary>
        public override MeasData.BuildInfos CreateMeasDataBuildInfos()
        {
            MeasData.BuildInfos res = new MeasData.BuildInfos(RecordDataLength);
            DeviceChannel ch;
            int index = 0;
            for (int i = 0; i < 8; i++)
            {
                ch = Configuration.GetChannel(i);
                if (ch.Used)
                {
                    BuildInfo bi;
                    // An impulse slot yields two entries, filled with false and then true.
                    if (ch.SensorType == SensorType.Impulse)
                    {
                        bi = new BuildInfo();
                        bi.Source = NORDELIX.DL.MeasValSource.Device;
                        bi.Fill(ch, false, Configuration.Interval2);
                        if (bi.ByteLen > 0)
                        {
                            bi.Startindex = index;
                        }
                        index += bi.ByteLen;
                        res.Add(bi);
                        bi = new BuildInfo();
                        bi.Source = NORDELIX.DL.MeasValSource.Device;
                        bi.Fill(ch, true, Configuration.Interval2);
                        if (bi.ByteLen > 0)
                        {
                            bi.Startindex = index;
                        }
                        index += bi.ByteLen;
                        res.Add(bi);
                    }
                    else
                    {
                        bi = new BuildInfo();
                        bi.Source = NORDELIX.DL.MeasValSource.Device;
                        bi.Fill(ch, false, Configuration.Interval2);
                        if (bi.ByteLen > 0)
                        {
                            bi.Startindex = index;
                        }
                        index += bi.ByteLen;
                        res.Add(bi);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Describes how one value stream of a channel is scaled: second selects the flow half of
        /// an impulse channel, otherwise the counter half; other sensor types ignore it. A stream
        /// that is switched off gets ByteLen 0.
        /// </summary>
        public NORDELIX.DL.MeasData.BuildInfo CreateMeasValBuildInfo(DeviceChannel AChannel, bool second)
        {
            NORDELIX.DL.MeasData.BuildInfo bi = new NORDELIX.DL.MeasData.BuildInfo();
            bi.Source = NORDELIX.DL.MeasValSource.Device;
            if (AChannel.SensorType == SensorType.Impulse)
            {
                if (second) //Durchfluss
                {
                    bi.Type = MeasValType.Flow;
                    bi.ByteLen = AChannel.ImpulseFlow ? 2 : 0;
                    // DigitPower is 10 to the number of digits. Example: DigitsQ 2 gives 100.
                    bi.DigitPower = Math.Pow(10, AChannel.DigitsQ);
                    bi.Resolution = 32767d;
                    bi.MeasRange = AChannel.MeasRangeQ;
                    bi.FlowFactor = AChannel.FlowFactor;
                    bi.LowerLimit = AChannel.LowerLimitQ;
                    bi.UpperLimit = AChannel.GetFlowLimit(Configuration.Interval2);
                    bi.LowFrequency = AChannel.LowFrequency;
                    // Example: Interval2 250 gives 4.0; an Interval2 of 0 gives 0 instead of the
                    // infinity the division would give.
                    bi.ImpsPerSecond = Configuration.Interval2 > 0 ? 1000d / Configuration.Interval2 : 0d;
                }
                else //Zaehler
                {
                    bi.Type = MeasValType.Counter;
                    // Counter values take 4 bytes with a resolution of 2^31 - 1, flow values 2
                    // bytes with 2^15 - 1.
                    bi.ByteLen = AChannel.ImpulseCounter ? 4 : 0;
                    bi.DigitPower = Math.Pow(10, AChannel.DigitsV);
                    bi.Resolution = 2147483647d;
                    bi.MeasRange = AChannel.MeasRangeV;
                    bi.LowerLimit = AChannel.LowerLimitV;
                    bi.UpperLimit = AChannel.UpperLimitV;
                }
            }
            else if (AChannel.SensorType == SensorType.Status)
            {
                bi.Type = MeasValType.Status;
                // Status and analog streams take ResInBytes when the channel is active; status
                // values are not scaled by digits.
                bi.ByteLen = AChannel.Active ? AChannel.ResInBytes : 0;
                bi.DigitPower = 1d;
                bi.Resolution = AChannel.ResInADU;
                bi.MeasRange = AChannel.MeasRangeS;
                bi.LowerLimit = AChannel.LowerLimitS;
                bi.UpperLimit = AChannel.UpperLimitS;

            }
            else
            {
                bi.Type = MeasValType.Analog;
                bi.ByteLen = AChannel.Active ? AChannel.ResInBytes : 0;
                bi.DigitPower = Math.Pow(10, AChannel.DigitsA);
                bi.Resolution = AChannel.ResInADU;
                bi.MeasRange = AChannel.MeasRange;
                bi.LowerLimit = AChannel.LowerLimit;
                bi.UpperLimit = AChannel.UpperLimit;
            }
            return bi;
        }

        /// <summary>
        /// Lists the value streams in slot order. Number counts from 1 across all streams, Index is
        /// the list position and DevIndex the slot, while channel texts are indexed by used-slot
        /// order, so unused slots take no text. Example: slot 0 analog and slot 2 impulse give
        /// Numbers 1, 2, 3 with texts 0, 1, 1 and DevIndex 0, 2, 2.
        /// </summary>
        public override List<ChannelInfo> CreateChannelInfos()
        {
            List<ChannelInfo> chinfs = new List<ChannelInfo>();

            DeviceChannel ch;
            int txtindex = 0;
            int avail = 0;
            for (int i = 0; i < 8; i++)
            {
                ch = Configuration.GetChannel(i);
                if (ch.Used)
                {
                    avail++;
                    if (ch.SensorType == SensorType.Impulse)
                    {
                        // Both halves of an impulse channel start from the same text entry;
                        // CreateChannelInfo then sets their units.
                        ChannelText chtext = Configuration.GetChannelText(txtindex);
                        ChannelInfo ci = CreateChannelInfo(ch, false, avail, chinfs.Count, i, chtext);
                        chinfs.Add(ci);
                        avail++;
                        ci = CreateChannelInfo(ch, true, avail, chinfs.Count, i, chtext);
                        chinfs.Add(ci);
                    }
                    else
                    {
                        ChannelText chtext = Configuration.GetChannelText(txtindex);
                        ChannelInfo ci = CreateChannelInfo(ch, false, avail, chinfs.Count, i, chtext);
                        chinfs.Add(ci);
                    }
                    txtindex++;
                }
            }
            return chinfs;
        }

        /// <summary>
        /// Fills one ChannelInfo. For an impulse channel the flow half splits Unit2 at the first
        /// '/' into Unit1 and Unit2, and the counter half clears Unit2. SetToZero is refused for
        /// calculated channels even if the channel allows it.
        /// </summary>
        private ChannelInfo CreateChannelInfo(DeviceChannel AChannel, bool second, int ANumber, int AIndex, int ADevIndex, ChannelText chtext)
        {
            ChannelInfo ci = new ChannelInfo();
            ci.Reset();
            ci.Number = ANumber;
            ci.Index = AIndex;
            ci.DevIndex = ADevIndex;
            ci.SensorType = AChannel.SensorType;
            ci.SetToZeroAllowed = AChannel.SetToZeroAllowed && !AChannel.Calculated;
            ci.Text = chtext;
            if (AChannel.SensorType == SensorType.Impulse)
            {
                if (second)
                {
                    // Examples: "m3/h" gives "m3" and "h"; "/s" gives "-" and "s"; "l" gives "l"
                    // and "-".
                    int tp = chtext.Unit2.IndexOf("/");
                    if (tp == 0)
                    {
                        ci.Text.Unit1 = "-";
                        ci.Text.Unit2 = chtext.Unit2.Substring(1);
                    }
                    else if (tp > 0)
                    {
                        ci.Text.Unit1 = chtext.Unit2.Substring(0, tp);
                        ci.Text.Unit2 = chtext.Unit2.Substring(tp + 1);
                    }
                    else
                    {
                        ci.Text.Unit1 = chtext.Unit2;
                        ci.Text.Unit2 = "-";
                    }
                    ci.MeasValType = MeasValType.Flow;
                    ci.Active = AChannel.ImpulseFlow;
                    // Flow and counter halves use their own ranges, with display range equal to
                    // measuring range; only analog channels have a separate display range.
                    ci.MeasRange = ci.DisplayRange = AChannel.MeasRangeQ;
                }
                else
                {
                    ci.Text.Unit2 = "";
                    ci.MeasValType = MeasValType.Counter;
                    ci.Active = AChannel.ImpulseCounter;
                    ci.MeasRange = ci.DisplayRange = AChannel.MeasRangeV;
                }
            }
            else if (AChannel.SensorType == SensorType.Status)
            {
                ci.MeasValType = MeasValType.Status;
                ci.Active = AChannel.Active;
                ci.DisplayRange = ci.MeasRange = AChannel.MeasRangeS;
            }
            else
            {
                ci.MeasValType = MeasValType.Analog;
                ci.Active = AChannel.Active;
                ci.MeasRange = AChannel.MeasRange;
                ci.DisplayRange = AChannel.DisplayRange;
            }
            return ci;
        }


        protected override DeviceCommand ReadDataCommand(MemorySource memory)
        {
            // Compressed memory reads use confirmation 0x53, every other source 0x52 with the same
            // command code.
            if (memory == MemorySource.Compressed)
            {
                return new DeviceCommand(DevAddress, 0x0A, 0x53);
            }
            return new DeviceCommand(DevAddress, 0x0A, 0x52);
        }

        protected override bool ReadDataCompressed(MemorySource memory)
        {
            return memory == MemorySource.Compressed;
        }


        protected override NORDELIX.DL.ReadData.Result DoDataRead(Parameter parameter, MeasData.BuildAndStoreAssistant store)
        {
            try
            {
                // N5 devices get a usable baud rate before the base read: 0 or less becomes 9600
                // and anything above 65535 becomes 57600. Other rates and classes pass unchanged,
                // and an exception here is ignored so the read still runs.
                if (DevClass == DeviceClass.N5)
                {
                    if (parameter.Baud <= 0)
                    {
                        parameter.Baud = 9600;
                    }
                    if (parameter.Baud > 65535)
                    {
                        parameter.Baud = 57600;
                    }
                }
            }
            catch
            { }
            return base.DoDataRead(parameter, store);
        }

        /// <summary>
        /// Reads one current measurement record of len bytes and its byte-sum checksum. The record
        /// time is the local PC clock at the moment of reading, not a device time. Null means the
        /// command, a byte or the checksum failed.
        /// </summary>
        protected override DataRecord DoReadCurrentValues(int len, bool purge = true)
        {
            DeviceCommand cmd = new DeviceCommand(DevAddress, 0x08, 0x52);
            bool res = SendCommand(cmd, false, true, purge);
            //Aktuellen Messwertdatensatz empfangen
            if (res)
            {
                DataRecord drec = new DataRecord(len);
                drec.Time.DateTime = DateTime.Now;
                byte chk = 0, bt = 0;
                for (int i = 0; i < len; i++)
                {
                    res = res && Control.ReadByte(ref bt, 0);
                    drec.Data[i] = bt;
                    chk += bt;
                }
                res = res && Control.ReadByte(ref bt, 0);
                res = res && bt == chk;
                if (res)
                {
                    return drec;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a current-value record: data bytes go out from the last index down to 0, and the
        /// device answers with a 16-bit sum, low byte first. That sum is compared with the local
        /// ushort sum. Example: bytes 0x10 and 0x20 need the reply 0x30, 0x00.
        /// </summary>
        protected override bool DoSendCurrentValues(DataRecord datarec)
        {
            Control.ReportActivity(ActivityID.SendValues);
            DeviceCommand cmd = new DeviceCommand(DevAddress, 0x08, 0x57);
            bool res = SendCommand(cmd);
            try
            {
                // The count sent is RecordDataLength, not the record's own size, so datarec must
                // hold at least that many bytes.
                int l = RecordDataLength;
                if (res)
                {
                    byte bt;
                    ushort chk = 0, cs;
                    for (int i = l - 1; i >= 0; i--)
                    {
                        bt = datarec.Data[i];
                        res = res && Control.SendHiLo(bt);
                        chk += bt;
                    }
                    bt = 0xFF;
                    res = res && Control.ReadByte(ref bt, 0);
                    cs = bt;
                    bt = 0xFF;
                    res = res && Control.ReadByte(ref bt, 0);
                    cs += (ushort)(256 * bt);
                    res = res && cs == chk;
                    // The answer byte, 1 on match and 0xFF otherwise, goes out whenever the
                    // command was accepted, so the device learns the outcome even after a
                    // mismatch.
                    bt = (byte)(res ? 1 : 0xFF);
                    Control.SendByte(bt);
                }
            }
            catch
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Reads one raw ADU value for the given system index. It returns -1 on any failure, which
        /// no reading can be, since readings are 0..65535.
        /// </summary>
        public int ReadCurrentSystemAduValue(int index)
        {
            DeviceCommand cmd = new DeviceCommand(DevAddress, 0x08, 0x53);
            try
            {
                // Nothing is sent when the link is not ready; the baud is switched to the command
                // rate first.
                if (Control.CommReady)
                {
                    Control.ChangeBaud(Control.CommandBaud);
                    byte[] send = new byte[4];
                    // Four-byte frame with the high bit set on the address and the index last; the
                    // command sequence follows it.
                    send[0] = cmd.Address; send[0] |= 0x80;
                    send[1] = cmd.Command;
                    send[2] = cmd.Confirmation;
                    send[3] = (byte)index;
                    bool res = Control.SendData(send, 4) == 4;
                    res = res && Control.SendCommand(cmd, true, true, true);
                    if (res)
                    {
                        byte[] data = new byte[3];
                        res = Control.ReadData(ref data, 3, 1000) == 3;
                        if (res)
                        {
                            // The third byte must equal the wrapped sum of the first two. Example:
                            // 0x34, 0x12, 0x46 is accepted and gives 0x1234 in the little-endian
                            // byte order BitConverter uses on common platforms.
                            res = (byte)(data[0] + data[1]) == data[2];
                        }
                        if (res)
                        {
                            return BitConverter.ToUInt16(data, 0);
                        }
                    }
                }
            }
            catch
            {
            }
            return -1;
        }

        //MMC-FileAccess
        public override bool IsMmcFile(FileVersion version)
        {
            // Accepts file versions 2.0 and 2.1 of the listed types; anything else is left to the
            // base class.
            if (version.Main == 2 && (version.Sub == 0 || version.Sub == 1))
            {
                switch (version.Type)
                {
                    case 0: return true; //32k Datei
                    case 1: return true; //64k Datei
                    case 2: return true; //128k Datei
                    case 3: return true; //256k Datei
                    case 5: return true; //512k Datei
                    case 7: return true; //N5-Format
                    case 8: return true; //N4-Format
                    case 14: return true; //N6-Format
                    default: return base.IsMmcFile(version);
                }
            }
            return base.IsMmcFile(version);
        }

        public override Result LoadFromMmcFile(File file, LoadOptions options, DataStorage storage, ref MeasData.BuildAndStoreAssistant measdata)
        {
            if (file.Version.Main == 2 && (file.Version.Sub == 0 || file.Version.Sub == 1))
            {
                // Types 0, 1, 2, 3, 5 and 8 share one loader; 7 and 14 have their own. Any other
                // type gives WrongType here, even one the base accepts in IsMmcFile.
                switch (file.Version.Type)
                {
                    case 0:
                        return LoadFromNordelix21XFile(file, options, storage, ref measdata);
                    case 1:
                        return LoadFromNordelix21XFile(file, options, storage, ref measdata);
                    case 2:
                        return LoadFromNordelix21XFile(file, options, storage, ref measdata);
                    case 3:
                        return LoadFromNordelix21XFile(file, options, storage, ref measdata);
                    case 5:
                        return LoadFromNordelix21XFile(file, options, storage, ref measdata);
                    case 7:
                        return LoadFromMmc7File(file, options, storage, ref measdata);
                    case 8:
                        return LoadFromNordelix21XFile(file, options, storage, ref measdata);
                    case 14:
                        return LoadFromMmc14File(file, options, storage, ref measdata);
                }
            }
            return new Result() { ErrorCode = ErrorCode.WrongType };
        }

        /// <summary>
        /// Loads the older layout: three version bytes, optionally Header, Variables,
        /// Configuration, Extension and Linearisation with CRCs, evaluation parameters, a discarded
        /// section for type 5, a record count and the records. Type 3 stores records as a stream
        /// with control entries, the other types as CRC-checked blocks. Once the version bytes
        /// match, the result is OK unless an exception occurs; failed checks show only in the
        /// loaded flags and in skipped blocks.
        /// </summary>
        private Result LoadFromNordelix21XFile(File AFile, LoadOptions AOptions, DataStorage AStorage, ref MeasData.BuildAndStoreAssistant measdata)
        {
            try
            {
                if (AOptions.ResetParams)
                {
                    ResetDeviceParameters();
                }
                if (AOptions.ResetData)
                {
                    measdata?.ResetData();
                }
                Control.SetProgress(0);
                byte bt = 0;
                ushort cs = 0;
                bool res = true;
                AFile.SeekStart();
                // The first three bytes must repeat the file version; a mismatch returns WrongType
                // before any block is touched.
                res &= AFile.ReadByte(ref bt, 5000);
                res &= bt == AFile.Version.Main;
                res &= AFile.ReadByte(ref bt, 5000);
                res &= bt == AFile.Version.Sub;
                res &= AFile.ReadByte(ref bt, 5000);
                res &= bt == AFile.Version.Type;
                if (!res)
                {
                    return new Result { ErrorCode = ErrorCode.WrongType };
                }
                if (AOptions.Parameters != OptionRange.None)
                {
                    res &= AFile.ReadBytes(ref Header.Data);
                    res &= AFile.ReadByte(ref bt, 5000);
                    // Header and Variables carry a one-byte CRC, the later blocks a word CRC.
                    res &= bt == Header.ByteCRC();
                    res &= AFile.ReadBytes(ref Variables.Data);
                    res &= AFile.ReadByte(ref bt, 5000);
                    res &= bt == Variables.ByteCRC();
                    res &= AFile.ReadBytes(ref Configuration.Data);
                    res &= AFile.ReadWord(ref cs);
                    res &= cs == Configuration.WordCRC();
                    // Types 0 and 5 get CorrectOEM applied to the Configuration just read.
                    if (AFile.Version.Type == 0 || AFile.Version.Type == 5)
                    {
                        Configuration.CorrectOEM();
                    }
                    res &= AFile.ReadBytes(ref Extension.Data);
                    res &= AFile.ReadWord(ref cs);
                    res &= cs == Extension.WordCRC();
                    // res accumulates every earlier check, so ExtensionLoaded is true only if all
                    // blocks up to the Extension were read and matched; LinearisationLoaded
                    // likewise covers all blocks up to the Linearisation.
                    ExtVars.ExtensionLoaded = res;
                    res &= AFile.ReadBytes(ref Linearisation.Data);
                    res &= AFile.ReadWord(ref cs);
                    res &= cs == Linearisation.WordCRC();
                    ExtVars.LinearisationLoaded = res;
                }
                else
                {
                    // Without parameters the parameter area is skipped by a fixed seek, so the
                    // blocks keep their current content and the evaluation parameters follow.
                    AFile.Seek(1139);
                }
                Control.SetProgress(AFile.Progress, new S104() { NBytes = Variables.StartTime });
                NORDELIX2.EvaluationParams evparam = new NORDELIX2.EvaluationParams();
                // The evaluation parameters are read in every case; a failure only clears res.
                res &= evparam.ReadFromFile(AFile);
                Control.SetProgress(AFile.Progress, new S104() { NBytes = Variables.StartTime });
                // Type 5 adds r rows of s bytes that are read and discarded; if either count is 0
                // or less nothing more is read.
                if (AFile.Version.Type == 5)
                {
                    int r = 0;
                    res &= AFile.ReadInt(ref r);
                    int s = 0;
                    res &= AFile.ReadInt(ref s);
                    if (r > 0 && s > 0)
                    {
                        byte[] Dummy = new byte[s];
                        for (int mr = 0; mr < r; mr++)
                        {
                            res &= AFile.ReadBytes(ref Dummy);
                        }
                    }
                    Control.SetProgress(AFile.Progress);
                }
                uint len = 0;
                // len is the number of valid records; the block loop inserts no more than this,
                // even when the blocks hold more slots.
                res &= AFile.ReadUInt(ref len);
                // Records are read only when asked for and a storage exists. An existing assistant
                // gets fresh BuildInfos, since the channel layout may just have been loaded.
                if (AOptions.MeasData != OptionRange.None && AStorage != null)
                {
                    if (measdata == null)
                    {
                        measdata = CreateMeasDataBuildAndStoreAssistant(AStorage, AOptions.ResetData);
                    }
                    else
                    {
                        measdata.BuildInfos = CreateMeasDataBuildInfos();
                    }
                    int reclen = RecordDataLength;

                    DataRecord drec = new DataRecord(reclen);
                    byte[] tbytes = new byte[6];
                    S104 oldtime = new S104(0);

                    // Type 3 stream: the stored value sc times 10 is the starting step between
                    // records, followed by the first record time.
                    if (AFile.Version.Type == 3)
                    {
                        uint sc = 0;
                        res &= AFile.ReadUInt(ref sc);
                        long impulse = sc * 10;
                        res &= AFile.ReadBytes(ref tbytes);
                        oldtime.NBytes = tbytes;
                        byte switcher = 0;
                        bool stop = false;
                        bool timestamp = false;
                        while (!AFile.EoF && !stop)
                        {
                            res &= AFile.ReadByte(ref bt, 5000);
                            // A 0 byte starts a control entry: 0xFF as the next byte ends the
                            // data; otherwise six time bytes and two more bytes follow.
                            if (bt == 0)
                            {
                                res &= AFile.ReadByte(ref switcher, 5000);
                                if (switcher == 0xFF)
                                {
                                    stop = true;
                                }
                                else
                                {
                                    res &= AFile.ReadBytes(ref tbytes);
                                    res &= AFile.ReadByte(ref bt, 5000);
                                    res &= AFile.ReadByte(ref bt, 5000);
                                    // With bit 0x80 the entry sets the step (bit 0x01:
                                    // Interval2*10, else Interval1*10000), inserts an empty record
                                    // one tick after the previous time for bit 0x02, flags the
                                    // next record as stamped for bit 0x04, and restarts the time.
                                    // Without bit 0x80 the entry is consumed and ignored.
                                    if ((switcher & 0x80) > 0)
                                    {
                                        impulse = (switcher & 1) > 0 ? Configuration.Interval2 * 10 : Configuration.Interval1 * 10000;
                                        if ((switcher & 0x02) > 0)
                                        {
                                            drec.Time = oldtime;
                                            drec.Time.Ticks += 1;
                                            drec.RecState = NORDELIX.DL.MeasRecState.Empty;
                                            drec.DataIsEmpty = true;
                                            measdata.InsertDataRecord(drec);
                                        }
                                        timestamp = (switcher & 0x04) > 0;
                                        oldtime.NBytes = tbytes;
                                    }
                                }
                                Control.SetProgress(AFile.Progress, oldtime);
                            }
                            else
                            {
                                // Any other byte is the first data byte of a record; the record
                                // gets the current time, which then moves on by the step. Example:
                                // step 600000 from time T gives records at T, T+600000, T+1200000.
                                drec.Time = oldtime;
                                drec.RecState = NORDELIX.DL.MeasRecState.Valid;
                                if (timestamp)
                                {
                                    drec.RecState |= NORDELIX.DL.MeasRecState.Stamp;
                                }
                                timestamp = false;
                                drec.Data[0] = bt;
                                for (int i = 1; i < reclen; i++)
                                {
                                    res &= AFile.ReadByte(ref drec.Data[i], 5000);
                                }
                                measdata.InsertDataRecord(drec);
                                Control.SetProgress(AFile.Progress, oldtime);
                                oldtime.Ticks += impulse;
                            }
                        }
                    }
                    else
                    {
                        // Block layout: 32764 bytes then a CRC32. Each block holds reccount
                        // records of 8 prefix bytes plus data, and leftover bytes at the end are
                        // unused. Example: reclen 4 gives 32764 / 12 = 2730 records and 4 spare
                        // bytes.
                        const int blocklen = 32764;
                        byte[] block = new byte[blocklen];
                        uint crc = 0;
                        CrcTable32 crctab = new CrcTable32(1433554273);
                        int index;
                        int reccount = blocklen / (reclen + 8);
                        int recindex = 0;
                        while (!AFile.EoF)
                        {
                            res &= AFile.ReadBytes(ref block);
                            res &= AFile.ReadUInt(ref crc);
                            // A bad CRC skips only this block. Once res is false, through a failed
                            // read or any earlier check, every later block is skipped as well.
                            if (res && crc == crctab.BuildCrc(block, 0, block.Length))
                            {
                                index = 0;
                                for (int i = 0; i < reccount; i++)
                                {
                                    drec.RecState = NORDELIX.DL.MeasRecState.Valid;
                                    // Only the first six prefix bytes are the time; the other two
                                    // are passed over.
                                    Array.Copy(block, index, tbytes, 0, 6);
                                    drec.Time.NBytes = tbytes;
                                    index += 8;
                                    Array.Copy(block, index, drec.Data, 0, reclen);
                                    index += reclen;
                                    if (drec.DataIsEmpty)
                                    {
                                        drec.RecState = NORDELIX.DL.MeasRecState.Empty;
                                    }

                                    // Record slots past len are not inserted, but they still
                                    // advance recindex and the progress time.
                                    if (recindex < len)
                                    {
                                        measdata.InsertDataRecord(drec);
                                    }
                                    recindex++;
                                    oldtime = drec.Time;
                                }
                            }
                            Control.SetProgress(AFile.Progress, oldtime);
                        }
                    }
                }
                Control.SetProgress(1);
                return new Result { ErrorCode = ErrorCode.OK };
            }
            catch (Exception e)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = e.Message };
            }
        }

        /// <summary>
        /// Loads the type 7 layout: version bytes, then Header, Configuration, Extension and
        /// Linearisation with CRCs, then checksummed packets, an end marker 0, 0xFF and an optional
        /// doubled battery byte. With Parameters set to Info only the count, time range and battery
        /// state are read.
        /// </summary>
        private Result LoadFromMmc7File(File AFile, LoadOptions AOptions, DataStorage AStorage, ref MeasData.BuildAndStoreAssistant measdata)
        {
            try
            {
                Control.SetProgress(0);
                bool res = true;
                byte bt = 0;
                ushort cs = 0;
                if (AOptions.ResetParams)
                {
                    ResetDeviceParameters();
                }
                if (AOptions.ResetData)
                {
                    measdata?.ResetData();
                }
                AFile.SeekStart();
                res &= AFile.ReadByte(ref bt, 5000);
                res &= bt == AFile.Version.Main;
                res &= AFile.ReadByte(ref bt, 5000);
                res &= bt == AFile.Version.Sub;
                res &= AFile.ReadByte(ref bt, 5000);
                res &= bt == AFile.Version.Type;
                if (!res)
                {
                    return new Result { ErrorCode = ErrorCode.WrongType };
                }
                if (AOptions.Parameters != OptionRange.None)
                {
                    res &= AFile.ReadBytes(ref Header.Data);
                    res &= AFile.ReadByte(ref bt, 5000);
                    res &= bt == Header.ByteCRC();
                    res &= AFile.ReadBytes(ref Configuration.Data);
                    res &= AFile.ReadWord(ref cs);
                    res &= cs == Configuration.WordCRC();
                    res &= AFile.ReadBytes(ref Extension.Data);
                    res &= AFile.ReadWord(ref cs);
                    res &= cs == Extension.WordCRC();
                    ExtVars.ExtensionLoaded = res;
                    res &= AFile.ReadBytes(ref Linearisation.Data);
                    res &= AFile.ReadWord(ref cs);
                    res &= cs == Linearisation.WordCRC();
                    ExtVars.LinearisationLoaded = res;
                }
                else
                {
                    // Without parameters the block area is skipped by a fixed seek.
                    AFile.Seek(1072);
                }
                Control.SetProgress(AFile.Progress);
                byte bt1 = 0, bt2 = 0;
                int reclen = RecordDataLength;
                // Packet: byte 0 zero, byte 1 flags, bytes 2..7 time, then the record data; the
                // byte after each packet is its checksum.
                int pcklen = reclen + 8;
                DeviceStruct data = new DeviceStruct(pcklen);
                byte[] tbytes = new byte[6];
                if (AOptions.Parameters == OptionRange.Info)
                {
                    // For Info only, the record count is estimated from the remaining size divided
                    // by pcklen+1, and only the first and last packets are read for
                    // the time range.
                    long recs = AFile.Size - AFile.Position;
                    recs /= pcklen + 1;
                    Variables.MeasCount = (uint)((recs > 0) ? recs : 0);
                    res &= AFile.ReadBytes(ref data.Data);
                    res &= AFile.ReadByte(ref bt2, 5000);
                    if (bt2 == data.ByteCRC())
                    {
                        bt = data.Data[0];
                        bt1 = data.Data[1];
                        // A packet supplies a time only if its checksum matches, byte 0 is 0, byte
                        // 1 is not the end marker 0xFF and at least one of the bits in 0x8F is
                        // set.
                        if (bt == 0 && bt1 != 0xFF && (bt1 & 0x8F) > 0)
                        {
                            Array.Copy(data.Data, 2, tbytes, 0, 6);
                            Variables.DataFrom = tbytes;
                        }
                    }
                    // After the first packet the position is one packet in, so skipping MeasCount
                    // - 2 more lands on the last one. Example: 10 packets: skip 8, read packet 10.
                    AFile.Seek(AFile.Position + (Variables.MeasCount - 2) * (pcklen + 1));
                    res &= AFile.ReadBytes(ref data.Data);
                    res &= AFile.ReadByte(ref bt2, 5000);
                    if (bt2 == data.ByteCRC())
                    {
                        bt = data.Data[0];
                        bt1 = data.Data[1];
                        if (bt == 0 && bt1 != 0xFF && (bt1 & 0x8F) > 0)
                        {
                            Array.Copy(data.Data, 2, tbytes, 0, 6);
                            Variables.DataUntil = tbytes;
                        }
                    }
                    // Two equal bytes after the last packet are the battery state; unequal bytes
                    // leave it unchanged.
                    if (!AFile.EoF && AFile.ReadByte(ref bt1, 5000) && AFile.ReadByte(ref bt2, 5000) && bt1 == bt2)
                    {
                        Variables.BatState = bt1;
                    }
                }
                else if (AOptions.MeasData != OptionRange.None)
                {
                    if (measdata == null)
                    {
                        measdata = CreateMeasDataBuildAndStoreAssistant(AStorage, AOptions.ResetData);
                    }
                    else
                    {
                        measdata.BuildInfos = CreateMeasDataBuildInfos();
                    }
                    DataRecord drec = new DataRecord(reclen);
                    // A time of -1 marks that no record has been inserted yet, so no gap record is
                    // made before the first one.
                    drec.Time.Ticks = -1;
                    bool nodata = true;
                    long rlen = AFile.Size - AFile.Position;
                    long psize = pcklen + 1;
                    while (!AFile.EoF & nodata)
                    {
                        if (rlen >= psize)
                        {
                            res &= AFile.ReadBytes(ref data.Data);
                            res &= AFile.ReadByte(ref bt2, 5000);
                            bt = data.Data[0];
                            bt1 = data.Data[1];
                            // The end marker stops reading before its checksum is looked at; a
                            // packet with a wrong checksum is skipped without changing the last
                            // time.
                            if (bt == 0 && bt1 == 0xFF)
                            {
                                nodata = false;
                            }
                            else if (bt2 == data.ByteCRC())
                            {
                                // Flag 0x02 marks the first record after a gap: an empty record
                                // one tick after the previous record's time is inserted to break
                                // the series.
                                if ((bt1 & 0x02) > 0 && drec.Time.Ticks >= 0)
                                {
                                    drec.Time.Ticks += 1;
                                    drec.RecState = NORDELIX.DL.MeasRecState.Empty;
                                    drec.DataIsEmpty = true;
                                    measdata.InsertDataRecord(drec);
                                }
                                drec.RecState = NORDELIX.DL.MeasRecState.Valid;
                                Array.Copy(data.Data, 2, tbytes, 0, 6);
                                drec.Time.NBytes = tbytes;
                                Array.Copy(data.Data, 8, drec.Data, 0, reclen);
                                measdata.InsertDataRecord(drec);
                            }
                            rlen -= psize;
                            Control.SetProgress(AFile.Progress);
                        }
                        else
                        {
                            // Fewer bytes are left than a full packet: the tail is read as the two
                            // battery bytes when parameters are wanted.
                            nodata = false;
                            if (AOptions.Parameters != OptionRange.None && !AFile.EoF)
                            {
                                if (AFile.ReadByte(ref bt1, 5000) && AFile.ReadByte(ref bt2, 5000) && bt1 == bt2)
                                {
                                    Variables.BatState = bt1;
                                }
                            }
                        }
                    }
                }
                Control.SetProgress(1);
                return new Result { ErrorCode = ErrorCode.OK };
            }
            catch (Exception e)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = e.Message };
            }
        }
        /// <summary>
        /// N6 devices with a non-zero SCR hardware version are saved as type 14, all others as type
        /// 7.
        /// </summary>
        public override Result SaveAsMmcFile(File AFile, SaveOptions AOptions, DataStorage AStorage)
        {
            return DevClass == DeviceClass.N6 && SCR.HwVers > 0
                ? SaveAsMmc14File(AFile, AOptions, AStorage)
                : SaveAsMmc7File(AFile, AOptions, AStorage);
        }


        /// <summary>
        /// Writes the type 7 layout that LoadFromMmc7File reads. Version bytes and parameter blocks
        /// are written only when parameters are requested, records only with a storage, and the
        /// battery bytes only for OptionRange.All.
        /// </summary>
        private Result SaveAsMmc7File(File AFile, SaveOptions AOptions, DataStorage AStorage)
        {
            try
            {
                Control.SetProgress(0);
                AFile.Version.Main = 2;
                AFile.Version.Sub = 1;
                AFile.Version.Type = 7;
                if (AOptions.Parameters != OptionRange.None)
                {
                    AFile.WriteByte(AFile.Version.Main, 5000);
                    AFile.WriteByte(AFile.Version.Sub, 5000);
                    AFile.WriteByte(AFile.Version.Type, 5000);
                    AFile.WriteBytes(Header.Data);
                    AFile.WriteByte(Header.ByteCRC(), 5000);
                    AFile.WriteBytes(Configuration.Data);
                    AFile.WriteWord(Configuration.WordCRC());
                    AFile.WriteBytes(Extension.Data);
                    AFile.WriteWord(Extension.WordCRC());
                    AFile.WriteBytes(Linearisation.Data);
                    AFile.WriteWord(Linearisation.WordCRC());
                }
                if (AOptions.MeasData != OptionRange.None && AStorage != null)
                {
                    int reclen = RecordDataLength;
                    // Each packet is reclen + 9 bytes: two flag bytes, six time bytes, the data,
                    // and the checksum in the last position.
                    int pcklen = reclen + 9;
                    int pald = pcklen - 1;
                    byte[] package = new byte[pcklen];
                    bool firstrec = true;
                    MeasData.BuildInfos bis = CreateMeasDataBuildInfos();
                    AStorage.MeasData.PrepareSelection(new MeasDataSelectionOptions(bis.Count) { TimeRange = AOptions.TimeRange });
                    MeasRecord mrec = AStorage.MeasData.GetFirstSelected();
                    DataRecord drec = new DataRecord(reclen);
                    while (mrec != null)
                    {
                        Control.SetProgress(AStorage.MeasData.SelectionProgress, mrec.Time);
                        // Empty records are not written; they set firstrec, so the next written
                        // packet carries flag 0x02 and the loader inserts a gap there.
                        if (mrec.IsEmpty)
                        {
                            firstrec = true;
                        }
                        else
                        {
                            package[0] = 0;
                            package[1] = 0x81;
                            // Flags start at 0x81; 0x02 marks the first packet after a start or
                            // gap, 0x04 a stamped record. Example: a stamped first record gets
                            // 0x87.
                            if (firstrec)
                            {
                                package[1] += 2;
                            }
                            if (mrec.IsStamp)
                            {
                                package[1] += 4;
                            }
                            firstrec = false;
                            S104 time = mrec.Time;
                            Array.Copy(time.NBytes, 0, package, 2, 6);
                            bis.FillDataRecord(mrec, drec);
                            Array.Copy(drec.Data, 0, package, 8, reclen);
                            // The checksum is the wrapped byte sum of all bytes before it, the
                            // value the loader compares with data.ByteCRC().
                            byte crc = 0;
                            for (int i = 0; i < pald; i++)
                            {
                                crc += package[i];
                            }
                            package[pald] = crc;
                            AFile.WriteData(package, pcklen);
                        }
                        mrec = AStorage.MeasData.GetNextSelected();
                    }
                    AStorage.MeasData.FinishSelection();
                    // End marker 0, 0xFF, which the loader recognises before it checks any
                    // checksum.
                    AFile.WriteByte(0, 5000);
                    AFile.WriteByte(255, 5000);
                }
                if (AOptions.Parameters == OptionRange.All)
                {
                    byte bt = (byte)Variables.BatState;
                    // The battery state is written twice; the loader accepts it only if both
                    // copies match.
                    AFile.WriteByte(bt, 5000);
                    AFile.WriteByte(bt, 5000);
                }
                Control.SetProgress(1);
                return new Result { ErrorCode = ErrorCode.OK };
            }
            catch (Exception e)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = e.Message };
            }
        }

        /// <summary>
        /// Loads type 14 files in one of two layouts. If the file starts with a 1278-byte image
        /// whose five sub-blocks all pass their CRC, that image supplies SCR, Configuration,
        /// Extension, Linearisation and a parameter block, and the records follow as a stream.
        /// Otherwise the file is read like type 7, with version bytes, Header and checksummed
        /// packets.
        /// </summary>
        private Result LoadFromMmc14File(File AFile, LoadOptions AOptions, DataStorage AStorage, ref MeasData.BuildAndStoreAssistant measdata)
        {
            try
            {
                Control.SetProgress(0);
                bool res = true;
                byte bt = 0, bt2 = 0;
                ushort cs = 0;
                if (AOptions.ResetParams)
                {
                    ResetDeviceParameters();
                }
                if (AOptions.ResetData)
                {
                    measdata?.ResetData();
                }
                AFile.SeekStart();
                byte[] SCRBuffer = new byte[1278];
                bool SCRValid = true;
                // This first pass only validates; 1280 is the image plus its trailing word, which
                // is read but not compared.
                if (AFile.Size >= 1280)
                {
                    res &= AFile.ReadBytes(ref SCRBuffer);
                    res &= AFile.ReadWord(ref cs);

                    //Block SCR
                    DeviceSystemControl scr = new DeviceSystemControl();
                    // Sub-block offsets, matching SaveAsMmc14File: SCR at 3 with its byte CRC at
                    // 67, Configuration at 68 with its word CRC at 580, Extension at 582 (CRC
                    // 838), Calibration at 840 (CRC 1096), and 178 parameter bytes at 1098 (CRC
                    // 1276).
                    Array.Copy(SCRBuffer, 3, scr.Data, 0, scr.Data.Length);
                    SCRValid &= SCRBuffer[67] == scr.ByteCRC();

                    //Block Configuration1
                    DeviceConfiguration cfg = new DeviceConfiguration();
                    Array.Copy(SCRBuffer, 68, cfg.Data, 0, cfg.Data.Length);
                    SCRValid &= BitConverter.ToUInt16(SCRBuffer, 580) == cfg.WordCRC();

                    //Block Configuration2
                    DeviceExtension ext = new DeviceExtension();
                    Array.Copy(SCRBuffer, 582, ext.Data, 0, ext.Data.Length);
                    SCRValid &= BitConverter.ToUInt16(SCRBuffer, 838) == ext.WordCRC();

                    //Block Calibration
                    DeviceCalibration cal = new DeviceCalibration();
                    Array.Copy(SCRBuffer, 840, cal.Data, 0, cal.Data.Length);
                    SCRValid &= BitConverter.ToUInt16(SCRBuffer, 1096) == cal.WordCRC();

                    //Block Parameters
                    DeviceStruct par = new DeviceStruct(178);
                    Array.Copy(SCRBuffer, 1098, par.Data, 0, par.Data.Length);
                    SCRValid &= BitConverter.ToUInt16(SCRBuffer, 1276) == par.WordCRC();
                }
                else
                {
                    SCRValid = false;
                }

                // Both layouts are read again from the start, so the validation pass leaves no
                // position behind.
                AFile.SeekStart();
                if (SCRValid)
                {
                    res &= AFile.ReadBytes(ref SCRBuffer);
                    res &= AFile.ReadWord(ref cs);
                    if (AOptions.Parameters != OptionRange.None)
                    {
                        //Block SCR
                        Array.Copy(SCRBuffer, 3, SCR.Data, 0, SCR.Data.Length);
                        // Header gets the SCR just read, since this layout has no header block of
                        // its own.
                        Header.SCR = SCR;

                        //Block Configuration1
                        Array.Copy(SCRBuffer, 68, Configuration.Data, 0, Configuration.Data.Length);

                        //Block Configuration2
                        Array.Copy(SCRBuffer, 582, Extension.Data, 0, Extension.Data.Length);

                        //Block Calibration
                        Array.Copy(SCRBuffer, 840, Linearisation.Data, 0, Linearisation.Data.Length);

                        //Block Parameters
                        DeviceStruct pa = new DeviceStruct(178);
                        Array.Copy(SCRBuffer, 1098, pa.Data, 0, pa.Data.Length);
                        // Parameter layout: 16-bit State, FieldStrength and BatState at 0, 2 and
                        // 4; 32-bit MeasCount, UsedMem and HourCount at 6, 10 and 14; six-byte
                        // times at 18, 24, 30, 36 and 42; 32-bit StartInterval at 48.
                        ExtVars.State = pa.GetUInt16(0);
                        ExtVars.FieldStrength = pa.GetUInt16(2);
                        Variables.BatState = pa.GetUInt16(4);
                        Variables.MeasCount = pa.GetUInt32(6);
                        Variables.UsedMem = pa.GetUInt32(10);
                        Variables.HourCount = pa.GetUInt32(14);
                        Variables.CurrentTime = pa.GetNTime(18);
                        Variables.StartTime = pa.GetNTime(24);
                        Variables.DataFrom = pa.GetNTime(30);
                        Variables.DataUntil = pa.GetNTime(36);
                        ExtVars.FirstRecTime = pa.GetNTime(42);
                        Variables.StartInterval = pa.GetUInt32(48);
                    }
                    Control.SetProgress(AFile.Progress);
                }
                else
                {
                    // Fallback: the version bytes must match, then the same blocks as type 7
                    // follow.
                    res &= AFile.ReadByte(ref bt, 5000);
                    res &= bt == AFile.Version.Main;
                    res &= AFile.ReadByte(ref bt, 5000);
                    res &= bt == AFile.Version.Sub;
                    res &= AFile.ReadByte(ref bt, 5000);
                    res &= bt == AFile.Version.Type;
                    if (!res)
                    {
                        return new Result { ErrorCode = ErrorCode.WrongType };
                    }
                    if (AOptions.Parameters != OptionRange.None)
                    {
                        res &= AFile.ReadBytes(ref Header.Data);
                        res &= AFile.ReadByte(ref bt, 5000);
                        res &= bt == Header.ByteCRC();
                        res &= AFile.ReadBytes(ref Configuration.Data);
                        res &= AFile.ReadWord(ref cs);
                        res &= cs == Configuration.WordCRC();
                        res &= AFile.ReadBytes(ref Extension.Data);
                        res &= AFile.ReadWord(ref cs);
                        res &= cs == Extension.WordCRC();
                        res &= AFile.ReadBytes(ref Linearisation.Data);
                        res &= AFile.ReadWord(ref cs);
                        res &= cs == Linearisation.WordCRC();
                    }
                    else
                    {
                        AFile.Seek(1069);
                    }
                    Control.SetProgress(AFile.Progress);
                }
                if (AOptions.MeasData != OptionRange.None)
                {
                    if (measdata == null)
                    {
                        measdata = CreateMeasDataBuildAndStoreAssistant(AStorage, AOptions.ResetData);
                    }
                    else
                    {
                        measdata.BuildInfos = CreateMeasDataBuildInfos();
                    }
                    int reclen = RecordDataLength;
                    bool nodata = true;
                    byte sw = 0;
                    byte b1 = 0;
                    byte[] tbytes = new byte[6];

                    DataRecord drec = new DataRecord(reclen);
                    S104 timeold = new S104(-1);
                    if (SCRValid)
                    {
                        bool timestamp = false;
                        // The first step between records is StartInterval times 10; control
                        // entries can replace it.
                        long impulse = Variables.StartInterval * 10;
                        while (!AFile.EoF & nodata)
                        {
                            res &= AFile.ReadByte(ref sw, 5000);
                            // Stream as in type 3: a 0 byte starts a control entry, which here is
                            // followed directly by the first data byte of the next record, read
                            // into sw.
                            if (sw == 0)
                            {
                                res &= AFile.ReadByte(ref b1, 5000);
                                if (b1 == 0xFF)
                                {
                                    nodata = false;
                                }
                                else
                                {
                                    res &= AFile.ReadData(ref tbytes, 6);
                                    res &= AFile.ReadByte(ref bt, 5000);
                                    res &= AFile.ReadByte(ref bt, 5000);
                                    if ((b1 & 0x80) > 0)
                                    {
                                        impulse = (b1 & 0x01) > 0 ? Configuration.Interval2 * 10 : Configuration.Interval1 * 10000;
                                        // The gap record is inserted only when a previous time
                                        // exists.
                                        if ((b1 & 0x02) > 0 && timeold.Ticks >= 0)
                                        {
                                            drec.Time = timeold;
                                            drec.Time.Ticks += 1;
                                            drec.RecState = NORDELIX.DL.MeasRecState.Empty;
                                            drec.DataIsEmpty = true;
                                            measdata.InsertDataRecord(drec);
                                        }
                                        timestamp = (b1 & 0x04) > 0;
                                        timeold.NBytes = tbytes;
                                    }
                                    res &= AFile.ReadByte(ref sw, 5000);
                                }
                            }
                            // nodata still true means sw holds a data byte, read either directly
                            // or right after a control entry.
                            if (nodata)
                            {
                                drec.Time = timeold;
                                drec.RecState = NORDELIX.DL.MeasRecState.Valid;
                                if (timestamp)
                                {
                                    drec.RecState |= NORDELIX.DL.MeasRecState.Stamp;
                                }
                                timestamp = false;

                                drec.Data[0] = sw;
                                for (int i = 1; i < reclen; i++)
                                {
                                    res &= AFile.ReadByte(ref drec.Data[i], 5000);
                                }
                                measdata.InsertDataRecord(drec);
                                Control.SetProgress(AFile.Progress, timeold);
                                // The next record's time is this one plus the step.
                                timeold.Ticks += impulse;
                            }
                        }
                    }
                    else
                    {
                        // Fallback packets: reclen + 8 bytes plus a checksum byte as in type 7,
                        // but here the flags also set the stamp state and an all-empty data part
                        // makes the record Empty.
                        int pcklen = reclen + 8;
                        DeviceStruct data = new DeviceStruct(pcklen);
                        long psize = pcklen + 1;
                        long rlen = AFile.Size - AFile.Position;
                        while (!AFile.EoF & nodata)
                        {
                            if (rlen >= psize)
                            {
                                res &= AFile.ReadBytes(ref data.Data);
                                res &= AFile.ReadByte(ref bt2, 5000);
                                sw = data.Data[0];
                                b1 = data.Data[1];
                                if (sw == 0 && b1 == 0xFF)
                                {
                                    nodata = false;
                                }
                                else if (bt2 == data.ByteCRC())
                                {
                                    if ((b1 & 0x02) > 0 && timeold.Ticks >= 0)
                                    {
                                        drec.Time = timeold;
                                        drec.Time.Ticks += 1;
                                        drec.RecState = NORDELIX.DL.MeasRecState.Empty;
                                        drec.DataIsEmpty = true;
                                        measdata.InsertDataRecord(drec);
                                    }

                                    Array.Copy(data.Data, 2, tbytes, 0, 6);
                                    drec.Time.NBytes = tbytes;
                                    Array.Copy(data.Data, 8, drec.Data, 0, reclen);
                                    // The state is Empty for empty data and 0 otherwise, with
                                    // Stamp added for flag 0x04.
                                    drec.RecState = drec.DataIsEmpty ? NORDELIX.DL.MeasRecState.Empty : 0x00;
                                    if ((b1 & 0x04) > 0)
                                    {
                                        drec.RecState |= NORDELIX.DL.MeasRecState.Stamp;
                                    }
                                    measdata.InsertDataRecord(drec);
                                    timeold = drec.Time;
                                }
                                rlen -= psize;
                                Control.SetProgress(AFile.Progress, timeold);
                            }
                            else
                            {
                                // A short tail holds one battery byte here, not the doubled pair
                                // of type 7.
                                nodata = false;
                                if (AOptions.Parameters != OptionRange.None && !AFile.EoF)
                                {
                                    if (AFile.ReadByte(ref bt, 5000))
                                    {
                                        Variables.BatState = bt;
                                    }
                                }
                            }
                        }
                    }
                }
                Control.SetProgress(1);
                return new Result { ErrorCode = ErrorCode.OK };
            }
            catch (Exception e)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = e.Message };
            }
        }

        /// <summary>
        /// Writes the type 14 image layout that LoadFromMmc14File validates first: a 1278-byte
        /// parameter image with per-block CRCs and a CRC word, then a record stream of control
        /// entries and data, an end marker, and a CRC word over the stream.
        /// </summary>
        private Result SaveAsMmc14File(File AFile, SaveOptions AOptions, DataStorage AStorage)
        {
            try
            {
                Control.SetProgress(0);
                AFile.Version.Main = 2;
                AFile.Version.Sub = 1;
                AFile.Version.Type = 14;
                // Both CRC words use this table: the image CRC starts from 1 over all 1278 bytes,
                // and the stream CRC is reset to 1 before the records.
                CrcTable16 crctab = new CrcTable16(18193);
                if (AOptions.Parameters != OptionRange.None)
                {
                    byte[] pck = new byte[1278];
                    pck[0] = AFile.Version.Main;
                    pck[1] = AFile.Version.Sub;
                    pck[2] = AFile.Version.Type;

                    Array.Copy(SCR.Data, 0, pck, 3, SCR.Data.Length);
                    pck[67] = SCR.ByteCRC();

                    Array.Copy(Configuration.Data, 0, pck, 68, Configuration.Data.Length);
                    Array.Copy(BitConverter.GetBytes(Configuration.WordCRC()), 0, pck, 580, 2);

                    Array.Copy(Extension.Data, 0, pck, 582, Extension.Data.Length);
                    Array.Copy(BitConverter.GetBytes(Extension.WordCRC()), 0, pck, 838, 2);

                    Array.Copy(Linearisation.Data, 0, pck, 840, Linearisation.Data.Length);
                    Array.Copy(BitConverter.GetBytes(Linearisation.WordCRC()), 0, pck, 1096, 2);

                    // Same offsets the loader reads back, so the listed Variables and ExtVars
                    // fields survive a save and load.
                    DeviceStruct par = new DeviceStruct(178);
                    par.SetUInt16(0, ExtVars.State);
                    par.SetUInt16(2, ExtVars.FieldStrength);
                    par.SetUInt16(4, Variables.BatState);
                    par.SetUInt32(6, Variables.MeasCount);
                    par.SetUInt32(10, Variables.UsedMem);
                    par.SetUInt32(14, Variables.HourCount);
                    par.SetNTime(18, Variables.CurrentTime);
                    par.SetNTime(24, Variables.StartTime);
                    par.SetNTime(30, Variables.DataFrom);
                    par.SetNTime(36, Variables.DataUntil);
                    par.SetNTime(42, ExtVars.FirstRecTime);
                    par.SetUInt32(48, Variables.StartInterval);

                    Array.Copy(par.Data, 0, pck, 1098, par.Data.Length);
                    Array.Copy(BitConverter.GetBytes(par.WordCRC()), 0, pck, 1276, 2);

                    AFile.WriteBytes(pck);
                    ushort crc = crctab.BuildCrc(pck, 1, pck.Length);
                    AFile.WriteWord(crc);
                }
                if (AOptions.MeasData != OptionRange.None && AStorage != null)
                {
                    crctab.CRC = 1;
                    int reclen = RecordDataLength;
                    // Each record is written as a 10-byte control entry followed by its data: 0,
                    // flags, six time bytes and two zero bytes.
                    int pcklen = reclen + 10;
                    byte[] package = new byte[pcklen];
                    bool firstrec = true;
                    MeasData.BuildInfos bis = CreateMeasDataBuildInfos();
                    AStorage.MeasData.PrepareSelection(new MeasDataSelectionOptions(bis.Count) { TimeRange = AOptions.TimeRange });
                    MeasRecord mrec = AStorage.MeasData.GetFirstSelected();
                    S104 timeold = mrec != null ? mrec.Time : new S104();
                    DataRecord drec = new DataRecord(reclen);
                    while (mrec != null)
                    {
                        Control.SetProgress(AStorage.MeasData.SelectionProgress, mrec.Time);
                        if (mrec.IsEmpty)
                        {
                            firstrec = true;
                        }
                        else
                        {
                            package[0] = 0;
                            package[1] = 0x80;
                            // Flags start at 0x80: 0x02 after a start or gap, 0x01 when the step
                            // from the previous selected record equals Interval2, 0x04 for a
                            // stamp. Example: a stamped first record gets 0x86, a plain record one
                            // Interval2 later 0x81.
                            if (firstrec)
                            {
                                package[1] += 2;
                            }
                            else
                            {
                                S104 time = mrec.Time;
                                if (time.Ticks - timeold.Ticks == Interval2.Ticks)
                                {
                                    package[1] += 1;
                                }
                            }
                            firstrec = false;
                            if (mrec.IsStamp)
                            {
                                package[1] += 4;
                            }
                            S104 time2 = mrec.Time;
                            Array.Copy(time2.NBytes, 0, package, 2, 6);

                            package[8] = 0;
                            package[9] = 0;

                            bis.FillDataRecord(mrec, drec);
                            Array.Copy(drec.Data, 0, package, 10, reclen);

                            // Every written byte is added to the running CRC, and the end marker
                            // below is added too.
                            for (int i = 0; i < pcklen; i++)
                            {
                                crctab.AddToCrc(package[i]);
                            }
                            AFile.WriteData(package, pcklen);
                        }
                        // timeold follows every selected record, empty ones included, so the
                        // Interval2 test compares with the record just before.
                        timeold = mrec.Time;
                        mrec = AStorage.MeasData.GetNextSelected();
                    }
                    AStorage.MeasData.FinishSelection();
                    AFile.WriteByte(0, 5000);
                    crctab.AddToCrc(0);
                    AFile.WriteByte(255, 5000);
                    crctab.AddToCrc(255);
                    // The stream CRC word follows the end marker.
                    AFile.WriteWord(crctab.CRC);
                }
                Control.SetProgress(1);
                return new Result { ErrorCode = ErrorCode.OK };
            }
            catch (Exception e)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = e.Message };
            }
        }

        /// <summary>
        /// Converts the selected field of the configuration file into Module, then derives DevClass
        /// from the header it filled.
        /// </summary>
        protected override Result DoLoadFromKfgFile(KfgFile kfgfile)
        {
            try
            {
                ((KfgFileField)kfgfile.Fields[kfgfile.SelectedIndex]).ConvertToDeviceData(kfgfile.Params, Module);
                DevClass = Module.Header.IsN6() ? DeviceClass.N6 : DeviceClass.N5;
                return new Result { ErrorCode = ErrorCode.OK };
            }
            catch (Exception e)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = e.Message };
            }
        }

        public override NORDELIX.DL.Logbook.Assistant CreateLogBookAssistant(DataStorage storage)
        {
            // The log book needs this device's millisecond capability, taken from the
            // TimeWithMSecs property state, and the boot-confirmation rule applied to the header
            // firmware.
            return new NORDELIX.DL.NX.Logbook.Assistant(DevClass, Control, storage)
            {
                TimeWithMilliseconds = Enabled(PropID.TimeWithMSecs),
                BootConfAvailable = BootConfAvailable(Header.Firmware)
            };
        }

        //Sprache
        public override string Language
        {
            get
            {
                // Each read of this property sends a command to the device; "DE" is the fallback
                // when it does not answer.
                return DoReadLanguage(DevAddress, "DE");
            }
        }

        /// <summary>
        /// Reads two raw bytes and returns them as a two-character code; for example bytes 'E' and
        /// 'N' give "EN". There is no checksum on this reply, and any failure returns def.
        /// </summary>
        public string DoReadLanguage(byte addr, string def)
        {
            Control.ReportActivity(ActivityID.ReadHeader);
            try
            {
                bool res;
                DeviceCommand cmd = new DeviceCommand(addr, 30, 82);
                res = SendCommand(cmd);
                if (res)
                {
                    byte bt1 = 0, bt2 = 0;
                    res = res && Control.ReadByte(ref bt1, 0);
                    res = res && Control.ReadByte(ref bt2, 0);
                    if (res)
                    {
                        return "" + ((char)bt1).ToString() + ((char)bt2).ToString();
                    }
                }
            }
            catch
            {
            }
            return def;
        }

        /// <summary>
        /// Sets up a simulated N6 device without hardware: identity, SCR, four system channels,
        /// Variables, a Configuration with two measuring channels and texts, and a log book filled
        /// with random entries.
        /// </summary>
        public override void InitSimLogger(DataStorage storage)
        {
            Module.DevClass = DeviceClass.N6;
            // The first 24 header bytes are taken one per character from this identity string.
            string id = "PWBlogg V6.1 Nr.X6100000";
            for (int i = 0; i < 24; i++)
            {
                Header.Data[i] = (byte)id[i];
            }
            Header.ProdDay = 22;
            Header.ProdMonth = 10;
            Header.ProdYear = 2004;
            Header.Polynomial = 18193;
            Header.Preset = 1;
            Header.Data[34] = 3;
            Header.Data[35] = 2;
            Header.Data[36] = 7;
            Header.Data[37] = (byte)'w';

            SCR.HwVers = 6;
            SCR.Version = 2;
            SCR.Polynomial = 18193;
            SCR.Preset = 1;
            SCR.ExtensionAvailable = true;
            SCR.Ctrl = ScrCtrl.Uart2_115200Bd;
            SCR.SerialNumber = "X6100000";
            SCR.Name = "X6100000";

            for (int i = 0; i < 4; i++)
            {
                DeviceSystemChannel sch = SysCfg.GetChannel(i);
                // System channel i gets i + 1 in its first byte, so the four channels hold 1 to 4.
                sch.Data[0] = (byte)(i + 1);
                SysCfg.SetChannel(i, sch);
            }
            SysCfg.SniffActive = true;
            SysCfg.SniffLevel = -10.0;

            // StartTime, CurrentTime, DataFrom and DataUntil all start at the current PC time, so
            // DataFrom equals DataUntil.
            S104 start = new S104(0) { DateTime = DateTime.Now };
            Variables.Reset();
            Variables.PrgStat = 0xC002;
            Variables.PrgCtrl = (PrgCtrl)0xC030;
            Variables.TskCtrl = 0x800;
            Variables.BatState = 100;
            Variables.StartTime = start.NBytes;
            Variables.CurrentTime = start.NBytes;
            Variables.DataFrom = start.NBytes;
            Variables.DataUntil = start.NBytes;
            Variables.StartInterval = 1000;
            Variables.CurrentInterval = 1000;

            Configuration.Reset();
            Configuration.SensDelay = 15;
            Configuration.Flags = (CfgFlag)0x0120;
            Configuration.Interval1 = 1;
            Configuration.Interval2 = 1000;
            Configuration.MeasDuration = 0;
            Configuration.BatYear = 2020;
            Configuration.BatMonth = 10;
            Configuration.BatDay = 22;
            Configuration.BatCapacity = 3100;

            DeviceChannel ch;
            //Ch0 Temperatur
            ch = Configuration.GetChannel(0);
            ch.Data[0] = 0x45;
            ch.Data[1] = 0xC0;
            ch.Data[2] = 0x2F;
            ch.Data[3] = 0x03;
            ch.Data[4] = 0x00;
            ch.Data[5] = 0x00;
            ch.Data[6] = 0x29;
            ch.Data[7] = 0xFF;
            ch.Data[8] = 0xFF;
            ch.Data[9] = 0xFF;
            ch.Data[10] = 0x00;
            ch.Data[11] = 0x00;
            ch.Data[12] = 0x82;
            ch.Data[13] = 0x00;
            ch.Data[14] = 0x00;
            ch.Data[15] = 0x00;
            ch.Data[16] = 0x00;
            ch.Data[17] = 0x00;
            ch.Data[18] = 0xFF;
            ch.Data[19] = 0x00;
            ch.Data[20] = 0x00;
            ch.Data[21] = 0x00;
            ch.Data[22] = 0x00;
            ch.Data[23] = 0x00;
            ch.SensorType = SensorType.Temperature;
            Configuration.SetChannel(0, ch);
            //Ch1 Druck
            ch = Configuration.GetChannel(1);
            ch.Data[0] = 0x41;
            ch.Data[1] = 0xC1;
            ch.Data[2] = 0x64;
            ch.Data[3] = 0x04;
            ch.Data[4] = 0x00;
            ch.Data[5] = 0x00;
            ch.Data[6] = 0x8d;
            ch.Data[7] = 0xFF;
            ch.Data[8] = 0xFF;
            ch.Data[9] = 0xFF;
            ch.Data[10] = 0x00;
            ch.Data[11] = 0x00;
            ch.Data[12] = 0xFF;
            ch.Data[13] = 0xFF;
            ch.Data[14] = 0x00;
            ch.Data[15] = 0x00;
            ch.Data[16] = 0x1A;
            ch.Data[17] = 0x00;
            ch.Data[18] = 0xFd;
            ch.Data[19] = 0x00;
            ch.Data[20] = 0x00;
            ch.Data[21] = 0x00;
            ch.Data[22] = 0x00;
            ch.Data[23] = 0x00;
            ch.SensorType = SensorType.Pressure;
            Configuration.SetChannel(1, ch);

            DeviceConfigurationText cTxt = new DeviceConfigurationText()
            {
                ShortText = "NORDELIX",
                LongText = "Mustergerät N6"
            };
            cTxt.Channel[0].Name = "Temperatur";
            cTxt.Channel[0].Unit1 = "C";
            cTxt.Channel[1].Name = "Druck";
            cTxt.Channel[1].Unit1 = "mbar";
            Configuration.Text = cTxt;

            Extension.Version = 4;

            NORDELIX.DL.Logbook.Assistant logass = CreateLogBookAssistant(storage);
            logass.PrepareInsert(NORDELIX.DL.Logbook.EntryMode.All, true);

            Random rnd = new Random();
            // Random.Next excludes the upper bound, so 10 to 19 numbered text entries follow one
            // heading entry with ID 1.
            int count = rnd.Next(10, 20);
            logass.InsertEntry(new Entry() { ID = 1, DevClass = this.DevClass, Mode = NORDELIX.DL.Logbook.EntryMode.Text, Text = "Zufallseinträge " + count.ToString() });
            for (int i = 1; i <= count; i++)
            {
                // Text IDs run from TextIdOffset + 2 up to TextIdOffset + count + 1.
                logass.InsertEntry(new Entry() { ID = logass.TextIdOffset + i + 1, DevClass = this.DevClass, Mode = NORDELIX.DL.Logbook.EntryMode.Text, Text = "Eintrag " + i.ToString() });
            }

            count = 10;
            start.DateTime = new DateTime(2015, 1, 1);
            for (int i = 1; i <= count; i++)
            {
                // Ten status entries half an hour apart, each with a random status from 1 to
                // 65535.
                logass.InsertEntry(new Entry() { ID = logass.StatusIdOffset + i, DevClass = this.DevClass, Mode = NORDELIX.DL.Logbook.EntryMode.Status, Time = start, Status = (uint)(rnd.Next(0xFFFF) + 1) });
                start.DateTime = start.DateTime.AddHours(0.5);
            }
            logass.FinishInsert();
        }

        public override void ApplyTemplate(NORDELIX3.LoggerData data)
        {
            // Only the loaded flags are taken from the template; linearisation counts as loaded in
            // every case.
            ExtVars.ExtensionLoaded = data.Header.GetOption(NORDELIX3.LoggerDataHeaderFlag.ValidExtension);
            ExtVars.LinearisationLoaded = true;
            ExtVars.SysCfgLoaded = data.Header.GetOption(NORDELIX3.LoggerDataHeaderFlag.SysCfgLoaded);
        }

        public override NORDELIX3.LoggerData FillTemplate(NORDELIX3.LoggerData data)
        {
            // Extends the base template with this device's header text, Variables and
            // Configuration. The CRC parameters follow the same SCR or Header choice as
            // SendParameterisation, and the N6-only options are set from DevClass.
            data = base.FillTemplate(data);

            //Header
            NORDELIX3.LoggerDataHeader hd = data.Header;
            hd.BootClass = NORDELIX.DL.NX.Boot.Assistant.DetermineBootClass(this);
            hd.Polynomial = DevClass == DeviceClass.N6 ? SCR.Polynomial : Header.Polynomial;
            hd.Preset = DevClass == DeviceClass.N6 ? SCR.Preset : Header.Preset;

            hd.BootSubVersion = ExtVars.BootSub;
            hd.SetOption(NORDELIX3.LoggerDataHeaderFlag.Extension, DevClass == DeviceClass.N6);
            hd.SetOption(NORDELIX3.LoggerDataHeaderFlag.ValidExtension, ExtVars.ExtensionLoaded);
            hd.SetOption(NORDELIX3.LoggerDataHeaderFlag.Milliseconds, Header.GetFlag(HeaderFlag.MSecs));
            hd.SetOption(NORDELIX3.LoggerDataHeaderFlag.SCR, DevClass == DeviceClass.N6);
            hd.SetOption(NORDELIX3.LoggerDataHeaderFlag.XModem, DevClass == DeviceClass.N6);
            hd.SetOption(NORDELIX3.LoggerDataHeaderFlag.SysCfgLoaded, ExtVars.SysCfgLoaded);

            NORDELIX3.LoggerHeaderText hdt = new NORDELIX3.LoggerHeaderText();
            if (DevClass == DeviceClass.N6)
            {
                DeviceSystemControlText sct = SCR.Text;
                // For N6 the first three characters of the SCR device name become the company ID
                // and are removed from the name; the type text ends with " V", and Controller
                // collects the digits of the serial number, so "X6100000" gives "6100000".
                if (sct.DevName.Length >= 3)
                {
                    hdt.CompanyID = sct.DevName.Substring(0, 3);
                    sct.DevName = sct.DevName.Substring(3);
                }
                hdt.DeviceType = hdt.DeviceType + sct.DevName + " V";
                hdt.SerialNumber = sct.SerialNumber;
                for (int i = 0; i < hdt.SerialNumber.Length; i++)
                {
                    if (char.IsDigit(hdt.SerialNumber[i]))
                    {
                        hdt.Controller += hdt.SerialNumber[i];
                    }
                }
            }
            else
            {
                // For other classes the company ID is header bytes 0 and 1, the device type is
                // bytes 3 to 8, and the device number is the serial number without its first
                // character.
                for (int i = 0; i < 2; i++)
                {
                    hdt.CompanyID = hdt.CompanyID + (char)Header.Data[i];
                }
                for (int i = 3; i < 9; i++)
                {
                    hdt.DeviceType = hdt.DeviceType + (char)Header.Data[i];
                }
                hdt.SerialNumber = Header.SerialNumber;
                hdt.DeviceNumber = hdt.SerialNumber.Substring(1);
            }

            hd.Text = hdt;
            data.Header = hd;

            //Variables
            NORDELIX3.LoggerDataVariables hdv = data.Variables;
            // Times are built from the raw Variables bytes, without Common.MeasTimeOffset; both
            // record counts take MeasCount.
            hdv.MeasStart = new S104() { NBytes = Variables.StartTime };
            hdv.DeviceDataFrom = new S104() { NBytes = Variables.DataFrom };
            hdv.DeviceDataUntil = new S104() { NBytes = Variables.DataUntil };
            hdv.DeviceTime = new S104() { NBytes = Variables.CurrentTime };
            hdv.StartInterval = Variables.StartInterval;
            hdv.CurrentInterval = Variables.CurrentInterval;
            hdv.DeviceRecordCount = Variables.MeasCount;
            hdv.BatteryState = Variables.BatState;
            hdv.UsedMem = (int)Variables.UsedMem;
            hdv.DeviceMeasCount = Variables.MeasCount;
            data.Variables = hdv;

            //Configuration
            NORDELIX3.LoggerDataConfiguration hdc = data.Configuration;
            hdc.DevAddress = DevAddress;
            hdc.LongText = LongText;
            hdc.ShortText = ShortText;
            hdc.Passwort = Password;
            hdc.BatteryDate = BatDate;
            hdc.BatteryCapacity = Configuration.BatCapacity;
            // Capacity and limit both take the Configuration capacity value.
            hdc.BatteryLimit = Configuration.BatCapacity;

            hdc.Iv1Type = 2;
            hdc.Interval1 = Interval1.Ticks;
            hdc.Iv2Type = 2;
            hdc.Interval2 = Interval2.Ticks;
            hdc.Iv3Type = 0;
            hdc.Interval3 = 0;

            hdc.BatteryDate = BatDate;

            NORDELIX3.LcdFlag lcdflags = NORDELIX3.LcdFlag.WithOnTime |
                                    NORDELIX3.LcdFlag.WithContrast |
                                    NORDELIX3.LcdFlag.OnTimeIndex |
                                    NORDELIX3.LcdFlag.Used;
            if (Header.GraphicDisplay)
            {
                lcdflags |= NORDELIX3.LcdFlag.DisplayType;
            }
            hdc.LcdFlags = lcdflags;
            hdc.LcdContrast = Configuration.LcdContrast;
            // OnTime is 1 for a permanent display and 0 otherwise; the DisplayType flag is added
            // above for a graphic display.
            hdc.LcdOnTime = Configuration.LcdPermanent ? 1 : 0;
            hdc.LcdInfoLine = 0;

            // Available lists the features this class can offer; Enabled below holds those
            // switched on in Configuration and Header.
            hdc.Available = NORDELIX3.PropertyFlag.Iv2Permanent |
                            NORDELIX3.PropertyFlag.ShortAlertSaving |
                            NORDELIX3.PropertyFlag.MemorySavingMode |
                            NORDELIX3.PropertyFlag.RingMemory |
                            NORDELIX3.PropertyFlag.Infrared;
            hdc.Available2 = NORDELIX3.PropertyFlag.Iv2Permanent |
                            NORDELIX3.PropertyFlag.ShortAlertSaving;

            NORDELIX3.PropertyFlag flags = NORDELIX3.PropertyFlag.None;
            if (Configuration.GetFlag(CfgFlag.SmpMode))
            {
                flags |= NORDELIX3.PropertyFlag.Iv2Permanent;
            }
            if (Configuration.GetFlag(CfgFlag.ShortAlertSave))
            {
                flags |= NORDELIX3.PropertyFlag.ShortAlertSaving;
            }
            if (Configuration.GetFlag(CfgFlag.MemMode))
            {
                flags |= NORDELIX3.PropertyFlag.MemorySavingMode;
            }
            // Ring memory is reported when the MemType flag is cleared.
            if (!Configuration.GetFlag(CfgFlag.MemType))
            {
                flags |= NORDELIX3.PropertyFlag.RingMemory;
            }
            if (Header.Infrared)
            {
                flags |= NORDELIX3.PropertyFlag.Infrared;
            }
            hdc.Enabled = flags;
            hdc.ImaxStandby = Configuration.ImaxStandby;
            hdc.ImaxRS232 = Configuration.ImaxRS232;
            hdc.ImaxLCD = Configuration.ImaxLCD;
            hdc.ImaxAnalog = Configuration.ImaxAnalog;
            hdc.ImaxDigital = Configuration.ImaxDigital;

            data.Configuration = hdc;
            return data;
        }

        public override void ApplyTemplate(NORDELIX.DL.Device.DeviceDataTemplate data)
        {
            Module.ApplyTemplate(data);
        }

        public override NORDELIX.DL.Device.DeviceDataTemplate FillTemplate(NORDELIX.DL.Device.DeviceDataTemplate data)
        {
            return Module.FillTemplate(data);
        }

        public override NORDELIX3.ChannelParameterData FillTemplate(ChannelInfo info, NORDELIX3.ChannelParameterData data)
        {
            // The base fills the generic fields first; this override adds the device channel data
            // on top.
            data = base.FillTemplate(info, data);
            DeviceChannel ch;
            int offset = 0;
            // The byte offset of this channel in a record is the sum of the widths of the used
            // slots before it. Like RecordDataLength, this sum counts only active slots.
            for (int i = 0; i < Math.Min(8, info.DevIndex); i++)
            {
                ch = Module.Configuration.GetChannel(i);
                if (ch.Used && ch.Active)
                {
                    offset += ch.ResInBytes;
                }
            }
            // A slot that is not used gets no device fields; the template stays as the base filled
            // it.
            ch = Module.Configuration.GetChannel(info.DevIndex);
            if (ch != null && ch.Used)
            {
                data.Spezial1 = Module.Configuration.Interval2;
                // An impulse channel's counter and flow values differ only in their value type.
                SensorType st = info.MeasValType == MeasValType.Flow ? SensorType.Flow : info.MeasValType == MeasValType.Counter ? SensorType.Counter : ch.SensorType;
                data = ch.FillTemplate(data, info.Unit2, offset, st);
                // The coupling value comes from the list index. Example: an impulse pair at
                // positions 3 (counter) and 4 (flow) gets 5 and 4.
                switch (st)
                {
                    case SensorType.Flow: data.Kopplung = info.Index; break;
                    case SensorType.Counter: data.Kopplung = info.Index + 2; break;
                }
            }
            return data;
        }


        /// <summary>
        /// Rebuilds the channel slots from a list of external channels through a fresh
        /// Configurator. Channels of the Durchfluss type are skipped, and the rest are numbered
        /// from 1 in list order. After Update the first eight go into the slots, slots without a
        /// channel are marked unused, and the channel texts are replaced.
        /// </summary>
        public override void ApplyChannels(List<NORDELIX3.Channel> nordelix3channels)
        {
            ConfigChannel ch;
            Configurator cfg = new Configurator(this);
            cfg.Prepare();
            cfg.Channels.Clear();
            for (int i = 0; i < nordelix3channels.Count; i++)
            {
                // Skipped channels take no slot, so Index and Number stay consecutive.
                if (nordelix3channels[i].Parameter.Typ != NORDELIX3.DeviceChannelType.Durchfluss)
                {
                    ch = new ConfigChannel(DevClass, null) { Index = cfg.Channels.Count, Number = (cfg.Channels.Count + 1) };
                    cfg.ApplyTemplate(nordelix3channels[i], ch);
                    cfg.Channels.Add(ch);
                }
            }
            // Update runs after every channel is added, so the slots are written from the
            // configurator's updated data.
            cfg.Update();
            for (int i = 0; i < Math.Min(8, cfg.Channels.Count); i++)
            {
                ch = (ConfigChannel)cfg.Channels[i];
                Configuration.SetChannel(i, ch.Data);
            }
            // Remaining slots are marked unused so that channels left from the previous
            // configuration are not used.
            for (int i = cfg.Channels.Count; i < 8; i++)
            {
                DeviceChannel dCh = Configuration.GetChannel(i);
                dCh.Used = false;
                Configuration.SetChannel(i, dCh);
            }
            // The texts come from the configurator as a whole, replacing every old channel text.
            Configuration.Text = cfg.Texts;
        }
    }

}
