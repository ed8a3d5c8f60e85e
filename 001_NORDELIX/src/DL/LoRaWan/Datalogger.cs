/*
 * Drives one LoRaWan logger over the Control link and keeps what it reads in Module. Connecting
 * reads the header, then the configuration, then firmware and battery data into that shared
 * DeviceData. The Header, Variables and Configuration properties expose its three parts. Each read
 * sends a two-byte address/command frame through SendModemCommand, reads a fixed number of bytes,
 * then one check byte that must equal ByteCRC of what was read. Writing a configuration is
 * confirmed by reading it back and comparing. Config files and templates move the raw buffers
 * unchanged.
 */
using NORDELIX.DL.Device;
using NORDELIX.DL.IOUtils;
using NORDELIX.DL.Logbook;
using NORDELIX.DL.Parameterisation;
using NORDELIX.DL.NORDELIX3;
using NORDELIX.DL.Storage;
using NORDELIX.Sys;
using System;

namespace NORDELIX.DL.LoRaWan
{
    public class Datalogger : NORDELIX.DL.Device.Datalogger
    {
        /// <summary>
        /// Holds the header, variables and configuration buffers; the three properties below only
        /// forward to it, so replacing Module swaps all three at once.
        /// </summary>
        public DeviceData Module;

        public DeviceHeader Header { get => Module.Header; }

        public DeviceVariables Variables { get => Module.Variables; }

        public DeviceConfiguration Configuration { get => Module.Configuration; }

        public Datalogger(Control AControl)
          : base(AControl)
        {
            Module = new DeviceData();
            DevClass = DeviceClass.LoRa;
        }

        public override void ResetDeviceParameters()
        {
            this.Header.Reset();
            this.Variables.Reset();
            this.Configuration.Reset();
        }

        /// <summary>
        /// ApplyParameterisation and SendParameterisation cast Configurator back to the LoRaWan
        /// type, so returning any other configurator type here would make those explicit casts
        /// throw.
        /// </summary>
        protected override NORDELIX.DL.Configurator CreateConfigurator()
        {
            return new DL.LoRaWan.Configurator(this);
        }

        public override void ApplyParameterisation(NORDELIX.DL.Parameterisation.Info parameter)
        {
            this.ApplyParameterisation(parameter, (Configurator)Configurator);
        }

        /// <summary>
        /// Copies the configurator's working copy of one part into the matching device buffer,
        /// chosen by parameter.ID; any other ID changes nothing.
        /// </summary>
        public void ApplyParameterisation(NORDELIX.DL.Parameterisation.Info parameter, Configurator cfg)
        {
            switch (parameter.ID)
            {
                case NORDELIX.DL.Parameterisation.ID.Header:
                    this.Header.CopyFrom(cfg.Header, true);
                    break;
                case NORDELIX.DL.Parameterisation.ID.Variables:
                    this.Variables.CopyFrom(cfg.Variables, true);
                    break;
                case NORDELIX.DL.Parameterisation.ID.Configuration:
                    this.Configuration.CopyFrom(cfg.Configuration, true);
                    break;
            }
        }

        public override bool SendParameterisation(ref NORDELIX.DL.Parameterisation.Info parameter,
                                                  ProgressRange progressrange)
        {
            return this.SendParameterisation(ref parameter, progressrange, (Configurator)Configurator);
        }

        /// <summary>
        /// Only the Configuration part is written by this class: it is sent, read back and
        /// compared, and the outcome is stored in parameter.Success as well as returned. Every
        /// other ID is handled by the base implementation.
        /// </summary>
        public bool SendParameterisation(ref NORDELIX.DL.Parameterisation.Info parameter,
                                                  ProgressRange progressrange,
                                                  Configurator cfg)
        {
            if (parameter.ID == NORDELIX.DL.Parameterisation.ID.Configuration)
            {
                parameter.Success = this.SendAndTestConfiguration(this.DevAddress,
                                                                  cfg.Configuration,
                                                                  progressrange);
                return parameter.Success;
            }

            return base.SendParameterisation(ref parameter, progressrange);
        }

        public override DeviceClass DevClass => DeviceClass.LoRa;

        /// <summary>
        /// Address byte used when SendParameterisation writes and tests the configuration.
        /// </summary>
        public override byte DevAddress => 192;

        public override string DevLabel => "NORDELIX-LoRaWan 1.0";

        public override string SerialNumber => this.Configuration.SerialNumber;

        public override string DevName => this.DevLabel + " " + this.SerialNumber;

        public override Version Version => new Version(1, 0, 0, 0);

