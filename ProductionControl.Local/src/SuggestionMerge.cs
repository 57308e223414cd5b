/*
 * Reconciles act text items with a freshly generated list by OriginKey, keeps items the user
 * edited, and returns how many were added, removed or changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ProductionControl.Local {
 internal static class SuggestionMerge {
  internal static int Apply(ObservableCollection<ActTextItem> items,List<ActTextItem> generated,string prefix=null){
   // ToDictionary throws if generated holds a duplicate or null OriginKey.
   int changed=0;var pending=generated.ToDictionary(item=>item.OriginKey,StringComparer.Ordinal);
   // Iterates a copy because items are removed in the loop; items without an OriginKey or outside
   // the prefix are never touched.
   foreach(var item in items.ToList()){
    if(item==null||string.IsNullOrEmpty(item.OriginKey)||(prefix!=null&&!item.OriginKey.StartsWith(prefix,StringComparison.Ordinal)))continue;
    ActTextItem current;
    // An edited match keeps its text but still consumes its generated counterpart, so that item is
    // not added again.
    if(pending.TryGetValue(item.OriginKey,out current)){pending.Remove(item.OriginKey);if(!IsEdited(item)){if(item.Text!=current.Text||item.Direction!=current.Direction)changed++;item.Text=current.Text;item.Direction=current.Direction;item.OriginText=current.OriginText;item.OriginDirection=current.OriginDirection;}continue;}
    if(!IsEdited(item)){items.Remove(item);changed++;}
   }
   foreach(var item in generated.Where(item=>pending.ContainsKey(item.OriginKey))){items.Add(item);changed++;}
   return changed;
  }
  private static bool IsEdited(ActTextItem item){return item.Text!=item.OriginText||item.Direction!=item.OriginDirection||!string.IsNullOrWhiteSpace(item.Responsible)||!string.IsNullOrWhiteSpace(item.Deadline);}
 }
}
