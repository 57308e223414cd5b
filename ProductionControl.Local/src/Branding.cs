/*
 * Loads app.ico from the application's base directory and uses it as both the window icon and the
 * BrandLogo image; if the file is missing, nothing changes.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ProductionControl.Local {
	internal static class Branding {
		internal static void Apply(UiContext ui) {
			string icon=Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,"app.ico");
			if(!File.Exists(icon))return;
			var source=BitmapFrame.Create(new System.Uri(icon));
			ui.Window.Icon=source;
			ui.Find<Image>("BrandLogo").Source=source;
		}
	}
}
