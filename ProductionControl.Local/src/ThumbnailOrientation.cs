/*
 * Turns an EXIF orientation value into a rotation plus an optional horizontal mirror and returns a
 * frozen TransformedBitmap. Values outside 2–8 return the source unchanged.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ProductionControl.Local {
	internal static class ThumbnailOrientation {
		internal static BitmapSource Apply(BitmapSource source,int orientation) {
			if(orientation<2 || orientation>8)return source;
			var transform=new TransformGroup();
			// For example, 6 gives a 90° turn with no mirror, and 5 gives the same turn followed
			// by a mirror.
			int angle=orientation==3||orientation==4 ? 180 : orientation==5||orientation==6 ? 90 : orientation==7||orientation==8 ? 270 : 0;
			if(angle!=0)transform.Children.Add(new RotateTransform(angle));
			bool mirrored=orientation==2||orientation==4||orientation==5||orientation==7;
			if(mirrored)transform.Children.Add(new ScaleTransform(-1,1));
			var oriented=new TransformedBitmap(source,transform);oriented.Freeze();return oriented;
		}
	}
}
