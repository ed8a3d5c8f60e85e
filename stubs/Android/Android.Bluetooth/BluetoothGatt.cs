// Stands in for Android.Bluetooth.BluetoothGatt, BluetoothGattService, BluetoothGattCharacteristic,
// BluetoothGattDescriptor and BluetoothGattCallback (Mono.Android). The host's devices are classic ones with
// no GATT server, so a GATT connection never comes up: the callback hears Disconnected with a failure
// status, as on Android when the remote device does not answer.
using System.Collections.Generic;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothGatt : Java.Lang.Object
    {
        private readonly BluetoothGattCallback callback;

        internal BluetoothGatt(BluetoothGattCallback callback)
        {
            this.callback = callback;
            // Android calls back on a binder thread, after ConnectGatt has returned.
            Task.Run(async () =>
            {
                await Task.Delay(100);
                callback?.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected);
            });
        }

        public IList<BluetoothGattService> Services { get; } = new List<BluetoothGattService>();

        /// <summary>
        /// Always false and no MTU request is made, so no MTU change is ever reported; Android
        /// returns true when it has started the request.
        /// </summary>
        public bool RequestMtu(int mtu) => false;

        /// <summary>
        /// Always false and Services stays empty, so OnServicesDiscovered is never called; Android
        /// returns true once discovery has started and then reports the services.
        /// </summary>
        public bool DiscoverServices() => false;

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => false;

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor) => false;

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic) => false;

        public void Disconnect()
        {
            Task.Run(() => callback?.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        /// <summary>
        /// Does nothing here, whereas on Android Close releases the GATT client and no further
        /// callbacks arrive.
        /// </summary>
        public void Close()
        {
        }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        public BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private byte[] value;

        public BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattDescriptor> Descriptors { get; } = new List<BluetoothGattDescriptor>();

        public BluetoothGattDescriptor GetDescriptor(UUID uuid)
        {
            foreach (var d in Descriptors)
                if (d.Uuid.Equals(uuid))
                    return d;
            return null;
        }

        public byte[] GetValue() => value;

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        private byte[] value;

        public static IList<byte> EnableNotificationValue { get; } = new byte[] { 0x01, 0x00 };

        public BluetoothGattDescriptor(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public bool SetValue(byte[] value)
        {
            this.value = value;
            return true;
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }
    }
}
