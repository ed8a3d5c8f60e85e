using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NORDELIX.Windows.Components;

using NORDELIX.W311.CTRL;

namespace NORDELIX.Soft.App
{
public enum CommModuleCellButtonMode
{
	None = 0,
	Settings,
	Delete,
	Info
}
}
