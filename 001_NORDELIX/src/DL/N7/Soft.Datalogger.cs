/*
 * Drives an N7-class data logger by keeping its memory images in one DeviceData module and moving
 * them between the device, a configurator and files. DoConnect reads the images in a fixed order:
 * header, system control, variables, configuration, extension, linearisation, events and sensor
 * serial numbers. After each block it checks a byte-sum checksum. The Send methods write images
 * back, some of them through XModem. The used configuration channel slots set the record length
 * and layout, which the MMC file loader and both MMC writers (types 13 and 15) depend on.
 */
using System;
using System.Collections.Generic;
using NORDELIX.DL.Device;
using NORDELIX.DL.IOUtils;

namespace NORDELIX.DL.N7
{
    /// <summary>
    /// Every public image property below reads through Module, so loading or replacing Module
    /// changes what all of them return. The Do* methods take an explicit target image, so callers
    /// can also read into scratch objects.
    /// </summary>
    public class Datalogger : DL.Device.Datalogger
    {
        /// <summary>
        /// Owns every memory image of the device; the forwarding properties, file loading and the
        /// template methods all write into these same objects.
        /// </summary>
        public DeviceData Module;
        /// <summary>
        /// Filled by DoReadSensorSerialNumbers in device order and looked up by configuration slot
        /// index in CreateChannelInfos; it stays empty until a read appends to it.
        /// </summary>
        public List<string> SensorSerialNumbers;
        /// <summary>
        /// Holds the ExtensionLoaded, LinearisationLoaded and EventsLoaded flags set by connect,
        /// file load and templates, plus the bytes copied by the ExtendedDeviceInfo template
        /// methods.
        /// </summary>
        public ExtendedVariables ExtVars;

        /// <summary>
        /// These getters forward on every call, so they never hold on to an older image after
        /// Module changes.
        /// </summary>
        public DeviceHeader Header { get { return Module.Header; } }
        public DeviceSystemControl SCR { get { return Module.SCR; } }
        public DeviceVariables Variables { get { return Module.Variables; } }
        public DeviceConfiguration Configuration { get { return Module.Configuration; } }
        public DeviceExtension Extension { get { return Module.Extension; } }
        public DeviceCalibration Linearisation { get { return Module.Linearisation; } }
        public DeviceEvents Events { get { return Module.Events; } }

        #region Create/Destroy
        /// <summary>
        /// Starts with empty images and no serial numbers; nothing is filled until DoConnect, a
        /// file load or a template writes into them.
        /// </summary>
        public Datalogger(Control AControl) : base(AControl)
        {
            Module = new DeviceData();
            SensorSerialNumbers = new List<string>();
            ExtVars = new ExtendedVariables();
        }
        #endregion

        #region Verify
        /// <summary>
        /// Reads the system control block into a throw-away object so the cached SCR stays
        /// untouched. Both the company ID and the serial number must then equal the cached values.
        /// A read or checksum failure short-circuits to false before any comparison.
        /// </summary>
        public override bool IdentityCheck(byte addr)
        {
            Control.ReportActivity(ActivityID.IdentityCheck);
            DeviceSystemControl v = new DeviceSystemControl();
            return
                DoReadSCR(addr, true, false, v) &&
                SCR.CompanyID.CompareTo(v.CompanyID) == 0 &&
                SCR.SerialNumber.CompareTo(v.SerialNumber) == 0;
        }
        #endregion

        #region Operations
        /// <summary>
        /// Resets all seven images and clears the serial list; the loaded flags in ExtVars keep
        /// their values.
        /// </summary>
        public override void ResetDeviceParameters()
        {
            Header.Reset();
            SCR.Reset();
            Variables.Reset();
            Configuration.Reset();
            Extension.Reset();
            Linearisation.Reset();
            Events.Reset();
            SensorSerialNumbers.Clear();
        }
        #endregion

        #region Parameterising
        /// <summary>
        /// The configurator created here is the one the overloads below cast back to this
        /// namespace's Configurator type.
        /// </summary>
        protected override Configurator CreateConfigurator() { return new Configurator(this); }

        /// <summary>
        /// Uses the device's own configurator; the cast throws if Configurator holds an object of
        /// another type.
        /// </summary>
        public override void ApplyParameterisation(DL.Parameterisation.Info parameter)
        {
            ApplyParameterisation(parameter, (Configurator)Configurator);
        }
        /// <summary>
        /// Only copies the chosen section from the configurator into the cached image and sends
        /// nothing. IDs not listed return without any change.
        /// </summary>
        public void ApplyParameterisation(DL.Parameterisation.Info parameter, Configurator cfg)
        {
            switch (parameter.ID)
            {
                case DL.Parameterisation.ID.Header: Header.CopyFrom(cfg.Header); break;
                case DL.Parameterisation.ID.SCR: SCR.CopyFrom(cfg.SCR); break;
                case DL.Parameterisation.ID.Variables: Variables.CopyFrom(cfg.Variables); break;
                case DL.Parameterisation.ID.Configuration: Configuration.CopyFrom(cfg.Configuration); break;
                case DL.Parameterisation.ID.Extension: Extension.CopyFrom(cfg.Extension); break;
                case DL.Parameterisation.ID.Linearisation: Linearisation.CopyFrom(cfg.Linearisation); break;
                case DL.Parameterisation.ID.Events: Events.CopyFrom(cfg.Events); break;
                default: return;
            }
        }

        public override bool SendParameterisation(ref DL.Parameterisation.Info parameter, Sys.ProgressRange progressrange)
        {
            return SendParameterisation(ref parameter, progressrange, (Configurator)Configurator);
        }
        /// <summary>
        /// Builds a fresh CRC table on each call. Before sending, it stores a new CRC into the SCR,
        /// Configuration and Events images; Extension and Linearisation go out with whatever CRC
        /// they already hold. parameter.Success mirrors the send result, and other IDs such as
        /// Header or Variables are passed to the base implementation.
        /// </summary>
        public bool SendParameterisation(ref DL.Parameterisation.Info parameter, Sys.ProgressRange progressrange, Configurator cfg)
        {
            // The polynomial value here is the same one InitSimLogger stores in Header.Polynomial.
            CrcTable16 crctbl = new CrcTable16(18193);
            switch (parameter.ID)
            {
                case DL.Parameterisation.ID.SCR:
                    // The CRC is written into cfg.SCR before the send, so the block that is
                    // transmitted carries it. The same call shape over Data, with 1 and Size - 2,
                    // is repeated for Configuration and Events.
                    cfg.SCR.CRC = crctbl.BuildCrc(cfg.SCR.Data, 1, cfg.SCR.Size - 2);
                    parameter.Success = DoSendSCR(DevAddress, cfg.SCR, progressrange);
                    return parameter.Success;
                case DL.Parameterisation.ID.Configuration:
                    cfg.Configuration.CRC = crctbl.BuildCrc(cfg.Configuration.Data, 1, cfg.Configuration.Size - 2);
                    // ForceBootConfirmation lets a single call use the boot handshake even while
                    // Settings.Bootmode is off.
                    parameter.Success = DoSendConfiguration(DevAddress, cfg.Configuration, progressrange, parameter.ForceBootConfirmation);
                    return parameter.Success;
                case DL.Parameterisation.ID.Extension:
                    parameter.Success = DoSendExtension(DevAddress, cfg.Extension, progressrange);
                    return parameter.Success;
                case DL.Parameterisation.ID.Linearisation:
                    parameter.Success = DoSendLinearisation(DevAddress, cfg.Linearisation, progressrange);
                    return parameter.Success;
                case DL.Parameterisation.ID.Events:
                    cfg.Events.CRC = crctbl.BuildCrc(cfg.Events.Data, 1, cfg.Events.Size - 2);
                    parameter.Success = DoSendEvents(DevAddress, cfg.Events, progressrange);
                    return parameter.Success;
                default: return base.SendParameterisation(ref parameter, progressrange);
            }
        }

