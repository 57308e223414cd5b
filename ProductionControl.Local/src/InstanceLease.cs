/*
 * Holds two mutexes, User and Folder. Dispose releases and disposes Folder first, then User, and
 * nulls each one, so a second Dispose does nothing. ReleaseMutex throws unless the calling thread
 * owns the mutex.
 */
using System;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using ProductionControl.Domain;
using Microsoft.Win32;

namespace ProductionControl.Local {
	internal sealed class InstanceLease : IDisposable {
		internal System.Threading.Mutex User,Folder;
		public void Dispose(){if(Folder!=null){Folder.ReleaseMutex();Folder.Dispose();Folder=null;}if(User!=null){User.ReleaseMutex();User.Dispose();User=null;}}
	}
}
