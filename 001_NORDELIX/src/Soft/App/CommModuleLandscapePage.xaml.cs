/*
 * Button modes of a comm module cell, from None = 0 to Network = 4.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORDELIX.Soft.App
{
public enum CommModuleCellButtonMode
{
	None = 0,
	Settings,
	Delete,
	Info,
	Network
}
}
