/*
 * The comm module page opens in Settings (0) or Connect (1) mode.
 */
using Xamarin.Forms;

namespace NORDELIX.Soft.App
{
public enum CommModulePageMode
{
	Settings = 0,
	Connect = 1
}
}
