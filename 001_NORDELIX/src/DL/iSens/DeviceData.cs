using NORDELIX.DL.Device;
using System;

namespace NORDELIX.DL.iSens
{
    /// <summary>
    /// Device data for this class is held as three blocks, system control, variables and
    /// configuration. Each block mirrors its byte area in the common exchange template.
    /// </summary>
    public class DeviceData: DL.Device.DeviceData
    {
        public DeviceSystemControl SCR;
        public DeviceVariables Variables;
        public DeviceConfiguration Configuration;

        public DeviceData()
        {
            SCR = new DeviceSystemControl();
            Variables = new DeviceVariables();
            Configuration = new DeviceConfiguration();
        }

        /// <summary>
        /// kopiert die aktuellen struct data von der Quelle in das aktuelle Objekt
        /// </summary>
        /// <param name="source"></param>
        public void CopyFrom(DeviceData source)
        {
            // A null source leaves all three blocks unchanged rather than resetting them.
            if (source != null)
            {
                SCR.CopyFrom(source.SCR, true);
                Variables.CopyFrom(source.Variables, true);
                Configuration.CopyFrom(source.Configuration, true);
            }
        }

        /// <summary>
        /// transfers data of a pre-fixed source-format to this instance
        /// this is the method that makes device classes compareable
        /// </summary>
        /// <param name="data"></param>
        public override void ApplyTemplate(DeviceDataTemplate data)
        {
            // kopiert nur die existierenden ersten Objekte von Data
            int addr = 0x40;
            // Template layout: system control starts at 0x40, variables at 0x80 and configuration
            // at 0x100. These offsets must match FillTemplate and every other reader of version 1
            // templates.
            Array.Copy((Array)data.Data, (int)addr, (Array)SCR.Data, 0, SCR.Size);
            addr = 0x80;
            Array.Copy((Array)data.Data, (int)addr, (Array)Variables.Data, 0, Variables.Size);
            addr = 0x0100;
            Array.Copy((Array)data.Data, (int)addr, (Array)Configuration.Data, 0, Configuration.Size);
        }

        /// <summary>
        /// transfers data of this instance to a pre-fixed target format
        /// this is the method that makes device classes compareable
        /// </summary>
        /// <param name="data"></param>
        public override DeviceDataTemplate FillTemplate(DeviceDataTemplate data = null)
        {
            if (data == null) data = new DeviceDataTemplate();

            // The class and version tell a reader of the template which offsets apply.
            data.DevClass = DeviceClass.iSens;
            data.Version = 1;

            // The offsets are the same ones ApplyTemplate reads, so a fill followed by an apply
            // returns the same bytes.
            int addr = 0x40;
            Array.Copy((Array)SCR.Data, 0, (Array)data.Data, (int)addr, SCR.Size);
            addr = 0x80;
            Array.Copy((Array)Variables.Data, 0, (Array)data.Data, (int)addr, Variables.Size);
            addr = 0x0100;
            Array.Copy((Array)Configuration.Data, 0, (Array)data.Data, (int)addr, Configuration.Size);

            return data;
        }
    }
}
