/*
 * Carries the outcome of editing a Bluetooth device: the result, which defaults to Cancel, the
 * device, the edited parameter, and whether to close afterwards.
 */
using System;
using Xamarin.Forms;
using NORDELIX.Com;
using NORDELIX.DL;
using NORDELIX.DL.Device;

namespace NORDELIX.Soft.App
{
	public class BluetoothEditedEventArgs : EventArgs 
	{
		public ProgPageResult Result = ProgPageResult.Cancel;
		public BluetoothDeviceInfo Device;
		public BluetoothDeviceInfoParameter Parameter;
		public bool CloseAfterEdit = false;
		public BluetoothEditedEventArgs() { }	
	}
}
