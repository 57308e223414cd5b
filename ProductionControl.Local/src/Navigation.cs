/*
 * Rebuilds and filters the structure tree and tracks which unit is selected. Refresh skips the
 * rebuild when a fingerprint of the search text, current act, selected unit and all unit fields is
 * unchanged. Otherwise it captures the tree's expansion and selection, repopulates it under the
 * Loading flag and restores that state. Select turns tree selection into the window's selected
 * unit. NavigationFilter decides which units are shown for a search, and whether an act matches
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    /// <summary>
    /// Structure navigation: tree refresh, filtering and selection state.
    /// </summary>
    public static class Navigation
    {
        public static void Refresh(UiContext ui)
        {
            InspectionList.Refresh(ui);
            var tree=ui.Find<TreeView>("NavTree");
            var query=ui.Find<TextBox>("NavSearch").Text.Trim();
            var fingerprint=new StringBuilder();
            // Each value is written as length, colon, value, with -1 for null. This keeps null
            // apart from empty and makes the result unambiguous: "ab","c" gives "2:ab1:c" but
            // "a","bc" gives "1:a2:bc".
            foreach(var value in new[]{query,ui.Current==null?null:ui.Current.Id,ui.SelectedUnit==null?null:ui.SelectedUnit.Id})fingerprint.Append(value==null?-1:value.Length).Append(':').Append(value);
            foreach(var unit in ui.State.Units)foreach(var value in new[]{unit.Id,unit.ParentId,unit.Name,unit.ExternalId,unit.ExternalSource})fingerprint.Append(value==null?-1:value.Length).Append(':').Append(value);
            var key=fingerprint.ToString();
            // When nothing in the fingerprint changed, the tree is left untouched.
            if(key==ui.NavFingerprint)return;
            var state=NavigationState.Capture(tree);
            if(!string.IsNullOrWhiteSpace(query))state.First=true;
            // The selected unit replaces the captured selection only when nothing was selected or
            // a unit node ("u:" prefix) was. A selected node of another kind is kept.
            if(ui.SelectedUnit!=null&&(state.Selected==null||state.Selected.StartsWith("u:")))
            {
                var expected="u:"+ui.SelectedUnit.Id;
                if(state.Selected!=expected)state.Selected=expected;
            }
            // While Loading is set, Select ignores the selection events raised by Clear and
            // Populate. The previous value is restored in finally, so an outer Loading flag
            // survives.
            var loading=ui.Loading;ui.Loading=true;
            try
            {
                tree.Items.Clear();
                NavigationTree.Populate(ui,tree,query);
                state.Restore(tree,ui);ui.NavFingerprint=key;NavigationSelection.Update(ui);
            }
            finally{ui.Loading=loading;}
        }

        public static void Select(UiContext ui)
        {
            if(ui.Loading)return;
            var item=ui.Find<TreeView>("NavTree").SelectedItem as TreeViewItem;
            if(item!=null)
            {
                // If the item's Tag is not a unit, the selected unit becomes null, IncludeUnit is
                // disabled and the status text is cleared.
                var selected=ui.SelectedUnit=item.Tag as OrgUnit;
                ui.Find<Button>("IncludeUnit").IsEnabled=selected!=null;
                NavigationSelection.Update(ui);
                ui.Find<TextBlock>("ScopeStatus").Text=selected==null?"":"Выбрано: "+selected.Name;
            }
        }
    }

    internal sealed class NavigationFilter
    {
        internal readonly HashSet<string> Visible=new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> Subtree=new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// With an empty query, every unit is both visible and in Subtree. Otherwise Subtree holds
        /// the units whose own name or any ancestor's name contains the query, and Visible adds
        /// every ancestor of those units. For example, in A &gt; B &gt; C with a match on B,
        /// Subtree is {B, C} and Visible is {A, B, C}.
        /// </summary>
        internal static NavigationFilter Build(UiContext ui,string query)
        {
            var result=new NavigationFilter();
            var units=ui.State.Units.ToList();
            if(string.IsNullOrWhiteSpace(query))
            {
                foreach(var unit in units){result.Visible.Add(unit.Id);result.Subtree.Add(unit.Id);}
                return result;
            }
            // Ids must be unique ignoring case, because ToDictionary throws on a duplicate key.
            var byId=units.ToDictionary(u=>u.Id,System.StringComparer.OrdinalIgnoreCase);
            var matches=new HashSet<string>(units.Where(u=>(u.Name??"").IndexOf(query,System.StringComparison.OrdinalIgnoreCase)>=0).Select(u=>u.Id),System.StringComparer.OrdinalIgnoreCase);
            foreach(var unit in units)
            {
                var chain=new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);var ancestor=unit;
                // The chain set ends the walk on a ParentId cycle, and a parent id that does not
                // resolve ends it at that unit.
                while(ancestor!=null&&chain.Add(ancestor.Id))
                {
                    if(matches.Contains(ancestor.Id)){result.Subtree.Add(unit.Id);break;}
                    OrgUnit parent;ancestor=ancestor.ParentId!=null&&byId.TryGetValue(ancestor.ParentId,out parent)?parent:null;
                }
            }
            // ToList copies Subtree before the loop; the loop itself fills Visible with each
            // listed unit and all its ancestors.
            foreach(var id in result.Subtree.ToList())
            {
                var chain=new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);OrgUnit ancestor;
                if(byId.TryGetValue(id,out ancestor))while(ancestor!=null&&chain.Add(ancestor.Id)){result.Visible.Add(ancestor.Id);OrgUnit parent;ancestor=ancestor.ParentId!=null&&byId.TryGetValue(ancestor.ParentId,out parent)?parent:null;}
            }
            return result;
        }
        /// <summary>
        /// The act's fields are joined with spaces and searched ignoring case, so a query can span
        /// two fields, as in "Org Div". A blank query matches every act.
        /// </summary>
        internal static bool MatchesAct(Act act,string query)
        {
            return string.IsNullOrWhiteSpace(query)||string.Join(" ",new[]{act.Title,act.Organization,act.Division,act.Site,act.Number,act.Date,act.BeginDate,act.EndDate,InspectionKind.Display(act),act.InspectionDirections}).IndexOf(query,System.StringComparison.OrdinalIgnoreCase)>=0;
        }
    }
}
