/*
 * Caps the height of the metadata scroll area from the space available in the window. The cap is
 * recalculated when the window resizes, when the panel loads and once at attach time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProductionControl.Local
{
    internal static class MetadataViewport
    {
        internal static void Attach(MetadataContext context)
        {
            // The handler is kept in the context so Bind and Release can unsubscribe it from the
            // window later.
            context.WindowSizeChanged=delegate{Update(context);};
            context.Ui.Window.SizeChanged+=context.WindowSizeChanged;
            context.Root.Loaded+=delegate{Update(context);};
            Update(context);
        }
        private static void Update(MetadataContext context)
        {
            FrameworkElement host=context.Root;
            // Walks up the visual tree and keeps the outermost element that is not the Window
            // itself.
            for(DependencyObject current=context.Root;current!=null;current=VisualTreeHelper.GetParent(current))
            {
                var framework=current as FrameworkElement;
                if(framework!=null&&!(framework is Window))host=framework;
            }
            double height=host.ActualHeight;
            // Before layout the height is still zero, so the window's actual height and then its
            // set height are used instead.
            if(height<=0)height=context.Ui.Window.ActualHeight;
            if(height<=0)height=context.Ui.Window.Height;
            // Height minus 360, clamped to between 240 and 480. For example, 800 gives 440, 1000
            // gives 480 and 500 gives 240.
            context.Find<ScrollViewer>("MetadataScroll").MaxHeight=Math.Max(240,Math.Min(480,height-360));
        }
    }

}
