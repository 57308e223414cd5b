using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProductionControl.Local
{
    /// <summary>
    /// The row's "choose" menu: the catalogue's directions as nested menu items, each holding the
    /// search list of its branch; choosing an entry applies it to the row.
    /// </summary>
    static class InlineCatalog
    {
        internal static void OpenTree(UiContext ui, RowView view)
        {
            // The tree is kept with the search snapshot, so it is rebuilt only when the catalogue
            // or the own templates change.
            var snapshot = CatalogSearchCache.Get(ui);
            if (snapshot.Tree == null) snapshot.Tree = TreeNode.Build(snapshot.Items.Select(item => item.Entry));
            SuggestionClosing.CloseAll(ui, false);
            var lifetime = new CatalogMenuLifetime();
            var menu = new ContextMenu { PlacementTarget = view.ChooseButton, Placement = PlacementMode.Bottom, StaysOpen = false, FontSize = 15, MaxHeight = WindowMonitor.WorkArea(ui.Window).Height * .85, Tag = lifetime };
            foreach (var direction in Ordered(snapshot.Tree)) menu.Items.Add(Branch(ui, view, menu, direction));
            menu.Closed += delegate { lifetime.Release(); };
            SuggestionClosing.Register(ui, menu); menu.IsOpen = true;
        }

        // Subdirections come first; the direction's own list below them searches the whole branch.
        static MenuItem Branch(UiContext ui, RowView view, ContextMenu menu, TreeNode direction)
        {
            var item = new MenuItem { Header = direction.Name };
            foreach (var child in Ordered(direction)) item.Items.Add(Branch(ui, view, menu, child));
            if (item.Items.Count > 0) item.Items.Add(new Separator());
            item.Items.Add(CatalogMenuSelection.Create(ui, view, menu, direction));
            return item;
        }

        static IEnumerable<TreeNode> Ordered(TreeNode node) { return node.Children.OrderBy(child => child.Path, new CatalogOrder()); }
    }

    /// <summary>
    /// Kept in the menu's Tag: the search boxes and lists of the menu's directions, released when
    /// the menu closes so that the closed menu holds no catalogue entries.
    /// </summary>
    sealed class CatalogMenuLifetime
    {
        internal readonly List<FrameworkElement> Elements = new List<FrameworkElement>();

        internal void Release()
        {
            foreach (var element in Elements) { var list = element as ItemsControl; if (list != null) list.ItemsSource = null; }
            Elements.Clear();
        }
    }
}
