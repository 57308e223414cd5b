/*
 * WPF value converter that turns a photo path, relative to the asset folder, into a small
 * thumbnail with its orientation applied. Blank input or any load error yields null, and the error
 * is logged. Converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ProductionControl.Local
{
  public class InlinePhotoSource : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string relative = value as string;
      if (string.IsNullOrWhiteSpace(relative)) return null;
      try
      {
        var image = new BitmapImage();
        using (var stream = File.OpenRead(Paths.Asset(relative)))
        {
          image.BeginInit();
          // OnLoad reads the whole image during EndInit, so the stream can be disposed right after
          // and the file is not kept open.
          image.CacheOption = BitmapCacheOption.OnLoad;
          image.StreamSource = stream;
          // Decoding at 220 pixels wide limits memory use, and the height follows the aspect
          // ratio.
          image.DecodePixelWidth = 220;
          image.EndInit();
        }
        // Freeze makes the bitmap read-only, so it can be used from other threads.
        image.Freeze();
        return ThumbnailOrientation.Apply(image, PhotoOrientation.Read(Paths.Asset(relative)));
      }
      catch (Exception error) { ErrorLog.Write(error, "Не удалось показать миниатюру фото: " + relative); return null; }
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
  }
}
