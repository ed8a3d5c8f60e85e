// Stands in for the phone behind Xamarin.Essentials: the hooks the host (stubs/Host) sets so that
// preferences, app data, the main thread, pickers, mail and the launcher reach it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class HostBridge
    {
        static string dataFolder;

        /// <summary>The app's private data folder; preferences.xml lives in it.</summary>
        public static string DataFolder
        {
            get
            {
                if (string.IsNullOrEmpty(dataFolder))
                    dataFolder = Path.Combine(Path.GetTempPath(), "nordelix-phone");
                Directory.CreateDirectory(dataFolder);
                return dataFolder;
            }
            set
            {
                dataFolder = value;
                Preferences.Reset();
            }
        }

        /// <summary>Runs an action on the host's main loop. Unset: runs it at once.</summary>
        public static Action<Action> Post { get; set; }

        /// <summary>True on the host's main loop. Unset: always true.</summary>
        public static Func<bool> IsMainThread { get; set; }

        /// <summary>A file or photo picker: gets a title/kind text, returns a path or null (cancelled).</summary>
        public static Func<string, Task<string>> PickFile { get; set; }

        /// <summary>The mail composer.</summary>
        public static Func<EmailMessage, Task> ComposeEmail { get; set; }

        /// <summary>Opens a file (full path) in another app.</summary>
        public static Func<string, Task> OpenFile { get; set; }
    }
}
