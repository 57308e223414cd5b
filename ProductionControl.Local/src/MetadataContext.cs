/*
 * Shared state for the metadata helpers: the app context, the edited act, the root element and
 * stored handlers. Find returns a named element under Root, or null.
 */
using System.Windows;
using ProductionControl.Domain;

namespace ProductionControl.Local
{
    sealed class MetadataContext
    {
        internal UiContext Ui;
        internal Act Act;
        internal FrameworkElement Root;
        internal System.ComponentModel.PropertyChangedEventHandler ActChanged;
        internal SizeChangedEventHandler WindowSizeChanged;
        internal T Find<T>(string name) where T : class { return Root.FindName(name) as T; }
    }
}
