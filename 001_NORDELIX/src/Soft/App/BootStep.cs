/*
 * Boot steps, numbered upward from Init at 0 to Result at 11. In between come preparing, the
 * warning, choosing the target and file, loading, reading, transferring, waiting, sending and
 * restarting.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;

using NORDELIX.DL.ReadData;
using NORDELIX.DORREVAN;
using NORDELIX.DORREVAN.Base;
using NORDELIX.DORREVAN.G469;
using NORDELIX.DORREVAN.GE101;
using NORDELIX.DORREVAN.W400;
using NORDELIX.Sys;

namespace NORDELIX.Soft.App
{
public enum BootStep
{
	Init = 0,
	Prepare,
	Warning,
	Target,
	SelectFile,
	LoadFile,
	ReadVals,
	Transfer,
	Wait,
	SendVals,
	Restart,
	Result
}
}
