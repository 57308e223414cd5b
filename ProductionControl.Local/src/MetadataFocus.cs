/*
 * Moves keyboard focus to a named TextBox inside a list item's container. The lookup is queued at
 * ContextIdle so a just-added item's container can be generated before the search. Find walks the
 * visual tree depth-first with an explicit stack and returns the first FrameworkElement with the
 * given name, or null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ProductionControl.Domain;

namespace ProductionControl.Local
{
    static class MetadataFocus
    {
        internal static void Item(ItemsControl list, object item, string name)
        {
            list.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                // If the container is still missing, Find receives null and returns null, and
                // nothing is focused.
                var container = list.ItemContainerGenerator.ContainerFromItem(item);
                var box = Find(container, name) as TextBox;
                if (box != null)
                {
                    box.BringIntoView();
                    box.Focus();
                    // The caret goes to the end of any existing text.
                    box.CaretIndex = box.Text.Length;
                }
            }));
        }

        internal static FrameworkElement Find(DependencyObject root, string name)
        {
            if (root == null) return null;
            var pending = new Stack<DependencyObject>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                var element = current as FrameworkElement;
                // The root itself is checked first. Children are pushed in index order, so the
                // last child is searched first.
                if (element != null && element.Name == name) return element;
                int children = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < children; i++) pending.Push(VisualTreeHelper.GetChild(current, i));
            }
            return null;
        }
    }
}
