/*
 * Binds the act's list of inspection objects, with add and remove buttons, and delegates
 * structure-based additions to MetadataStructureObjects.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProductionControl.Local
{
    internal static class MetadataObjects
    {
        internal static void Bind(MetadataContext context)
        {
            var list=context.Find<ItemsControl>("InspectionObjectsList");list.ItemsSource=context.Act.InspectionObjects;
            MetadataStructureObjects.Bind(context);
            // A new empty object is appended, the change is recorded, and its name editor is
            // focused.
            context.Find<Button>("AddInspectionObject").Click+=delegate{var value=new InspectionObject();context.Act.InspectionObjects.Add(value);MetadataSave.Changed(context);MetadataFocus.Item(list,value,"ObjectNameEditor");};
            // One handler on the list catches clicks bubbling up from every row's button. The
            // row's object is found through the button's DataContext.
            list.AddHandler(ButtonBase.ClickEvent,new RoutedEventHandler(delegate(object sender,RoutedEventArgs args)
            {
                // OriginalSource may be an element inside the button, so the Source property is
                // tried as well.
                var button=args.OriginalSource as Button??args.Source as Button;
                var value=button==null?null:button.DataContext as InspectionObject;
                if(button!=null&&button.Name=="RemoveInspectionObject"&&value!=null)
                {
                    // Rows that point at the removed object lose their object reference instead of
                    // being deleted.
                    foreach(var row in context.Act.Rows)
                    {
                        if(string.Equals(row.ObjectId,value.Id,System.StringComparison.OrdinalIgnoreCase))
                            row.ObjectId=null;
                    }
                    // ToList copies the matches first, because removing items from a collection
                    // while enumerating it throws.
                    foreach(var heading in context.Act.ObjectHeadings.Where(h=>h.ObjectId==value.Id).ToList())
                        context.Act.ObjectHeadings.Remove(heading);
                    // Handled stops the click from bubbling further once the object has been
                    // removed and the headings have been resynchronized.
                    context.Act.InspectionObjects.Remove(value);ObjectHeadings.Sync(context.Act);MetadataSave.Changed(context);args.Handled=true;
                }
            }));
        }
    }

}
