/*
 * Converts a bound value to Visible when it is null and Collapsed otherwise. Converting back
 * throws NotSupportedException, so only one-way bindings work.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProductionControl.Local
{
    internal sealed class MissingPhotoVisibility:IValueConverter
    {
        public object Convert(object value,Type targetType,object parameter,CultureInfo culture)
        {
            return value==null?Visibility.Visible:Visibility.Collapsed;
        }

        public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
