// Stands in for the phone the app runs on: starts the app (002's MainActivity) on the headless platform and
// lets the console be its screen and finger. Options: --data DIR (the phone's storage; default a folder under
// the temp folder), --bt NAME=ADDRESS@HOST:PORT (a paired Bluetooth device, repeatable). Commands come from
// standard input, one a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace NORDELIX.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = Path.Combine(Path.GetTempPath(), "nordelix-phone");
            var devices = new List<(string Name, string Address, string Host, int Port)>();
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "--bt" when i + 1 < args.Length:
                        if (!TryParseDevice(args[++i], out var device))
                        {
                            Console.Error.WriteLine("--bt wants NAME=ADDRESS@HOST:PORT, e.g. N6-Logger=00:11:22:33:44:55@localhost:9300");
                            return 2;
                        }
                        devices.Add(device);
                        break;
                    case "-h":
                    case "--help":
                        Console.WriteLine("usage: Host [--data DIR] [--bt NAME=ADDRESS@HOST:PORT ...]");
                        Console.WriteLine("commands (stdin): tap N | type N TEXT | toggle N | pick N TEXT | back | answer TEXT | open PATH | wait SECONDS | shot N FILE.png | touch N pressed|moved|released X Y [FINGER] | quit");
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i] + " (try --help)");
                        return 2;
                }
            }

            using (var phone = new Phone(data, devices))
            {
                phone.Start();
                phone.Run(Console.In, Console.Out);
            }
            // The app's own background threads (connections, timers) end with the process, as on a phone.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>NAME=ADDRESS@HOST:PORT (the address is the Bluetooth MAC address the app sees).</summary>
        static bool TryParseDevice(string text, out (string Name, string Address, string Host, int Port) device)
        {
            device = default;
            var eq = text.IndexOf('=');
            var at = text.LastIndexOf('@');
            var colon = text.LastIndexOf(':');
            if (eq <= 0 || at < eq || colon < at || !int.TryParse(text.Substring(colon + 1), out var port))
                return false;
            device = (text.Substring(0, eq), text.Substring(eq + 1, at - eq - 1), text.Substring(at + 1, colon - at - 1), port);
            return device.Address.Length > 0 && device.Host.Length > 0;
        }
    }
}
