/*
 * Jumps from other parts of the window into the metadata panel for the current act. It expands the
 * panel and picks a tab, then either simulates a click on an add button or moves focus to the
 * title editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ProductionControl.Local
{
    internal static class MetadataNavigation
    {
        internal static void Signatures(UiContext ui)
        {
            if(ui.Current!=null)
            {
                ui.Find<Expander>("MetadataExpander").IsExpanded=true;
                var root=ui.Find<ContentControl>("MetadataHost").Content as FrameworkElement;
                if(root!=null)
                {
                    ((TabControl)root.FindName("Tabs")).SelectedIndex=1;
                    // The act's flag is set before the simulated click, which runs the same
                    // handler as a real click on the add button.
                    ui.Current.ShowApproval=true;
                    ((Button)root.FindName("AddApprovalSigner")).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }
        internal static void Open(UiContext ui, bool addPerson)
        {
            // Does nothing when no act is current or when the panel has no loaded content.
            if(ui.Current==null)return;
            ui.Find<Expander>("MetadataExpander").IsExpanded=true;
            var root=ui.Find<ContentControl>("MetadataHost").Content as FrameworkElement;
            if(root==null)return;
            if(addPerson)
            {
                ((TabControl)root.FindName("Tabs")).SelectedIndex=0;
                ((Button)root.FindName("AddCommissionPerson")).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else
            {
                // Focus is deferred to ContextIdle priority so that the panel just expanded has
                // been laid out before BringIntoView and Focus run on the title box.
                ui.Window.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,new Action(delegate
                {
                    var title=(TextBox)root.FindName("TitleEditor");
                    title.BringIntoView();
                    title.Focus();
                }));
            }
        }
    }

}