        /// <summary>
        /// Prefers the version read by DoReadFirmware; while WithFirmware is false, for example
        /// before that read or after it failed, the header's firmware is used.
        /// </summary>
        public override Version Firmware => Variables.WithFirmware ? Variables.Firmware : this.Header.Firmware;

        public override string ShortText => this.Configuration.ShortText;

        public override string Password => this.Configuration.Password;

        /// <summary>
        /// -1 means no battery value: either WithBattery is unset, or the last DoReadBatteryInfos
        /// failed and stored -1 itself.
        /// </summary>
        public override int BatState => Variables.WithBattery ? Variables.BatState : -1;

        /// <summary>
        /// The logbook is reported as available and enabled with no check of the device; other
        /// properties follow the base class.
        /// </summary>
        public override PropState GetPropState(PropID id)
        {
            if (id == PropID.LogBook)
            {
                return new PropState() { Available = true, Enabled = true };
            }

            return base.GetPropState(id);
        }

        /// <summary>
        /// Header and configuration are read in order, and because of the flag &amp;&amp;
        /// short-circuit each read runs only if every earlier one succeeded. A cancel check after
        /// each step returns false at once. Progress is set before each step, at 0, 0.33, 0.98 and
        /// 0.99, and to 1.0 at the end.
        /// </summary>
        protected override bool DoConnect(byte address)
        {
            this.DevClass = DeviceClass.LoRa;
            this.Control.ReportActivity(ActivityID.ConnectWithDevice);

            bool flag = true;
            this.SetProgress(0.0);
            flag = flag && this.DoReadHeader(address, this.Header);
            if (this.Control.IsCancelled)
            {
                return false;
            }
            this.SetProgress(0.33);
            flag = flag && this.DoReadConfig(address, this.Configuration);
            if (this.Control.IsCancelled)
            {
                return false;
            }
            // Firmware must be read before battery data, because DoReadBatteryInfos picks its
            // command from the Firmware version. Neither of these two reads changes the returned
            // flag.
            if (flag)
            {
                this.Control.ReportActivity(ActivityID.ReadVariables);
                this.SetProgress(0.98);
                this.DoReadFirmware(address);
                if (this.Control.IsCancelled)
                {
                    return false;
                }
                this.SetProgress(0.99);
                this.DoReadBatteryInfos(address);
                if (this.Control.IsCancelled)
                {
                    return false;
                }
                if (this.Control.IsCancelled)
                {
                    return false;
                }
            }
            this.SetProgress(1.0);
            return flag;
        }

