// Stands in for the phone itself: its screen and the user's finger. It shows the page on top as text
// (numbered elements, open alerts, sheets, prompts and pickers) and carries out console commands on
// the main loop: tap, type, toggle, pick, back, answer, open (a file handed to the app), wait, shot, touch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NORDELIX.Host
{
    public sealed partial class Phone : IDisposable
    {
        /// <summary>One open dialog: an alert, an action sheet, a prompt or a file/photo picker.</summary>
        sealed class Dialog
        {
            public string Kind;
            public string Title;
            public string Message;
            public List<string> Options = new List<string>();
            public Func<string, string> Answer; // returns an error text, or null when answered
        }

        /// <summary>A numbered element of the last screen.</summary>
        sealed class Target
        {
            public string Kind;
            public Element Element;
            public ListView List;
            public int Group = -1;
            public int Index;
            public Cell Cell;
            public ItemsView Items;
            public object Item;
            public View ItemView;
            public ToolbarItem Toolbar;
        }

        readonly string dataFolder;
        readonly List<(string Name, string Address, string Host, int Port)> btDevices;
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<string> events = new List<string>();
        readonly HashSet<NavigationPage> hookedNavigation = new HashSet<NavigationPage>();
        readonly Dictionary<object, View> itemViews = new Dictionary<object, View>();
        List<Target> targets = new List<Target>();
        MainLoop loop;
        Application app;
        bool platformInstalled;
        Page modalUnder;

        public Phone(string dataFolder, IEnumerable<(string Name, string Address, string Host, int Port)> btDevices)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            this.btDevices = (btDevices ?? Enumerable.Empty<(string, string, string, int)>()).ToList();
        }

        /// <summary>Mails "sent" through the mail app: one folder per message.</summary>
        public string OutboxFolder => Path.Combine(dataFolder, "outbox");

        /// <summary>Screen size in device-independent units.</summary>
        public static Size ScreenSize => HostDeviceInfo.Scaled;

        /// <summary>Creates the activity and runs it on the main loop.</summary>
        public void Start()
        {
            Directory.CreateDirectory(dataFolder);
            loop = new MainLoop { Unhandled = ex => Report("ERROR (unhandled, the app would crash): " + ex) };
            InstallHooks();
            loop.Invoke(() =>
            {
                InstallPlatform();
                Launch();
                return true;
            });
            loop.Settle();
        }

        /// <summary>Device.PlatformServices and the rest of Forms.Init; safe to call again.</summary>
        void InstallPlatform()
        {
            Device.PlatformServices = new HostPlatformServices(loop, Report);
            if (platformInstalled)
                return;
            platformInstalled = true;
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => OnAlert(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => OnActionSheet(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => OnPrompt(args));
        }

        /// <summary>Called by the activity's LoadApplication: the app is shown.</summary>
        void ApplicationLoaded(Application application)
        {
            app = application;
            app.ModalPushing += (s, e) => modalUnder = TopRoot();
            app.ModalPushed += (s, e) =>
            {
                Hook(e.Modal);
                Enable(e.Modal);
                modalUnder?.SendDisappearing();
                e.Modal.SendAppearing();
                RequestLayout();
            };
            app.ModalPopped += (s, e) =>
            {
                e.Modal.SendDisappearing();
                TopRoot()?.SendAppearing();
                RequestLayout();
            };
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && app.MainPage != null)
                {
                    Hook(app.MainPage);
                    Enable(app.MainPage);
                    app.MainPage.SendAppearing();
                    RequestLayout();
                }
            };
            // As the activity's OnStart/OnResume and the first render do, after OnCreate has returned.
            loop.Post(() =>
            {
                app.SendStart();
                if (app.MainPage != null)
                {
                    Hook(app.MainPage);
                    Enable(app.MainPage);
                    LayoutTop();
                    app.MainPage.SendAppearing();
                }
            });
        }

        void Hook(Page page)
        {
            if (page is NavigationPage nav && hookedNavigation.Add(nav))
            {
                nav.Pushed += (s, e) =>
                {
                    var stack = nav.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    Enable(e.Page);
                    e.Page.SendAppearing();
                    RequestLayout();
                };
                nav.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    nav.CurrentPage?.SendAppearing();
                    RequestLayout();
                };
                nav.PoppedToRoot += (s, e) =>
                {
                    if (e is PoppedToRootEventArgs args)
                        foreach (var p in args.PoppedPages)
                            p.SendDisappearing();
                    nav.CurrentPage?.SendAppearing();
                    RequestLayout();
                };
            }
        }

        /// <summary>Marks the element and everything below it as having a native control.</summary>
        static void Enable(Element element)
        {
            if (element is VisualElement ve && !ve.IsPlatformEnabled)
                ve.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Enable(child);
        }

        void RequestLayout() => loop.Post(LayoutTop);

        /// <summary>The root of what is on top: the last modal page, else the main page.</summary>
        Page TopRoot()
        {
            if (app == null)
                return null;
            var modals = app.MainPage?.Navigation.ModalStack;
            if (modals != null && modals.Count > 0)
                return modals[modals.Count - 1];
            return app.MainPage;
        }

        /// <summary>The page the user sees inside the top root.</summary>
        static Page Visible(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage nav when nav.CurrentPage != null: page = nav.CurrentPage; continue;
                    case TabbedPage tab when tab.CurrentPage != null: page = tab.CurrentPage; continue;
                    case FlyoutPage fly when fly.Detail != null: page = fly.Detail; continue;
                    default: return page;
                }
            }
        }

        /// <summary>Lays out the top page at the screen size (the renderers would).</summary>
        void LayoutTop()
        {
            var root = TopRoot();
            if (root == null)
                return;
            Enable(root);
            root.Layout(new Rectangle(0, 0, ScreenSize.Width, ScreenSize.Height));
            root.ForceLayout();
            var visible = Visible(root);
            if (visible != root)
                visible.ForceLayout();
        }

        void Report(string text)
        {
            lock (events)
                events.Add(text);
        }

        // ---------------------------------------------------------------- dialogs

        void AddDialog(Dialog dialog)
        {
            lock (dialogs)
                dialogs.Add(dialog);
        }

        void RemoveDialog(Dialog dialog)
        {
            lock (dialogs)
                dialogs.Remove(dialog);
        }

        void OnAlert(AlertArguments args)
        {
            var dialog = new Dialog { Kind = "ALERT", Title = args.Title, Message = args.Message };
            if (args.Accept != null)
                dialog.Options.Add(args.Accept);
            if (args.Cancel != null)
                dialog.Options.Add(args.Cancel);
            dialog.Answer = text =>
            {
                var choice = Choose(dialog.Options, text);
                if (choice == null)
                    return "answer one of: " + string.Join(" | ", dialog.Options);
                RemoveDialog(dialog);
                args.SetResult(args.Accept != null && choice == args.Accept);
                return null;
            };
            AddDialog(dialog);
        }

        void OnActionSheet(ActionSheetArguments args)
        {
            var dialog = new Dialog { Kind = "ACTION SHEET", Title = args.Title };
            dialog.Options.AddRange(args.Buttons?.Where(b => b != null) ?? Enumerable.Empty<string>());
            if (args.Destruction != null)
                dialog.Options.Add(args.Destruction);
            if (args.Cancel != null)
                dialog.Options.Add(args.Cancel);
            dialog.Answer = text =>
            {
                string choice;
                if (string.IsNullOrEmpty(text))
                    choice = args.Cancel;
                else
                {
                    choice = Choose(dialog.Options, text);
                    if (choice == null)
                        return "answer one of: " + string.Join(" | ", dialog.Options);
                }
                RemoveDialog(dialog);
                args.SetResult(choice);
                return null;
            };
            AddDialog(dialog);
        }

        void OnPrompt(PromptArguments args)
        {
            var dialog = new Dialog { Kind = "PROMPT", Title = args.Title, Message = args.Message };
            dialog.Options.Add("(text) = " + (args.Accept ?? "OK"));
            dialog.Options.Add("(empty) = " + (args.Cancel ?? "Cancel"));
            if (!string.IsNullOrEmpty(args.InitialValue))
                dialog.Message += (string.IsNullOrEmpty(dialog.Message) ? "" : "\n") + "current: " + args.InitialValue;
            dialog.Answer = text =>
            {
                RemoveDialog(dialog);
                // An empty answer counts as Cancel and gives null here. On Android, pressing the
                // accept button of a DisplayPromptAsync prompt with an empty field gives an empty
                // string, not null.
                if (string.IsNullOrEmpty(text) || (args.Cancel != null && text == args.Cancel))
                    args.SetResult(null);
                else
                    args.SetResult(args.MaxLength > 0 && text.Length > args.MaxLength ? text.Substring(0, args.MaxLength) : text);
                return null;
            };
            AddDialog(dialog);
        }

        /// <summary>The file or photo picker of the phone: asks on the console for a path; null = cancelled.</summary>
        Task<string> AskForFile(string title)
        {
            var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = new Dialog { Kind = "FILE PICKER", Title = title ?? "Pick a file", Message = "answer PATH (empty answer = cancel)" };
            dialog.Answer = text =>
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    RemoveDialog(dialog);
                    done.TrySetResult(null);
                    return null;
                }
                var path = Path.GetFullPath(text.Trim());
                if (!File.Exists(path))
                    return "no such file: " + path;
                RemoveDialog(dialog);
                done.TrySetResult(path);
                return null;
            };
            AddDialog(dialog);
            return done.Task;
        }

        /// <summary>The mail app: shows the message and keeps a copy with its attachments in the outbox.</summary>
        void ComposeMail(IEnumerable<string> to, string subject, string body, IEnumerable<string> attachments)
        {
            var folder = Path.Combine(OutboxFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture));
            Directory.CreateDirectory(folder);
            var files = (attachments ?? Enumerable.Empty<string>()).ToList();
            var text = new StringBuilder();
            text.AppendLine("To: " + string.Join(", ", to ?? Enumerable.Empty<string>()));
            text.AppendLine("Subject: " + subject);
            foreach (var file in files)
                text.AppendLine("Attachment: " + Path.GetFileName(file));
            text.AppendLine();
            text.Append(body);
            File.WriteAllText(Path.Combine(folder, "message.txt"), text.ToString());
            foreach (var file in files)
                if (File.Exists(file))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            Report("MAIL APP (copy kept in " + folder + ")\n" + Indent(text.ToString()));
        }

        /// <summary>The phone opening a file with another app: shows and records it.</summary>
        void OpenFile(string path)
        {
            File.AppendAllText(Path.Combine(dataFolder, "opened.txt"), path + Environment.NewLine);
            var info = File.Exists(path) ? new FileInfo(path).Length + " bytes" : "missing";
            Report("OPEN FILE: " + path + " (" + info + ")");
        }

        static string Choose(List<string> options, string text)
        {
            text = (text ?? "").Trim();
            var match = options.FirstOrDefault(o => string.Equals(o, text, StringComparison.OrdinalIgnoreCase));
            if (match != null)
                return match;
            if (int.TryParse(text, out var n) && n >= 1 && n <= options.Count)
                return options[n - 1];
            return null;
        }

        static string Indent(string text) =>
            string.Join("\n", text.Replace("\r\n", "\n").Split('\n').Select(l => "   " + l));

        // ---------------------------------------------------------------- console

        /// <summary>Reads commands, one a line, until end of input or quit; prints the screen after each.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.Write(Screen());
            output.Flush();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                output.WriteLine("> " + line);
                if (line == "quit")
                    break;
                output.Write(Do(line));
                output.Flush();
            }
            output.Flush();
        }

        /// <summary>Runs one command on the main loop, lets the loop settle and returns the screen.</summary>
        public string Do(string command)
        {
            command = (command ?? "").Trim();
            var verb = command.Split(' ')[0].ToLowerInvariant();
            var rest = command.Length > verb.Length ? command.Substring(verb.Length + 1) : "";
            string message;
            if (verb == "wait")
            {
                if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && seconds >= 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    message = null;
                }
                else
                    message = "usage: wait SECONDS";
            }
            else
            {
                var run = InvokeWithin(() => Execute(verb, rest), 30000);
                message = run.Done ? run.Value : "(the main thread did not finish the command within 30 s)";
            }
            loop.Settle();
            var screen = Screen();
            return message == null ? screen : "! " + message + "\n" + screen;
        }

        (bool Done, T Value) InvokeWithin<T>(Func<T> func, int milliseconds)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            loop.Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            if (!done.Task.Wait(milliseconds))
                return (false, default);
            return (true, done.Task.Result);
        }

        string Execute(string verb, string rest)
        {
            try
            {
                switch (verb)
                {
                    // A finger on a disabled control does nothing on a phone. Here only Tap checks
                    // IsEnabled; toggle, type and pick act on disabled controls.
                    case "tap": return WithTarget(rest, false, (t, _) => Tap(t));
                    case "type": return WithTarget(rest, true, Type);
                    case "toggle": return WithTarget(rest, false, (t, _) => Toggle(t));
                    case "pick": return WithTarget(rest, true, Pick);
                    case "shot": return WithTarget(rest, true, Shot);
                    case "touch": return WithTarget(rest, true, Touch);
                    case "back": return Back();
                    case "answer": return Answer(rest);
                    case "open": return OpenWith(rest);
                    case "quit": return "quit ends the console (Run); nothing done";
                    default: return "unknown command: " + verb + " (tap N, type N TEXT, toggle N, pick N TEXT, back, answer TEXT, open PATH, wait SECONDS, shot N FILE.png, touch N pressed|moved|released X Y [FINGER], quit)";
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by the app's own handler, such as a Clicked or Toggled
                // handler, is caught and shown as text here, and the app goes on running. On a
                // phone, an unhandled exception in such a handler ends the app.
                return "ERROR: " + ex;
            }
        }

        string WithTarget(string rest, bool needsText, Func<Target, string, string> action)
        {
            var parts = rest.Split(new[] { ' ' }, 2);
            if (!int.TryParse(parts[0], out var n) || n < 1 || n > targets.Count)
                return "no element " + parts[0] + " on the screen";
            var text = parts.Length > 1 ? parts[1] : "";
            if (needsText && parts.Length < 2)
                return "this command needs a text after the number";
            return action(targets[n - 1], text);
        }

        string Tap(Target t)
        {
            switch (t.Kind)
            {
                case "row":
                    if (t.Group >= 0)
                        t.List.NotifyRowTapped(t.Group, t.Index, t.Cell);
                    else
                        t.List.NotifyRowTapped(t.Index, t.Cell);
                    return null;
                case "item":
                    if (t.Items is SelectableItemsView sel && sel.SelectionMode != SelectionMode.None)
                    {
                        // With SelectionMode.Multiple, tapping an item that is already selected
                        // leaves it selected here, because the item is only ever added. In
                        // Xamarin.Forms' CollectionView on a phone, that tap removes the item from
                        // SelectedItems.
                        if (sel.SelectionMode == SelectionMode.Single)
                            sel.SelectedItem = t.Item;
                        else if (!sel.SelectedItems.Contains(t.Item))
                            sel.SelectedItems.Add(t.Item);
                    }
                    if (t.ItemView != null)
                        TapGestures(t.ItemView);
                    return null;
                case "toolbar":
                    ((IMenuItemController)t.Toolbar).Activate();
                    return null;
            }
            switch (t.Element)
            {
                case VisualElement ve when !ve.IsEnabled:
                    return "element is disabled";
                case Button button:
                    // A finger presses and releases before the click, as the phone's button does.
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return null;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    return null;
                case Switch _:
                case CheckBox _:
                    return Toggle(t);
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    TapGestures(view);
                    return null;
                default:
                    return "nothing happens when this is tapped";
            }
        }

        static bool TapGestures(View view)
        {
            var any = false;
            foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                gesture.SendTapped(view);
                any = true;
            }
            if (!any && view is Layout layout)
                foreach (var child in layout.Children.OfType<View>())
                    if (TapGestures(child))
                        return true;
            return any;
        }

        /// <summary>
        /// The whole text is set in one assignment, replacing what was there. A phone's keyboard
        /// inserts at the cursor one character at a time, so it raises TextChanged once per
        /// keystroke, not once for the whole text. Completed (or the search button) is raised on
        /// every type command, while on a phone it is raised only when the user presses the
        /// keyboard's return or search key. Neither IsEnabled nor IsReadOnly is checked before the
        /// text changes.
        /// </summary>
        string Type(Target t, string text)
        {
            switch (t.Element)
            {
                case Entry entry:
                    Focus(entry, true);
                    entry.Text = text;
                    entry.SendCompleted();
                    Focus(entry, false);
                    return null;
                case Editor editor:
                    Focus(editor, true);
                    editor.Text = text;
                    editor.SendCompleted();
                    Focus(editor, false);
                    return null;
                case SearchBar search:
                    Focus(search, true);
                    search.Text = text;
                    ((ISearchBarController)search).OnSearchButtonPressed();
                    Focus(search, false);
                    return null;
                default:
                    if (t.Cell is EntryCell entryCell)
                    {
                        entryCell.Text = text;
                        entryCell.SendCompleted();
                        return null;
                    }
                    var inner = InnerOf<InputView>(t);
                    if (inner != null)
                        return Type(new Target { Kind = "element", Element = inner }, text);
                    return "this element takes no text";
            }
        }

        /// <summary>
        /// Neither IsEnabled nor a cell's IsEnabled is checked, so a disabled Switch, CheckBox or
        /// SwitchCell flips here. On a phone it does not respond.
        /// </summary>
        string Toggle(Target t)
        {
            switch (t.Element)
            {
                case Switch sw:
                    sw.IsToggled = !sw.IsToggled;
                    return null;
                case CheckBox box:
                    box.IsChecked = !box.IsChecked;
                    return null;
            }
            if (t.Cell is SwitchCell switchCell)
            {
                switchCell.On = !switchCell.On;
                return null;
            }
            var inner = InnerOf<Switch>(t);
            if (inner != null)
                return Toggle(new Target { Kind = "element", Element = inner });
            var innerBox = InnerOf<CheckBox>(t);
            if (innerBox != null)
                return Toggle(new Target { Kind = "element", Element = innerBox });
            return "this element is not a switch";
        }

        /// <summary>
        /// IsEnabled is not checked, so a disabled picker still takes a value here. On a phone, a
        /// disabled picker does not open its dialog.
        /// </summary>
        string Pick(Target t, string text)
        {
            text = text.Trim();
            switch (t.Element)
            {
                case Picker picker:
                    {
                        var items = picker.Items.ToList();
                        var index = items.FindIndex(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase));
                        if (index < 0 && int.TryParse(text, out var n) && n >= 1 && n <= items.Count)
                            index = n - 1;
                        if (index < 0)
                            return "pick one of: " + string.Join(" | ", items);
                        Focus(picker, true);
                        picker.SelectedIndex = index;
                        Focus(picker, false);
                        return null;
                    }
                case DatePicker datePicker:
                    if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) &&
                        !DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                        return "give a date like 2024-05-31";
                    Focus(datePicker, true);
                    datePicker.Date = date.Date;
                    Focus(datePicker, false);
                    return null;
                case TimePicker timePicker:
                    if (!TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var time))
                        return "give a time like 13:45";
                    Focus(timePicker, true);
                    timePicker.Time = time;
                    Focus(timePicker, false);
                    return null;
            }
            var inner = InnerOf<Picker>(t) ?? (View)InnerOf<DatePicker>(t) ?? InnerOf<TimePicker>(t);
            if (inner != null)
                return Pick(new Target { Kind = "element", Element = inner }, text);
            return "this element is not a picker";
        }

        string Shot(Target t, string file)
        {
            if (t.Kind != "canvas")
                return "this element is not a canvas";
            var path = Path.GetFullPath(file.Trim());
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            var error = SaveCanvas((View)t.Element, path);
            if (error != null)
                return error;
            Report("SAVED " + path);
            return null;
        }

        /// <summary>An input control inside a list row or collection item.</summary>
        static T InnerOf<T>(Target t) where T : Element
        {
            Element root = (t.Cell as ViewCell)?.View ?? t.ItemView ?? t.Element;
            if (root == null)
                return null;
            return Walk(root).OfType<T>().FirstOrDefault(e => !(e is VisualElement ve) || ve.IsVisible);
        }

        static IEnumerable<Element> Walk(Element e)
        {
            yield return e;
            foreach (var child in ((IElementController)e).LogicalChildren)
                foreach (var d in Walk(child))
                    yield return d;
        }

        /// <summary>Raises Focused/Unfocused as the native control would when the user goes into it and leaves it.</summary>
        static void Focus(VisualElement element, bool focused)
        {
            // This sets VisualElement's IsFocused through its non-public key, which raises Focused
            // and Unfocused without any native control. If a Xamarin.Forms build lacks that field
            // or that SetValue overload, nothing is raised and no error is shown.
            var key = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as BindablePropertyKey;
            var setValue = typeof(BindableObject).GetMethod("SetValue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(BindablePropertyKey), typeof(object) }, null);
            if (key != null && setValue != null)
                setValue.Invoke(element, new object[] { key, focused });
        }

        string Back()
        {
            lock (dialogs)
            {
                var top = dialogs.LastOrDefault();
                if (top != null && top.Kind != "ALERT")
                    return top.Answer("");
                if (top != null)
                    return "an alert is open: answer it";
            }
            var root = TopRoot();
            if (root == null)
                return "no page";
            if (root.SendBackButtonPressed())
                return null;
            return "back on the main page: the app would close (nothing done)";
        }

        string Answer(string text)
        {
            Dialog top;
            lock (dialogs)
                top = dialogs.LastOrDefault();
            if (top == null)
                return "nothing to answer";
            return top.Answer(text);
        }

        // ---------------------------------------------------------------- screen

        /// <summary>The text of the current screen (computed on the main loop).</summary>
        public string Screen()
        {
            var run = InvokeWithin(Render, 10000);
            var text = new StringBuilder();
            lock (events)
            {
                foreach (var e in events)
                    text.AppendLine("* " + e);
                events.Clear();
            }
            text.Append(run.Done ? run.Value : "(the main thread is busy; the screen does not respond)\n");
            return text.ToString();
        }

        string Render()
        {
            var text = new StringBuilder();
            var list = new List<Target>();
            var root = TopRoot();
            if (root == null)
            {
                text.AppendLine("== (no app) ==");
            }
            else
            {
                LayoutTop();
                var page = Visible(root);
                var modalDepth = app.MainPage.Navigation.ModalStack.Count;
                text.AppendLine("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title) +
                    (modalDepth > 0 ? " (modal " + modalDepth + ")" : "") + " ==");
                foreach (var item in page.ToolbarItems)
                {
                    list.Add(new Target { Kind = "toolbar", Toolbar = item });
                    text.AppendLine(Line(list.Count, "[Toolbar] " + item.Text));
                }
                if (page is ContentPage content && content.Content != null)
                    Describe(content.Content, text, list, 0);
                else
                    foreach (var child in ((IElementController)page).LogicalChildren)
                        Describe(child, text, list, 0);
            }
            List<Dialog> open;
            lock (dialogs)
                open = dialogs.ToList();
            foreach (var dialog in open)
            {
                text.AppendLine("-- " + dialog.Kind + (string.IsNullOrEmpty(dialog.Title) ? "" : ": " + dialog.Title) + " --");
                if (!string.IsNullOrEmpty(dialog.Message))
                    text.AppendLine(Indent(dialog.Message));
                if (dialog.Options.Count > 0)
                    text.AppendLine("   answer: " + string.Join(" | ", dialog.Options.Select((o, i) => (i + 1) + "=" + o)));
            }
            targets = list;
            return text.ToString();
        }

        static string Line(int number, string text, int depth = 0) =>
            number.ToString().PadLeft(3) + "  " + new string(' ', depth * 2) + OneLine(text);

        static string OneLine(string text) => (text ?? "").Replace("\r\n", "\n").Replace("\n", " / ");

        static bool Shown(Element e) => !(e is VisualElement ve) || ve.IsVisible;

        void Describe(Element e, StringBuilder text, List<Target> list, int depth)
        {
            if (!Shown(e))
                return;
            string line = null;
            switch (e)
            {
                case ListView listView:
                    DescribeList(listView, text, list, depth);
                    return;
                case ItemsView itemsView:
                    DescribeItems(itemsView, text, list, depth);
                    return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    line = "[Tile] " + Texts(view);
                    break;
                case Label label:
                    var labelText = LabelText(label);
                    if (string.IsNullOrWhiteSpace(labelText))
                        return;
                    line = labelText;
                    break;
                case Button button:
                    line = "[Button] " + ButtonText(button) + Disabled(button);
                    break;
                case ImageButton imageButton:
                    line = "[Button] (" + SourceName(imageButton.Source) + ")" + Disabled(imageButton);
                    break;
                case Entry entry:
                    line = "[Entry] " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text) +
                        (string.IsNullOrEmpty(entry.Placeholder) ? "" : "  (" + entry.Placeholder + ")") + Disabled(entry);
                    break;
                case Editor editor:
                    line = "[Editor] " + editor.Text + Disabled(editor);
                    break;
                case SearchBar search:
                    line = "[Search] " + search.Text;
                    break;
                case Switch sw:
                    line = "[Switch] " + (sw.IsToggled ? "on" : "off") + Disabled(sw);
                    break;
                case CheckBox box:
                    line = "[CheckBox] " + (box.IsChecked ? "on" : "off") + Disabled(box);
                    break;
                case Picker picker:
                    line = PickerText(picker);
                    break;
                case DatePicker datePicker:
                    line = "[Date] " + datePicker.Date.ToString(string.IsNullOrEmpty(datePicker.Format) ? "yyyy-MM-dd" : datePicker.Format) + Disabled(datePicker);
                    break;
                case TimePicker timePicker:
                    line = "[Time] " + DateTime.Today.Add(timePicker.Time).ToString(string.IsNullOrEmpty(timePicker.Format) ? "HH:mm" : timePicker.Format) + Disabled(timePicker);
                    break;
                case ProgressBar progress:
                    text.AppendLine("     " + new string(' ', depth * 2) + "[Progress] " + Math.Round(progress.Progress * 100) + " %");
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        text.AppendLine("     " + new string(' ', depth * 2) + "[Busy]");
                    return;
                case View view when view.GetType().Name == "SKCanvasView":
                    list.Add(new Target { Kind = "canvas", Element = e });
                    text.AppendLine(Line(list.Count, "[Canvas] " + Math.Round(view.Width) + " x " + Math.Round(view.Height), depth));
                    return;
            }
            if (line != null)
            {
                list.Add(new Target { Kind = "element", Element = e });
                text.AppendLine(Line(list.Count, line, depth));
                return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren)
                Describe(child, text, list, depth);
        }

        void DescribeList(ListView listView, StringBuilder text, List<Target> list, int depth)
        {
            var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (listView.Header is string header)
                text.AppendLine("     " + new string(' ', depth * 2) + header);
            if (listView.IsGroupingEnabled)
            {
                for (var g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    var head = group.HeaderContent;
                    var headText = head == null ? null : CellText(head);
                    if (!string.IsNullOrWhiteSpace(headText) && CellShown(head))
                        text.AppendLine("     " + new string(' ', depth * 2) + "-- " + OneLine(headText) + " --");
                    for (var i = 0; i < group.Count; i++)
                        DescribeRow(listView, g, i, group[i], text, list, depth);
                }
            }
            else
            {
                for (var i = 0; i < items.Count; i++)
                    DescribeRow(listView, -1, i, items[i], text, list, depth);
            }
        }

        void DescribeRow(ListView listView, int group, int index, Cell cell, StringBuilder text, List<Target> list, int depth)
        {
            if (!CellShown(cell))
                return;
            list.Add(new Target { Kind = "row", List = listView, Group = group, Index = index, Cell = cell });
            var selected = cell.BindingContext != null && Equals(cell.BindingContext, listView.SelectedItem) ? "  (selected)" : "";
            text.AppendLine(Line(list.Count, "[Row] " + CellText(cell) + selected, depth));
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                Enable(viewCell.View);
                DescribeControls(viewCell.View, text, list, depth + 1);
            }
        }

        static bool CellShown(Cell cell) => !(cell is ViewCell vc) || vc.View == null || vc.View.IsVisible;

        void DescribeItems(ItemsView itemsView, StringBuilder text, List<Target> list, int depth)
        {
            if (itemsView.ItemsSource == null)
                return;
            foreach (var item in itemsView.ItemsSource.Cast<object>().ToList())
            {
                var view = ItemView(itemsView, item);
                if (view != null && !view.IsVisible)
                    continue;
                list.Add(new Target { Kind = "item", Items = itemsView, Item = item, ItemView = view });
                var selected = itemsView is SelectableItemsView sel && (Equals(sel.SelectedItem, item) || (sel.SelectedItems?.Contains(item) ?? false)) ? "  (selected)" : "";
                text.AppendLine(Line(list.Count, "[Item] " + (view != null ? Texts(view) : item?.ToString()) + selected, depth));
                if (view != null)
                    DescribeControls(view, text, list, depth + 1);
            }
        }

        /// <summary>
        /// A view is built for every item in ItemsSource and kept per item. A phone's
        /// CollectionView builds and recycles views only for the items scrolled into view, so
        /// templates here run for items a user might never see.
        /// </summary>
        View ItemView(ItemsView itemsView, object item)
        {
            if (item == null)
                return null;
            if (itemViews.TryGetValue(item, out var cached) && cached.BindingContext == item)
                return cached;
            var template = itemsView.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, itemsView);
            if (template == null)
                return null;
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view == null)
                return null;
            view.BindingContext = item;
            Enable(view);
            itemViews[item] = view;
            return view;
        }

        /// <summary>Buttons, switches, entries and pickers inside a row or item get numbers of their own.</summary>
        void DescribeControls(Element root, StringBuilder text, List<Target> list, int depth)
        {
            foreach (var e in ((IElementController)root).LogicalChildren)
            {
                if (!Shown(e))
                    continue;
                if (e is Button || e is ImageButton || e is InputView || e is Switch || e is CheckBox || e is Picker || e is DatePicker || e is TimePicker ||
                    (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                    Describe(e, text, list, depth);
                else
                    DescribeControls(e, text, list, depth);
            }
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + textCell.Detail);
                case SwitchCell switchCell:
                    return switchCell.Text + " [" + (switchCell.On ? "on" : "off") + "]";
                case EntryCell entryCell:
                    return entryCell.Label + ": " + entryCell.Text;
                case ViewCell viewCell when viewCell.View != null:
                    return Texts(viewCell.View);
                default:
                    return cell?.BindingContext?.ToString() ?? "";
            }
        }

        /// <summary>The texts a user reads in a composite view, joined with " | ".</summary>
        static string Texts(Element root)
        {
            var parts = new List<string>();
            void Collect(Element e)
            {
                if (!Shown(e))
                    return;
                switch (e)
                {
                    case Label label:
                        var t = LabelText(label);
                        if (!string.IsNullOrWhiteSpace(t))
                            parts.Add(t);
                        return;
                    case Button button:
                        parts.Add("[" + ButtonText(button) + "]");
                        return;
                    case Entry entry:
                        parts.Add("[" + entry.Text + "]");
                        return;
                    case Switch sw:
                        parts.Add(sw.IsToggled ? "[on]" : "[off]");
                        return;
                    case CheckBox box:
                        parts.Add(box.IsChecked ? "[x]" : "[ ]");
                        return;
                    case Picker picker:
                        parts.Add("[" + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : picker.Title) + "]");
                        return;
                    case Image image:
                        var name = SourceName(image.Source);
                        if (!string.IsNullOrEmpty(name))
                            parts.Add("(" + name + ")");
                        return;
                }
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Collect(child);
            }
            Collect(root);
            return OneLine(string.Join(" | ", parts));
        }

        static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static string ButtonText(Button button)
        {
            var name = SourceName(button.ImageSource);
            if (string.IsNullOrEmpty(button.Text))
                return string.IsNullOrEmpty(name) ? "(no text)" : "(" + name + ")";
            return button.Text + (string.IsNullOrEmpty(name) ? "" : " (" + name + ")");
        }

        static string PickerText(Picker picker)
        {
            var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
            var items = picker.Items.ToList();
            var options = string.Join(" | ", items.Take(15)) + (items.Count > 15 ? " | … (" + items.Count + ")" : "");
            return "[Picker] " + (string.IsNullOrEmpty(picker.Title) ? "" : picker.Title + ": ") + selected + "   {" + options + "}" + Disabled(picker);
        }

        static string Disabled(VisualElement e) => e.IsEnabled ? "" : "  (disabled)";

        static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case null: return null;
                default: return "image";
            }
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            UninstallHooks();
            loop?.Dispose();
        }

        // Wired to the phone's other stand-ins (Android activity, Essentials, SkiaSharp views) in Phone.Start.cs.
        partial void InstallHooks();
        partial void UninstallHooks();
        partial void Launch();
        private partial string SaveCanvas(View canvas, string path);
        private partial string Touch(Target t, string text);
        private partial string OpenWith(string path);
    }
}
