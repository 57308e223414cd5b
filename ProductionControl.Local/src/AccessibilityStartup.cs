/*
 * Forces WPF's AutomationPeer static constructor to run when Initialize is called, instead of on
 * first use.
 */
using System.Runtime.CompilerServices;
using System.Windows.Automation.Peers;

namespace ProductionControl.Local {
	internal static class AccessibilityStartup {
		internal static void Initialize() {
			RuntimeHelpers.RunClassConstructor(typeof(AutomationPeer).TypeHandle);
		}
	}
}
