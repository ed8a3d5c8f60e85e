/*
 * Modes of the Bluetooth edit page, from Default = 0 to Scale = 4.
 */
using Xamarin.Forms;

namespace NORDELIX.Soft.App
{
public enum BluetoothEditPageMode
{
	Default = 0,
	Connect,
	Apply,
	Device,
	Scale
}
}
