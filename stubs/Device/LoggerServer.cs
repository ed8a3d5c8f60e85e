// Stands in for a data logger on the other end of the app's link: a TCP server on 127.0.0.1
// that answers as an N6, an N7 or an iModem (the kind), one connection at a time.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NORDELIX.Device
{
    public sealed class LoggerServer : IDisposable
    {
        private readonly int requestedPort;
        private TcpListener listener;
        private Thread acceptThread;
        private volatile bool stopping;
        private Link current;

        public string Kind { get; }
        public WireLogger Logger { get; }
        public int Port { get; private set; }

        /// <summary>Log sink for what the logger does (null = quiet).</summary>
        public Action<string> Log
        {
            get => Logger.Log;
            set => Logger.Log = value;
        }

        public LoggerServer(int port, string kind = "N6", byte address = 0)
        {
            requestedPort = port;
            Kind = (kind ?? "N6").Trim();
            switch (Kind.ToUpperInvariant())
            {
                case "N6": Logger = new NxLogger(address); break;
                case "N7": Logger = new N7Logger(address); break;
                case "IMODEM": case "I3": Logger = new IModemLogger(); break;
                default: throw new ArgumentException("unknown logger kind: " + kind + " (N6, N7 or iModem)");
            }
        }

        public void Start()
        {
            if (listener != null) return;
            stopping = false;
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "logger-accept" };
            acceptThread.Start();
        }

        private void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { break; }
                // One link at a time, like a serial line: a new connection replaces the old one.
                Link old = current;
                old?.Dispose();
                Link link = new Link(client);
                current = link;
                Logger.Log?.Invoke("connected");
                Thread t = new Thread(() =>
                {
                    try { Logger.Serve(link, () => stopping || current != link); }
                    catch (Exception e) { Logger.Log?.Invoke("link error: " + e.Message); }
                    link.Dispose();
                    Logger.Log?.Invoke("disconnected");
                }) { IsBackground = true, Name = "logger-link-serve" };
                t.Start();
            }
        }

        public void Stop()
        {
            stopping = true;
            try { listener?.Stop(); } catch { }
            listener = null;
            current?.Dispose();
            current = null;
            acceptThread?.Join(2000);
            acceptThread = null;
        }

        public void Dispose() => Stop();
    }
}
