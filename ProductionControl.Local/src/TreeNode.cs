using System;
using System.Collections.Generic;
using System.Linq;

namespace ProductionControl.Local
{
    /// <summary>
    /// One direction of the catalogue tree. Path is the direction's full " / " path, as
    /// CatalogSearch takes it for a branch; Entries holds the entries of the direction and of all
    /// its subdirections.
    /// </summary>
    sealed class TreeNode
    {
        internal string Name, Path;
        internal List<CatalogEntry> Entries = new List<CatalogEntry>();
        internal List<TreeNode> Children = new List<TreeNode>();

        /// <summary>
        /// Splits each category on " / "; names compare ignoring case, as CatalogSearch does. An
        /// entry without a category is held by the root only.
        /// </summary>
        internal static TreeNode Build(IEnumerable<CatalogEntry> entries)
        {
            var root = new TreeNode { Name = "", Path = "" };
            foreach (var entry in entries)
            {
                var node = root; node.Entries.Add(entry);
                if (string.IsNullOrWhiteSpace(entry.Category)) continue;
                foreach (var name in entry.Category.Split(new[] { " / " }, StringSplitOptions.None))
                {
                    var child = node.Children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (child == null) node.Children.Add(child = new TreeNode { Name = name, Path = node == root ? name : node.Path + " / " + name });
                    node = child; node.Entries.Add(entry);
                }
            }
            return root;
        }
    }
}
