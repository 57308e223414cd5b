/*
 * Copies the smart-input check box into the state and updates its caption to ON or OFF. It then
 * closes open suggestions and marks the UI as changed.
 */
namespace ProductionControl.Local
{
  public static class InputPreferences
  {
    public static void Toggle(UiContext ui)
    {
      ui.State.SmartInput = ui.Find<System.Windows.Controls.CheckBox>("SmartToggle").IsChecked == true;
      ui.Find<System.Windows.Controls.CheckBox>("SmartToggle").Content = "Умный ввод: " + (ui.State.SmartInput ? "ВКЛ" : "ВЫКЛ");
      SuggestionClosing.CloseAll(ui, false);
      UiChanges.Mark(ui);
    }
  }
}
