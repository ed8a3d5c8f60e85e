// Stands in for a data logger: runs the LoggerServer on 127.0.0.1 until Enter or Ctrl+C.
using System;
using System.Threading;

namespace NORDELIX.Device
{
    public static class Program
    {
        private const string Usage =
            "usage: dotnet run --project stubs/Device -- [--port N] [--kind N6|N7|iModem] [--address A] [--quiet]\n" +
            "  --port     TCP port on 127.0.0.1 (default 9300; 0 = any free port)\n" +
            "  --kind     logger to stand in for (default N6)\n" +
            "  --address  logger address 0..32 (default 0, the address the app searches on a direct link; not used by the iModem)\n" +
            "  --quiet    print nothing but the listening line";

        public static int Main(string[] args)
        {
            int port = 9300;
            string kind = "N6";
            byte address = 0;
            bool quiet = false;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value after " + a);
                try
                {
                    switch (a)
                    {
                        case "--port": port = int.Parse(Next()); break;
                        case "--kind": kind = Next(); break;
                        case "--address": address = byte.Parse(Next()); break;
                        case "--quiet": quiet = true; break;
                        case "-h": case "--help": Console.WriteLine(Usage); return 0;
                        default: throw new ArgumentException("unknown option " + a);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            if (address > 32)
            {
                Console.Error.WriteLine("the address must be 0..32");
                return 2;
            }

            LoggerServer server;
            try
            {
                server = new LoggerServer(port, kind, address);
                if (!quiet) server.Log = text => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
                server.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            Console.WriteLine("logger " + server.Kind + " listening on 127.0.0.1:" + server.Port + (server.Kind.ToUpperInvariant() == "IMODEM" ? "" : ", address " + address));

            ManualResetEvent done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            // Ends at Enter or at the end of standard input (unless input is not interactive).
            Thread input = new Thread(() =>
            {
                try
                {
                    if (Console.IsInputRedirected) return; // run until Ctrl+C or kill
                    Console.ReadLine();
                    done.Set();
                }
                catch { }
            }) { IsBackground = true };
            input.Start();
            done.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
