/*
 * Groups the four byte blocks of a device (header, system control, variables, configuration) and
 * moves them as one unit. ApplyTemplate and FillTemplate copy each block to or from a template
 * buffer at offsets 0, 0x40, 0x80 and 0x100, taking the length from each block's Size.
 */
using System;

namespace NORDELIX.DL.iModem
{
	public class DeviceData : DL.Device.DeviceData
	{
		public DeviceHeader Header;
		public DeviceSystemControl SCR;
		public DeviceVariables Variables;
		public DeviceConfiguration Configuration;

		public DeviceData()
		{
			Header = new DeviceHeader();
			SCR = new DeviceSystemControl();
			Variables = new DeviceVariables();
			Configuration = new DeviceConfiguration();
		}

		/// <summary>
		/// Does nothing for a null source; otherwise each block copies its counterpart.
		/// </summary>
		public void CopyFrom(DeviceData source)
		{
			if (source != null)
			{
				Header.CopyFrom(source.Header, true);
				SCR.CopyFrom(source.SCR, true);
				Variables.CopyFrom(source.Variables, true);
				Configuration.CopyFrom(source.Configuration, true);
			}
		}

		public override void ApplyTemplate(DL.Device.DeviceDataTemplate data)
		{
			int pos = 0;
			// Array.Copy throws if the template buffer is shorter than an offset plus that block's
			// Size.
			System.Array.Copy(data.Data, pos, Header.Data, 0, Header.Size);
			pos = 0x40;
			System.Array.Copy(data.Data, pos, SCR.Data, 0, SCR.Size);
			pos = 0x80;
			System.Array.Copy(data.Data, pos, Variables.Data, 0, Variables.Size);
			pos = 0x100;
			System.Array.Copy(data.Data, pos, Configuration.Data, 0, Configuration.Size);
		}

		public override DL.Device.DeviceDataTemplate FillTemplate(DL.Device.DeviceDataTemplate data = null)
		{
			// Without a template, a new one is created; either way it is stamped as class I3,
			// version 1 before the blocks are copied in.
			if (data == null)
				data = new DL.Device.DeviceDataTemplate();
			data.DevClass = DeviceClass.I3;
			data.Version = 1;
			int pos = 0;
			System.Array.Copy(Header.Data, 0, data.Data, pos, Header.Size);
			pos = 0x40;
			System.Array.Copy(SCR.Data, 0, data.Data, pos, SCR.Size);
			pos = 0x80;
			System.Array.Copy(Variables.Data, 0, data.Data, pos, Variables.Size);
			pos = 0x100;
			System.Array.Copy(Configuration.Data, 0, data.Data, pos, Configuration.Size);
			return data;
		}

	}
}
