/*
 * Android implementation of the Bluetooth manager: it gets the platform adapter, checks runtime
 * permissions, searches for classic and Low Energy devices, and creates device objects for a
 * chosen connection type. A classic search reports only devices already bonded to the phone and
 * then calls ContinueSearch. An LE search can first replay cached devices and add bonded or
 * GATT-connected devices. It then starts a platform scan whose results come through
 * Api21BleScanCallback into DeviceFoundLE. DeviceFoundLE drops repeats, can check service UUIDs,
 * and caches accepted devices in leDevices. Each LE scan gets a tick-based id, so a delayed
 * timeout only stops the scan that set it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Java.Util;
using Android.Bluetooth;
using Android.App;
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Essentials;

namespace NORDELIX.Com
{
    public class BluetoothManagerDroid : BluetoothManager
    {

        #region FIELDS

        /// <summary>
        /// Platform adapter. It can be null when the device has no Bluetooth, which is why
        /// BluetoothEnabled tests it before reading IsEnabled.
        /// </summary>
        private BluetoothAdapter btAdapter;
        private Android.Bluetooth.BluetoothManager btManager;
        /// <summary>
        /// Taken from the adapter at the start of each LE scan and null until then, which is why
        /// StopScanLE calls it with the null-conditional operator.
        /// </summary>
        private BluetoothLeScanner bleScanner;
        /// <summary>
        /// One callback instance is kept for the manager's whole lifetime, because the platform
        /// stops a scan by the callback object it was started with.
        /// </summary>
        private Api21BleScanCallback scanCallback;
        /// <summary>
        /// Accepted LE devices. DeviceFoundLE uses this list to suppress repeats, and StartScanLE
        /// replays it at the next scan unless ScanParams.Reset is set.
        /// </summary>
        private List<Android.Bluetooth.BluetoothDevice> leDevices;
        /// <summary>
        /// Id of the running LE scan: DateTime.Now.Ticks at its start, or -1 when no LE scan is
        /// active.
        /// </summary>
        private long _ScanIdLE = -1;

        #endregion
        #region Constructors

        public BluetoothManagerDroid()
        {
            // Get Bluetooth adapter
            var context = Android.App.Application.Context;
            // The system service is cast to the platform BluetoothManager, not to this library's
            // base class of the same name.
            btManager = (Android.Bluetooth.BluetoothManager)context.GetSystemService(Context.BluetoothService);
            btAdapter = btManager.Adapter;
            scanCallback = new Api21BleScanCallback(this);
            leDevices = new List<Android.Bluetooth.BluetoothDevice>();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Return true if bluetooth is enabled
        /// </summary>
        /// <returns></returns>
        public override bool BluetoothEnabled()
        {
            return btAdapter != null && btAdapter.IsEnabled;
        }
        public override bool LowEnergySupported()
        {
            return true; // in api 18 (21?) or later
        }

        /// <summary>
        /// Checks and request Bluetooth permissions for device operation
        /// LE devices needs LOCATION permission too
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        override public async Task<int> CheckBluetoothPermissions(bool request, BluetoothType bttype)
        {
            // Checks in two stages and returns the first failure as an int error code. When
            // request is false it only reads the current status and never shows a prompt.
            BluetoothErrorCode result = BluetoothErrorCode.Success;

// Xamarin.Essentials Permissions extensible to DeviceParams version
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                var status = await Permissions.CheckStatusAsync<BluetoothPermissions>();
                if (status != PermissionStatus.Granted && request)
                    status = await Permissions.RequestAsync<BluetoothPermissions>();
                if (status != PermissionStatus.Granted)
                    result = BluetoothErrorCode.InvalidPermission;
            }
            // Location is checked only for LE or Dual searches, and only if the first stage
            // passed, so InvalidPermission takes precedence over InvalidLocation.
            if (result == BluetoothErrorCode.Success && (bttype == BluetoothType.LE || bttype == BluetoothType.Dual))
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted && request)
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                    result = BluetoothErrorCode.InvalidLocation;
            }
            return (int)result;
        }

        #endregion

        #region Scan
        /// <summary>
        /// Stops BT Scan
        /// </summary>
        public override void StopScan()
        {
            // StopScanLE is called without notifying, so that exactly one Step state is raised
            // here.
            clScanning = false;
            StopScanLE(false);
            events.NotifyState(BluetoothState.Step);
        }
        #endregion

        #region Scan Classic
        /// <summary>
        ///  Search for classic devices.
        /// </summary>
        protected override void StartScanClassic()
        {
            // Marks the classic search as active before the Start state is raised.
            clScanning = true;
            currentsearchtype = BluetoothType.Classic;
// Notify we started the discovering
            events.NotifyState(BluetoothState.Start);
            // The permission request is posted to the main thread and not awaited, so the bonded
            // list below is read without waiting for the user's answer.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await CheckBluetoothPermissions(true, BluetoothType.Classic);
            });
            try
            {
                // Only devices already paired with the phone are reported and no discovery is
                // started. Any exception while reading the list is ignored, so ContinueSearch
                // still runs.
                var lBondedDevices = btAdapter.BondedDevices;
                if (lBondedDevices.Count > 0)
                {
                    foreach (Android.Bluetooth.BluetoothDevice device in lBondedDevices)
                    {
                        NotifyDeviceFound(device, currentsearchtype);
                    }
                }
            }
            catch
            {
            }
            ContinueSearch(); // we are already on UI thread
        }
        #endregion
        #region Scan LE
        protected override void StartScanLE()
        {
            currentsearchtype = BluetoothType.LE;

            // Null means no scan filter, so every advertiser is reported and service matching is
            // left to DeviceFoundLE.
            List<ScanFilter> lServiceList = null;

            ScanSettings.Builder lSettings = new ScanSettings.Builder();
            lSettings.SetScanMode(ScanMode.LowLatency);
            // Match mode and match count need API 23. On older versions the scan uses only the
            // low-latency mode.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                if (ScanParams.Agressive)
                {
                    lSettings.SetMatchMode(BluetoothScanMatchMode.Aggressive);
                    lSettings.SetNumOfMatches(1);
                }
                else
                    lSettings.SetMatchMode(BluetoothScanMatchMode.Sticky);
            }
            // Setting legacy to false on API 26 and later lets the scan report extended
            // advertisements as well as legacy ones.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                lSettings.SetLegacy(false); // not tested with true yet
            }

            bleScanner = btAdapter.BluetoothLeScanner;
            if (bleScanner == null)
            {// No scanner available, so discovery started signal is returned without doing anyt and never notifyng "continue"
                StopScanLE(true);
            }
            else
            {
                // Stops any scan still running with the same callback before a new one starts,
                // without raising a Step.
                StopScanLE(false);
                if (ScanParams.Reset)
                { // clear scanned devices
                    leDevices.Clear();
                }
                else
                {// display or notify devices scanned and continue with search
                    foreach (Android.Bluetooth.BluetoothDevice device in leDevices)
                    {// Device can be in cache but must have already discarded the ones with invalid service UUIDs
                        NotifyDeviceFound(device, currentsearchtype);
                    }
                }
                // Posted and not awaited, so the scan below starts before the user answers any
                // permission prompt.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await CheckBluetoothPermissions(true, BluetoothType.LE);
                });
// Bonded disconnected devices may get connected while creating a second connection to the
// device - Crashes if switching
// So this option CANNOT be used ever for automatic connection!
                if (ScanParams.Bonded != BluetoothType.None)
                { // try to add "connected" and "bonded" devices unal
                    try
                    {
                        // Only bonded devices whose type is LE or Dual are considered here.
                        var ldevices = btAdapter.BondedDevices.Where(d => d.Type == BluetoothDeviceType.Le || d.Type == BluetoothDeviceType.Dual);
                        if (ldevices != null)
                            foreach (Android.Bluetooth.BluetoothDevice device in ldevices)
                            {
                                // ScanParams.Bonded narrows the list further: LE keeps LE-only
                                // devices, Dual keeps both types, and any other value adds
                                // nothing.
                                switch (ScanParams.Bonded)
                                {
                                    case BluetoothType.LE:
                                        if (device.Type == BluetoothDeviceType.Le)
                                            DeviceFoundLE(device, ScanParams.CheckService);
                                        break;
                                    case BluetoothType.Dual:
                                        DeviceFoundLE(device, ScanParams.CheckService);
                                        break;
                                    default:
                                        break;
                                }
                            }
                    }
                    catch
                    {
// Content not supported on Samsung Xcover 5 - Specific android.permission.WRITE_SECURE_SETTINGS, only granted for system apps
                    }
                }
                if (ScanParams.Connected != BluetoothType.None)
                { // try to add "connected" and "bonded" devices unal
// Content not supported on Samsung Xcover 5 - Specific android.permission.WRITE_SECURE_SETTINGS, only granted for system apps
                    try
                    {
                        // Devices currently connected over the GATT profile, filtered to LE or
                        // Dual types and then narrowed by ScanParams.Connected in the same way as
                        // the bonded list.
                        var ldevices = btManager.GetConnectedDevices(ProfileType.Gatt).Where(d => d.Type == BluetoothDeviceType.Le || d.Type == BluetoothDeviceType.Dual);
                        if (ldevices != null)
                            foreach (Android.Bluetooth.BluetoothDevice device in ldevices)
                            {
                                switch (ScanParams.Connected)
                                {
                                    case BluetoothType.LE:
                                        if (device.Type == BluetoothDeviceType.Le)
                                            DeviceFoundLE(device, ScanParams.CheckService);
                                        break;
                                    case BluetoothType.Dual:
                                        DeviceFoundLE(device, ScanParams.CheckService);
                                        break;
                                    default:
                                        break;
                                }
                            }
                    }
                    catch
                    {
                    }
                }
                // The flag and the new tick id are set before StartScan, so the timeout below can
                // recognise this scan.
                leScanning = true;
                _ScanIdLE = DateTime.Now.Ticks;
                var requestok = true;
                try
                {
                    bleScanner.StartScan(lServiceList, lSettings.Build(), scanCallback);
                }
                catch
                {// "Radio powered off", "Missing Location Permission" or internal error
                    requestok = false;
                }
                // A timed search raises Start and arms a timeout. Otherwise the scan is stopped at
                // once and the search moves on; this also covers a Period of zero or less and a
                // failed StartScan.
                if (requestok && ScanParams.Period > 0)
                {// Continue search until timeout messages - Notify we started the discovering
                    events.NotifyState(BluetoothState.Start);
                    var handler = new Handler(Android.OS.Looper.MainLooper);
                    // Worked case: scan A starts with id T1, is stopped, and scan B starts with id
                    // T2. When A's timer fires, T1 differs from _ScanIdLE, so B keeps running.
                    // Period is the delay in milliseconds.
                    var scanid = _ScanIdLE;
                    handler.PostDelayed(() =>
                    {
                        if (leScanning && scanid == _ScanIdLE)
                            StopScanLE(true);
                    }, ScanParams.Period); // call end scan timing
                }
                else
                {// asynch stop ASAP
                    StopScanLE(false);
                    ContinueSearch();
                }
            }
        }

        /// <summary>
        /// Resets the flag and id first, so a pending timeout for this scan does nothing. Errors
        /// from the platform stop are ignored, and notify decides whether a Step state is raised.
        /// </summary>
        private void StopScanLE(bool notify)
        {
            leScanning = false;
            _ScanIdLE = -1;
            try
            {
                bleScanner?.StopScan(scanCallback);
            }
            catch
            {
            }
            if(notify)
                events.NotifyState(BluetoothState.Step);
        }
        #endregion
        #region Notifications

        /// <summary>
        /// Wraps a platform device in a BluetoothDeviceInfo keyed by its hardware address, with an
        /// empty custom name and a fixed read mode and speed.
        /// </summary>
        private void NotifyDeviceFound(Android.Bluetooth.BluetoothDevice device, BluetoothType bttype)
        {
            BluetoothDeviceInfo info = new BluetoothDeviceInfo()
            {
                Type = bttype,
                Name = device.Name,
                Identifier = device.Address,
                CustomName = "",
                ReadMode = BluetoothReadMode.Whole,
                ReadSpeed = 19200
            };
            NotifyDeviceFound(info);
        }

        /// <summary>
        /// Entry point for every LE candidate: scan results, bonded devices and connected devices.
        /// A device is reported at most once per cache, matched both by object equality and by
        /// address.
        /// </summary>
        private void DeviceFoundLE(Android.Bluetooth.BluetoothDevice device, bool checkservice)
        {
            if (!leDevices.Contains(device))
            {// Avoids repeated devices notifications
// According to the manual Address filter is compulsory
                bool exists = false;
                foreach (var entry in leDevices)
                    exists = exists || device.Address == entry.Address;
                if (!exists)
                {
                    // When checkservice is false every new device is accepted. Otherwise it must
                    // list one of the two service UUIDs.
                    bool isncomm = !checkservice;
                    if (checkservice)
                    {
                        try
                        {
                            // Parsing and printing again gives the canonical lower-case form,
                            // which the device UUID strings below are compared against.
                            String utf8string1 = Java.Util.UUID.FromString(ProteusConsts.Service).ToString();
                            String utf8string2 = Java.Util.UUID.FromString(ProteusConsts.AltService).ToString();
// Display on devices with ndistinct service to configure to asie default. - Get(Uuids) costly
                            var Units = device.GetUuids();
                            // A device with no cached UUIDs is accepted rather than hidden.
                            if (Units == null)
                                isncomm = true;
                            else
                            {
                                foreach (var rep in Units)
                                {
                                    isncomm = isncomm || rep.ToString() == utf8string1;
                                    isncomm = isncomm || rep.ToString() == utf8string2;
                                }
                            }
                        }
                        catch
                        {// Samsung Xocver 5 - Specific android.permission.WRITE_SECURE_SETTINGS, only granted for system
                            // If reading the UUIDs throws, the device is accepted as well.
                            isncomm = true;
                        }
                    }
// Adds LE device when service is not required or service matches
                    if (isncomm)
                    {// w/o service is not commanded. shows as "Enabled"
                        // Cached before notifying, so a repeat result arriving later is filtered
                        // out by the checks above.
                        leDevices.Add(device);
                        NotifyDeviceFound(device, BluetoothType.LE);
                    }
                }
            }
        }
        /// <summary>
        /// LE parameters produce the LE device class. Every other type, including Dual, produces
        /// the classic device. The parameters are copied into the new device's own Params.
        /// </summary>
        override public BluetoothDevice CreateDevice(CommDeviceParams AParams)
        {
            if (AParams.BT.Type == BluetoothType.LE)
            {
                BluetoothDeviceDroidLE deviceLE = new BluetoothDeviceDroidLE();
                deviceLE.Params.CopyFrom(AParams);
                return deviceLE;
            }
            else
            {
                BluetoothDevice deviceClassic = new BluetoothDeviceDroidClassic();
                deviceClassic.Params.CopyFrom(AParams);
                return deviceClassic;
            }
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Permission set checked and requested on API 31 and later. Both runtime permissions are
        /// listed together, so one request covers scanning and connecting.
        /// </summary>
        internal class BluetoothPermissions : Xamarin.Essentials.Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
            {
                ("android.permission.BLUETOOTH_SCAN", true),
                ("android.permission.BLUETOOTH_CONNECT", true)
            }.ToArray();
        }
        internal class BluetoothScanPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
            {
                ("android.permission.BLUETOOTH_SCAN", true)
            }.ToArray();
        }
        internal class BluetoothConnectPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
            {
                ("android.permission.BLUETOOTH_CONNECT", true)
            }.ToArray();
        }

#pragma warning disable CA1422
        /// <summary>
        /// Scan callback that forwards platform results to the manager that owns it.
        /// </summary>
        public class Api21BleScanCallback : ScanCallback
        {
            private readonly BluetoothManagerDroid manager;

            public Api21BleScanCallback(BluetoothManagerDroid AManager)
            {
                manager = AManager;
            }

            public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
            {
                base.OnScanFailed(errorCode);
                ;
            }
            public override void OnScanResult([GeneratedEnum] ScanCallbackType callbackType, ScanResult result)
            {
                base.OnScanResult(callbackType, result);
                // Each result goes through DeviceFoundLE with the current CheckService setting, so
                // repeats and non-matching devices are dropped there.
                manager.DeviceFoundLE(result.Device, manager.ScanParams.CheckService);
            }
        }
#pragma warning restore  CA1422
        #endregion
    }
}
