/*
 * Opens the structure editor in add mode with no unit given.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace ProductionControl.Local{
internal static class StructureAddPanel{
internal static void Show(UiContext ui){StructureEditor.Show(ui,null,"add");}
}}
