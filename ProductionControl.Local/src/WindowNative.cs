using System;
using System.Runtime.InteropServices;

namespace ProductionControl.Local {
    /// <summary>
    /// user32 and shcore calls for window bounds, monitors and DPI. Coordinates are physical
    /// pixels.
    /// </summary>
    internal static class WindowNative {
        [DllImport("user32.dll")] internal static extern bool GetWindowRect(IntPtr window, out ScreenRect rect);
        [DllImport("user32.dll")] internal static extern IntPtr MonitorFromWindow(IntPtr window, uint flags);
        [DllImport("user32.dll")] internal static extern IntPtr MonitorFromRect(ref ScreenRect rect, uint flags);
        [DllImport("user32.dll")] internal static extern IntPtr MonitorFromPoint(ScreenPoint point, uint flags);
        [DllImport("user32.dll", SetLastError = true)] internal static extern bool GetMonitorInfo(IntPtr monitor, ref ScreenInfo info);
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool SetWindowPos(IntPtr window, IntPtr insertAfter, int x, int y, int width, int height, uint flags);
        [DllImport("user32.dll")] internal static extern bool GetCursorPos(out ScreenPoint point);
        /// <summary>
        /// Returns an HRESULT, 0 on success. Missing before Windows 8.1.
        /// </summary>
        [DllImport("shcore.dll")] internal static extern int GetDpiForMonitor(IntPtr monitor, int dpiType, out uint dpiX, out uint dpiY);
    }

    /// <summary>
    /// Win32 RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ScreenRect {
        internal int Left, Top, Right, Bottom;
    }

    /// <summary>
    /// Win32 POINT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ScreenPoint {
        internal int X, Y;
    }

    /// <summary>
    /// Win32 MONITORINFO. Size must hold the structure size before GetMonitorInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ScreenInfo {
        internal int Size;
        internal ScreenRect Monitor;
        internal ScreenRect Work;
        internal uint Flags;
    }
}
