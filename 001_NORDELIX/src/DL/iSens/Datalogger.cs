using System;

using NORDELIX.DL.Device;
using NORDELIX.DL.Parameterisation;
using NORDELIX.Sys;

namespace NORDELIX.DL.iSens
{
    public class Datalogger : DL.Device.Datalogger
    {
        public DeviceData Module;


        public DeviceSystemControl SCR { get { return Module.SCR; } }
        public DeviceVariables Variables { get { return Module.Variables; } }
        public DeviceConfiguration Configuration { get { return Module.Configuration; } }

        public Datalogger(Control AControl) : base(AControl)
        {
            Module = new DeviceData();
        }

        public override DeviceClass DevClass { get { return DeviceClass.iSens; } }
        public override byte DevAddress { get { return Configuration.Address; } }
        public override string DevLabel { get { return "NORDELIX-iSens " + (SCR.HwMain.ToString() + "." + SCR.HwSub.ToString()); } }
        public override string SerialNumber { get { return Configuration.SerialNumber; } }
        public override string DevName { get { return DevLabel + " " + SerialNumber; } }
        public override Version Version { get { return new Version((int)SCR.HwMain, (int)SCR.HwSub, 0, 0); } }
        public override Version Firmware { get { return SCR.Firmware; } }
        public override string ShortText { get { return "iSens"; } }
        public override string Sensorlabel { get { return "" + Core.Sensorchar((SensorType)Configuration.SensorType(SCR.HwMain), true); } }
        public override string StructureString { get { return "KFG1" + Sensorlabel; } }

        public override void ResetDeviceParameters()
        {
            SCR.Reset();
            Configuration.Reset();
        }
        protected override DL.Configurator CreateConfigurator() { return new Configurator(this); }

        public override void ApplyParameterisation(Info parameter)
        {
            ApplyParameterisation(parameter, (Configurator)Configurator);
        }

        public void ApplyParameterisation(Info parameter, Configurator cfg)
        {
            switch (parameter.ID)
            {
                case ID.SCR:
                    SCR.CopyFrom(cfg.SCR);
                    break;

                case ID.Main:
                    Configuration.CopyFrom(cfg.Configuration);
                    break; 
            }
        }

        public override bool SendParameterisation(ref Info parameter, ProgressRange progressrange)
        {
            return SendParameterisation(ref parameter, progressrange, (Configurator)Configurator);
        }

        public bool SendParameterisation(ref Info parameter, ProgressRange progressrange, Configurator cfg)
        {
            if (parameter.ID == ID.Main)
            {
                parameter.Success = DoSendConfiguration(DevAddress, cfg.Configuration);
                return parameter.Success;
            }
            else
                return base.SendParameterisation(ref parameter, progressrange);
        }

        public override NORDELIX3.LoggerData FillTemplate(NORDELIX3.LoggerData data)
        {
            data = base.FillTemplate(data);
            return data;
        }

        /// <summary>
        /// transfers data of a pre-fixed source-format to this instance
        /// this is the method that makes device classes compareable
        /// </summary>
        /// <param name="data"></param>
        public override void ApplyTemplate(DeviceDataTemplate data)
        {
            Module.ApplyTemplate(data);
        }

        /// <summary>
        /// transfers data of this instance to a pre-fixed target format
        /// this is the method that makes device classes compareable
        /// </summary>
        /// <param name="data"></param>
        public override DeviceDataTemplate FillTemplate(DeviceDataTemplate data = null)
        {
            return Module.FillTemplate(data);
        }

        protected override bool DoConnect(byte address)
        {
            DevClass = DeviceClass.iSens;

            Control.ReportActivity(ActivityID.ConnectWithDevice);

            bool ok = true;

            SetProgress(0.0);
            ok = ok && DoReadSCR(address, SCR);
            if (Control.IsCancelled) return false;

            SetProgress(0.5);
            ok = ok && DoReadConfig(address, Configuration);
            if (Control.IsCancelled) return false;

            SetProgress(1.0);
            return ok;
        }

        private void SendFrame(byte addr, byte cmd, byte[] data, bool withecho)
        {
            var send = new CommandoFrame(addr, cmd, data);
            Control.Purge();
            Control.SendData(send.Data, send.Data.Length);
            Core.Delay(5);
            if (withecho) Control.ReadData(ref send.Data, send.Data.Length, 500);
        }

        private bool ReadFrame(byte addr, byte cmd, ref byte[] data, int timeout)
        {
            var rcvd = new CommandoFrame(addr, cmd, data);
            int n = Control.ReadData(ref rcvd.Data, rcvd.Data.Length, timeout);
            bool res = n == rcvd.Data.Length;
            if (res)
                res = (rcvd.Address == addr || rcvd.Address == 250) && rcvd.Commando == cmd && rcvd.IsValidCRC;
            else if (n == 5)
                res = (rcvd.Address == addr) && (rcvd.Commando == (cmd | 0x80)) && rcvd.IsValidCRC;

            if (res) Array.Copy(rcvd.Data, 2, data, 0, data.Length);
            return res;
        }

        /// <summary>
        /// Send iSens commando
        /// </summary>
        /// <param name="addr">iSens address</param>
        /// <param name="cmd">Command byte</param>
        /// <param name="request">request</param>
        /// <param name="answer">answer (from iSens)</param>
        /// <returns></returns>
        private bool SendiSensCommando(byte addr, byte cmd, byte[] request, bool withecho, ref byte[] answer, int readtimeout, int trials)
        {
#if RELEASE
			try
			{
#endif
            if (Control.CommReady)
            {
                Control.ChangeBaud(Control.CommandBaud);
                bool res;
                do
                {
                    try
                    {
                        SendFrame(addr, cmd, request, withecho);
                        res = ReadFrame(addr, cmd, ref answer, readtimeout);
                    }
                    catch
                    {
                        res = false;
                    }
                    trials--;
                } while (!res && (trials > 0));
                return res;
            }
#if RELEASE
			}
			catch
			{
			}
#endif
            return false;
        }

        public bool DoReadSCR(byte addr, DeviceSystemControl data)
        {
            return SendiSensCommando(addr, 1, null, (Variables).Echo, ref data.Data, 1000, 3);
        }

        public bool DoReadConfig(byte addr, DeviceConfiguration data)
        {
            return SendiSensCommando(addr, 41, null, (Variables).Echo, ref data.Data, 1000, 3);
        }

        public bool DoSendConfiguration(byte addr, DeviceConfiguration data)
        {
            Control.ReportActivity(ActivityID.SendConfiguration);
            byte[] unused = new byte[1];
            return SendiSensCommando(addr, 40, data.Data, (Variables).Echo, ref unused, 500, 3);
        }

        public bool DoSendUpdate(byte addr, byte[] data, int datasize = -1)
        {
            var result = true;
            try
            {
                ushort addr16 = 0;
                int n = 0;
                if (datasize < 0) datasize = data.Length;
                byte[] unused = new byte[1] { 0 };
                var packt64 = new DataStruct(64 + 2);
                do
                {
                    packt64.SetUInt16(0, addr16);
                    Array.Clear(packt64.Data, 2, 64);
                    Array.Copy(data, n, packt64.Data, 2, Math.Min(64, data.Length - n));
                    result = SendiSensCommando(addr, 42, packt64.Data, (Variables).Echo, ref unused, 1000, 5);
                    if (result)
                    {
                        addr16 += 64;
                        n += 64;
                    }
                } while (result && (n < datasize));

                if (result) SendFrame(addr, 43, null, (Variables).Echo);
            }
            catch
            {
                result = false;
            }
            return result;
        }
    }
}
