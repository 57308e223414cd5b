/*
 * Starts the WPF application and manages its main window. Main takes a per-user lock and a
 * per-folder lock, creates the application, loads the theme, Shell.xaml, the saved state and the
 * catalog, then runs the window. A second launch by the same user signals the running instance
 * through a named event, and that instance brings its window forward. Window placement is restored
 * from and saved to window-placement.json, rescaled for monitor DPI and kept inside the work area,
 * and the content is scaled down when the window is small. Startup failures and unhandled UI
 * errors are logged and shown in a message box.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace ProductionControl.Local {
    public static class Program {
        [STAThread]
        public static int Main(string[] args) {
            try {
                // A null lease means another instance holds a lock, so the process exits with 0;
                // the lease stays held for the whole message loop.
                using (IDisposable instance = SingleInstance.Acquire()) {
                    if (instance == null) return 0;
                    Application application = new Application();
                    DispatcherDiagnostics.Attach();
                    AccessibilityStartup.Initialize();
                    // Theme.Initialize uses Application.Current, so it must run after the
                    // Application above is created.
                    Theme.Initialize();
                    application.DispatcherUnhandledException += UnhandledUiError.Handle;
                    Window window;
                    using (FileStream file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Shell.xaml")))
                        window = (Window)XamlReader.Load(file);
                    UiContext ui = new UiContext { Window = window, State = Store.Load(), Catalog = Catalog.Load() };
                    // WindowDisplay hooks SourceInitialized, so it must be attached before Run
                    // shows the window.
                    WindowDisplay.Initialize(window);
                    Startup.Initialize(ui);
                    SingleInstanceFocus.Attach(window);
                    application.Run(window);
                    return 0;
                }
            } catch (Exception error) {
                // Startup failures, for example a missing XAML file or unreadable state, are
                // logged and reported, and the process returns 1.
                string log = ErrorLog.Write(error, "Запуск программы");
                MessageBox.Show(error.Message + "\n\nЖурнал ошибки: " + log, "Не удалось открыть программу",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return 1;
            }
        }
    }

    public static class SingleInstance {
        /// <summary>
        /// The name lives in the Local\ session namespace and includes the user's SID, so different
        /// users do not block each other.
        /// </summary>
        internal static readonly string UserKey =
            @"Local\Aktarium-" + System.Security.Principal.WindowsIdentity.GetCurrent().User.Value;
        /// <summary>
        /// An auto-reset event shared by name: each Set from a second launch wakes the waiting
        /// first instance once.
        /// </summary>
        internal static readonly System.Threading.EventWaitHandle Activation =
            new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset,
                UserKey + "-Activate");
        /// <summary>
        /// Takes the user mutex first, then the mutex for the install folder. Owning both returns a
        /// lease. If the user mutex already exists, the running instance is signalled to come
        /// forward and null is returned. If only the folder mutex exists, the user is warned and
        /// null is returned.
        /// </summary>
        public static IDisposable Acquire() {
            bool created;
            System.Threading.Mutex user = new System.Threading.Mutex(true, UserKey, out created);
            if (created) {
                System.Threading.Mutex folder = new System.Threading.Mutex(true,
                    Key(AppDomain.CurrentDomain.BaseDirectory), out created);
                if (created)
                    return new InstanceLease { User = user, Folder = folder };
                // The folder mutex was not created here, so it is not owned and is only disposed;
                // the user mutex is owned and must be released before it is disposed.
                folder.Dispose();
                user.ReleaseMutex();
                user.Dispose();
                MessageBox.Show("В этой папке уже открыта предыдущая версия Актариума. Закройте её с сохранением и повторите запуск.",
                    "Актариум");
                return null;
            }
            user.Dispose();
            InstanceForeground.Grant();
            Activation.Set();
            return null;
        }

        /// <summary>
        /// The folder is normalized to a full path with exactly one trailing separator and upper
        /// case, so C:\App and c:\app\ give the same name. Hashing turns the path into hex that is
        /// free of path characters.
        /// </summary>
        public static string Key(string directory) {
            string normalized = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (var hash = System.Security.Cryptography.SHA256.Create())
                return "Local\\ProductionControl-" + BitConverter.ToString(hash.ComputeHash(
                    System.Text.Encoding.UTF8.GetBytes(normalized.ToUpperInvariant()))).Replace("-", "");
        }
    }

    internal static class SingleInstanceFocus {
        internal static void Attach(Window window) {
            // Waits on the activation event on a thread-pool thread for the life of the window.
            // The callback runs off the UI thread, so the window is touched only through its
            // dispatcher, and the wait repeats after every signal.
            var wait = System.Threading.ThreadPool.RegisterWaitForSingleObject(SingleInstance.Activation,
                (state, timeout) => {
                    if (window.Dispatcher.HasShutdownStarted) return;
                    window.Dispatcher.BeginInvoke(new Action(() => {
                        if (!window.IsVisible) window.Show();
                        if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
                        window.Activate();
                    }));
                }, null, System.Threading.Timeout.Infinite, false);
            // Unregistering on close stops callbacks once the window is gone.
            window.Closed += delegate { wait.Unregister(null); };
        }
    }

    public static class Theme {
        /// <summary>
        /// Merges Theme.xaml from the program folder into the application resources; if the file is
        /// missing, the exception ends startup in Main's catch.
        /// </summary>
        public static void Initialize() {
            using (FileStream file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Theme.xaml")))
                Application.Current.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(file));
        }

        public static void Load(Window window) {
            window.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            window.FontSize = 17;
            string icon = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.ico");
            // A missing app.ico is skipped and the default icon is kept.
            if (File.Exists(icon)) window.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(icon));
            window.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 43, 45));
            window.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(244, 245, 242));
        }
    }

    internal static class UnhandledUiError {
        /// <summary>
        /// Stays true while an error dialog is queued or open, so a burst of UI errors gives one
        /// dialog. Errors arriving meanwhile are marked handled but are neither logged nor shown.
        /// </summary>
        private static bool pending;
        internal static void Handle(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args) {
            // Marking the error handled keeps the application running instead of letting the
            // exception terminate it.
            args.Handled = true;
            if (pending) return;
            pending = true;
            Exception error = args.Exception;
            string log = ErrorLog.Write(error, "Необработанная ошибка интерфейса");
            // The dialog is deferred to idle priority so it appears after the current dispatch
            // finishes, and the finally clears the flag even if showing it fails.
            args.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => {
                try {
                    Window owner = Application.Current == null ? null : Application.Current.MainWindow;
                    string text = error.Message + "\n\nЖурнал ошибки: " + log;
                    // The main window is used as owner only while it is visible; otherwise an
                    // unowned box is shown.
                    if (owner != null && owner.IsVisible)
                        MessageBox.Show(owner, text, "Действие не завершено", MessageBoxButton.OK, MessageBoxImage.Error);
                    else MessageBox.Show(text, "Действие не завершено", MessageBoxButton.OK, MessageBoxImage.Error);
                } finally { pending = false; }
            }));
        }
    }

    /// <summary>
    /// Per-window state. NormalBounds holds the last normal-state bounds in screen pixels and is
    /// what gets saved on close. LastState remembers the last non-minimized state, so closing while
    /// minimized still records whether the window was maximized. Adjusting blocks re-entry while
    /// SetBounds moves the window.
    /// </summary>
    internal sealed class WindowDisplay {
        internal Window Window;
        internal IntPtr Handle;
        internal WindowBounds NormalBounds;
        internal WindowState LastState;
        internal bool Adjusting;

        internal static void Initialize(Window window) {
            WindowDisplay display = new WindowDisplay { Window = window };
            window.WindowStyle = WindowStyle.SingleBorderWindow;
            window.ResizeMode = ResizeMode.CanResize;
            window.SizeToContent = SizeToContent.Manual;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.ShowInTaskbar = true;
            window.MinWidth = 640;
            window.MinHeight = 360;
            // Placement is applied once a native handle exists and before the window is first
            // shown; the hook receives DPI and display change messages.
            window.SourceInitialized += delegate {
                display.Handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                System.Windows.Interop.HwndSource.FromHwnd(display.Handle).AddHook(display.Messages);
                IntPtr monitor;
                WindowBounds bounds = WindowPlacement.Initial(WindowPlacement.Read(), out monitor);
                display.SetBounds(bounds, monitor);
                // The normal bounds are set before maximizing, so restoring from maximized returns
                // to them.
                if (bounds.Maximized) window.WindowState = WindowState.Maximized;
            };
            window.SizeChanged += delegate {
                display.Remember();
                WindowLayout.Update(window);
            };
            window.LocationChanged += delegate { display.Remember(); };
            window.StateChanged += delegate {
                if (window.WindowState != WindowState.Minimized) display.LastState = window.WindowState;
            };
            window.Closed += delegate {
                // Nothing is saved if no normal bounds were ever recorded.
                if (display.NormalBounds != null) {
                    display.NormalBounds.Maximized = display.LastState == WindowState.Maximized;
                    WindowPlacement.Save(display.NormalBounds);
                }
            };
        }
        internal IntPtr Messages(IntPtr handle, int message, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // The two messages are WM_DPICHANGED and WM_DISPLAYCHANGE. Fit is queued at Loaded
            // priority so it runs after WPF handles the message, and the message is left unhandled
            // for default processing.
            const int dpiChanged = 0x02E0, displayChanged = 0x007E;
            if (message == dpiChanged || message == displayChanged)
                Window.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(Fit));
            return IntPtr.Zero;
        }
        internal void Fit() {
            // Only a window in normal state is moved; a maximized or minimized one is left alone.
            if (Adjusting || Window.WindowState != WindowState.Normal) return;
            ScreenRect rect;
            if (!WindowNative.GetWindowRect(Handle, out rect)) return;
            IntPtr monitor = WindowNative.MonitorFromWindow(Handle, 2);
            ScreenRect work = WindowMonitor.Read(monitor).Work;
            // Any edge outside the work area triggers a clamp. A window at X=-50 on a work area
            // starting at 0 moves to 0, and a window wider than the area shrinks to the area's
            // width.
            if (rect.Left < work.Left || rect.Top < work.Top || rect.Right > work.Right || rect.Bottom > work.Bottom) {
                SetBounds(WindowPlacement.Clamp(new WindowBounds { X = rect.Left, Y = rect.Top,
                    Width = rect.Right - rect.Left, Height = rect.Bottom - rect.Top,
                    Dpi = WindowMonitor.Dpi(monitor) }, work), monitor);
            }
            WindowLayout.Update(Window);
        }
        internal void Remember() {
            // Nothing is recorded while SetBounds is moving the window or outside normal state, so
            // maximizing does not overwrite the restore bounds.
            if (Adjusting || Handle == IntPtr.Zero || Window.WindowState != WindowState.Normal) return;
            ScreenRect rect;
            // Failed reads and empty or inverted rectangles leave the previous bounds in place.
            if (!WindowNative.GetWindowRect(Handle, out rect) || rect.Right <= rect.Left || rect.Bottom <= rect.Top) return;
            IntPtr monitor = WindowNative.MonitorFromWindow(Handle, 2);
            NormalBounds = new WindowBounds { X = rect.Left, Y = rect.Top, Width = rect.Right - rect.Left,
                Height = rect.Bottom - rect.Top, Dpi = WindowMonitor.Dpi(monitor), Maximized = false };
        }
        internal void SetBounds(WindowBounds bounds, IntPtr monitor) {
            if (Adjusting) return;
            Adjusting = true;
            try {
                // The work area is in screen pixels, and dividing by DPI/96 gives WPF units. A 600
                // px high work area at 192 DPI is 300 units, so MinHeight drops from 360 to 300.
                double scale = WindowMonitor.Dpi(monitor) / 96;
                ScreenRect work = WindowMonitor.Read(monitor).Work;
                double monitorWidth = (work.Right - work.Left) / scale;
                double monitorHeight = (work.Bottom - work.Top) / scale;
                Window.MinWidth = Math.Min(640, monitorWidth);
                Window.MinHeight = Math.Min(360, monitorHeight);
                if (!WindowNative.SetWindowPos(Handle, IntPtr.Zero, bounds.X, bounds.Y,
                    bounds.Width, bounds.Height, 0x0010 | 0x0004))
                    throw new System.ComponentModel.Win32Exception();
                // NormalBounds changes only after the native move succeeds; on failure a
                // Win32Exception propagates and the flag is still cleared.
                NormalBounds = bounds;
            } finally { Adjusting = false; }
        }
    }

    internal static class WindowLayout {
        internal static void Update(Window window) {
            FrameworkElement root = window.Content as FrameworkElement;
            if (root == null || window.ActualWidth <= 0 || window.ActualHeight <= 0) return;
            // The content is laid out for about 1360 by 640 units after subtracting 20 and 48, and
            // it is scaled down uniformly but never up. A 1000 by 700 window gives min(980/1360,
            // 652/640), about 0.72.
            double available = Math.Max(1, window.ActualWidth - 20);
            double height = Math.Max(1, window.ActualHeight - 48);
            double scale = Math.Min(1, Math.Min(available / 1360, height / 640));
            ScaleTransform transform = root.LayoutTransform as ScaleTransform;
            // Changes under 0.002 keep the existing transform, so small resizes do not start
            // another layout pass.
            if (transform != null && Math.Abs(transform.ScaleX - scale) < 0.002) return;
            root.LayoutTransform = new ScaleTransform(scale, scale);
        }
    }

    internal static class WindowMonitor {
        /// <summary>
        /// Returns the monitor's horizontal DPI. It returns 96 if the call fails, reports zero, or
        /// the API is not available on the system.
        /// </summary>
        internal static double Dpi(IntPtr monitor) {
            try {
                uint x, y;
                if (WindowNative.GetDpiForMonitor(monitor, 0, out x, out y) == 0 && x > 0) return x;
            } catch (DllNotFoundException) {
            } catch (System.EntryPointNotFoundException) { }
            return 96;
        }
        internal static ScreenInfo Read(IntPtr monitor) {
            // The structure's size field must be filled in before GetMonitorInfo, and a failed
            // call throws Win32Exception.
            ScreenInfo info = new ScreenInfo { Size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ScreenInfo)) };
            if (!WindowNative.GetMonitorInfo(monitor, ref info)) throw new System.ComponentModel.Win32Exception();
            return info;
        }
        /// <summary>
        /// Returns the work area of the window's current monitor, converted to WPF units.
        /// </summary>
        internal static Size WorkArea(Window window) {
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            IntPtr monitor = WindowNative.MonitorFromWindow(handle, 2);
            ScreenInfo info = Read(monitor);
            double scale = Dpi(monitor) / 96;
            return new Size((info.Work.Right - info.Work.Left) / scale, (info.Work.Bottom - info.Work.Top) / scale);
        }
    }

    internal static class WindowPlacement {
        /// <summary>
        /// Shrinks the rectangle to fit the work area, keeping at least 1 by 1, then slides it so
        /// it lies fully inside. The Maximized flag and Dpi are carried over unchanged.
        /// </summary>
        internal static WindowBounds Clamp(WindowBounds bounds, ScreenRect work) {
            int width = Math.Max(1, Math.Min(bounds.Width, work.Right - work.Left));
            int height = Math.Max(1, Math.Min(bounds.Height, work.Bottom - work.Top));
            int x = Math.Max(work.Left, Math.Min(bounds.X, work.Right - width));
            int y = Math.Max(work.Top, Math.Min(bounds.Y, work.Bottom - height));
            return new WindowBounds { X = x, Y = y, Width = width, Height = height,
                Maximized = bounds.Maximized, Dpi = bounds.Dpi };
        }
        /// <summary>
        /// Saved bounds are used only if they still intersect a monitor. Otherwise the window is
        /// centred on the cursor's monitor at up to 1400 by 900 units, capped at 94% of the work
        /// area. Saved sizes are rescaled from the saved DPI: 1000 px at 96 DPI becomes 1500 px at
        /// 144 DPI. The position is kept, and the result is then clamped.
        /// </summary>
        internal static WindowBounds Initial(WindowBounds saved, out IntPtr monitor) {
            ScreenPoint point;
            WindowNative.GetCursorPos(out point);
            if (saved != null) {
                ScreenRect rect = new ScreenRect { Left = saved.X, Top = saved.Y,
                    Right = saved.X + saved.Width, Bottom = saved.Y + saved.Height };
                monitor = WindowNative.MonitorFromRect(ref rect, 0); // MONITOR_DEFAULTTONULL.
            } else monitor = IntPtr.Zero;
            if (monitor == IntPtr.Zero) {
                monitor = WindowNative.MonitorFromPoint(point, 2);
                // Dropping the saved bounds also drops their Maximized flag, so an off-screen
                // placement opens centred and normal.
                saved = null;
            }
            ScreenInfo info = WindowMonitor.Read(monitor);
            double dpi = WindowMonitor.Dpi(monitor);
            ScreenRect work = info.Work;
            if (saved == null) {
                int width = (int)Math.Min(1400 * dpi / 96, (work.Right - work.Left) * 0.94);
                int height = (int)Math.Min(900 * dpi / 96, (work.Bottom - work.Top) * 0.94);
                saved = new WindowBounds { X = work.Left + ((work.Right - work.Left - width) / 2),
                    Y = work.Top + ((work.Bottom - work.Top - height) / 2), Width = width, Height = height,
                    Dpi = dpi };
            } else {
                double factor = dpi / saved.Dpi;
                saved = new WindowBounds { X = saved.X, Y = saved.Y,
                    Width = (int)(saved.Width * factor), Height = (int)(saved.Height * factor),
                    Maximized = saved.Maximized, Dpi = dpi };
            }
            return Clamp(saved, work);
        }
        internal static WindowBounds Read() {
            string file = Path.Combine(Paths.Root, "window-placement.json");
            if (!File.Exists(file)) return null;
            try {
                using (FileStream stream = File.OpenRead(file)) {
                    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(WindowBounds));
                    WindowBounds result = (WindowBounds)serializer.ReadObject(stream);
                    // A null result or out-of-range values are treated as if no file existed. X
                    // and Y are widened to long because Math.Abs of int.MinValue would throw.
                    if (result != null && result.Width > 0 && result.Height > 0 && result.Width < 100000 &&
                        result.Height < 100000 && result.Dpi >= 48 && result.Dpi <= 960 &&
                        Math.Abs((long)result.X) < 1000000 && Math.Abs((long)result.Y) < 1000000) return result;
                }
            } catch (IOException error) { ErrorLog.Write(error, "Чтение положения окна"); }
              catch (System.Runtime.Serialization.SerializationException error) { ErrorLog.Write(error, "Чтение положения окна"); }
              catch (UnauthorizedAccessException error) { ErrorLog.Write(error, "Чтение положения окна"); }
            return null;
        }
        /// <summary>
        /// Called when the window closes; IO and access errors are logged instead of being thrown.
        /// </summary>
        internal static void Save(WindowBounds bounds) {
            if (bounds == null) return;
            try {
                ExportFile.Write(Path.Combine(Paths.Root, "window-placement.json"), stream =>
                    new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(WindowBounds))
                        .WriteObject(stream, bounds));
            } catch (IOException error) { ErrorLog.Write(error, "Сохранение положения окна"); }
              catch (UnauthorizedAccessException error) { ErrorLog.Write(error, "Сохранение положения окна"); }
        }
    }

    [System.Runtime.Serialization.DataContract]
    internal sealed class WindowBounds {
        [System.Runtime.Serialization.DataMember] public int X { get; set; }
        [System.Runtime.Serialization.DataMember] public int Y { get; set; }
        [System.Runtime.Serialization.DataMember] public int Width { get; set; }
        [System.Runtime.Serialization.DataMember] public int Height { get; set; }
        [System.Runtime.Serialization.DataMember] public bool Maximized { get; set; }
        [System.Runtime.Serialization.DataMember] public double Dpi { get; set; }
    }

    internal static class TransientMenus {
        internal static void Attach(UiContext ui) {
            // Suggestion popups are closed when the window loses activation or is minimized.
            ui.Window.Deactivated += delegate { SuggestionClosing.CloseAll(ui, false); };
            ui.Window.StateChanged += delegate {
                if (ui.Window.WindowState == WindowState.Minimized) SuggestionClosing.CloseAll(ui, false);
            };
        }
    }
    /// <summary>
    /// Requires each present item list to hold non-null entries with unique GUID ids, and requires
    /// RiskLevels.Normalize to accept every row's risk level. An ArgumentException from Normalize
    /// is rethrown as InvalidDataException naming the act.
    /// </summary>
    internal static class ActLogicValidation {
        internal static void Validate(Act act) {
            ValidateIds(act.InspectionObjects, item => item.Id, "объектов проверки");
            ValidateIds(act.AgreementSigners, item => item.Id, "согласующих");
            ValidateIds(act.ApprovalSigners, item => item.Id, "утверждающих");
            ValidateIds(act.AcknowledgementSigners, item => item.Id, "ознакомленных");
            ValidateIds(act.ConclusionItems, item => item.Id, "выводов");
            ValidateIds(act.ProposalItems, item => item.Id, "предложений");
            foreach (ActRow row in act.Rows) {
                try { RiskLevels.Normalize(row.RiskLevel); }
                catch (ArgumentException error) {
                    throw new InvalidDataException("Неверная ручная оценка риска в акте: " + act.Title, error);
                }
            }
        }
        private static void ValidateIds<T>(System.Collections.Generic.IEnumerable<T> items,
            Func<T, string> getId, string caption) where T : class {
            // A null list counts as empty; the caption only fills in the error text.
            if (items == null) return;
            System.Collections.Generic.HashSet<Guid> ids = new System.Collections.Generic.HashSet<Guid>();
            foreach (T item in items) {
                Guid id;
                if (item == null || !Guid.TryParse(getId(item), out id) || !ids.Add(id))
                    throw new InvalidDataException("В списке " + caption + " есть пустой или повторяющийся идентификатор.");
            }
        }
    }
}
