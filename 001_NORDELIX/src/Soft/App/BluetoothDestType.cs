/*
 * Bluetooth targets, numbered 0 to 3: device, printer, settings or comm module.
 */
using Xamarin.Forms;

namespace NORDELIX.Soft.App
{
public enum BluetoothDestType
{
	Device = 0,
	Printer = 1,
	Settings = 2,
	CommModule = 3
}
}
