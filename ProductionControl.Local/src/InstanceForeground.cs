/*
 * Lets every other process with the same process name in the same session, whose main window title
 * starts with "Актариум", bring its window to the foreground.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ProductionControl.Local {
	internal static class InstanceForeground {
		[DllImport("user32.dll")] static extern bool AllowSetForegroundWindow(int processId);
		internal static void Grant() {
			using(Process current=Process.GetCurrentProcess()) foreach(Process other in Process.GetProcessesByName(current.ProcessName)) using(other) {
				// A process that exits or refuses access during these checks throws one of the
				// caught exceptions and is skipped, so the loop continues.
				try{if(other.Id!=current.Id && other.SessionId==current.SessionId && other.MainWindowTitle.StartsWith("Актариум",StringComparison.Ordinal))AllowSetForegroundWindow(other.Id);}catch(InvalidOperationException){}catch(System.ComponentModel.Win32Exception){}
			}
		}
	}
}
