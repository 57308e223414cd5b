/*
 * Watches first-chance exceptions across the AppDomain and writes dispatcher-diagnostic.log under
 * Paths.Root once. It logs only the first InvalidOperationException thrown from a method named
 * WndProcHook, with the time, the exception and the current stack.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;

namespace ProductionControl.Local {
	internal static class DispatcherDiagnostics {
		internal static void Attach() {
			bool captured=false;
			AppDomain.CurrentDomain.FirstChanceException+= (sender,args)=>{
				if(captured || !(args.Exception is InvalidOperationException) || args.Exception.TargetSite==null || args.Exception.TargetSite.Name!="WndProcHook")return;
				// The flag is set before writing, so a failed write is not retried on the next
				// match.
				captured=true;
				try{File.WriteAllText(Path.Combine(Paths.Root,"dispatcher-diagnostic.log"),DateTime.Now.ToString("O")+Environment.NewLine+args.Exception+Environment.NewLine+Environment.StackTrace);}catch{}
			};
		}
	}
}
