/*
 * Moves data between a connected classic Bluetooth socket and a ByteBuffer. ClassicIOThread blocks
 * on reads in its own thread and posts each chunk as a message to InputHandler, which appends it
 * to the buffer on the handler's looper thread. Writes go straight to the output stream from the
 * caller's thread.
 */
using Android.Bluetooth;
using Android.OS;
using System;
using System.IO;
using Java.Util;

namespace NORDELIX.Com
{
    internal class InputHandler : Handler
    {
        private ByteBuffer buffer;
        public InputHandler(ByteBuffer inputbuffer)
        {
            buffer = inputbuffer;
        }

        /// <summary>
        /// Handler for input from bluetooth
        /// </summary>
        /// <param name="msg"></param>
        public override void HandleMessage(Message msg)
        {
            // Obj carries the chunk, Arg1 the offset and Arg2 the byte count, as set by
            // ClassicIOThread.Run.
            byte[] data = (byte[])msg.Obj;
            buffer.Add(data, msg.Arg1, msg.Arg2);
        }
    }
    internal class ClassicIOThread : Java.Lang.Thread
    {
        BluetoothSocket socket;
        BluetoothDeviceDroidClassic device;
        InputHandler handler;
        Stream inStream;
        Stream outStream;

        public ClassicIOThread(BluetoothSocket socket, BluetoothDeviceDroidClassic device, InputHandler handler)
        {
            this.device = device;
            this.socket = socket;
            this.handler = handler;
            Stream tmpIn = null;
            Stream tmpOut = null;
            try
            {
                tmpIn = socket.InputStream;
                tmpOut = socket.OutputStream;
            }
            catch
            {
            }
            // If the socket streams could not be obtained, these stay null.
            inStream = tmpIn;
            outStream = tmpOut;
        }

        public override void Run()
        {
            int READ_SIZE = 1024;
            byte[] buffer = new byte[READ_SIZE];
            // The loop ends when the device leaves the Connected state, or when a read throws,
            // which reports a lost connection and ends the thread.
            while (device.btState == Android.Bluetooth.State.Connected)
            {
                try
                {
                    int count = inStream.Read(buffer, 0, READ_SIZE);
                    if(count > 0)
                    {
                        // The read buffer is reused, so each chunk is copied into an array of
                        // exact size before it is handed to another thread.
                        byte[] data = new byte[count];
                        Array.Copy(buffer, data, count);
                        handler.ObtainMessage(0, 0, count, data).SendToTarget();
                    }
                }
                catch
                {
                    device.NotifyConnectionLost();
                    return;
                }
            }
        }

        public void Write(byte[] data, int offset, int count)
        {
            // Write errors are ignored, so the caller gets no failure signal.
            try
            {
                outStream.Write(data, offset, count);
            }
            catch
            {
            }
        }
        public void Cancel()
        {
            try
            {
                // Closing the socket makes a blocked read in Run throw, which ends the loop
                // through its catch.
                socket.Close();
            }
            catch
            {
            }
        }
    }
}
