// Stands in for the data logger's serial line: the byte stream of one TCP client, read with
// timeouts the way the logger's UART is read. When the app talks to it as to a network serial
// server (telnet, RFC 2217: the app's "RFC mode"), the telnet framing is taken off here.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace NORDELIX.Device
{
    /// <summary>
    /// One connection to the app. A reader thread queues every received byte, so a read can wait
    /// with a timeout without disturbing the socket.
    /// </summary>
    public sealed class Link : IDisposable
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly BlockingCollection<byte> input = new BlockingCollection<byte>();
        private readonly Thread reader;
        private volatile bool closed;

        public Link(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
            reader = new Thread(ReadLoop) { IsBackground = true, Name = "logger-link" };
            reader.Start();
        }

        public bool Closed => closed && input.Count == 0 && pushedBack < 0;

        private void ReadLoop()
        {
            byte[] buf = new byte[4096];
            try
            {
                while (true)
                {
                    int n = stream.Read(buf, 0, buf.Length);
                    if (n <= 0) break;
                    for (int i = 0; i < n; i++) Receive(buf[i]);
                }
            }
            catch { }
            closed = true;
            try { input.CompleteAdding(); } catch { }
        }

        // ---------------------------------------------------------------- telnet (RFC 2217)

        private const byte IAC = 255, SB = 250, SE = 240, WILL = 251, WONT = 252, DO = 253, DONT = 254;
        private volatile bool rfc;
        private bool firstByte = true;
        private byte telnetCmd;
        private int telnetState;          // 0 data, 1 after IAC, 2 option byte, 3 in SB, 4 IAC in SB
        private readonly System.Collections.Generic.List<byte> subneg = new System.Collections.Generic.List<byte>();

        private void Receive(byte b)
        {
            switch (telnetState)
            {
                case 0:
                    // Telnet framing only when the connection opens with it (the app's RFC mode).
                    if (b == IAC && (rfc || firstByte)) telnetState = 1;
                    else input.Add(b);
                    firstByte = false;
                    break;
                case 1:
                    if (b == IAC) { input.Add(IAC); telnetState = 0; }
                    else if (b == SB) { subneg.Clear(); telnetState = 3; }
                    else if (b >= WILL) { telnetCmd = b; telnetState = 2; }
                    else telnetState = 0;
                    break;
                case 2:
                    // End of the app's negotiation (binary mode is its last request): answer it.
                    rfc = true;
                    telnetState = 0;
                    if (telnetCmd == WILL && b == 0) RawWrite(new byte[] { IAC, WILL, 3, IAC, WILL, 0 });
                    break;
                case 3:
                    if (b == IAC) telnetState = 4; else subneg.Add(b);
                    break;
                case 4:
                    if (b == SE)
                    {
                        telnetState = 0;
                        // COM-PORT option 44, set baud rate (1): confirmed with the code + 100.
                        if (subneg.Count >= 6 && subneg[0] == 44)
                        {
                            byte[] r = new byte[subneg.Count + 4];
                            r[0] = IAC; r[1] = SB;
                            for (int i = 0; i < subneg.Count; i++) r[2 + i] = subneg[i];
                            r[3] = (byte)(subneg[1] + 100);
                            r[r.Length - 2] = IAC; r[r.Length - 1] = SE;
                            RawWrite(r);
                        }
                    }
                    else if (b == IAC) { subneg.Add(IAC); telnetState = 3; }
                    else telnetState = 3;
                    break;
            }
        }

        private readonly object writeLock = new object();

        private void RawWrite(byte[] data)
        {
            lock (writeLock)
            {
                try { stream.Write(data, 0, data.Length); }
                catch { closed = true; }
            }
        }

        private int pushedBack = -1;

        /// <summary>Gives a byte back, so the next read returns it first.</summary>
        public void PushBack(byte b) => pushedBack = b;

        /// <summary>Next byte, or -1 when nothing came within the timeout or the link is closed.</summary>
        public int Read(int timeoutMs)
        {
            if (pushedBack >= 0)
            {
                int p = pushedBack;
                pushedBack = -1;
                return p;
            }
            try
            {
                if (input.TryTake(out byte b, timeoutMs)) return b;
            }
            catch { }
            return -1;
        }

        /// <summary>Reads exactly count bytes, each within the timeout; null on a timeout.</summary>
        public byte[] Read(int count, int timeoutMs)
        {
            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int b = Read(timeoutMs);
                if (b < 0) return null;
                result[i] = (byte)b;
            }
            return result;
        }

        public void Write(params byte[] data) => Write(data, 0, data.Length);

        public void Write(byte[] data, int offset, int count)
        {
            if (count <= 0) return;
            if (rfc)
            {
                // Telnet framing: a data byte 255 goes out doubled.
                System.Collections.Generic.List<byte> esc = new System.Collections.Generic.List<byte>(count + 8);
                for (int i = 0; i < count; i++)
                {
                    esc.Add(data[offset + i]);
                    if (data[offset + i] == IAC) esc.Add(IAC);
                }
                data = esc.ToArray();
                offset = 0;
                count = data.Length;
            }
            lock (writeLock)
            {
                try { stream.Write(data, offset, count); }
                catch (IOException) { closed = true; }
                catch (ObjectDisposedException) { closed = true; }
            }
        }

        public void Dispose()
        {
            closed = true;
            try { client.Close(); } catch { }
        }
    }
}
