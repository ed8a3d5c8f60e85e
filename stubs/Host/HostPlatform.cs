// Stands in for the Xamarin.Forms Android platform (Forms.Init and the renderers' services): the main
// (UI) thread with its message loop, Device.PlatformServices, the system styles, Device.Info of a phone
// and the sizes a native control would report, so pages run and lay out without a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NORDELIX.Host
{
    /// <summary>
    /// The phone's main thread: one thread working off a queue. It is the SynchronizationContext of that
    /// thread, so awaits started on it come back to it.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int running;
        long lastActivity = Environment.TickCount64;

        /// <summary>Called with every exception that escapes a posted action (on a phone the app would crash).</summary>
        public Action<Exception> Unhandled { get; set; }

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public int ThreadId => thread.ManagedThreadId;

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (queue.IsAddingCompleted)
                return;
            try { queue.Add((d, state)); }
            catch (InvalidOperationException) { }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
                d(state);
            else
                Invoke(() => { d(state); return true; });
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>True when nothing is queued or running and nothing ran for the given time.</summary>
        public bool IsQuietFor(int milliseconds) =>
            queue.Count == 0 && Volatile.Read(ref running) == 0 &&
            Environment.TickCount64 - Interlocked.Read(ref lastActivity) >= milliseconds;

        /// <summary>Waits until the loop is quiet (or the limit is reached).</summary>
        public void Settle(int quietMilliseconds = 300, int limitMilliseconds = 5000)
        {
            var start = Environment.TickCount64;
            while (!IsQuietFor(quietMilliseconds) && Environment.TickCount64 - start < limitMilliseconds)
                Thread.Sleep(20);
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref running, 1);
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception ex)
                {
                    // When Unhandled is null the exception is dropped, and either way the loop
                    // goes on with the next queued item.
                    Unhandled?.Invoke(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
                    Interlocked.Exchange(ref running, 0);
                }
            }
        }

        public void Dispose()
        {
            queue.CompleteAdding();
        }
    }

    /// <summary>The 16 members of Xamarin.Forms' platform services, backed by the main loop.</summary>
    public sealed class HostPlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        readonly Action<string> report;

        public HostPlatformServices(MainLoop loop, Action<string> report)
        {
            this.loop = loop;
            this.report = report;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// Always Light in this stub, whereas the Android platform reports the phone's current
        /// light or dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new HostTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri.IsFile)
                return Task.FromResult<Stream>(File.OpenRead(uri.LocalPath));
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        /// <summary>
        /// Always throws in this stub, whereas the Android platform hands out the app's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("No isolated storage on this phone stand-in.");

        /// <summary>
        /// Only passes the URI to the report callback, whereas the Android platform opens it with a
        /// VIEW intent so another app shows it.
        /// </summary>
        public void OpenUriAction(Uri uri) => report("OPEN URI: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => report("APP CLOSED");

        /// <summary>
        /// NativeSizes estimates sizes from text length, font size and fixed control sizes, whereas
        /// Android measures the renderer's native view, so layouts here only approximate a phone's.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            NativeSizes.Measure(view, widthConstraint, heightConstraint);
    }

    /// <summary>Drives animations: signals every 16 ms on the main loop while enabled.</summary>
    sealed class HostTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public HostTicker(MainLoop loop) { this.loop = loop; }

        protected override void EnableTimer()
        {
            timer?.Dispose();
            // Signals come from a 16 ms thread-pool timer posted to the loop, not from the
            // display's frame callbacks that drive Android's ticker, so they can queue up behind
            // other posted work.
            timer = new Timer(_ => loop.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The system styles (Device.Styles) the Android platform provides.</summary>
    public sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dict = new ResourceDictionary();
            dict[Device.Styles.TitleStyleKey] = LabelStyle(24);
            dict[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            dict[Device.Styles.BodyStyleKey] = LabelStyle(14);
            dict[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dict[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dict[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dict;
        }

        static Style LabelStyle(double size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
            return style;
        }
    }

    /// <summary>A phone: 1080 x 2160 pixels at density 2.75 (about 393 x 785 device-independent units), portrait.</summary>
    public sealed class HostDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        public const double Density = 2.75;
        public static readonly Size Pixels = new Size(1080, 2160);
        public static readonly Size Scaled = new Size(Pixels.Width / Density, Pixels.Height / Density);

        /// <summary>
        /// The orientation is set to portrait once and never changes here, unlike Android, which
        /// updates it when the phone is rotated.
        /// </summary>
        public HostDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }

        public override Size PixelScreenSize => Pixels;

        public override Size ScaledScreenSize => Scaled;

        public override double ScalingFactor => Density;
    }

    /// <summary>The sizes Android's native controls would report for a view.</summary>
    static class NativeSizes
    {
        const double RowHeight = 48;

        public static SizeRequest Measure(VisualElement view, double widthConstraint, double heightConstraint)
        {
            Size size;
            switch (view)
            {
                case Label label:
                    size = TextSize(TextOf(label), label.FontSize, widthConstraint);
                    break;
                case Button button:
                    {
                        var text = TextSize(button.Text ?? "", button.FontSize, double.PositiveInfinity);
                        var hasImage = button.ImageSource != null;
                        size = new Size(Math.Max(hasImage ? 48 : 64, text.Width + (hasImage ? 48 : 0) + 32), Math.Max(48, text.Height + 24));
                        break;
                    }
                case ImageButton _:
                    size = new Size(48, 48);
                    break;
                case Image image:
                    size = ImageSize(image.Source);
                    break;
                case Entry _:
                case SearchBar _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    size = new Size(Finite(widthConstraint, 200), RowHeight);
                    break;
                case Editor _:
                    size = new Size(Finite(widthConstraint, 200), 3 * RowHeight);
                    break;
                case Switch _:
                    size = new Size(51, 31);
                    break;
                case CheckBox _:
                    size = new Size(32, 32);
                    break;
                case ProgressBar _:
                    size = new Size(Finite(widthConstraint, 200), 4);
                    break;
                case ActivityIndicator _:
                    size = new Size(40, 40);
                    break;
                case ListView list:
                    size = new Size(Finite(widthConstraint, 300), Math.Min(Finite(heightConstraint, 10000), RowHeight * Math.Max(1, Count(list.ItemsSource))));
                    break;
                case ItemsView items:
                    size = new Size(Finite(widthConstraint, 300), Math.Min(Finite(heightConstraint, 10000), RowHeight * Math.Max(1, Count(items.ItemsSource))));
                    break;
                default:
                    size = new Size(Finite(widthConstraint, 100), Finite(heightConstraint, 100));
                    break;
            }
            if (!double.IsInfinity(widthConstraint) && size.Width > widthConstraint)
                size.Width = widthConstraint;
            return new SizeRequest(size, new Size(Math.Min(size.Width, 40), Math.Min(size.Height, 20)));
        }

        static int Count(System.Collections.IEnumerable items)
        {
            if (items == null)
                return 0;
            if (items is System.Collections.ICollection c)
                return c.Count;
            return items.Cast<object>().Count();
        }

        static double Finite(double value, double fallback) =>
            double.IsInfinity(value) || double.IsNaN(value) || value < 0 ? fallback : value;

        static string TextOf(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text ?? "";

        static Size TextSize(string text, double fontSize, double widthConstraint)
        {
            if (fontSize <= 0)
                fontSize = 14;
            var charWidth = fontSize * 0.55;
            var lineHeight = fontSize * 1.3;
            var lines = text.Split('\n');
            var longest = lines.Length == 0 ? 0 : lines.Max(l => l.Length);
            var width = longest * charWidth;
            var count = lines.Length;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                count = lines.Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * charWidth / widthConstraint)));
                width = widthConstraint;
            }
            return new Size(Math.Ceiling(width), Math.Ceiling(count * lineHeight));
        }

        static Size ImageSize(ImageSource source)
        {
            // Image files carry their size in their names here (Connect128.png, Settings32.png).
            if (source is FileImageSource file && file.File != null)
            {
                var name = Path.GetFileNameWithoutExtension(file.File);
                var digits = new string(name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
                if (int.TryParse(digits, out var px) && px > 0 && px <= 512)
                    return new Size(px, px);
            }
            return new Size(48, 48);
        }
    }
}
