/*
 * Binds the four signer collections of an act to lists that share one naming scheme, each with its
 * own add button and per-row remove buttons.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProductionControl.Local
{
    internal static class MetadataSigners
    {
        internal static void Bind(MetadataContext context)
        {
            Attach(context,"Agreement",context.Act.AgreementSigners);
            Attach(context,"Approval",context.Act.ApprovalSigners);
            Attach(context,"Acknowledgement",context.Act.AcknowledgementSigners);
            Attach(context,"Responsible",context.Act.ResponsiblePeople);
        }

        /// <summary>
        /// Control names are built from the prefix: "Approval" gives ApprovalSignersList and
        /// AddApprovalSigner, which MetadataNavigation clicks by that name. Every list uses the
        /// same RemoveSigner button name.
        /// </summary>
        private static void Attach(MetadataContext context,string prefix,ObservableCollection<ActSignatory> entries)
        {
            var list=context.Find<ItemsControl>(prefix+"SignersList");
            list.ItemsSource=entries;
            context.Find<Button>("Add"+prefix+"Signer").Click+=delegate{var entry=new ActSignatory();entries.Add(entry);MetadataSave.Changed(context);MetadataFocus.Item(list,entry,"SignerNameEditor");};
            // A single handler per list catches row button clicks through routing. The entry is
            // taken from the button's DataContext and removed from that list's own collection.
            list.AddHandler(ButtonBase.ClickEvent,new RoutedEventHandler(delegate(object sender,RoutedEventArgs args)
            {
                var button=args.OriginalSource as Button??args.Source as Button;
                var entry=button==null?null:button.DataContext as ActSignatory;
                if(button!=null&&button.Name=="RemoveSigner"&&entry!=null)
                {entries.Remove(entry);MetadataSave.Changed(context);args.Handled=true;}
            }));
        }
    }

}
