/*
 * Switches between the checks panel and the structure panel, driven by two radio buttons. Select
 * also checks the matching button, so code can call it. It refreshes navigation only when the
 * structure panel is shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProductionControl.Local
{
	internal static class NavigationTabs
	{
		internal static void Wire(UiContext ui)
		{
			ui.Find<RadioButton>("ChecksTab").Checked += delegate { Select(ui, false); };
			ui.Find<RadioButton>("StructureTab").Checked += delegate { Select(ui, true); };
		}

		internal static void Select(UiContext ui, bool structure)
		{
			ui.Find<Border>("InspectionPanel").Visibility = structure ? Visibility.Collapsed : Visibility.Visible;
			ui.Find<Border>("StructurePanel").Visibility = structure ? Visibility.Visible : Visibility.Collapsed;
			ui.Find<RadioButton>(structure ? "StructureTab" : "ChecksTab").IsChecked = true;
			if (structure)
				Navigation.Refresh(ui);
		}
	}
}
