/*
 * Carries the selected Bluetooth device's info to event subscribers; the constructor stores the
 * given value without any check.
 */
using System;


using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NORDELIX.Com;


namespace NORDELIX.Soft.App.Pages
{
  public class BluetoothDeviceSelectedEventArgs : EventArgs
  {
    public BluetoothDeviceInfo DeviceInfo;

    public BluetoothDeviceSelectedEventArgs(BluetoothDeviceInfo devinfo)
    {
      DeviceInfo = devinfo;
    }
  }
}
