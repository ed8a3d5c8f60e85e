/*
 * Connects to a Bluetooth LE device over GATT and exchanges data through one service's TX and RX
 * characteristics. DoConnectAsync drops any earlier connection and opens a GATT link. It then
 * waits for BGattCallback to set btState, discovers services, and picks the Proteus service and
 * characteristics, each with an alternative UUID as fallback. Finally it enables RX notifications
 * and requests the configured MTU; each stage runs only while AResult reports success and first
 * checks the cancellation token. BGattCallback writes btState and DiscoveringServices, which the
 * wait loops poll every 10 ms, and forwards changed characteristics to NotifyDataAvailable.
 * Outgoing data gets a leading byte of value 1, and incoming values skip their first byte.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORDELIX.Com;
using NORDELIX.Sys;
using NORDELIX.Soft.App;
using Android.Bluetooth;
using System.Linq;
using Java.Util;

namespace NORDELIX.Com
{
    public class BluetoothDeviceDroidLE : BluetoothDevice
    {
        /// <summary>
        /// The standard Client Characteristic Configuration descriptor; Subscribe writes the
        /// notification enable value to it so the peripheral starts sending RX notifications.
        /// </summary>
        private const String CLIENT_CHARACTERISTIC_CONFIG = "00002902-0000-1000-8000-00805f9b34fb";

        String _BLE_PROTEUS_Service;
        String _BLE_PROTEUS_TX;
        String _BLE_PROTEUS_RX;
        String _BLE_PROTEUS_AltService;
        String _BLE_PROTEUS_AltTX;
        String _BLE_PROTEUS_AltRX;

        /// <summary>
        /// Shared with BGattCallback. FindService sets On before discovery and WaitForServices
        /// polls it, while the callback records Success or Failed together with a status text.
        /// </summary>
        public ServiceDiscovering DiscoveringServices;

        BluetoothAdapter btAdapter = null;
        BluetoothGatt btGatt = null;
        /// <summary>
        /// Public because BGattCallback writes it from Android's callback thread; the connect and
        /// disconnect wait loops poll it.
        /// </summary>
        public Android.Bluetooth.State btState = Android.Bluetooth.State.Disconnected;

        BluetoothGattService leSrvProteus = null;

        /// <summary>
        /// Set by FindCharacteristics: charRX is the characteristic whose notifications carry
        /// incoming data, and charTX is the one written when sending.
        /// </summary>
        BluetoothGattCharacteristic charRX = null;
        BluetoothGattCharacteristic charTX = null;

        public BluetoothDeviceDroidLE() : base()
        {
            type = BluetoothType.LE;
            // Each UUID string is parsed and printed back through UUID, so it has the same text
            // form as Uuid.ToString() on discovered services and characteristics. The plain string
            // comparisons below depend on that.
            _BLE_PROTEUS_Service = UUID.FromString(ProteusConsts.Service).ToString();
            _BLE_PROTEUS_TX = UUID.FromString(ProteusConsts.TX).ToString();
            _BLE_PROTEUS_RX = UUID.FromString(ProteusConsts.RX).ToString();
            _BLE_PROTEUS_AltService = UUID.FromString(ProteusConsts.AltService).ToString();
            _BLE_PROTEUS_AltTX = UUID.FromString(ProteusConsts.AltTX).ToString();
            _BLE_PROTEUS_AltRX = UUID.FromString(ProteusConsts.AltRX).ToString();
            InitializeAdapter();
            DiscoveringServices = new ServiceDiscovering();
        }

        private void InitializeAdapter()
        {
            if (btAdapter == null)
            {
                try
                {
                    var context = Android.App.Application.Context;
                    Android.Bluetooth.BluetoothManager manager =
                                    (Android.Bluetooth.BluetoothManager)context.GetSystemService(Android.Content.Context.BluetoothService);
                    btAdapter = manager.Adapter;
                }
                catch
                {
                }
            }
            if (btAdapter == null)
            {
                try
                {
                    btAdapter = BluetoothAdapter.DefaultAdapter;
                }
                catch
                { 
                }
            }
        }
        /// <summary>
        /// The first stage that fails sets AResult.Code, and every later stage is skipped; the
        /// return value is AResult.Success.
        /// </summary>
        protected async override System.Threading.Tasks.Task<bool> DoConnectAsync(String ATarget, BluetoothResult AResult,
                                                             System.Threading.CancellationToken AToken)
        {
            AResult.Reset();

            await DoDisconnectAsync(AResult, AToken);  // do not send any result from here
            // DoDisconnectAsync leaves Success set to true, so the result is reset again before
            // the connection stages begin.
            AResult.Reset();

            leSrvProteus = null;
            Display.WriteExtDebugMsg("get device", false);
            try
            {
                InitializeAdapter();
                if (btAdapter == null) AResult.Code = BluetoothErrorCode.Init;
            }
            catch
            {
                    AResult.Code = BluetoothErrorCode.Init;
            }

            if (AResult.Success)
            {
                if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                if (AResult.Success)
                {
                    if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                    else
                    {
                        Android.Bluetooth.BluetoothDevice leDevice = btAdapter.GetRemoteDevice(ATarget);
                        if (leDevice == null)
                        {
                            AResult.Code = BluetoothErrorCode.Init;
                        }
                        else
                        {
                            // autoConnect is false, so Android attempts a direct connection now
                            // rather than waiting for the device to show up. State changes arrive
                            // through the BGattCallback bound to this instance.
                            btGatt = leDevice.ConnectGatt(null, false, new BGattCallback(this));
                            Display.WriteExtDebugMsg("Trying to create a new connection.", false);
                            btState = Android.Bluetooth.State.Connecting;
                        }
                    }
                }
            }
            if (AResult.Success)
            {
                if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else
                {
                    // The callback must move btState to Connected within the timeout; ending in
                    // Disconnected or still Connecting is reported as ConnectFailed.
                    await WaitForConnectedAsync(Params.Timeout.Connect);
                    if (btState != State.Connected) AResult.Code = BluetoothErrorCode.ConnectFailed;
                }
            }
            if (AResult.Success)
            {
                if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else await FindService(AResult);
            }
            if (AResult.Success)
            {
                if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else
                    AResult.Code = FindCharacteristics();
            }
            if (AResult.Success)
            {
                if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else Subscribe(AResult);
            }
            if (AResult.Success)
            {
                if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else if (!ApplyMTU(Params.BT.MTU, true))
                {
                    AResult.Code = BluetoothErrorCode.MTU;
                }
            }
            return AResult.Success;
        }

        /// <summary>
        /// Polls every 10 ms while btState is Connecting, bounded by Params.Timeout.Connect, and
        /// returns whether the callback has set Connected.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> WaitForConnectedAsync(Int32 ATimeout)
        {
            TimeSpan runtime = new TimeSpan(0);
            DateTime starttime = DateTime.Now;
            while ((btState == State.Connecting) && (runtime.TotalMilliseconds <= Params.Timeout.Connect))
            {
                await Task.Delay(10);
                runtime = DateTime.Now - starttime;
            }
            return btState == State.Connected;
        }

        public override bool Connected
        {
            get { return btState == State.Connected; }
        }

        /// <summary>
        /// Without force and with an unchanged value, nothing is sent and the method returns true.
        /// Otherwise the value is stored in Params.BT.MTU before the request, so it stays even when
        /// btGatt is null or RequestMtu fails. An accepted request is followed by a blocking 500 ms
        /// Core.Delay before returning true. Example: with 100 stored, ApplyMTU(100) returns true
        /// at once, while ApplyMTU(200) stores 200 and sends a request.
        /// </summary>
        public override Boolean ApplyMTU(Int32 mtu, Boolean force = false)
        {
            if (force || (Params.BT.MTU != mtu))
            {
                Params.BT.MTU = mtu;
                Display.WriteExtDebugMsg("request MTU", false);
                if ((btGatt != null) && (btGatt.RequestMtu(Params.BT.MTU)))
                {
                    Core.Delay(500);
                    return true;
                }
                else return false;
            }
            else return true;
        }

        /// <summary>
        /// The primary service UUID is searched across all discovered services before the
        /// alternative, so the primary wins even when the alternative is listed first. Without
        /// btGatt or without a match, the result code becomes Services.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> FindService(BluetoothResult AResult)
        {
            Display.WriteExtDebugMsg("discover service", false);
            leSrvProteus = null;
    
            if (btGatt != null)
            {
                // On is raised before DiscoverServices starts, so WaitForServices already sees
                // discovery as running.
                DiscoveringServices.On = true;
                btGatt.DiscoverServices();
                await WaitForServices(1000);

                IList<Android.Bluetooth.BluetoothGattService> services = btGatt.Services;
                foreach (BluetoothGattService service in services)
                {
                    if (service.Uuid.ToString() == _BLE_PROTEUS_Service)
                    {
                        leSrvProteus = service;
                        break;
                    }
                }
                if (leSrvProteus == null)
                {
                    foreach (BluetoothGattService service in services)
                    {
                        if (service.Uuid.ToString() == _BLE_PROTEUS_AltService)
                        {
                            leSrvProteus = service;
                            break;
                        }
                    }
                }
            }
            if (leSrvProteus == null) AResult.Code = BluetoothErrorCode.Services;
            return AResult.Success;
        }

        /// <summary>
        /// Waits until DiscoveringServices.On is cleared or Params.Timeout.Connect milliseconds
        /// pass, polling every 10 ms; FindService does not use its return value.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> WaitForServices(Int32 ATimeout)
        {
            TimeSpan runtime = new TimeSpan(0);
            DateTime starttime = DateTime.Now;
            while (DiscoveringServices.On && (runtime.TotalMilliseconds <= Params.Timeout.Connect))
            {
                await Task.Delay(10);
                runtime = DateTime.Now - starttime;
            }
            return btState == State.Disconnected;
        }

        /// <summary>
        /// The first pass takes the primary RX and TX. Each one still missing is then looked up
        /// under its own alternative UUID, so a primary TX can pair with an alternative RX. A
        /// missing TX is reported before a missing RX, and where several characteristics share a
        /// UUID the last one seen is kept.
        /// </summary>
        private BluetoothErrorCode FindCharacteristics()
        {
            Display.WriteExtDebugMsg("discover characteristics", false);
            charRX = null;
            charTX = null;
            if (leSrvProteus != null)
            {
                foreach (var ac in leSrvProteus.Characteristics)
                {
                    if (ac.Uuid.ToString() == _BLE_PROTEUS_RX) charRX = ac;
                    if (ac.Uuid.ToString() == _BLE_PROTEUS_TX) charTX = ac;
                }
                if (charTX == null)
                {
                    foreach (var ac in leSrvProteus.Characteristics)
                        if (ac.Uuid.ToString() == _BLE_PROTEUS_AltTX) charTX = ac;
                }
                if (charRX == null)
                {
                    foreach (var ac in leSrvProteus.Characteristics)
                        if (ac.Uuid.ToString() == _BLE_PROTEUS_AltRX) charRX = ac;
                }
            }
            if (charTX == null) return BluetoothErrorCode.CharTX;
            else if (charRX == null) return BluetoothErrorCode.CharRX;
            else return BluetoothErrorCode.OK;
        }

        /// <summary>
        /// Enables local notifications for charRX and, when it has descriptors, writes the enable
        /// value to its configuration descriptor. Success depends on
        /// SetCharacteristicNotification's return value, and any exception maps to RX_Notify.
        /// </summary>
        private bool Subscribe(BluetoothResult AResult)
        {
            Display.WriteExtDebugMsg("subscribe", false);
            if (charRX == null)
            {
                AResult.Code = BluetoothErrorCode.CharTX;
            }
            else
            {
                try
                {
                    Boolean b1 = btGatt.SetCharacteristicNotification(charRX, true);
                    if (charRX.Descriptors.Count > 0)
                    {
                        BluetoothGattDescriptor d = charRX.GetDescriptor(UUID.FromString(CLIENT_CHARACTERISTIC_CONFIG));
                        // EnableNotificationValue is converted to a byte array with Linq because
                        // SetValue takes an array.
                        d.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray<byte>());
                        btGatt.WriteDescriptor(d);
                    }
                    if (!b1) AResult.Code = BluetoothErrorCode.RX_Notify;
                }
                catch
                {
                    AResult.Code = BluetoothErrorCode.RX_Notify;
                }
            }
            return AResult.Success;
        }


        /// <summary>
        /// Releases resources in this order: the service wrapper, notifications on charRX, and the
        /// GATT link. The method waits up to 1000 ms for the callback to report Disconnected, then
        /// closes and disposes btGatt. It always ends with success.
        /// </summary>
        protected async override System.Threading.Tasks.Task<bool> DoDisconnectAsync(BluetoothResult AResult,
                                                                          System.Threading.CancellationToken AToken)
        {
            if (leSrvProteus != null)
            {
                try
                {
                    leSrvProteus.Dispose();
                }
                catch
                {
                }
                leSrvProteus = null;
            }
            if (btGatt != null)
            {
                if (charRX != null) btGatt.SetCharacteristicNotification(charRX, false);
                btState = Android.Bluetooth.State.Disconnecting;
                btGatt.Disconnect();
                await WaitForDisconnected(1000);
                btGatt.Close();
                try
                {
                    btGatt.Dispose();
                }
                catch
                {
                }
                btGatt = null;
            }
            AResult.Success = true;
            return AResult.Success;
        }

        /// <summary>
        /// Only BGattCallback can end this loop early by setting Disconnected; otherwise it returns
        /// false after about timeout milliseconds of 10 ms polls.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> WaitForDisconnected(Int32 timeout)
        {
            TimeSpan runtime = new TimeSpan(0);
            DateTime starttime = DateTime.Now;
            while ((btState == State.Disconnecting) && (runtime.TotalMilliseconds <= timeout))
            {
                await Task.Delay(10);
                runtime = DateTime.Now - starttime;
            }
            return btState == State.Disconnected;
        }

        /// <summary>
        /// Accepts changes from either RX UUID. The first byte of each value is skipped, matching
        /// the leading byte that DoByteSend and DoDataSend add. A value of length 1 therefore
        /// carries nothing and is dropped, while a 21-byte value logs 20 and is handed to
        /// inputbuffer starting at index 1.
        /// </summary>
        public void NotifyDataAvailable(BluetoothGattCharacteristic characteristic)
        {
            if ((characteristic.Uuid.ToString() == _BLE_PROTEUS_RX) ||
                (characteristic.Uuid.ToString() == _BLE_PROTEUS_AltRX))
            {
                try
                {
                    byte[] data = characteristic.GetValue();
                    if (data.Length > 1)
                    {
                        Display.WriteExtDebugMsg("received = " + (data.Length - 1).ToString(), false);
                        inputbuffer.Add(data, 1);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Loads data into charTX and queues the write. The result is true only when both SetValue
        /// and WriteCharacteristic return true, and false on any exception.
        /// </summary>
        private Boolean InternalSendArray(byte[] data)
        {
            Boolean b;
            try
            {
                b = charTX.SetValue(data);
                b &= btGatt.WriteCharacteristic(charTX);
            }
            catch
            {
                b = false;
            }
            return b;
        }

        /// <summary>
        /// Sends the two bytes 1 and data, using the same leading byte as DoDataSend.
        /// </summary>
        protected override bool DoByteSend(byte data, Int32 timeout)
        {
            byte[] d = new byte[2];
            d[0] = 1;
            d[1] = data;
            return InternalSendArray(d);
        }
        /// <summary>
        /// Builds count+1 bytes: a leading 1 followed by the count bytes from offset. Example:
        /// offset 2 and count 3 copy data[2], data[3] and data[4] into d[1] through d[3]. The
        /// result is 3 when the write is queued and 0 otherwise.
        /// </summary>
        protected override Int32 DoDataSend(byte[] data, Int32 offset, Int32 count, Int32 timeout)
        {
            byte[] d = new byte[count + 1];
            d[0] = 1;
            System.Array.Copy(data, offset, d, 1, count);
            return InternalSendArray(d) ? count : 0;
        }
    }

    /// <summary>
    /// Forwards Android GATT events to one BluetoothDeviceDroidLE. It writes only that device's
    /// btState and DiscoveringServices and passes characteristic changes on.
    /// </summary>
    class BGattCallback : BluetoothGattCallback
    {
        BluetoothDeviceDroidLE device;

        public BGattCallback(BluetoothDeviceDroidLE d) : base()
        {
            device = d;
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            // Only Connected and Disconnected are mapped; other profile states leave btState
            // unchanged, so the wait loops keep polling.
            if (newState == ProfileState.Connected)
            {
                device.btState = State.Connected;
            }
            else if (newState == ProfileState.Disconnected)
            {
                device.btState = State.Disconnected;
            }
        }
        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            // Success clears Text; any other status sets Failed and stores the status name in
            // Text.
            if (status == GattStatus.Success)
            {
                device.DiscoveringServices.Success = true;
                device.DiscoveringServices.Text = "";
            }
            else
            {
                device.DiscoveringServices.Failed = true;
                device.DiscoveringServices.Text = status.ToString();
            }
        }
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            device.NotifyDataAvailable(characteristic);
        }
    }
}
