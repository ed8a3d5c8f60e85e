/*
 * Holds a Bluetooth UUID as text, since Guid here aliases System.String.
 */
using System;
using Guid = System.String;

namespace NORDELIX.Com
{
	public static class BluetoothConsts
	{
		public static readonly Guid SPP					= "00001101-0000-1000-8000-00805F9B34FB";
	}
}