        /// <summary>
        /// Frames every request: calls Purge(true, true), waits 100 ms, switches to the command
        /// baud rate, then writes the address byte and the command byte with a 5000 ms timeout. The
        /// result is true only if both bytes were written. A link that is not ready, or any
        /// exception, gives false.
        /// </summary>
        private bool SendModemCommand(byte address, byte commando)
        {
            try
            {
                if (this.Control.CommReady)
                {
                    this.Control.Purge(true, true);
                    Core.Delay(100);
                    this.Control.ChangeBaud(this.Control.CommandBaud);
                    byte[] buffer = new byte[2];
                    buffer[0] = address;
                    buffer[1] = commando;
                    return this.Control.SendDataEx(buffer, 2, 5000) == 2;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Sends command 0, reads data.Size bytes straight into the header buffer, then one
        /// trailing check byte. The loop stops at the first failed read, so after a failure the
        /// buffer can hold a mix of new and old bytes.
        /// </summary>
        public bool DoReadHeader(byte addr, DeviceHeader data)
        {
            this.Control.ReportActivity(ActivityID.ReadHeader);
            try
            {
                bool flag = this.SendModemCommand(addr, 0);
                int i = 0;
                byte b = 0;
                for (; flag && i < data.Size; i++)
                {
                    flag = flag && this.Control.ReadByte(ref b, 0);
                    data.Data[i] = b;
                }

                // Computed over the buffer as just filled. It is evaluated even after a failed
                // read, but by then flag is already false.
                var b2 = data.ByteCRC();
                flag = flag && this.Control.ReadByte(ref b, 0);
                flag = flag && b == b2;

                return flag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same exchange as DoReadHeader, with command 2. SendAndTestConfiguration passes a fresh
        /// buffer here, so the data it sent is not overwritten by the read-back.
        /// </summary>
        public bool DoReadConfig(byte addr, DeviceConfiguration data)
        {
            this.Control.ReportActivity(ActivityID.ReadConfiguration);
            try
            {
                bool flag = this.SendModemCommand(addr, 2);
                int i = 0;
                byte b = 0;
                for (; flag && i < data.Size; i++)
                {
                    flag = flag && this.Control.ReadByte(ref b, 0);
                    data.Data[i] = b;
                }
                var b2 = data.ByteCRC();
                flag = flag && this.Control.ReadByte(ref b, 0);
                flag = flag && b == b2;

                return flag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends command 4, whose result is not checked, then command 18, then the whole buffer
        /// with a 1000 ms timeout and a trailing ByteCRC byte. No reply is read here;
        /// SendAndTestConfiguration confirms the write by reading it back.
        /// </summary>
        public bool DoSendConfiguration(byte addr, DeviceConfiguration data)
        {
            this.Control.ReportActivity(ActivityID.SendConfiguration);
            try
            {
                this.SendModemCommand(addr, 4);
                bool success = SendModemCommand(addr, 18);
                success = success && this.Control.SendDataEx(data.Data, data.Size, 1000) == data.Size;
                byte b2 = data.ByteCRC();
                success = success && Control.SendByte(b2);

                return success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes data, waits one second, reads the configuration back into a new buffer and
        /// compares the first Math.Min of both sizes bytes. Progress goes to 0 and then to 0.5
        /// within progressrange; this method never raises it to 1.
        /// </summary>
        public bool SendAndTestConfiguration(byte addr,
                                             DeviceConfiguration data,
                                             ProgressRange progressrange)
        {
            SetProgress(0, progressrange);
            if (!DoSendConfiguration(addr, data))
            {
                return false;
            }

            SetProgress(0.5, progressrange);
            Core.Delay(1000);
            var cfg = new DeviceConfiguration();
            if (!DoReadConfig(addr, cfg))
            {
                return false;
            }

            // A single mismatch makes the result false; the loop still runs to the end.
            bool result = true;
            for (int i = 0; i < Math.Min(data.Size, cfg.Size); i++)
            {
                result = result && data.Data[i] == cfg.Data[i];
            }

            return result;
        }

        /// <summary>
        /// Command 6 returns six bytes plus a check byte: firmware main, sub, revision and build,
        /// then DevChar and DevCtrl. WithFirmware records whether the read passed; on failure the
        /// Fw fields keep their previous values and Firmware falls back to the header.
        /// </summary>
        public bool DoReadFirmware(byte addr)
        {
            try
            {
                bool flag = SendModemCommand(addr, 6);
                DeviceStruct dataStruct = new DeviceStruct(6);
                int i = 0;
                byte b = 0;
                for (; flag && i < dataStruct.Size; i++)
                {
                    flag = flag && Control.ReadByte(ref b, 0);
                    dataStruct.Data[i] = b;
                }
                byte b2 = dataStruct.ByteCRC();
                flag = flag && Control.ReadByte(ref b, 0);
                flag = flag && b == b2;

                Variables.WithFirmware = flag;
                if (flag)
                {
                    Variables.FwMain = dataStruct.Data[0];
                    Variables.FwSub = dataStruct.Data[1];
                    Variables.FwRev = dataStruct.Data[2];
                    Variables.FwBuild = dataStruct.Data[3];
                    Variables.DevChar = dataStruct.Data[4];
                    Variables.DevCtrl = dataStruct.Data[5];
                }

                return flag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Command 16 returns a two-byte value plus a check byte, decoded with GetUInt16(0) into
        /// BatCharge only when the check byte matches.
        /// </summary>
        public bool DoReadBatteryCharge(byte addr)
        {
            try
            {
                bool flag = SendModemCommand(addr, 16);
                DeviceStruct dataStruct = new DeviceStruct(2);
                int i = 0;
                byte b = 0;
                for (; flag && i < dataStruct.Size; i++)
                {
                    flag = flag && Control.ReadByte(ref b, 0);
                    dataStruct.Data[i] = b;
                }
                byte b2 = dataStruct.ByteCRC();
                flag = flag && Control.ReadByte(ref b, 0);
                flag = flag && b == b2;

                if (flag)
                {
                    Variables.BatCharge = dataStruct.GetUInt16(0);
                }

                return flag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same exchange as DoReadBatteryCharge, with command 12, storing the decoded value in
        /// BatState.
        /// </summary>
        public bool DoReadBatteryState(byte addr)
        {
            try
            {
                bool flag = SendModemCommand(addr, 12);
                DeviceStruct dataStruct = new DeviceStruct(2);
                int i = 0;
                byte b = 0;
                for (; flag && i < dataStruct.Size; i++)
                {
                    flag = flag && Control.ReadByte(ref b, 0);
                    dataStruct.Data[i] = b;
                }
                byte b2 = dataStruct.ByteCRC();
                flag = flag && Control.ReadByte(ref b, 0);
                flag = flag && b == b2;

                if (flag)
                {
                    Variables.BatState = dataStruct.GetUInt16(0);
                }

                return flag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Firmware at or above 1.0.9 is asked for the charge, and the state is then derived from
        /// it using Configuration.BatCapacity. Older firmware, or a failed charge read, falls back
        /// to reading the state and deriving the charge. If both fail, BatState becomes -1 and
        /// BatCharge 0. WithBattery is set to true before any read, even if the reads then fail.
        /// </summary>
        public bool DoReadBatteryInfos(byte addr)
        {
            this.Variables.WithBattery = true;
            try
            {
                bool flag = Firmware.CompareTo(new Version(1, 0, 9)) >= 0;
                flag = flag && DoReadBatteryCharge(addr);
                if (flag)
                {
                    Variables.BatState = Variables.BatStateViaCharge(Variables.BatCharge, Configuration.BatCapacity);
                }
                else
                {
                    flag = DoReadBatteryState(addr);
                    if (flag)
                    {
                        Variables.BatCharge = Variables.BatChargeViaState(Variables.BatState, Configuration.BatCapacity);
                    }
                }

                if (!flag)
                {
                    Variables.BatState = -1;
                    Variables.BatCharge = 0;
                }

                return flag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// When charge is at least capacity, only command 14 is sent, with no payload and no reply
        /// read. Otherwise command 18 is followed by three bytes, and the device must answer 0.
        /// </summary>
        public bool SetBatteryState(byte addr, int charge, int capacity)
        {
            try
            {
                bool flag;
                if (charge >= capacity)
                {
                    flag = SendModemCommand(addr, 14);
                }
                else
                {
                    // The three bytes are the charge, clamped by RangeWord, as a 16-bit value,
                    // then the low 8 bits of the sum of those two bytes. For example, stored bytes
                    // 0x10 and 0xF5 sum to 0x105, which truncates to 0x05.
                    DataStruct dataStruct = new DataStruct(3);
                    dataStruct.SetUInt16(0, Core.RangeWord(charge));
                    dataStruct.Data[2] = (byte)((uint)dataStruct.Data[0] + (uint)dataStruct.Data[1]);
                    byte b = byte.MaxValue;
                    flag = SendModemCommand(addr, 18);
                    flag = flag && Control.SendDataEx(dataStruct.Data, 3, 1000) == 3;
                    flag = flag && Control.ReadByte(ref b, 0);
                    flag = flag && b == 0;
                }

                return flag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The logbook assistant shares this logger's Control link and device class.
        /// </summary>
        public override NORDELIX.DL.Logbook.Assistant CreateLogBookAssistant(DataStorage storage)
        {
            return new Logbook.Assistant(this.DevClass, this.Control, storage);
        }

        /// <summary>
        /// Adds nothing to the base template fill; returns what the base returns.
        /// </summary>
        public override LoggerData FillTemplate(NORDELIX.DL.NORDELIX3.LoggerData data)
        {
            data = base.FillTemplate(data);
            return data;
        }

        /// <summary>
        /// Templates carry Module's three buffers as raw bytes at fixed offsets; see DeviceData for
        /// the layout.
        /// </summary>
        public override void ApplyTemplate(DL.Device.DeviceDataTemplate data)
        {
            Module.ApplyTemplate(data);
        }

        public override DL.Device.DeviceDataTemplate FillTemplate(DL.Device.DeviceDataTemplate data = null)
        {
            return Module.FillTemplate(data);
        }

        /// <summary>
        /// A cfg file is accepted only if its size equals the configuration buffer exactly. A size
        /// mismatch gives WrongType, a failed read stays Error, and an exception gives Error with
        /// its message.
        /// </summary>
        protected override Result DoLoadFromCfgFile(IOUtils.File file)
        {
            Result result = new Result();
            result.ErrorCode = ErrorCode.Error;
            try
            {
                if (file.Size == Configuration.Size)
                {
                    // Configuration.Data is passed by ref, so ReadBytes may replace the array
                    // itself rather than fill it.
                    if (file.ReadBytes(ref Configuration.Data))
                    {
                        result.ErrorCode = ErrorCode.OK;
                    }
                }
                else
                {
                    result.ErrorCode = ErrorCode.WrongType;
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = ErrorCode.Error;
                result.ErrorMsg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Writes only Configuration.Data, so a saved file has exactly the size that
        /// DoLoadFromCfgFile checks for.
        /// </summary>
        protected override Result DoSaveAsCfgFile(IOUtils.File file)
        {
            try
            {
                if (file.WriteBytes(Configuration.Data))
                {
                    return new Result { ErrorCode = ErrorCode.OK };
                }

                return new Result { ErrorCode = ErrorCode.Error };
            }
            catch (Exception ex)
            {
                return new Result { ErrorCode = ErrorCode.Error, ErrorMsg = ex.Message };
            }
        }
    }
}
