/*
 * Lets the user add a unit from the organization structure as an inspection object. The picker
 * lists structure options with an id, and the add button includes the chosen unit and reports the
 * outcome in a status text.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
    internal static class MetadataStructureObjects
    {
        internal static void Bind(MetadataContext context)
        {
            var picker=context.Find<ComboBox>("StructureObjectPicker");
            picker.ItemsSource=StructurePaths.List(context.Ui.State).Where(option=>option.Id!=null).ToList();
            // The options are rebuilt each time the drop-down opens, so units added since binding
            // also appear.
            picker.DropDownOpened+=delegate{picker.ItemsSource=StructurePaths.List(context.Ui.State).Where(option=>option.Id!=null).ToList();};
            context.Find<Button>("AddStructureObject").Click+=delegate
            {
                var option=picker.SelectedItem as StructureOption;
                var message=context.Find<TextBlock>("StructureObjectStatus");
                if(option==null){message.Text="Выберите подразделение или участок из структуры.";picker.Focus();return;}
                // The unit is looked up again by id because it may have been removed after the
                // options list was built.
                var unit=context.Ui.State.Units.FirstOrDefault(value=>value.Id==option.Id);
                if(unit==null){message.Text="Ветвь больше не существует. Откройте реквизиты заново.";return;}
                // Comparing the object count before and after Include shows whether a new object
                // was added. An equal count means the unit was already included.
                var before=context.Act.InspectionObjects.Count;
                var included=InspectionScope.Include(context.Ui.State,context.Act,unit);
                MetadataSave.Changed(context);
                message.Text=before==context.Act.InspectionObjects.Count?"Уже включено в проверку.":"Включено в проверку.";
                MetadataFocus.Item(context.Find<ItemsControl>("InspectionObjectsList"),included,"ObjectNameEditor");
            };
        }
    }

}
