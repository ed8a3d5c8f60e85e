/*
 * Opens and runs a classic Bluetooth RFCOMM link on Android. Connecting is a chain of stages, and
 * each stage runs only while AResult still reports success and first checks the cancellation
 * token. The stages are: tear down any earlier reader thread and socket, get the adapter and stop
 * discovery, resolve the remote device from the target address, create a socket for the fixed
 * service UUID, connect, and start a ClassicIOThread. That thread gets the socket, this device and
 * an InputHandler over the shared inputbuffer; NotifyDataAvailable appends received bytes to that
 * same buffer. btState is the shared status: Connected reads it, DoDataSend refuses to send unless
 * it is Connected, and disconnecting stops the thread before closing the socket.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Android.Bluetooth;
using NORDELIX.Com;
using NORDELIX.Sys;
using Java.Util;
using NORDELIX.Soft.App;

namespace NORDELIX.Com
{
    public class BluetoothDeviceDroidClassic : BluetoothDevice

    {
        /// <summary>
        /// Obtained lazily by InitializeAdapter and left null when the platform offers no adapter,
        /// which the connect path reports as BluetoothErrorCode.Init.
        /// </summary>
        private BluetoothAdapter btAdapter = null;
        private Android.Bluetooth.BluetoothDevice device = null;
        private BluetoothSocket socket = null;
        private UUID uuid;
        /// <summary>
        /// Public connection status. Connecting moves it to Connecting and then to Connected or
        /// Disconnected, closing moves it to Disconnecting, and both Connected and DoDataSend read
        /// it.
        /// </summary>
        public State btState;
        /// <summary>
        /// Background reader over the current socket. It is cancelled and replaced on every
        /// connect, and DoDataReceive recreates it once it is no longer alive.
        /// </summary>
        private ClassicIOThread ioThread;
        private InputHandler handler;

        public BluetoothDeviceDroidClassic() : base()
        {
            type = BluetoothType.Classic;
            InitializeAdapter();
            btState = State.Disconnected;

            uuid = UUID.FromString(BluetoothConsts.SPP);
            // One handler over the base class inputbuffer is built here and handed to every
            // ClassicIOThread this device creates, so all of them feed the same buffer.
            handler = new InputHandler(inputbuffer);

        }

        /// <summary>
        /// Tries the BluetoothManager system service first and falls back to
        /// BluetoothAdapter.DefaultAdapter. Exceptions from either are swallowed, so the only
        /// failure signal is btAdapter staying null. Once an adapter is set, later calls do
        /// nothing.
        /// </summary>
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
        protected async override Task<bool> DoConnectAsync(string ATarget, BluetoothResult AResult, CancellationToken AToken)
        {
            AResult.Reset();

            // The old reader thread is cancelled before its socket is closed, so it does not keep
            // reading from a closed stream.
            if (ioThread != null)
            {
                ioThread.Cancel();
                ioThread = null;
            }

            if (socket != null)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }
            }
            device = null;
            Display.WriteExtDebugMsg("get device", false);
            try
            {
                InitializeAdapter();
                // Discovery is cancelled before connecting because an ongoing device scan slows
                // down a new RFCOMM connection.
                if (btAdapter == null) AResult.Code = BluetoothErrorCode.Init;
                else btAdapter.CancelDiscovery();
            }
            catch (Exception e)
            {
                AResult.Code = BluetoothErrorCode.Unknown;
                AResult.Msg = e.Message;
            }

            if (AResult.Success)
            { if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else
                {
                    // An exception here, for example from a malformed address, is treated like a
                    // null result and reported as NoDevice.
                    try
                    { device = btAdapter.GetRemoteDevice(ATarget); }
                    catch { device = null; }
                    if (device == null) AResult.Code = BluetoothErrorCode.NoDevice;
                }
            }

            if (AResult.Success)
            { if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else
                {
                    if (socket != null)
                    {
                        try
                        {
                            socket.Close();
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        // The socket targets the service record identified by uuid; a null socket
                        // or an exception is reported as Init.
                        socket = device.CreateRfcommSocketToServiceRecord(uuid);
                    }
                    catch { socket = null; }
                    if (socket == null) AResult.Code = BluetoothErrorCode.Init;
                }
            }

            if (AResult.Success)
            { if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else
                {
                    try
                    {
                        Display.WriteExtDebugMsg("Trying to create a new connection.", false);
                        // While ConnectAsync is awaited the state is Connecting, so Connected
                        // returns false and DoDataSend sends nothing.
                        btState = State.Connecting;
                        await socket.ConnectAsync();
                        if (socket.IsConnected)
                        {
                            btState = State.Connected;
                        }
                        else
                        {
                            AResult.Code = BluetoothErrorCode.ConnectFailed;
                            btState = State.Disconnected;
                        }
                    }
                    catch (Exception e)
                    {
                        // On any connect exception the socket is closed, the error message is kept
                        // in AResult and the state falls back to Disconnected.
                        try
                        {
                            socket.Close();
                        }
                        catch
                        {
                        }
                        AResult.Code = BluetoothErrorCode.ConnectFailed;
                        AResult.Msg = e.Message;
                        btState = State.Disconnected;
                    }
                }
            }
            if (AResult.Success)
            { if (AToken.IsCancellationRequested) AResult.Code = BluetoothErrorCode.Cancelled;
                else
                {
                    try
                    {
                        if (ioThread != null)
                        {
                            ioThread.Cancel();
                            ioThread = null;
                        }
                        // Reading starts only after the socket reports connected; an exception
                        // while starting is reported as Unknown with its message.
                        ioThread = new ClassicIOThread(socket, this, handler);
                        ioThread.Start();

                    }
                    catch (Exception ex)
                    {
                        AResult.Code = BluetoothErrorCode.Unknown;
                        AResult.Msg = ex.Message;
                    }
                }
            }

            return AResult.Success;
        }


        public override bool Connected
        {
            get { return btState == State.Connected; }
        }

        /// <summary>
        /// Stops the reader thread before closing the socket, then waits up to 1000 ms for the
        /// socket to report not connected, then disposes the device wrapper. Errors along the way
        /// are ignored, and the method always ends with success and btState Disconnected.
        /// </summary>
        protected async override Task<bool> DoDisconnectAsync(BluetoothResult AResult, CancellationToken AToken)
        {
            if (ioThread != null)
            {
                ioThread.Cancel();
                ioThread = null;
            }
            if (socket != null)
            {
                btState = State.Disconnecting;
                try
                {
                    socket.Close();
                    await WaitForDisconnected(1000);
                }
                catch
                {
                }
                socket = null;
            }
            if (device != null)
            {
                try
                {
                    device.Dispose();
                }
                catch
                {
                }
                device = null;
            }

            btState = State.Disconnected;
            AResult.Success = true;
            return AResult.Success;
        }

        /// <summary>
        /// Polls every 10 ms until the socket is gone or no longer connected, or until timeout
        /// milliseconds have passed; with 1000 that is at most about 100 polls. Any exception
        /// forces the state to Disconnected. Returns true only if the state ended as Disconnected.
        /// </summary>
        private async Task<bool> WaitForDisconnected(int timeout)
        {
            try
            {
                TimeSpan runtime = new TimeSpan(0);
                DateTime starttime = DateTime.Now;
                // Checked once before the loop, so an already closed socket ends the wait without
                // any delay.
                if (socket == null || !socket.IsConnected) btState = State.Disconnected;
                while ((btState == State.Disconnecting) && (runtime.TotalMilliseconds <= timeout))
                {
                    await Task.Delay(10);
                    if (socket == null || !socket.IsConnected) btState = State.Disconnected;
                    runtime = DateTime.Now - starttime;
                }
            }
            catch
            {
                btState = State.Disconnected;
            }

            return btState == State.Disconnected;
        }

        public void NotifyConnectionLost()
        {
        }

        /// <summary>
        /// Appends count bytes of data, starting at offset, to the shared inputbuffer. For example,
        /// offset 2 and count 5 add data[2] through data[6].
        /// </summary>
        public void NotifyDataAvailable(Byte[] data, int offset, int count)
        {
            inputbuffer.Add(data, offset, count);
        }
        /// <summary>
        /// Restarts the reader thread when it is missing or has ended while the socket is still
        /// connected, then pauses 100 ms through Core.Delay.
        /// </summary>
        protected override void DoDataReceive()
        {
            if ((ioThread == null) || (! ioThread.IsAlive))
            {
                if (socket.IsConnected)
                {
                    ioThread = new ClassicIOThread(socket, this, handler);
                    ioThread.Start();
                }
            }
            Core.Delay(100);
        }
        /// <summary>
        /// Reports output as possible whenever a socket and a reader thread both exist; the
        /// connection state is checked later, in DoDataSend.
        /// </summary>
        protected override bool DoOutputCheck()
        {
            try
            {
                return (socket != null && ioThread != null);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Wraps the byte in a one-element array and counts it as sent only when DoDataSend reports
        /// exactly one byte.
        /// </summary>
        protected override bool DoByteSend(byte data, Int32 timeout)
        {
            try
            {
                byte[] d = new byte[1];
                d[0] = data;
                return DoDataSend(d, 0, 1, timeout) == 1;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns 0 when the state is not Connected or when the write throws; otherwise it returns
        /// count.
        /// </summary>
        protected override Int32 DoDataSend(byte[] data, Int32 offset, Int32 count, Int32 timeout)
        {
            try
            {
                ClassicIOThread iothread;
                // The state check and the thread reference are taken together under the lock, so
                // the write below uses the thread that was current when Connected was seen.
                lock (this)
                {
                    if (btState != State.Connected) return 0;
                    iothread = ioThread;
                }
                // sending outside of lock to avoid Java/Mono sync problem
                iothread.Write(data, offset, count);
                return count;
            }
            catch
            {
                return 0;
            }
        }
    }
}