        /// <summary>
        /// Writes a new variable block that restarts measuring at ACurrentTime. The time stamps are
        /// clamped in a chain: StartTime is raised to the current time if it is earlier, DataFrom
        /// is raised to StartTime, and DataUntil to DataFrom. Afterwards now ≤ start ≤ from ≤ until
        /// holds. The cached Variables change only after the device accepted the block, and any
        /// exception returns false.
        /// </summary>
        public override bool Restart(DateTime ACurrentTime, bool AApplyNew = false)
        {
            try
            {
                DeviceVariables v = new DeviceVariables();
                // New values come from the configurator only when asked for and when it belongs to
                // this device class, which also keeps the cast below valid; otherwise the cached
                // variables are reused.
                if (AApplyNew && Configurator != null && Configurator.DevClass == DevClass)
                {
                    Configurator cfg = (Configurator)Configurator;
                    v.CopyFrom(cfg.Variables);
                }
                else
                {
                    v.CopyFrom(Variables);
                }
                // Example: if the stored start lies an hour before ACurrentTime, start becomes
                // ACurrentTime; a DataFrom before that is then pulled up to the same instant, and
                // DataUntil follows in turn.
                S104 curr = new S104() { DateTime = ACurrentTime };
                v.CurrentTime = curr.NBytes;
                S104 start = new S104() { NBytes = v.StartTime };
                if (start < curr)
                {
                    v.StartTime = curr.NBytes;
                    // start is rebuilt from the stored bytes, so the next comparison uses exactly
                    // the value that will be sent.
                    start = new S104() { NBytes = v.StartTime };
                }

                S104 from = new S104() { NBytes = v.DataFrom };
                if (from < start)
                {
                    v.DataFrom = start.NBytes;
                    from = new S104() { NBytes = v.DataFrom };
                }

                S104 until = new S104() { NBytes = v.DataUntil };
                if (until < from)
                {
                    v.DataUntil = from.NBytes;
                }

                // Only a confirmed send updates the cached copy, so a failed restart leaves
                // Variables as they were.
                if (DoSendVariables(DevAddress, v, new Sys.ProgressRange(0, 1)))
                {
                    Variables.CopyFrom(v);
                    return true;
                }
                return false;
            }
            catch { return false; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Built anew on each access from the device class and the current extension image.
        /// </summary>
        public override NORDELIX.DL.Specialization.Specialization Specialization { get { return new NORDELIX.DL.Specialization.Specialization(DevClass, Extension); } }
        public override DeviceClass DevClass { get { return DeviceClass.N7; } }
        public override byte DevAddress { get { return SCR.Address; } }

        public override string DevLabel
        {
            get
            {
                // Example: company ID "C", a non-MPK device, Version 7 and Subversion 11 give
                // "C-N7 V7.11".
                return SCR.CompanyID + (SCR.IsMPK ? "-MPK V" : "-N7 V") + Header.Version.ToString() + "." + Header.Subversion.ToString();
            }
        }

        public override string DevName
        {
            get
            {
                // Appends the serial number after a space, so the name carries the label's version
                // text as well.
                return DevLabel + " " + SCR.SerialNumber;
            }
        }

        public override string SerialNumber { get { return SCR.SerialNumber; } }

        public override Version Version { get { return new Version((int)Header.Version, (int)Header.Subversion, 0, 0); } }

        public override Version Firmware { get { return new Version((int)Header.FwMain, (int)Header.FwSub, (int)Header.FwRev, 0); } }

        public override DateTime ProdDate { get { return SCR.ProdDate; } }

        /// <summary>
        /// MemFlag encodes the memory size in 65536-byte steps: a flag f gives (f + 1) * 65536, so
        /// 7 gives 524288. The value 0x3F is the exception and maps to a fixed size. The setter
        /// reverses this: 524288 / 65536 - 1 = 7, and the fixed size maps back to 63. Sizes that
        /// are not multiples of 65536 are rounded down by the integer division.
        /// </summary>
        public override long DevMemory
        {
            get
            {
                int f = SCR.MemFlag;
                if (f == 0x3F) return 3984589; else return (f + 1) * 65536;
            }
            set { SCR.MemFlag = (value == 3984589) ? 63 : ((int)(value / 65536)) - 1; }
        }

        public override long UsedMemory { get { return Variables.UsedMem; } }

        public override string LongText { get { return Configuration.LongText; } set { Configuration.LongText = value; } }
        public override string ShortText { get { return Configuration.ShortText; } set { Configuration.ShortText = value; } }
        public override string Password { get { return Configuration.Password; } }

        /// <summary>
        /// Any non-zero XConfig counts as an extension; GetPropState additionally singles out
        /// XConfig 3.
        /// </summary>
        public override bool ExtensionAvailable
        {
            get { return SCR.XConfig > 0; }
        }
        public override bool TestParameterAvailable
        {
            get { return ExtensionAvailable && Extension.TestParameter; }
        }
        /// <summary>
        /// True from version 7.1 on. 7.0 is false, 7.1 and 7.11 are true, and any major version
        /// above 7 is true whatever the subversion. It gates the second linearisation half,
        /// start/stop and GPS saving.
        /// </summary>
        private bool IsV71orHigher { get { return Header.Version > 7 || Header.Version == 7 && Header.Subversion >= 1; } }
        /// <summary>
        /// Stored as a ushort count of 10000-tick units. A stored 300 reads back as 3,000,000
        /// ticks, and setting 3,000,000 ticks stores 300; remainders below one unit are dropped.
        /// </summary>
        public override Interval Interval1
        {
            get { return new Interval(((long)Configuration.Interval1) * 10000); }
            set { Configuration.Interval1 = (ushort)(value.Ticks / 10000); }
        }
        /// <summary>
        /// Uses 10-tick units instead, so a stored 1000 reads as 10,000 ticks. The type-15 loader
        /// multiplies by the same factors when it steps record times.
        /// </summary>
        public override Interval Interval2
        {
            get { return new Interval(((long)Configuration.Interval2) * 10); }
            set { Configuration.Interval2 = (ushort)(value.Ticks / 10); }
        }
        /// <summary>
        /// Meaningful only while SCR.OneMinuteMin is set; otherwise the getter reports
        /// Intervals.Deactivated. The unit is 60000 ticks, so a stored 1 reads as 60000 ticks.
        /// </summary>
        public override Interval Interval3
        {
            get
            {
                if (!SCR.OneMinuteMin) return Intervals.Deactivated;
                return new Interval(Configuration.Interval3 * 60000);
            }
            set
            {
                // Setting a zero or negative interval clears the flag, which turns the interval
                // off; the stored count is written either way.
                SCR.OneMinuteMin = value.Ticks > 0;
                Configuration.Interval3 = (ushort)(value.Ticks / 60000);
            }
        }
        public override int BatState { get { return Variables.BatState; } }
        public override DateTime BatDate { get { return SCR.BatDate; } }
        public override BatteryMode BatMode
        {
            get { return SCR.Rechargeable ? BatteryMode.Rechargeable : BatteryMode.Standard; }
        }
        public override string Sensorlabel { get { return Configuration.Sensorlabel; } }
        public override string StructureString { get { return Configuration.StructureString; } }

        /// <summary>
        /// Applies Common.MeasTimeOffset to the device's DataFrom stamp. DevTime and MeasStart
        /// below return the raw stored bytes without that offset.
        /// </summary>
        public override S104 MeasDataFrom
        {
            get
            {
                S104 v = new S104();
                v.NBytes = Variables.DataFrom;
                v.Ticks = v.Ticks + Common.MeasTimeOffset;
                return v;
            }
        }

        public override S104 MeasDataUntil
        {
            get
            {
                S104 v = new S104();
                v.NBytes = Variables.DataUntil;
                v.Ticks = v.Ticks + Common.MeasTimeOffset;
                return v;
            }
        }

        /// <summary>
        /// The setter only changes the cached image; nothing reaches the device until the variables
        /// are sent.
        /// </summary>
        public override S104 DevTime
        {
            get
            {
                S104 v = new S104();
                v.NBytes = Variables.CurrentTime;
                return v;
            }
            set
            {
                Variables.CurrentTime = value.NBytes;
            }
        }

        public override S104 MeasStart
        {
            get
            {
                S104 v = new S104();
                v.NBytes = Variables.StartTime;
                return v;
            }
            set
            {
                Variables.StartTime = value.NBytes;
            }
        }

        /// <summary>
        /// Bundles the start, the offset-corrected from/until and the record count of the cached
        /// variables into one snapshot.
        /// </summary>
        public override MeasDataInfo MeasDataInfo
        {
            get
            {
                return new MeasDataInfo() { Start = MeasStart, From = MeasDataFrom, Until = MeasDataUntil, Count = Variables.MeasCount };
            }
        }
        #endregion

        #region Properties-Control
        /// <summary>
        /// Availability and enablement are computed from the cached images, so they mean something
        /// only after DoConnect or a file load. IDs not handled here fall back to the base class.
        /// </summary>
        public override DL.PropState GetPropState(PropID id)
        {
            switch (id)
            {
                case PropID.StartStop:
                    return new DL.PropState() { Available = IsV71orHigher, Enabled = IsV71orHigher };
                case PropID.MeasSynchron:
                    // Enabled only when the millisecond flag is set and Interval2 is not a whole
                    // multiple of 1000 units; 1500 enables it, 2000 does not.
                    return new DL.PropState() { Available = true, Enabled = SCR.GetFlag(ScrFlag.MSecs) && Configuration.Interval2 % 1000 > 0 };
                case PropID.MeasAsynchron:
                    return new DL.PropState() { Available = true, Enabled = true };
                case PropID.Online:
                    return new DL.PropState() { Available = true, Enabled = true };
                case PropID.Restart:
                    return new DL.PropState() { Available = true, Enabled = true };
                case PropID.SetToZero:
                    return new DL.PropState() { Available = true, Enabled = true };
                case PropID.Memory:
                    // Follows the MeasActive state of the cached variables, so it can change after
                    // ReadCurrentVariables.
                    return new DL.PropState() { Available = true, Enabled = Variables.MeasActive };
                case PropID.XMemory:
                    return new DL.PropState() { Available = true, Enabled = SCR.OneMinuteMin };
                case PropID.TestPhases:
                    // Both flags require an MPK device whose Header.Firmware is at least 3.2.70.
                    return new DL.PropState() { Available = SCR.IsMPK && Header.Firmware.CompareTo(new Version(3, 2, 70)) >= 0, Enabled = SCR.IsMPK && Header.Firmware.CompareTo(new Version(3, 2, 70)) >= 0 };
                case PropID.LogBook:
                    return new DL.PropState() { Available = true, Enabled = true };
                case PropID.DORREVAN:
                    return new DL.PropState() { Available = ExtensionAvailable, Enabled = ExtensionAvailable && Extension.TestParameter };
                case PropID.IEC:
                    // Shown for any extension, but enabled only when XConfig equals 3.
                    return new DL.PropState() { Available = ExtensionAvailable, Enabled = ExtensionAvailable && SCR.XConfig == 3 };
                case PropID.Adjustment:
                    // Needs at least one used channel slot in the configuration.
                    return new DL.PropState() { Available = true, Enabled = ChannelCount > 0 };
                case PropID.XModemUpdate:
                    {
                        // Builds the version from the three firmware bytes. With FwMain 2, FwSub 1
                        // and FwRev 13 the comparison is equal, and the update is offered.
                        Version fwver = new Version(Header.FwMain, Header.FwSub, Header.FwRev);
                        Version availableSince = new Version(2, 1, 13);
                        return new DL.PropState() { Available = fwver.CompareTo(availableSince) >= 0, Enabled = fwver.CompareTo(availableSince) >= 0 };
                    }
                default: return base.GetPropState(id);
            }
        }
        #endregion

        #region Extended Device Data
        /// <summary>
        /// Copies at most the smaller of the two sizes from the start of the template into ExtVars;
        /// a null template is ignored.
        /// </summary>
        public override void ApplyTemplate(ExtendedDeviceInfo data)
        {
            if (data != null)
            {
                ExtVars.CopyFrom(data.Data, 0, 0, Math.Min(ExtVars.Size, data.Size));
            }
        }

        /// <summary>
        /// Creates a template when none is passed. It copies at most the smaller size, so a shorter
        /// template receives only the leading bytes.
        /// </summary>
        public override ExtendedDeviceInfo FillTemplate(ExtendedDeviceInfo data)
        {
            if (data == null)
            {
                data = new ExtendedDeviceInfo();
            }
            data.CopyFrom(ExtVars.Data, 0, 0, Math.Min(ExtVars.Size, data.Size));
            return data;
        }

        #endregion

        #region Sub Communications (Value transfer)
        /// <summary>
        /// Decides whether a read goes through XModem. The mode setting comes first: Auto, and any
        /// value not listed, chooses XModem only on a ConType.BT connection in LowEnergyMode. The
        /// command must then be a configuration or extension read, and the firmware must be at
        /// least 2.3.24. Both conditions must hold, so even Force reads byte by byte on older
        /// firmware or for other commands.
        /// </summary>
        private bool ReadViaXModemActive(byte ACommand)
        {
            bool use = false;
            switch (Settings.XModemMode)
            {
                case XModemMode.Force: use = true; break;
                case XModemMode.Ignore: use = false; break;
                case XModemMode.Auto:
                default: use = (Control.CommDevice != null) && (Control.CommDevice.ConType == Com.ConType.BT) && Control.CommDevice.LowEnergyMode; break;
            }

            Version fwver = new Version(Header.FwMain, Header.FwSub, Header.FwRev);
            bool avlb;
            switch (ACommand)
            {
                case Constants.CMD_Read_Configuration: avlb = fwver.CompareTo(new Version(2, 3, 24)) >= 0; break;
                case Constants.CMD_Read_Extension: avlb = fwver.CompareTo(new Version(2, 3, 24)) >= 0; break;
                default: avlb = false; break;
            }
            return use && avlb;
        }

        /// <summary>
        /// Unlike the read check, use starts as true and Auto leaves it alone, so Auto behaves like
        /// Force for sends. Only the four listed commands are eligible, and the firmware is not
        /// checked.
        /// </summary>
        private bool SendViaXModemActive(byte cmd)
        {
            bool use = true;
            switch (Settings.XModemMode)
            {
                case XModemMode.Force: use = true; break;
                case XModemMode.Ignore: use = false; break;
                case XModemMode.Auto: break;
            }

            bool avlb;
            switch (cmd)
            {
                // DoSendConfiguration asks with CMD_Read_Configuration, so that code sits here
                // next to the send commands.
                case Constants.CMD_Read_Configuration:
                case Constants.CMD_Send_Extension:
                case Constants.CMD_Send_Linearisation:
                case Constants.CMD_Send_Precondition: avlb = true; break;
                default: avlb = false; break;
            }
            return use && avlb;
        }
        #endregion

        #region Operations (Value transfer)
        /// <summary>
        /// The same command pair that SendParameterViaXModem uses for every XModem parameter send.
        /// </summary>
        protected override DeviceCommand UpdateCommand { get { return new DeviceCommand(DevAddress, Constants.CMD_Update, Constants.CONF_Send_Configuration); } }

        /// <summary>
        /// Every XModem parameter send uses the same update command; only mode tells the sections
        /// apart. Callers pass 0 or 5 for configuration, 1 for extension, 2 for linearisation and 4
        /// for events. Each transfer gets a new cancel token and sends Data up to Size.
        /// </summary>
        private bool SendParameterViaXModem(byte addr, DeviceStruct data, ushort mode, Sys.ProgressRange progress)
        {
            XModemSendParams param = new XModemSendParams();
            param.DevClass = DevClass;
            param.Command = new DeviceCommand(addr, Constants.CMD_Update, Constants.CONF_Send_Configuration);
            param.Mode = mode;
            param.Speed = Control.CommandBaud;
            param.ProgressRange = progress;
            param.Token = Control.CreateCancelToken();

            return DoSendViaXModem(param, data.Data, data.Size);
        }
        #endregion

        #region Do-Operations (Value transfer)
        /// <summary>
        /// Reads the device in a fixed order and moves progress from 0 to 1. done is chained with
        /// &amp;&amp;, so after the first failure the later required reads are skipped while
        /// progress still advances. A cancel at any checkpoint returns false. The extension,
        /// linearisation and events reads only set their ExtVars flags and never make done false.
        /// </summary>
        protected override bool DoConnect(byte address)
        {
            Control.ReportActivity(ActivityID.ConnectWithDevice);
            bool done = true;
            SetProgress(0);
            done = done && DoReadHeader(address, true, false, Header);
            if (Control.IsCancelled) return false;
            SetProgress(0.1);
            done = done && DoReadSCR(address, true, false, SCR);
            if (Control.IsCancelled) return false;
            SetProgress(0.2);
            if (done)
            {
                // Extension.Version follows SCR.XConfig here; it is set again after a successful
                // extension read below.
                Extension.Version = (byte)SCR.XConfig;
            }
            // Read Device Time
            Common.VarsReadTime = new S104() { DateTime = Control.Now };
            // DoReadVariables overwrites Common.VarsReadTime just after sending its command, so
            // the stamp set above is replaced once the read runs.
            done = done && DoReadVariables(address, true, false, Variables);
            // The difference is PC time minus device time in ticks, or 0 when the variables could
            // not be read.
            Common.DevTimeDifference = done ? (Common.VarsReadTime.Ticks - DevTime.Ticks) : 0;

            SetProgress(0.3);
            if (Control.IsCancelled) return false;
            XModemReadParams XModem;
            // XModem is filled field by field. Start 0.3 and width 0.4 map the configuration read
            // onto the 0.3–0.7 part of the progress bar.
            XModem.Active = ReadViaXModemActive(Constants.CMD_Read_Configuration);
            XModem.Progressstart = 0.3;
            XModem.Progresswidth = 0.4;
            done = done && DoReadConfig(address, true, false, Configuration, XModem);
            SetProgress(0.7);
            if (Control.IsCancelled) return false;
            // Cleared before the read, so a failed or skipped extension read leaves the flag
            // false.
            ExtVars.ExtensionLoaded = false;
            if (done && ExtensionAvailable)
            {
                XModem.Active = ReadViaXModemActive(Constants.CMD_Read_Extension);
                XModem.Progressstart = 0.7;
                XModem.Progresswidth = 0.15;
                ExtVars.ExtensionLoaded = DoReadExtension(address, true, false, Extension, XModem);
                if (ExtVars.ExtensionLoaded)
                {
                    Extension.Version = (byte)SCR.XConfig;
                }
            }
            SetProgress(0.85);
            if (Control.IsCancelled) return false;
            // If done is already false, these flags become false without any read.
            ExtVars.LinearisationLoaded = done && DoReadLinearisation(address, true, false, Linearisation);
            SetProgress(0.92);
            if (Control.IsCancelled) return false;
            ExtVars.EventsLoaded = done && DoReadEvents(address, true, false, Events);
            SetProgress(0.98);
            if (Control.IsCancelled) return false;

            if (done)
            {
                Version fwver = new Version(Header.FwMain, Header.FwSub, Header.FwRev);
                Version compare = new Version(2, 3, 38);
                // Sensor serial numbers are read only from firmware 2.3.38 on, and the result of
                // that read does not change done.
                if (fwver.CompareTo(compare) >= 0)
                {
                    // Read Sensornames
                    DoReadSensorSerialNumbers(address, true, false);
                }
            }

            SetProgress(0.99);
            // Time synchronisation runs only after a fully successful read. It uses the PC time
            // stamped during the variables read.
            if (done && Control.TimeSynchronization)
            {
                // Synchronize device time

                SynchronizeDeviceTime(Common.VarsReadTime);

            }

            SetProgress(1);
            return done;
        }

        /// <summary>
        /// Parses the header reply. First comes a status byte that must be 0, then a length byte
        /// and three firmware bytes. If the length is non-zero, version and subversion follow;
        /// otherwise 7.0 is assumed. Two zero-terminated strings are stored in Data, up to 38 bytes
        /// in total, and a checksum byte ends the reply. The checksum is the 8-bit sum of every
        /// byte after the status byte: length 2, firmware 2.3.38 and version 7.11 add up to 63.
        /// </summary>
        public bool DoReadHeader(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceHeader AData)
        {
            Control.ReportActivity(ActivityID.ReadHeader);
            try
            {
                bool done;
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Header, 0);
                if (ASendCmd)
                    done = SendCommand(cmd, AReadOnly);
                else
                    done = true;

                byte val = 0;
                byte check = 0;

                done = done && Control.ReadByte(ref val);
                // Any status byte other than 0 skips the whole body and fails the read.
                if (done && val == 0)
                {
                    byte len = 0;
                    done = done && Control.ReadByte(ref len);
                    check = (byte)(check + len);
                    // read firmware version
                    done = done && Control.ReadByte(ref val);
                    check = (byte)(check + val);
                    AData.FwMain = val;
                    done = done && Control.ReadByte(ref val);
                    check = (byte)(check + val);
                    AData.FwSub = val;
                    done = done && Control.ReadByte(ref val);
                    check = (byte)(check + val);
                    AData.FwRev = val;
                    if (len > 0)
                    {
                        done = done && Control.ReadByte(ref val);
                        check = (byte)(check + val);
                        AData.Version = val;
                        done = done && Control.ReadByte(ref val);
                        check = (byte)(check + val);
                        AData.Subversion = val;
                    }
                    else
                    {
                        AData.Version = 7;
                        AData.Subversion = 0;
                    }
                    // Each do-while loop reads at least one byte. i continues from the first
                    // string into the second, so together they never store past index 37.
                    int i = 0;
                    do
                    {
                        done = done && Control.ReadByte(ref val);
                        check = (byte)(check + val);
                        if (i < 38) AData.Data[i] = val;
                        ++i;
                    }
                    while (val > 0 && done && (i < 38));
                    do
                    {
                        done = done && Control.ReadByte(ref val);
                        check = (byte)(check + val);
                        if (i < 38) AData.Data[i] = val;
                        ++i;
                    }
                    while (val > 0 && done && (i < 38));

                    done = done && Control.ReadByte(ref val);
                    done = done && (val == check);
                }
                else
                    done = false;
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads Data.Length bytes into the SCR image and compares the final byte with their sum
        /// modulo 256. ASendCmd false is for a caller that has already sent the command; AReadOnly
        /// is only passed through to SendCommand.
        /// </summary>
        public bool DoReadSCR(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceSystemControl AData)
        {
            Control.ReportActivity(ActivityID.ReadSCR);
            try
            {
                bool done;
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_System, Constants.CONF_Read);
                if (ASendCmd)
                    done = SendCommand(cmd, AReadOnly);
                else
                    done = true;
                byte val = 0;
                byte check = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    done = done && Control.ReadByte(ref val);
                    check = (byte)(check + val);
                    AData.Data[i] = val;
                }
                done = done && Control.ReadByte(ref val);
                done = done && (val == check);
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Sends the whole SCR image high/low buffered. SendHiLoBuffered totals a 16-bit sum in rs,
        /// and CheckAndConfirm compares it with the device's answer. The 200 delay after success
        /// comes before the caller talks to the device again.
        /// </summary>
        public bool DoSendSCR(byte AAddress, DeviceSystemControl AData, Sys.ProgressRange AProgressRange)
        {
            try
            {
                Control.ReportActivity(ActivityID.SendSCR);
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_System, Constants.CONF_Send);
                bool done = SendCommand(cmd, false);
                if (done)
                {
                    ushort rs = 0; // register sum
                    done = done && Control.SendHiLoBuffered(AData.Data, AData.Size, true, ref rs);
                    done = done && Control.CheckAndConfirm(rs);
                    if (done)
                    {
                        Sys.Core.Delay(200);
                    }
                }
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Uses the same checksum scheme as DoReadSCR. Common.VarsReadTime is stamped after the
        /// command and before the reply bytes; DoConnect and ReadCurrentVariables use it for the
        /// device time difference.
        /// </summary>
        public bool DoReadVariables(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceVariables AData)
        {
            Control.ReportActivity(ActivityID.ReadVariables);
            try
            {
                bool done;
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Variables, Constants.CONF_Read);
                if (ASendCmd)
                    done = SendCommand(cmd, AReadOnly);
                else
                    done = true;

                Common.VarsReadTime = new S104() { DateTime = Control.Now };
                byte val = 0;
                byte check = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    done = done && Control.ReadByte(ref val);
                    check = (byte)(check + val);
                    AData.Data[i] = val;
                }

                done = done && Control.ReadByte(ref val);
                done = done && (val == check);
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Uses the shared buffered high/low send, with WaitConf set to 250 and ReadConf to 500 on
        /// top of the default timeouts.
        /// </summary>
        public bool DoSendVariables(byte AAddress, DeviceVariables AData, Sys.ProgressRange AProgressRange)
        {
            Control.ReportActivity(ActivityID.SendVariables);

            SendHiLoTimeouts tos = SendHiLoTimeouts.Default();
            tos.WaitConf = 250;
            tos.ReadConf = 500;
            return DoSendViaHiLoBuffered(new DeviceCommand(AAddress, Constants.CMD_Read_Variables, Constants.CONF_Send), AData, true, AProgressRange, tos);
        }

        /// <summary>
        /// Refreshes only the variables and recomputes Common.DevTimeDifference. On failure the
        /// difference is reset to 0, while Variables may already hold some bytes from the partial
        /// read.
        /// </summary>
        public override bool ReadCurrentVariables()
        {
            Common.VarsReadTime = new S104() { DateTime = Control.Now };
            bool done = DoReadVariables(DevAddress, true, false, Variables);
            Common.DevTimeDifference = done ? (Common.VarsReadTime.Ticks - DevTime.Ticks) : 0;
            return done;
        }

        /// <summary>
        /// Reads the configuration either through XModem straight into Data, or byte by byte with
        /// an 8-bit sum check. In the byte-wise loop, progress is reported every 256 bytes as a
        /// fraction of Data.Length. The caller's start and width are passed along with it.
        /// </summary>
        public bool DoReadConfig(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceConfiguration AData, XModemReadParams AXModem)
        {
            Control.ReportActivity(ActivityID.ReadConfiguration);
            try
            {
                bool done;
                if (AXModem.Active)
                {
                    DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Configuration, Constants.CONF_Read_XModem);
                    if (ASendCmd)   done = SendCommand(cmd, AReadOnly);
                    else            done = true;

                    done = done && DoReadViaXModem(AXModem, AData.Data, AData.Data.Length);
                }
                else
                {
                    DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Configuration, Constants.CONF_Read);
                    if (ASendCmd)   done = SendCommand(cmd, AReadOnly);
                    else            done = true;

                    int cnt = 0;
                    byte val = 0;
                    byte check = 0;
                    for (int i = 0; i < AData.Data.Length; i++)
                    {
                        done = done && Control.ReadByte(ref val);
                        if (done)
                            cnt++;
                        check = (byte)(check + val);
                        AData.Data[i] = val;
                        if (i > 0 && i % 256 == 0)
                            SetProgress(((double)i) / AData.Data.Length, AXModem.Progressstart, AXModem.Progresswidth);
                    }
                    done = done && Control.ReadByte(ref val);
                    done = done && (val == check);
                }
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Sends the configuration image. In boot mode, or when forced, the device is first asked
        /// for boot parameters. Only a CONF_Boot_OK reply switches to the boot confirmation code
        /// and XModem mode 5; otherwise the normal send code and mode 0 stay. If XModem sends are
        /// allowed, the image goes that way; otherwise the byte-wise protocol below runs.
        /// </summary>
        public bool DoSendConfiguration(byte AAddress, DeviceConfiguration AData, Sys.ProgressRange AProgressRange, bool AForceBootConfirmation)
        {
            Control.ReportActivity(ActivityID.SendConfiguration);
            byte send_conf = Constants.CONF_Send;
            ushort mode = 0;
            byte cfg_res = 0;
            DeviceCommand cmd;
            if (Settings.Bootmode || AForceBootConfirmation)
            {
                cmd = new DeviceCommand(AAddress, Constants.CMD_Send_Configuration_Boot, Constants.CONF_Boot_Parameters);
                if (SendCommand(cmd, false, true, true) && Control.ReadByte(ref cfg_res) && cfg_res == Constants.CONF_Boot_OK)
                {
                    send_conf = Constants.CONF_Send_Configuration_Boot;
                    mode = 5;
                }
            }

            if (SendViaXModemActive(Constants.CMD_Read_Configuration))
            {
                return SendParameterViaXModem(AAddress, AData, mode, AProgressRange);
            }

            SetProgress(0, AProgressRange);
            // Both buffers are purged and a 100 pause follows, before the send command, so the
            // handshake starts from an empty line.
            Control.PurgeComm(true, true);
            Control.Delay(100);
            SetProgress(0.2, AProgressRange);
            cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Configuration, send_conf);

            bool done = SendCommand(cmd, false);
            if (done)
            {
                try
                {
                    double prog = 0.25;
                    byte value = 0;
                    ushort Sum = 0;
                    ushort check;
                    SetProgress(prog, AProgressRange);
                    Sys.Core.Delay(6);
                    // Bytes go out from the last index to the first. After every 256 bytes the
                    // device must answer CONF_Send_OK, and progress grows by 0.0375. A 4096-byte
                    // image gives 16 handshakes and ends the loop at 0.25 + 16 × 0.0375 = 0.85.
                    for (int n = 1; n <= AData.Size; n++)
                    {
                        value = AData.Data[AData.Size - n];
                        // Sum is a ushort, so in the default unchecked context the running total
                        // wraps modulo 65536, the same width as the device's two-byte reply.
                        Sum += value;
                        done = done && Control.SendHiLo(value);
                        if (n % 256 == 0)
                        {
                            cfg_res = 0xFF;
                            done = done && Control.ReadByte(ref cfg_res);
                            done = done && cfg_res == Constants.CONF_Send_OK;
                            prog += 0.0375;
                            SetProgress(prog, AProgressRange);
                            Sys.Core.Delay(6);
                        }
                    }
                    // The device answers with its own sum, low byte first: 0x34 followed by 0x12
                    // gives 0x1234.
                    cfg_res = 0;
                    done = done && Control.ReadByte(ref cfg_res);
                    check = cfg_res;
                    done = done && Control.ReadByte(ref cfg_res);
                    check = (ushort)((cfg_res * 256) + check);
                    done = done && Sum == check;

                    SetProgress(0.90, AProgressRange);
                    Sys.Core.Delay(6);
                    // On a matching sum the PC sends 1 to commit, waits 1000 and expects 1 back.
                    // On a mismatch it sends 0, and the result stays false.
                    if (done)
                    {
                        done = done && Control.SendByte(1);
                        // Warten
                        Sys.Core.Delay(1000);
                        cfg_res = 0xFF;
                        done = done && Control.ReadByte(ref cfg_res);
                        done = done && cfg_res == 1;
                    }
                    else
                    {
                        Control.SendByte(0);
                    }
                    SetProgress(1, AProgressRange);
                }
                catch
                {
                    done = false;
                }
            }
            return done;
        }

        /// <summary>
        /// Same structure as DoReadConfig, except that progress is also reported at index 0, before
        /// the first byte is read.
        /// </summary>
        public bool DoReadExtension(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceExtension AData, XModemReadParams AXModem)
        {
            Control.ReportActivity(ActivityID.ReadExtension);
            try
            {
                bool done;
                if (AXModem.Active)
                {
                    DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Extension, Constants.CONF_Read_XModem);
                    if (ASendCmd) done = SendCommand(cmd, AReadOnly);
                    else            done = true;

                    done = done && DoReadViaXModem(AXModem, AData.Data, AData.Data.Length);
                }
                else
                {
                    DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Extension, Constants.CONF_Read);
                    if (ASendCmd) done = SendCommand(cmd, AReadOnly);
                    else            done = true;

                    byte val = 0;
                    byte check = 0;
                    for (int i = 0; i < AData.Data.Length; i++)
                    {
                        done = done && Control.ReadByte(ref val);
                        check = (byte)(check + val);
                        AData.Data[i] = val;
                        if (i % 256 == 0)
                            SetProgress(((double)i) / AData.Data.Length, AXModem.Progressstart, AXModem.Progresswidth);
                    }
                    done = done && Control.ReadByte(ref val);
                    done = done && (val == check);
                }
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Sends the extension image in whole 256-byte blocks, last block first. Within each block
        /// it uses offsets 256 down to 1 from the block start. The device then answers CONF_Send_OK
        /// and confirms the 16-bit sum; a 250 pause follows success.
        /// </summary>
        public bool DoSendExtension(byte AAddress, DeviceExtension AData, Sys.ProgressRange AProgressRange)
        {
            try
            {
                Control.ReportActivity(ActivityID.SendExtension);

                if (SendViaXModemActive(Constants.CMD_Send_Extension))
                    return SendParameterViaXModem(AAddress, AData, 1, AProgressRange);

                SetProgress(0, AProgressRange);
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Send_Extension, Constants.CONF_Send);
                bool done = SendCommand(cmd, false);
                if (done)
                {
                    ushort Sum = 0;
                    byte value;
                    // n counts whole blocks, so a 512-byte image gives n = 2 and visits block 1,
                    // then block 0.
                    int n = AData.Size / 256;
                    for (int i = n - 1; i >= 0; i--)
                    {
                        for (int j = 256; j > 0; j--)
                        {
                            value = AData.Data[256 * i + j];
                            Sum += value;
                            done = done && Control.SendHiLo(value);
                        }
                        SetProgress((i + 1) / n, AProgressRange);
                    }
                    value = 0xFF;
                    done = done && Control.ReadByte(ref value);
                    done = done && value == Constants.CONF_Send_OK;
                    done = done && Control.CheckAndConfirm(Sum);
                    if (done)
                    {
                        Sys.Core.Delay(250);
                    }
                }
                SetProgress(1, AProgressRange);
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads 128 linearisation bytes, plus a second 128 for version 7.1 and later, with one
        /// 8-bit sum over everything read. The send below uses the same version split.
        /// </summary>
        public bool DoReadLinearisation(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceCalibration AData)
        {
            Control.ReportActivity(ActivityID.ReadLinearisation);
            try
            {
                bool done;
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Linearization, Constants.CONF_Read);
                if (ASendCmd)
                    done = SendCommand(cmd, AReadOnly);
                else
                    done = true;
                byte val = 0;
                byte check = 0;
                for (int i = 0; i < 128; i++)
                {
                    done = done && Control.ReadByte(ref val);
                    check = (byte)(check + val);
                    AData.Data[i] = val;
                }
                if (IsV71orHigher)
                {
                    for (int i = 128; i < 256; i++)
                    {
                        done = done && Control.ReadByte(ref val);
                        check = (byte)(check + val);
                        AData.Data[i] = val;
                    }
                }
                done = done && Control.ReadByte(ref val);
                done = done && (val == check);
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Mirrors the read layout in reverse. For 7.1 and later, the upper half 255..128 goes
        /// first and progress jumps to 0.5; then 127..0 follow for every version. CheckAndConfirm
        /// compares the 16-bit sum with the device.
        /// </summary>
        public bool DoSendLinearisation(byte AAddress, DeviceCalibration AData, Sys.ProgressRange AProgressRange)
        {
            try
            {
                Control.ReportActivity(ActivityID.SendLinearisation);
                
                if (SendViaXModemActive(Constants.CMD_Send_Linearisation))
                    return SendParameterViaXModem(AAddress, AData, 2, AProgressRange);

                SetProgress(0, AProgressRange);
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Send_Linearization, Constants.CONF_Send);
                bool done = SendCommand(cmd, false);
                if (done)
                {
                    ushort Sum = 0;
                    byte value;

                    if (IsV71orHigher)
                    {
                        for (int i = 255; i >= 128; i--)
                        {
                            value = AData.Data[i];
                            Sum += value;
                            done = done && Control.SendHiLo(value);
                        }
                        SetProgress(0.5, AProgressRange);
                    }
                    for (int i = 127; i >= 0; i--)
                    {
                        value = AData.Data[i];
                        Sum += value;
                        done = done && Control.SendHiLo(value);
                    }
                    done = done && Control.CheckAndConfirm(Sum);
                    if (done)
                    {
                        Sys.Core.Delay(250);
                    }
                }
                SetProgress(1, AProgressRange);
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Events are read with the precondition command and checked against the usual 8-bit byte
        /// sum.
        /// </summary>
        public bool DoReadEvents(byte AAddress, bool ASendCmd, bool AReadOnly, DeviceEvents AData)
        {
            Control.ReportActivity(ActivityID.ReadEvents);
            try
            {
                bool done;
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Precondition, Constants.CONF_Read);
                if (ASendCmd)
                    done = SendCommand(cmd, AReadOnly);
                else
                    done = true;

                byte val = 0;
                byte check = 0;
                for (int i = 0; i < AData.Data.Length; i++)
                {
                    done = done && Control.ReadByte(ref val);
                    check = (byte)(check + val);
                    AData.Data[i] = val;
                }
                done = done && Control.ReadByte(ref val);
                done = done && (val == check);
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Events go through XModem mode 4 when that is allowed, otherwise through the shared
        /// buffered send with 250 passed as its timing argument.
        /// </summary>
        public bool DoSendEvents(byte AAddress, DeviceEvents AData, Sys.ProgressRange AProgressRange)
        {
            try
            {
                Control.ReportActivity(ActivityID.SendEvents);

                if (SendViaXModemActive(Constants.CMD_Send_Precondition))
                    return SendParameterViaXModem(AAddress, AData, 4, AProgressRange);

                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Send_Precondition, Constants.CONF_Send);
                return DoSendViaHiLoBuffered(cmd, AData, true, AProgressRange, 250);
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads one zero-terminated name per used channel and appends each one as a string. With
        /// two channels, the bytes A,0,B,0 give ["A","B"], and reading stops there. A read failure
        /// appends the partial text and stops. The return value only reports whether the command
        /// was sent; with no used channels it returns true without any traffic.
        /// </summary>
        public bool DoReadSensorSerialNumbers(byte AAddress, bool ASendCmd, bool AReadOnly)
        {
            SensorSerialNumbers.Clear();
            int n = ChannelCount;
            if (n == 0) return true;

            SetStateMsg(Localization.Text(IDS.Lese_Sensornamen));
            try
            {
                bool done;
                DeviceCommand cmd = new DeviceCommand(AAddress, Constants.CMD_Read_Identification, 83);
                if (ASendCmd)
                    done = SendCommand(cmd, AReadOnly);
                else
                    done = true;

                if (done)
                {
                    bool complete = false;
                    int cnt = 1;
                    String txt = "";
                    byte ch = 0;
                    while (!complete)
                    {
                        if (Control.ReadByte(ref ch))
                        {
                            if (ch == 0x00)
                            {
                                // next line
                                SensorSerialNumbers.Add(txt);
                                txt = "";
                                cnt++;
                                complete = cnt > n;
                            }
                            else
                            {
                                // Each byte becomes one char directly, so byte 0xE9 turns into
                                // U+00E9.
                                txt += ((char)ch).ToString();
                            }
                        }
                        else
                        {
                            SensorSerialNumbers.Add(txt);
                            complete = true; // invalid data or timeout
                        }
                    }
                }
                return done;
            }
            catch { return false; }
        }

        /// <summary>
        /// Corrects the device clock by a signed offset when device and PC differ by more than 5
        /// and at most 120 units of 10000 ticks. Smaller or larger differences return true without
        /// contacting the device. The offset is device minus PC time, so a device 30 units behind
        /// gives -30, sent as byte 0xE2. The raw six-byte frame goes out first, then SendCommand
        /// with true, and both must succeed.
        /// </summary>
        private bool SynchronizeDeviceTime(S104 timeSystem)
        {
            try
            {
                S104 deviceTime = new S104();
                deviceTime.NBytes = Variables.CurrentTime;
                long dTime = deviceTime.Ticks / 10000 - timeSystem.Ticks / 10000;

                if (Math.Abs(dTime) > 5 && Math.Abs(dTime) <= 120)
                {
                    Control.ReportActivity(ActivityID.TimeSync);
                    DeviceCommand cmd = new DeviceCommand(DevAddress, Constants.CMD_Programming_Mode, Constants.CONF_Time_Synchronisation);
                    byte[] bytes = new byte[6];
                    // The address byte carries its top bit, so address 5 becomes 0x85.
                    bytes[0] = (byte)(cmd.Address | 0x80);
                    bytes[1] = cmd.Command;
                    bytes[2] = cmd.Confirmation;
                    bytes[3] = Constants.STS_SyncSOH;
                    bytes[4] = (byte)(sbyte)dTime;
                    bytes[5] = 0;

                    if (Control.SendDataEx(bytes, bytes.Length, 3000) == bytes.Length && SendCommand(cmd, true))
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Maps each memory source to a confirmation code of the measurement-data read; any
        /// unlisted source falls back to the standard read.
        /// </summary>
        protected override DeviceCommand ReadDataCommand(DL.ReadData.MemorySource memory)
        {
            switch (memory)
            {
                case DL.ReadData.MemorySource.Standard: return new DeviceCommand(DevAddress, Constants.CMD_Read_Measurement_Data, Constants.CONF_Read);
                case DL.ReadData.MemorySource.Position: return new DeviceCommand(DevAddress, Constants.CMD_Read_Measurement_Data, Constants.CONF_Read_Position);
                case DL.ReadData.MemorySource.Minute: return new DeviceCommand(DevAddress, Constants.CMD_Read_Measurement_Data, Constants.CONF_Read_Minute);
                case DL.ReadData.MemorySource.Compressed: return new DeviceCommand(DevAddress, Constants.CMD_Read_Measurement_Data, Constants.CONF_Read_Minute_Compressed);
                default: return new DeviceCommand(DevAddress, Constants.CMD_Read_Measurement_Data, Constants.CONF_Read);
            }
        }
        /// <summary>
        /// Only the Position source reads positions and only Compressed reads compressed data.
        /// </summary>
        protected override bool ReadDataWithPositions(DL.ReadData.MemorySource memory) { return memory == DL.ReadData.MemorySource.Position; }
        protected override bool ReadDataCompressed(DL.ReadData.MemorySource memory) { return memory == DL.ReadData.MemorySource.Compressed; }

        /// <summary>
        /// Requests one live record of len bytes and stamps it with the PC's DateTime.Now rather
        /// than Control.Now. It then checks an 8-bit byte sum, and any failure returns null. purge
        /// is passed on to SendCommand.
        /// </summary>
        protected override DataRecord DoReadCurrentValues(int len, bool purge = true)
        {
            DeviceCommand cmd;
            bool done;
            cmd = new DeviceCommand(DevAddress, Constants.CMD_Measurement, Constants.CONF_Read);
            done = SendCommand(cmd, false, true, purge);
            if (done)
            {
                DataRecord data = new DataRecord(len);
                data.Time.DateTime = DateTime.Now;
                byte b = 0;
                byte crc = 0;
                for (int i = 0; i < len; i++)
                {
                    done = done && Control.ReadByte(ref b);
                    data.Data[i] = b;
                    crc += b;
                }
                done = done && Control.ReadByte(ref b);
                done = done && (b == crc);
                if (done)
                    return data;
            }
            return null;
        }

        /// <summary>
        /// Writes one record of RecordDataLength bytes, last byte first, with a 16-bit sum. It then
        /// reads the device's sum low byte first and answers 1 on a match or 0xFF otherwise.
        /// datarec.Data must hold at least RecordDataLength bytes.
        /// </summary>
        protected override bool DoSendCurrentValues(DataRecord datarec)
        {
            Control.ReportActivity(ActivityID.SendValues);
            DeviceCommand cmd = new DeviceCommand(DevAddress, Constants.CMD_Measurement, Constants.CONF_Send);
            bool done = SendCommand(cmd);
            try
            {
                int len = RecordDataLength;
                if (done)
                {
                    byte val;
                    ushort sum = 0;
                    for (int i = len - 1; i >= 0; i--)
                    {
                        val = datarec.Data[i];
                        done = done && Control.SendHiLo(val);
                        sum += val;
                    }
                    val = 0xFF;
                    done = done && Control.ReadByte(ref val);
                    ushort r = val;
                    val = 0xFF;
                    done = done && Control.ReadByte(ref val);
                    r += (ushort)(256 * val);
                    done = done && (r == sum);
                    val = (byte)(done ? 1 : 0xFF);
                    Control.SendByte(val);
                }
            }
            catch { done = false; }
            return done;
        }

        /// <summary>
        /// Reads 8-byte test-phase entries until an entry starts with 0; that entry ends the list
        /// after its single byte. The 8-bit sum covers every byte read, the terminating 0 included,
        /// and is checked against one trailing byte. Any failure returns null instead of a partial
        /// list.
        /// </summary>
        protected override List<TestPhase> DoReadTestPhases()
        {
            List<TestPhase> lst = new List<TestPhase>();
            Control.ReportActivity(ActivityID.ReadTestPhases);
            DeviceCommand cmd = new DeviceCommand(DevAddress, Constants.CMD_Read_Variables, Constants.CONF_Read_TestPhase);
            bool result = SendCommand(cmd);
            try
            {
                if (result)
                {
                    byte b = 0;
                    byte[] bytes = new byte[8];
                    byte crc = 0;
                    bool listcomplete = result;
                    do
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            result = result && Control.ReadByte(ref b);
                            bytes[i] = b;
                            crc += b;
                            if (i == 0 && b == 0)
                            {
                                listcomplete = false;
                            }
                            listcomplete = result && listcomplete;
                            if (!listcomplete)
                                break;
                        }
                        if (listcomplete)
                        {
                            lst.Add(new TestPhase() { Data = bytes });
                        }
                    } while (listcomplete);

                    result = result && Control.ReadByte(ref b);
                    result = result && (b == crc);
                }
            }
            catch { result = false; }
            return result ? lst : null;
        }
        #endregion

        #region File
        /// <summary>
        /// Counts the used slots among the 64 configuration channel slots, whether they are active
        /// or not.
        /// </summary>
        public override int ChannelCount
        {
            get
            {
                int cnt = 0;
                for (int i = 0; i < 64; i++)
                {
                    if (Configuration.GetChannel(i).Used) cnt++;
                }
                return cnt;
            }
        }

        /// <summary>
        /// Sums ResInBytes over slots that are both used and active. Two active 2-byte channels
        /// plus one used but inactive channel give 4. Record buffers, file records and channel
        /// offsets all rely on this length.
        /// </summary>
        public override int RecordDataLength
        {
            get
            {
                int len = 0;
                DeviceChannel ch;
                for (int i = 0; i < 64; i++)
                {
                    ch = Configuration.GetChannel(i);
                    if (ch.Used && ch.Active) len += ch.ResInBytes;
                }
                return len;
            }
        }

        /// <summary>
        /// Adds the 8 leading bytes of an old-format file record: the length byte, the state byte
        /// and six time bytes.
        /// </summary>
        public override int RecordLength { get { return RecordDataLength + 8; } }

        /// <summary>
        /// Creates one build info per used slot, in slot order. Only infos with a positive ByteLen
        /// get a Startindex, which is the running offset in the data record, so zero-length
        /// channels take no space.
        /// </summary>
        public override MeasData.BuildInfos CreateMeasDataBuildInfos()
        {
            MeasData.BuildInfos infos = new MeasData.BuildInfos(RecordDataLength);
            DeviceChannel ch;
            int start = 0;
            for (int i = 0; i < 64; i++)
            {
                ch = Configuration.GetChannel(i);
                if (ch.Used)
                {
                    BuildInfo info = new BuildInfo() { Source = MeasValSource.Device };
                    info.Fill(ch);
                    if (info.ByteLen > 0)
                    {
                        info.Startindex = start;
                        start += info.ByteLen;
                    }
                    infos.Add(info);
                }
            }
            return infos;
        }

        /// <summary>
        /// Builds one channel description per used slot. Number is the 1-based count among used
        /// slots, Index is the list position and DevIndex is the slot. The channel text is looked
        /// up by the 1-based count, while the sensor serial number is looked up by slot index.
        /// </summary>
        public override List<ChannelInfo> CreateChannelInfos()
        {
            List<ChannelInfo> lst = new List<ChannelInfo>();
            DeviceChannel ch;
            int cnt = 0;
            for (int i = 0; i < 64; i++)
            {
                ch = Configuration.GetChannel(i);
                if (ch.Used)
                {
                    cnt++;
                    ChannelInfo info = new ChannelInfo();
                    info.Reset();
                    info.Number = cnt;
                    info.Index = lst.Count;
                    info.DevIndex = i;
                    info.Active = ch.Active;
                    info.IsVisibleForCustomer = ch.IsVisibleForCustomer;
                    info.MeasRange = ch.MeasRange;
                    info.DisplayRange = ch.DisplayRange;
                    ChannelText txt = Configuration.GetChannelText(cnt);
                    info.Name = txt.Name;
                    info.SensorType = ch.SensorType;
                    int k;
                    switch (ch.SensorType)
                    {
                        case SensorType.Flow:
                            info.MeasValType = MeasValType.Flow;
                            info.Unit1 = txt.Unit1;
                            // Flow units are split at the first '/': "m3/h" becomes Unit1 "m3" and
                            // Unit2 "h". Without a '/', Unit2 keeps its reset value.
                            k = info.Unit1.IndexOf('/');
                            if (k >= 0)
                            {
                                info.Unit2 = info.Unit1.Substring(k + 1);
                                info.Unit1 = info.Unit1.Substring(0, k);
                            }
                            break;
                        case SensorType.Status:
                            info.MeasValType = MeasValType.Status;
                            info.Unit1 = txt.Unit1;
                            info.Unit2 = txt.Unit2;
                            break;
                        case SensorType.Counter:
                            info.MeasValType = MeasValType.Counter;
                            info.Unit1 = txt.Unit1;
                            info.Unit2 = txt.Unit2;
                            info.SetToZeroAllowed = ch.SetToZeroAllowed;
                            break;
                        default:
                            info.MeasValType = MeasValType.Analog;
                            info.Unit1 = txt.Unit1;
                            info.Unit2 = Core.UnitIndexText(info.Unit1);
                            // Analog channels may be zeroed when the slot allows it, except for
                            // absolute pressure sensors.
                            info.SetToZeroAllowed = ch.SetToZeroAllowed && ch.SensorType != SensorType.AbsolutePressure;
                            break;
                    }
                    // Serial numbers are matched by slot, so a slot beyond the end of the list
                    // gets none.
                    if (i >= 0 && i < SensorSerialNumbers.Count)
                    {
                        info.SensorSerialNumber = SensorSerialNumbers[i];
                    }
                    lst.Add(info);
                }
            }
            return lst;
        }


        /// <summary>
        /// Accepts main version 2, sub 0 or 1, and type 11, 12, 13 or 15; anything else is left to
        /// the base class.
        /// </summary>
        public override bool IsMmcFile(IOUtils.FileVersion version)
        {
            return
                (version.Main == 2) &&
                ((version.Sub == 0) || (version.Sub == 1)) &&
                (
                    (version.Type == 11) ||
                    (version.Type == 12) ||
                    (version.Type == 13) ||
                    (version.Type == 15)
                )
            ||
                base.IsMmcFile(version);
        }


        /// <summary>
        /// Rejects a file with the wrong version as WrongType before any state changes. Otherwise
        /// it optionally clears parameters and stored data, then loads. measdata may be null here.
        /// </summary>
        public override Result LoadFromMmcFile(IOUtils.File file, LoadOptions options, DL.Storage.DataStorage storage, ref MeasData.BuildAndStoreAssistant measdata)
        {
            if (IsMmcFile(file.Version))
            {
                if (options.ResetParams) ResetDeviceParameters();
                if (options.ResetData) measdata?.ResetData();
                return DoLoadFromMmcFile(file, options, storage, ref measdata);
            }
            return new Result() { ErrorCode = ErrorCode.WrongType };
        }

        /// <summary>
        /// Parses an MMC file whose first three bytes must repeat its version. When parameters are
        /// requested it reads, by type: five header bytes (type 12 and up), the SCR image with a
        /// byte CRC, the configuration with a word CRC, and, for type 13 and up, extension and
        /// linearisation each with a word CRC. Without parameters it seeks past that section.
        /// Records follow in the type-15 layout or the older fixed-size layout, and exceptions
        /// become an Error result carrying the message.
        /// </summary>
        private Result DoLoadFromMmcFile(File AFile, LoadOptions AOptions, DL.Storage.DataStorage storage, ref MeasData.BuildAndStoreAssistant measdata)
        {
            try
            {
                Control.SetProgress(0);
                bool done = true;
                byte b = 0;
                ushort w = 0;
                AFile.SeekStart();
                // done is combined with &=, so every later read still runs after a failed one.
                done &= AFile.ReadByte(ref b);
                done &= (b == AFile.Version.Main);
                done &= AFile.ReadByte(ref b);
                done &= (b == AFile.Version.Sub);
                done &= AFile.ReadByte(ref b);
                done &= (b == AFile.Version.Type);
                // Only a version mismatch ends the load early.
                if (!done) return new Result() { ErrorCode = ErrorCode.WrongType };
                if (AOptions.Parameters != OptionRange.None)
                {
                    if (AFile.Version.Type >= 12)
                    {
                        done &= AFile.ReadByte(ref b);
                        Header.FwMain = b;
                        done &= AFile.ReadByte(ref b);
                        Header.FwSub = b;
                        done &= AFile.ReadByte(ref b);
                        Header.FwRev = b;
                        done &= AFile.ReadByte(ref b);
                        Header.Version = b;
                        done &= AFile.ReadByte(ref b);
                        Header.Subversion = b;
                    }
                    done &= AFile.ReadBytes(ref SCR.Data);
                    done &= AFile.ReadByte(ref b);
                    done &= (b == SCR.ByteCRC());

                    // 38 bytes of the SCR image starting at offset 24 are copied into the header's
                    // Data, the same 38-byte area DoReadHeader fills with its two strings.
                    Array.Copy(SCR.Data, 24, Header.Data, 0, 38);

                    done &= AFile.ReadBytes(ref Configuration.Data);
                    done &= AFile.ReadWord(ref w);
                    done &= (w == Configuration.WordCRC());

                    if (AFile.Version.Type >= 13)
                    {
                        done &= AFile.ReadBytes(ref Extension.Data);
                        done &= AFile.ReadWord(ref w);
                        done &= (w == Extension.WordCRC());
                        // The loaded flags take the accumulated done, so a failure anywhere
                        // earlier also marks them as not loaded.
                        ExtVars.ExtensionLoaded = done;
                        done &= AFile.ReadBytes(ref Linearisation.Data);
                        done &= AFile.ReadWord(ref w);
                        done &= (w == Linearisation.WordCRC());
                        ExtVars.LinearisationLoaded = done;
                    }
                }
                else
                {
                    // The skip offset adds the 3 version bytes, 5 header bytes for type 12 and up,
                    // then each section's size and CRC width.
                    long idx = 3;
                    if (AFile.Version.Type >= 12) idx += 5;
                    idx += Header.Size + 1;
                    idx += Configuration.Size + 2;
                    if (AFile.Version.Type >= 13)
                    {
                        idx += Extension.Size + 2;
                        idx += Linearisation.Size + 2;
                    }
                    AFile.Seek(idx);
                }

                Control.SetProgress(AFile.Progress, new S104() { NBytes = Variables.StartTime });

                // Daten
                if (AOptions.Parameters != OptionRange.Info && AOptions.MeasData != OptionRange.None)
                {
                    // A missing assistant is created; an existing one gets fresh build infos so
                    // that its layout matches this configuration.
                    if (measdata == null)
                        measdata = CreateMeasDataBuildAndStoreAssistant(storage, AOptions.ResetData);
                    else
                        measdata.BuildInfos = CreateMeasDataBuildInfos();

                    int signallen = RecordDataLength;
                    bool notend = true;
                    byte reclen = 0;
                    byte tstate = 0;
                    byte[] ts_bytes = new byte[6] { 0, 0, 0, 0, 0, 0 };
                    byte[] ver_bytes = new byte[4] { 0, 0, 0, 0 };
                    DataRecord record = new DataRecord(signallen);
                    // record_time starts negative, so no empty record can be inserted before the
                    // first time stamp has been read.
                    S104 record_time = new S104(-1);
                    // In type 15, each record starts with a byte. A 0 introduces an intro before
                    // the data: a state byte, six time bytes, two counter bytes and two 32-bit
                    // values. Any other value is already the first data byte of a record without
                    // intro. Each record ends with an 8-bit sum over its intro and data bytes.
                    if (AFile.Version.Type == 15)
                    {
                        bool InsertStamp = false;
                        bool InsertGPS = false;
                        byte calcCrc = 0;
                        uint[] versions = { 0, 0 };

                        while (!AFile.EoF && notend)
                        {
                            // interval is reset to the Interval1 step on every pass, so a record
                            // without intro advances the time by Interval1 × 10000 ticks.
                            long interval = ((long)Configuration.Interval1) * 10000;
                            done &= AFile.ReadByte(ref b);
                            
                            calcCrc = b;
                            reclen = b;

                            if (b == 0)
                            {
                                done &= AFile.ReadByte(ref tstate);

                                // State 0xFF ends the records. An optional battery byte follows,
                                // then 8-byte test phases until a 0 byte, then their sum byte; the
                                // phases are stored only when that sum matches.
                                if (tstate == 0xFF)
                                {
                                    if (AOptions.Parameters != IOUtils.OptionRange.None)
                                    {
                                        if (!AFile.EoF && AFile.ReadByte(ref b))
                                            Variables.BatState = b;
                                    }

                                    List<TestPhase> lst = new List<TestPhase>();
                                    byte[] bytes = new byte[8];
                                    calcCrc = 0;
                                    while (notend && !AFile.EoF)
                                    {
                                        try
                                        {
                                            AFile.ReadByte(ref b);
                                            if (b == 0)
                                            {
                                                notend = false;
                                            }
                                            else
                                            {
                                                calcCrc += b;
                                                bytes[0] = b;
                                                for (int i = 1; i < 8; i++)
                                                {
                                                    AFile.ReadByte(ref b);
                                                    calcCrc += b;
                                                    bytes[i] = b;
                                                }
                                                lst.Add(new TestPhase() { Data = bytes });
                                            }
                                        }
                                        catch { notend = false; }
                                    }
                                    if (!AFile.EoF)
                                    {
                                        try
                                        {
                                            AFile.ReadByte(ref b);
                                            if (b == calcCrc)
                                            {
                                                storage.TestPhases.PrepareInsert(false);
                                                storage.TestPhases.Insert(lst);
                                                storage.TestPhases.FinishInsert();
                                            }
                                        }
                                        catch { }
                                    }
                                    notend = false;
                                }
                                else
                                {
                                    #region insert empty
                                    // State bit 0x02 marks a restart. An empty record one tick
                                    // after the previous record time is inserted first, to
                                    // separate the runs in storage.
                                    if ((tstate & 2)  > 0)
                                    {
                                        // runlauffehler
                                        if (record_time.Ticks >= 0)
                                        {
                                            record.Time = record_time;
                                            record.Time.Ticks++; // one tick later
                                            record.RecState = MeasRecState.Empty;
                                            record.DataIsEmpty = true;
                                            measdata.InsertDataRecord(record);
                                        }
                                    }
                                    #endregion
                                    #region time
                                    calcCrc += tstate;
                                    done &= AFile.ReadData(ref ts_bytes, 6);
                                    for (int i = 0; i < 6; i++)
                                    {
                                        calcCrc += ts_bytes[i];
                                    }
                                    record_time.NBytes = ts_bytes;
                                    // State bit 0x01 selects the Interval2 step (×10) for this
                                    // record; otherwise the Interval1 step (×10000) applies.
                                    interval = ((tstate & 1) > 0) ? (((long)Configuration.Interval2) * 10) : (((long)Configuration.Interval1) * 10000);
                                    #endregion
                                    #region version
                                    // These two bytes are the counter the writer puts at intro
                                    // offsets 8 and 9; here they only enter the checksum.
                                    done &= AFile.ReadByte(ref b);
                                    calcCrc += b;
                                    done &= AFile.ReadByte(ref b);
                                    calcCrc += b;
                                    done &= AFile.ReadData(ref ver_bytes, 4);
                                    for (int i = 0; i < 4; i++)
                                    {
                                        calcCrc += ver_bytes[i];
                                    }

                                    versions[0] = BitConverter.ToUInt32(ver_bytes, 0); // latitude;
                                    done &= AFile.ReadData(ref ver_bytes, 4);
                                    for (int i = 0; i < 4; i++)
                                    {
                                        calcCrc += ver_bytes[i];
                                    }

                                    versions[1] = BitConverter.ToUInt32(ver_bytes, 0); // longitude;


                                    // Both values set means a GPS position. Only the first at
                                    // uint.MaxValue means the second carries stamp data. Both at
                                    // uint.MaxValue stores nothing.
                                    if(versions[0] != uint.MaxValue && versions[1] != uint.MaxValue)
                                    {
                                        storage.GPS.Insert(new DL.GlobalPosition() { Time = record_time, Latitude = versions[0], Longitude = versions[1] });
                                        InsertGPS = true;
                                    }
                                    else if (versions[0] == uint.MaxValue && versions[1] != uint.MaxValue)
                                    {
                                        storage.Stamps.Insert(new DL.Stamp() { Time = record_time, Data = versions[1] });
                                        InsertStamp = true;
                                    }

                                    #endregion
                                }
                            }
                            if (!AFile.EoF && notend)
                            {
                                // A record without intro has already consumed its first data byte
                                // as reclen, so only signallen - 1 bytes remain.
                                if (reclen == 0)
                                {
                                    done &= AFile.ReadBytes(ref record.Data);
                                    for (int i = 0; i < signallen; i++)
                                        calcCrc += record.Data[i];
                                }
                                else
                                {
                                    record.Data[0] = reclen;
                                    for (int i = 1; i < signallen; i++)
                                    {
                                        done &= AFile.ReadByte(ref record.Data[i]);
                                        calcCrc += record.Data[i];
                                    }
                                }

                                done &= AFile.ReadByte(ref b);
                                // A checksum mismatch stops reading; the records stored before it
                                // stay.
                                if (calcCrc == b)
                                {
                                    record.Time = record_time;
                                    record.RecState = MeasRecState.Valid;
                                    if (InsertGPS)
                                        record.RecState |= DL.MeasRecState.GPS;
                                    if (InsertStamp)
                                        record.RecState |= DL.MeasRecState.Stamp;
                                    measdata.InsertDataRecord(record);
                                }
                                else
                                {
                                    notend = false;
                                }
                                Control.SetProgress(AFile.Progress, record_time);
                                // The time advances by the current interval after every record
                                // that was read, whether its sum matched or not.
                                record_time.Ticks += interval;

                                InsertGPS = false;
                                InsertStamp = false;
                            }
                        }
                    }
                    else
                    {
                        // Old fileformat
                        int datalen = signallen + 8; // time + data + crc
                        DeviceStruct chunk = new DeviceStruct(datalen);

                        long aLen = 1 + datalen; // reclen + datalen
                        // bLen tracks the bytes left, so a chunk is read only while a whole record
                        // plus its sum remains.
                        long bLen = AFile.Size - AFile.Position;
                        byte crc = 0;
                        while (!AFile.EoF & notend)
                        {
                            if (bLen >= aLen)
                            {
                                // besteht noch mit gültigem Datensatz
                                // Read whole range into structure 
                                done &= AFile.ReadBytes(ref chunk.Data);
                                done &= AFile.ReadByte(ref crc);
                                // get reclen from structure
                                reclen = chunk.Data[0];
                                tstate = chunk.Data[1];
                                // Length 0 with state 255 is the end marker written by
                                // SaveAsMmc13File.
                                if (reclen == 0 && tstate == 255)
                                {
                                    notend = false;
                                }
                                else
                                {
                                    if (crc == chunk.ByteCRC())
                                    {
                                        #region insert empty
                                        // Restart handling as in type 15: an empty record one tick
                                        // after the previous time is inserted first.
                                        if ((tstate & 2) > 0)
                                        {
                                            // runlauffehler
                                            if (record_time.Ticks >= 0)
                                            {
                                                record.Time = record_time;
                                                record.Time.Ticks++; // one tick later
                                                record.RecState = MeasRecState.Empty;
                                                record.DataIsEmpty = true;
                                                measdata.InsertDataRecord(record);
                                            }
                                        }
                                        #endregion
                                        #region time
                                        Array.Copy(chunk.Data, 2, ts_bytes, 0, 6);

                                        record.Time.NBytes = ts_bytes;
                                        #endregion
                                        #region data

                                        Array.Copy(chunk.Data, 8, record.Data, 0, signallen);

                                        record.RecState = record.DataIsEmpty ? MeasRecState.Empty : MeasRecState.Valid;
                                        // State bit 0x04 marks a stamp, as SaveAsMmc13File writes
                                        // it.
                                        if ((chunk.Data[1] & 4) > 0)
                                        {
                                            record.RecState |= DL.MeasRecState.Stamp;
                                        }
                                        measdata.InsertDataRecord(record);
                                        // record_time follows the last stored record, so the next
                                        // restart marker is placed one tick after it.
                                        record_time = record.Time;
                                        #endregion
                                    }
                                    else
                                    {
                                        notend = false;
                                    }
                                }
                                bLen -= aLen;
                                Control.SetProgress(AFile.Progress, record_time);
                            }
                            else
                            {
                                // Fewer bytes left than one record ends the measurement section.
                                // When parameters were requested, one remaining byte is read as
                                // the battery state.
                                notend = false;
                                if (AOptions.Parameters != IOUtils.OptionRange.None)
                                {
                                    // Batteriestatus einmalig einlesen;
                                    if (!AFile.EoF && AFile.ReadByte(ref b))
                                        Variables.BatState = b;
                                }
                            }
                        }
                    }
                }
                Control.SetProgress(1);
                return new Result() { ErrorCode = ErrorCode.OK };
            }
            catch (Exception ex)
            {
                return new Result() { ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message };
            }
        }

        

        /// <summary>
        /// Writes type 13 for format versions up to 2. Otherwise type 15 is written only when the
        /// time range holds GPS data or test phases, and type 13 when it holds neither.
        /// </summary>
        public override Result SaveAsMmcFile(File AFile, SaveOptions AOptions, DL.Storage.DataStorage AStorage)
        {
            if (AOptions.NordelixVersion <= 2)
                return SaveAsMmc13File(AFile, AOptions, AStorage);

            // GPS counts only from device version 7.1 on, and both checks need storage, so a null
            // storage always leads to type 13.
            bool containsgps = IsV71orHigher && AStorage != null && AStorage.GPS.DataAvailable(AOptions.TimeRange);
            bool containsphases = AStorage != null && AStorage.TestPhases.DataAvailable(AOptions.TimeRange);

            if (!( containsgps || containsphases))
            {
                return SaveAsMmc13File(AFile, AOptions, AStorage);
            }
            else
                return SaveAsMmc15File(AFile, AOptions, AStorage);

            
        }

        // file-format for N7 0.3 up-to 7.7
        private Result SaveAsMmc13File(File AFile, SaveOptions AOptions, DL.Storage.DataStorage AStorage)
        {
            try
            {
                Control.SetProgress(0);
                AFile.Version.Main = 2;
                AFile.Version.Sub = 1;
                AFile.Version.Type = 13;

                #region Write Parameters
                if (AOptions.Parameters != OptionRange.None)
                {
                    AFile.WriteByte(AFile.Version.Main);
                    AFile.WriteByte(AFile.Version.Sub);
                    AFile.WriteByte(AFile.Version.Type);
                    AFile.WriteByte(Header.FwMain);
                    AFile.WriteByte(Header.FwSub);
                    AFile.WriteByte(Header.FwRev);
                    AFile.WriteByte(Header.Version);
                    AFile.WriteByte(Header.Subversion);

                    AFile.WriteBytes(SCR.Data);
                    AFile.WriteByte(SCR.ByteCRC());

                    AFile.WriteBytes(Configuration.Data);
                    AFile.WriteWord(Configuration.WordCRC());

                    AFile.WriteBytes(Extension.Data);
                    AFile.WriteWord(Extension.WordCRC());

                    AFile.WriteBytes(Linearisation.Data);
                    AFile.WriteWord(Linearisation.WordCRC());
                }
                #endregion
                #region Write MeasData Section
                // Records are written only when measurement data is requested and storage is
                // present; otherwise no end marker is written either.
                if (AOptions.MeasData != OptionRange.None && AStorage != null)
                {
                    int signallen = RecordDataLength;
                    // Each record holds 0, a state byte, six time bytes, signallen data bytes and
                    // one sum byte. With 4 data bytes, reclen is 13, rl is 12 and the sum covers
                    // bytes 0..11.
                    int reclen = signallen + 9; // time + data + crc + flag
                    int rl = reclen - 1;
                    byte[] bytes = new byte[reclen];

                    // Starting with true makes the first written record carry the restart bit
                    // 0x02.
                    bool sensorerrorinserted = true; // after begin -> sensor error has to be inserted

                    MeasData.BuildInfos build_infos = CreateMeasDataBuildInfos();
                    AStorage.MeasData.PrepareSelection(new DL.Storage.MeasDataSelectionOptions(build_infos.Count) { TimeRange = AOptions.TimeRange });
                    MeasRecord measrecord = AStorage.MeasData.GetFirstSelected();
                    DataRecord datarecord = new DataRecord(signallen);
                    while (measrecord != null)
                    {
                        Control.SetProgress(AStorage.MeasData.SelectionProgress, measrecord.Time);

                        // Empty records are not written. They only make the next record carry the
                        // restart bit, which the loader turns back into an empty record.
                        if (measrecord.IsEmpty)
                        {
                            // empty rec -> is handled by DL
                            sensorerrorinserted = true;
                        }
                        else
                        {
                            bytes[0] = 0;
                            bytes[1] = 0x81; // event-status
                            if (sensorerrorinserted)
                                bytes[1]+= 0x02;
                            if (measrecord.IsStamp)
                                bytes[1] += 0x04;

                            sensorerrorinserted = false;
                            S104 s = measrecord.Time;
                            Array.Copy(s.NBytes, 0, bytes, 2, 6);
                            build_infos.FillDataRecord(measrecord, datarecord);
                            // FillDataRecord places the values at the build-info offsets, the same
                            // per-channel layout the loader reads back.
                            Array.Copy(datarecord.Data, 0, bytes, 8, signallen);

                            byte crc = 0;
                            for (int i = 0; i < rl; i++)
                            {
                                crc = (byte)(crc + bytes[i]);
                            }
                            bytes[rl] = crc;

                            AFile.WriteData(bytes, reclen);
                        }
                        measrecord = AStorage.MeasData.GetNextSelected();
                    }
                    AStorage.MeasData.FinishSelection();
                    // 0 followed by 255 is the end marker the loader stops at.
                    AFile.WriteByte(0);
                    AFile.WriteByte(255);
                }
                #endregion
                #region Write MeasVars
                // The battery byte is written only for OptionRange.All.
                if (AOptions.Parameters == OptionRange.All)
                {
                    byte b = (byte)Variables.BatState;
                    AFile.WriteByte(b);
                }
                #endregion

                Control.SetProgress(1);

                return new Result() { ErrorCode = ErrorCode.OK };
            }
            catch (Exception ex)
            {
                return new Result() { ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message };
            }
        }

        // file-format 15 -> N7-MPK-3.2.70 and N7-7.8-3.2.18
        private Result SaveAsMmc15File(File AFile, SaveOptions AOptions, DL.Storage.DataStorage AStorage)
        {
            try
            {
                Control.SetProgress(0);
                AFile.Version.Main = 2;
                AFile.Version.Sub = 1;
                AFile.Version.Type = 15;

                #region Write Parameters

                if (AOptions.Parameters != OptionRange.None)
                {
                    AFile.WriteByte(AFile.Version.Main);
                    AFile.WriteByte(AFile.Version.Sub);
                    AFile.WriteByte(AFile.Version.Type);
                    AFile.WriteByte(Header.FwMain);
                    AFile.WriteByte(Header.FwSub);
                    AFile.WriteByte(Header.FwRev);
                    AFile.WriteByte(Header.Version);
                    AFile.WriteByte(Header.Subversion);

                    AFile.WriteBytes(SCR.Data);
                    AFile.WriteByte(SCR.ByteCRC());

                    AFile.WriteBytes(Configuration.Data);
                    AFile.WriteWord(Configuration.WordCRC());

                    AFile.WriteBytes(Extension.Data);
                    AFile.WriteWord(Extension.WordCRC());

                    AFile.WriteBytes(Linearisation.Data);
                    AFile.WriteWord(Linearisation.WordCRC());
                }
                #endregion
                #region Write MeasData Section
                if (AOptions.MeasData != OptionRange.None && AStorage != null)
                {
                    // interval starts as the raw Interval1 value and later becomes the observed
                    // gap between record times in ticks.
                    long interval = ((long)Configuration.Interval1);
                    bool timebase = true;
                    bool twoseccounter = false;
                    bool tenseconds = false;
                    int seccounter = 0;
                    ushort voltcounter = 0;
                    S104 timesync = new S104(0);
                    uint[] versions = { uint.MaxValue, uint.MaxValue };

                    int signallen = RecordDataLength;
                    byte[] intro = new byte[18];
                    MeasData.BuildInfos build_infos = CreateMeasDataBuildInfos();
                    AStorage.MeasData.PrepareSelection(new DL.Storage.MeasDataSelectionOptions(build_infos.Count) { TimeRange = AOptions.TimeRange });
                    MeasRecord measrecord = AStorage.MeasData.GetFirstSelected();
                    DataRecord datarecord = new DataRecord(signallen);
                    while (measrecord != null)
                    {
                        Control.SetProgress(AStorage.MeasData.SelectionProgress, measrecord.Time);
                        if (measrecord.IsEmpty)
                        {
                            // empty rec -> is handled by DL
                            timebase = true;
                        }
                        else
                        {
                            // At a run start the counters reset, and the record gets an intro with
                            // the restart bit.
                            if (timebase)
                            {
                                twoseccounter = true;
                                interval = ((long)Configuration.Interval1);
                                tenseconds = false;
                                seccounter = 0;
                            }
                            else
                            {
                                // If this record is not exactly one interval after the previous
                                // one, an intro is forced and the gap becomes the new interval.
                                // tenseconds is set when the gap equals Configuration.Interval2.
                                long ntime = timesync.Ticks + interval;
                                if (ntime != measrecord.Time.Ticks)
                                {
                                    // there is a gab between the times
                                    twoseccounter = true;
                                    interval = measrecord.Time.Ticks - timesync.Ticks;
                                    tenseconds = interval == Configuration.Interval2;
                                }
                                else
                                {
                                    // Even on schedule, an intro is written while seccounter is
                                    // below 2 and when voltcounter exceeds Int16.MaxValue. So the
                                    // first (seccounter 0) and second (1) records of a run get
                                    // intros, and the third (2) does not.
                                    twoseccounter = (seccounter < 2 || voltcounter > Int16.MaxValue);
                                }
                            }

                            // Both values default to uint.MaxValue, which the loader reads as
                            // neither GPS nor stamp.
                            versions[0] = uint.MaxValue;
                            versions[1] = uint.MaxValue;

                            // GPS and stamp records always get an intro, because their extra
                            // values live there. If no stored GPS point or stamp is found, the
                            // MaxValue defaults remain.
                            if (measrecord.IsGps)
                            {
                                twoseccounter = true;
                                var gps = AStorage.GPS.Find(measrecord.Time);
                                if (gps != null)
                                {
                                    versions[0] = gps.Latitude;
                                    versions[1] = gps.Longitude;
                                }
                            }
                            else if (measrecord.IsStamp)
                            {
                                twoseccounter = true;
                                var stamp = AStorage.Stamps.Find(measrecord.Time);
                                if (stamp != null)
                                {
                                    versions[1] = stamp.Data;
                                }
                            }


                            byte crc = 0;

                            #region intro
                            if (twoseccounter)
                            {
                                intro[0] = 0;
                                intro[1] = 0x80; // event-status
                                if (tenseconds)
                                    intro[1] += 0x01; // 10seconds
                                if (timebase)
                                    intro[1] += 0x02; // run
                                if (measrecord.IsStamp)
                                    intro[1] += 0x04; // stamp
                                S104 s = measrecord.Time;
                                Array.Copy(s.NBytes, 0, intro, 2, 6);
                                // voltcounter counts records since the previous intro. It is
                                // stored here as two bytes and then restarted.
                                Array.Copy(BitConverter.GetBytes(voltcounter), 0, intro, 8, 2);
                                voltcounter = 0;
                                Array.Copy(BitConverter.GetBytes(versions[0]), 0, intro, 10, 4);
                                Array.Copy(BitConverter.GetBytes(versions[1]), 0, intro, 14, 4);

                                // The sum starts with the intro bytes and continues over the data,
                                // giving one sum byte per record, as the loader expects.
                                for (int i = 0; i < intro.Length; i++)
                                    crc += intro[i];

                                AFile.WriteBytes(intro);
                            }
                            #endregion
                            build_infos.FillDataRecord(measrecord, datarecord);
                            for (int i = 0; i < signallen; i++)
                                crc += datarecord.Data[i];


                            AFile.WriteBytes(datarecord.Data);

                            AFile.WriteByte(crc);
                            // timesync keeps this record's time for the next gap test; seccounter
                            // and voltcounter count written records.
                            timebase = false;
                            timesync = measrecord.Time;
                            seccounter++;
                            voltcounter += 1;
                        }
                        measrecord = AStorage.MeasData.GetNextSelected();
                    }
                    AStorage.MeasData.FinishSelection();
                    AFile.WriteByte(0);
                    AFile.WriteByte(255);
                }
                #endregion
                #region Write MeasVars
                if (AOptions.Parameters == OptionRange.All)
                {
                    byte b = (byte)Variables.BatState;
                    AFile.WriteByte(b);
                }
                #endregion

                #region Write TestPhases
                // Test phases follow the battery byte: each phase's bytes, then a 0 end byte and
                // the 8-bit sum of all phase bytes.
                if (AOptions.Parameters == OptionRange.All)
                {
                    byte crc = 0;
                    AStorage.TestPhases.PrepareSelection();
                    var phase = AStorage.TestPhases.GetFirstSelected();
                    while (phase != null)
                    {
                        var bytes = phase.Data;
                        AFile.WriteBytes(bytes);
                        for(int i=0; i<bytes.Length; i++)
                        {
                            crc += bytes[i];
                        }
                        phase = AStorage.TestPhases.GetNextSelected();
                    }
                    AStorage.TestPhases.FinishSelection();
                    AFile.WriteByte(0); // last-phase
                    AFile.WriteByte(crc);
                }
                #endregion

                Control.SetProgress(1);

                return new Result() { ErrorCode = ErrorCode.OK };
            }
            catch (Exception ex)
            {
                return new Result() { ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message };
            }
        }

        /// <summary>
        /// Converts the selected field of the KFG file into the device module, using the file's
        /// parameters; a cast or conversion exception becomes an Error result.
        /// </summary>
        protected override Result DoLoadFromKfgFile(KfgFile kfgfile)
        {
            try
            {
                ((KfgFileField)kfgfile.Fields[kfgfile.SelectedIndex]).ConvertToDeviceData(kfgfile.Params, Module);
                return new Result() { ErrorCode = ErrorCode.OK };
            }
            catch (Exception ex)
            {
                return new Result() { ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message };
            }
        }
        #endregion

        #region Logbook
        /// <summary>
        /// The logbook assistant shows milliseconds when TimeWithMSecs is enabled for this device.
        /// </summary>
        public override DL.Logbook.Assistant CreateLogBookAssistant(DL.Storage.DataStorage storage)
        {
            return new Logbook.Assistant(DevClass, Control, storage) { TimeWithMilliseconds = Enabled(DL.PropID.TimeWithMSecs) };
        }
        #endregion

        #region Language
        /// <summary>
        /// Codes 0 to 3 map to language tags; any other value falls back to "DE".
        /// </summary>
        public override String Language
        {
            get
            {
                switch (SCR.Language)
                {
                    case 0: return "DE";
                    case 1: return "EN";
                    case 2: return "PL";
                    case 3: return "IT";
                    default: return "DE";
                }
            }
        }
        #endregion

        #region Simulation
        /// <summary>
        /// Fills the module with fixed values for a simulated device. Version 7.11 and firmware
        /// 2.3.38 make IsV71orHigher true and pass the XModem-read and sensor-name firmware checks.
        /// MemFlag 7 gives a DevMemory of 524288 bytes. XConfig 4 makes the extension available
        /// without enabling IEC, and slot 0 holds one used, active 12-bit pressure channel.
        /// </summary>
        public override void InitSimLogger(DL.Storage.DataStorage storage)
        {
            Module.Header.Version = 7;
            Module.Header.Subversion = 11;
            Module.Header.FwMain = 2;
            Module.Header.FwSub = 3;
            Module.Header.FwRev = 38;
            Module.Header.Polynomial = 18193;
            Module.Header.Preset = 1;
            Module.Header.Flags = HeaderFlag.Events;
            int k = 0;
            // Header.Data gets two zero-terminated strings, followed by the second string once
            // more without a terminator.
            string txt = "NORDELIX";
            for (int i = 0; i < txt.Length; i++)
            {
                Module.Header.Data[k] = (byte)txt[i];
                k++;
            }
            Module.Header.Data[k] = 0;
            k++;
            txt = "X7000000";
            for (int i = 0; i < txt.Length; i++)
            {
                Module.Header.Data[k] = (byte)txt[i];
                k++;
            }
            Module.Header.Data[k] = 0;
            k++;
            for (int i = 0; i < txt.Length; i++)
            {
                Module.Header.Data[k] = (byte)txt[i];
                k++;
            }
            // SCR
            Module.SCR.CRC = 0xFFFF;
            Module.SCR.MemFlag = 7;
            Module.SCR.SetUInt16(4, 0xAA10);
            Module.SCR.LcdTime = 10 * 9;
            Module.SCR.BatCapacity = 2100;
            Module.SCR.BatDate = DateTime.Now.AddMonths(-6);
            Module.SCR.ProdDate = DateTime.Now.AddYears(-1);
            Module.SCR.Uart1 = 128; // 9600 serial
            Module.SCR.Uart2 = 192; // 38400 USB
            Module.SCR.XConfig = 4;
            Module.SCR.Text = new DeviceSystemControlText() { CompanyID = "NORDELIX", SerialNumber = "X7000000", Controller = "X7000000" };
            // Variables
            // Prgstat
            Module.Variables.PrgStat = 32768 + 256;
            Module.Variables.PrgCtrl = PrgCtrl.MeasActive;
            Module.Variables.TskCtrl = 0x08;
            Module.Variables.AlarmCtrl1 = 816400;
            Module.Variables.AlarmCtrl2 = 74462;
            Module.Variables.BatState = 100;

            // All four time stamps get the same now, so start, from, until and current time
            // coincide.
            S104 now = new S104() { DateTime = DateTime.Now };

            Module.Variables.StartTime = now.NBytes;
            Module.Variables.CurrentTime = now.NBytes;
            Module.Variables.DataFrom = now.NBytes;
            Module.Variables.DataUntil = now.NBytes;
            Module.Variables.StartInterval = 2000;
            Module.Variables.CurrentInterval = 2000;


            // Config
            Module.Configuration.SensDelayInternal = 30;
            Module.Configuration.SensDelayExternal = 30;
            // Through the properties, Interval1 300 reads back as 3,000,000 ticks and Interval2
            // 1000 as 10,000 ticks.
            Module.Configuration.Interval1 = 300;
            Module.Configuration.Interval2 = 1000;
            Module.Configuration.Interval3 = 1;
            Module.Configuration.CtrlAnalogH = 15;
            Module.Configuration.CtrlDigitalL = 255;

            // The channel is fetched, changed and stored back with SetChannel, the same pattern
            // this class uses for every slot change.
            DeviceChannel chan = Module.Configuration.GetChannel(0);
            chan.Used = true;
            chan.Active = true;
            chan.Visible = true;
            chan.ResInBits = 12;
            chan.SensorType = SensorType.Pressure;
            chan.MeasRange = new MeasRange() { Start = -1, End = 101, Digits = 1 };
            chan.DisplayRange = new MeasRange() { Start = 0, End = 100, Digits = 1 };
            chan.S1 = 1;
            chan.S2 = 1;
            Module.Configuration.SetChannel(0, chan);

            DeviceConfigurationText txts = new DeviceConfigurationText() { ShortText = "Mustergerät", LongText = "NORDELIX-Soft 4 simulierter N7-Logger", Password = "" };
            txts.Channel[0].Name = "Druck";
            txts.Channel[0].Unit1 = "bar";
            Module.Configuration.Text = txts;

            // Extension
            Module.Extension.Data[0] = 4;
            Module.Extension.Data[1] = 1;
            Module.Extension.Data[2] = 0;
        }
        #endregion
        #region Soft4Templates
        /// <summary>
        /// Fills each image from the template only while that image is still all zeros, so data
        /// already read or loaded is never overwritten. The loaded flags are set from the template.
        /// UsedMem grows to the larger of both values when the template reports memory use.
        /// </summary>
        public override void ApplyTemplate(NORDELIX.DL.NORDELIX3.LoggerData data)
        {
            NORDELIX.DL.NORDELIX3.LoggerDataHeader head = data.Header;
            NORDELIX.DL.NORDELIX3.LoggerDataConfiguration conf = data.Configuration;
            ExtVars.ExtensionLoaded = head.GetOption(DL.NORDELIX3.LoggerDataHeaderFlag.ValidExtension);
            ExtVars.LinearisationLoaded = true;
            ExtVars.EventsLoaded = true;
            bool fill = true;
            for (int i = 0; i < Header.Size; i++)
            {
                fill = fill && Header.Data[i] == 0;
            }
            if (fill)
            {
                Header.Version = Sys.Core.RangeByte(head.Version);
                Header.Subversion = Sys.Core.RangeByte(head.SubVersion);
                Header.FwMain = Sys.Core.RangeByte(head.Firmware.Major);
                Header.FwSub = Sys.Core.RangeByte(head.Firmware.Minor);
                Header.FwRev = Sys.Core.RangeByte(head.Firmware.Build);
                Header.Polynomial = (ushort)head.Polynomial;
                Header.Preset = head.Preset;
            }
            fill = true;
            for (int i = 0; i < SCR.Size; i++)
            {
                fill = fill && SCR.Data[i] == 0;
            }
            if (fill)
            {
                SCR.MSecs = head.GetOption(NORDELIX.DL.NORDELIX3.LoggerDataHeaderFlag.Milliseconds);
                NORDELIX.DL.NORDELIX3.LoggerHeaderText txt = head.Text;
                SCR.Text = new DeviceSystemControlText() { CompanyID = txt.CompanyID, SerialNumber = txt.SerialNumber, Controller = txt.Controller };
                SCR.Address = conf.DevAddress;
                SCR.BatCapacity = Sys.Core.RangeWord(conf.BatteryCapacity);
                SCR.BatDate = conf.BatteryDate;
                SCR.LcdPermanent = conf.LcdFlags.HasFlag(NORDELIX.DL.NORDELIX3.LcdFlag.Permanent);
                SCR.LcdContrast = conf.LcdContrast;
                SCR.LcdDuration = conf.LcdOnTime;
                SCR.XConfig = Extension.Version;
            }
            fill = true;
            for (int i = 0; i < Configuration.Size; i++)
            {
                fill = fill && Configuration.Data[i] == 0;
            }
            if (fill)
            {
                LongText = conf.LongText;
                ShortText = conf.ShortText;
                // Intervals go through the properties so the unit conversions of Interval1..3
                // apply; the Interval3 setter also sets OneMinuteMin.
                Interval1 = new Interval(conf.Interval1);
                Interval2 = new Interval(conf.Interval2);
                Interval3 = new Interval(conf.Interval3);
                var flags = conf.Enabled;
                Configuration.SetFlag(CfgFlag.SmpMode, flags.HasFlag(DL.NORDELIX3.PropertyFlag.Iv2Permanent));
                Configuration.SetFlag(CfgFlag.AlSvMode, flags.HasFlag(DL.NORDELIX3.PropertyFlag.ShortAlertSaving));
                Configuration.SetFlag(CfgFlag.MemMode, flags.HasFlag(DL.NORDELIX3.PropertyFlag.MemorySavingMode));
                // MemType is stored inverted: ring memory in the template clears the flag.
                Configuration.SetFlag(CfgFlag.MemType, !flags.HasFlag(DL.NORDELIX3.PropertyFlag.RingMemory));
                Configuration.SetFlag(CfgFlag.DontSwitchOff, flags.HasFlag(DL.NORDELIX3.PropertyFlag.RemainSwitchedOn));
            }
            if(data.Variables.UsedMem > 0)
            {
                Variables.UsedMem = (uint)Math.Max(Variables.UsedMem, data.Variables.UsedMem);
            }
        }

        /// <summary>
        /// Starts from the base template and overlays header, variables and configuration from the
        /// cached images. The device number is the serial number without its first character.
        /// RemainSwitchedOn is offered only from firmware 2.3.18.
        /// </summary>
        public override DL.NORDELIX3.LoggerData FillTemplate(DL.NORDELIX3.LoggerData data)
        {
            data = base.FillTemplate(data);
            #region Header
            NORDELIX.DL.NORDELIX3.LoggerDataHeader head = data.Header;
            head.BootClass = NORDELIX.DL.N7.Boot.Assistant.DetermineBootClass(this);
            head.Polynomial = Header.Polynomial;
            head.Preset = Header.Preset;
            head.BootSubVersion = Header.Subversion;
            head.SetOption(DL.NORDELIX3.LoggerDataHeaderFlag.Extension, SCR.XConfig > 0);
            head.SetOption(DL.NORDELIX3.LoggerDataHeaderFlag.ValidExtension, ExtVars.ExtensionLoaded);
            head.SetOption(DL.NORDELIX3.LoggerDataHeaderFlag.Milliseconds, SCR.MSecs);
            head.SetOption(DL.NORDELIX3.LoggerDataHeaderFlag.Events, ExtVars.EventsLoaded);
            head.SetOption(DL.NORDELIX3.LoggerDataHeaderFlag.SCR, true);
            // The XModem option uses the same 2.1.13 firmware threshold as the XModemUpdate
            // property.
            head.SetOption(DL.NORDELIX3.LoggerDataHeaderFlag.XModem, Header.Firmware.CompareTo(new Version(2, 1, 13)) >= 0);
            DeviceSystemControlText txt = SCR.Text;
            NORDELIX.DL.NORDELIX3.LoggerHeaderText txt2 = new NORDELIX.DL.NORDELIX3.LoggerHeaderText() { CompanyID = txt.CompanyID, DeviceType = SCR.IsMPK ? "-MPK V" : "-N7 V", SerialNumber = txt.SerialNumber, Controller = txt.Controller, DeviceNumber = txt.SerialNumber.Substring(1) };
            head.Text = txt2;
            data.Header = head;
            #endregion
            #region Variables
            NORDELIX.DL.NORDELIX3.LoggerDataVariables var = data.Variables;
            var.MeasStart = new S104() { NBytes = Variables.StartTime };
            var.DeviceDataFrom = new S104() { NBytes = Variables.DataFrom };
            var.DeviceDataUntil = new S104() { NBytes = Variables.DataUntil };
            var.DeviceTime = new S104() { NBytes = Variables.CurrentTime };
            var.StartInterval = Variables.StartInterval;
            var.CurrentInterval = Variables.CurrentInterval;
            var.DeviceRecordCount = (int)Variables.MeasCount;
            var.BatteryState = Variables.BatState;
            var.UsedMem = (int)Variables.UsedMem;
            var.DeviceMeasCount = Variables.MeasCount;
            data.Variables = var;
            #endregion
            #region Config
            NORDELIX.DL.NORDELIX3.LoggerDataConfiguration conf = data.Configuration;
            conf.DevAddress = DevAddress;
            conf.LongText = LongText;
            conf.ShortText = ShortText;
            conf.Passwort = Password;
            conf.BatteryDate = BatDate;
            conf.BatteryCapacity = SCR.BatCapacity;
            // The battery capacity value fills both capacity and limit.
            conf.BatteryLimit = SCR.BatCapacity;
            conf.Iv1Type = 2;
            // Intervals are clamped at 0, so negative tick counts are never passed on.
            conf.Interval1 = Math.Max(0, Interval1.Ticks);
            conf.Iv2Type = 2;
            conf.Interval2 = Math.Max(0, Interval2.Ticks);
            conf.Iv3Type = 2;
            conf.Interval3 = Math.Max(0, Interval3.Ticks);
            conf.BatteryDate = BatDate;
            var flag = DL.NORDELIX3.LcdFlag.WithOnTime | DL.NORDELIX3.LcdFlag.WithContrast | DL.NORDELIX3.LcdFlag.WithPermanent | DL.NORDELIX3.LcdFlag.Used;
            if (SCR.LcdPermanent) flag |= DL.NORDELIX3.LcdFlag.Permanent;
            conf.LcdFlags = flag;
            conf.LcdContrast = SCR.LcdContrast;
            conf.LcdOnTime = SCR.LcdDuration;
            conf.LcdInfoLine = 0;
            conf.Available = DL.NORDELIX3.PropertyFlag.Iv2Permanent | DL.NORDELIX3.PropertyFlag.ShortAlertSaving | DL.NORDELIX3.PropertyFlag.MemorySavingMode | DL.NORDELIX3.PropertyFlag.RingMemory;
            conf.Available2 = DL.NORDELIX3.PropertyFlag.Iv2Permanent | DL.NORDELIX3.PropertyFlag.ShortAlertSaving;
            var flag2 = DL.NORDELIX3.PropertyFlag.None;
            if (Configuration.GetFlag(CfgFlag.SmpMode))
                flag2 |= DL.NORDELIX3.PropertyFlag.Iv2Permanent;
            if (Configuration.GetFlag(CfgFlag.AlSvMode))
                flag2 |= DL.NORDELIX3.PropertyFlag.ShortAlertSaving;
            if (Configuration.GetFlag(CfgFlag.MemMode))
                flag2 |= DL.NORDELIX3.PropertyFlag.MemorySavingMode;
            // Inverted as in ApplyTemplate: a cleared MemType means ring memory.
            if (!Configuration.GetFlag(CfgFlag.MemType)) flag2 |= DL.NORDELIX3.PropertyFlag.RingMemory;
            conf.Enabled = flag2;
            if (Header.Firmware.CompareTo(new Version(2, 3, 18)) >= 0)
            {
                conf.Available |= DL.NORDELIX3.PropertyFlag.RemainSwitchedOn;
                if (Configuration.GetFlag(CfgFlag.DontSwitchOff))
                {
                    conf.Enabled |= DL.NORDELIX3.PropertyFlag.RemainSwitchedOn;
                }
            }
            data.Configuration = conf;
            #endregion
            return data;
        }

        /// <summary>
        /// Delegates entirely to the module.
        /// </summary>
        public override void ApplyTemplate(Device.DeviceDataTemplate data)
        {
            Module.ApplyTemplate(data);
        }

        public override Device.DeviceDataTemplate FillTemplate(Device.DeviceDataTemplate data)
        {
            return Module.FillTemplate(data);
        }

        /// <summary>
        /// Adds device-specific channel data. offset is the sum of ResInBytes over used and active
        /// slots before this one, the same rule as RecordDataLength; two active 2-byte channels
        /// before it give offset 4. An unused slot returns the base data unchanged.
        /// </summary>
        public override DL.NORDELIX3.ChannelParameterData FillTemplate(DL.ChannelInfo info, DL.NORDELIX3.ChannelParameterData data)
        {
            data = base.FillTemplate(info, data);
            DeviceChannel chan = Module.Configuration.GetChannel(info.DevIndex);
            if (chan != null && chan.Used)
            {
                int offset = 0;
                for (int i = 0; i < info.DevIndex; i++)
                {
                    DeviceChannel ch = Module.Configuration.GetChannel(i);
                    if (ch != null && ch.Used && ch.Active)
                        offset += ch.ResInBytes;
                }
                int freq = Module.Configuration.GetChannelFrequency(chan.S1);
                data = chan.FillTemplate(data, offset, freq);
            }
            return data;
        }

        /// <summary>
        /// Replaces all channels with the given list. A fresh configurator takes them in order and
        /// recomputes them in Update, and its first 64 channels are written to the slots. The
        /// remaining slots are marked unused, the channel texts are replaced, and channels beyond
        /// 64 are dropped.
        /// </summary>
        public override void ApplyChannels(List<DL.NORDELIX3.Channel> nordelix3channels)
        {
            Configurator cfg = new Configurator(this);
            cfg.Prepare();
            cfg.Channels.Clear();
            for (int i = 0; i < nordelix3channels.Count; i++)
            {
                // Index and Number follow the list position, with Number 1-based.
                ConfigChannel nch = new ConfigChannel() { Index = cfg.Channels.Count, Number = cfg.Channels.Count + 1 };
                cfg.ApplyTemplate(nordelix3channels[i], nch);
                cfg.Channels.Add(nch);
            }
            cfg.Update();

            for (int i = 0; i < Math.Min(64, cfg.Channels.Count); i++)
            {
                ConfigChannel ch = (ConfigChannel)cfg.Channels[i];
                Configuration.SetChannel(i, ch.Data);
            }
            for (int i = cfg.Channels.Count; i < 64; i++)
            {
                DeviceChannel ch = Configuration.GetChannel(i);
                ch.Used = false;
                Configuration.SetChannel(i, ch);
            }
            Configuration.Text = cfg.Texts;
        }
        #endregion
    }
}
