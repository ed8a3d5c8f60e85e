// Stands in for Android.Bluetooth.BluetoothSocket (Mono.Android), an RFCOMM socket: here a TCP connection
// to the logger stand-in. As on Android, a read after the peer has closed throws IOException, and
// IsConnected stays true until Close.
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly string host;
        private readonly int port;
        private TcpClient client;
        private RfcommStream stream;

        internal BluetoothSocket(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// Null until ConnectAsync has succeeded, while an Android socket has its streams from
        /// construction on.
        /// </summary>
        public Stream InputStream => stream;

        public Stream OutputStream => stream;

        public bool IsConnected { get; private set; }

        public async Task ConnectAsync()
        {
            client = new TcpClient();
            try
            {
                await client.ConnectAsync(host, port);
            }
            catch (SocketException e)
            {
                client.Close();
                // Android reports a failed connect as an IOException.
                throw new IOException("read failed, socket might closed or timeout", e);
            }
            client.NoDelay = true;
            stream = new RfcommStream(client.GetStream());
            IsConnected = true;
        }

        public void Close()
        {
            IsConnected = false;
            client?.Close();
        }

        private sealed class RfcommStream : Stream
        {
            private readonly NetworkStream inner;

            public RfcommStream(NetworkStream inner)
            {
                this.inner = inner;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int n = inner.Read(buffer, offset, count);
                if (n == 0 && count > 0)
                    throw new IOException("bt socket closed, read return: -1");
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                inner.Write(buffer, offset, count);
            }

            public override void Flush() => inner.Flush();

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new System.NotSupportedException();
            public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
            public override void SetLength(long value) => throw new System.NotSupportedException();
        }
    }
}
