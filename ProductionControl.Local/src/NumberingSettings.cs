/*
 * Shows a modal dialog that sets the next act number for a year. The number box starts with the
 * sequence's next value for initialYear and refills whenever a valid year is typed. Save checks
 * both fields, stores the value through ActNumberSequence.SetNext and saves it. The dialog closes
 * only when the save succeeds, and otherwise stays open with the error shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProductionControl.Local
{
	internal static class NumberingSettings
	{
		internal static void Open(UiContext ui, int initialYear)
		{
			var window = new Window
			{
				Title = "Нумерация актов",
				Owner = ui.Window,
				Width = 480,
				SizeToContent = SizeToContent.Height,
				ResizeMode = ResizeMode.NoResize,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				FontFamily = new FontFamily("Segoe UI"),
				FontSize = 16,
				Background = Brushes.White
			};
			var panel = new StackPanel { Margin = new Thickness(24) };
			window.Content = panel;
			panel.Children.Add(new TextBlock
			{
				Text = "Следующий номер акта",
				FontSize = 22,
				FontWeight = FontWeights.SemiBold,
				Margin = new Thickness(0, 0, 0, 18)
			});
			panel.Children.Add(new TextBlock { Text = "Год" });
			var year = new TextBox
			{
				Text = initialYear.ToString(CultureInfo.InvariantCulture),
				Margin = new Thickness(0, 4, 0, 12)
			};
			panel.Children.Add(year);
			panel.Children.Add(new TextBlock { Text = "Начать со следующего номера" });
			var number = new TextBox
			{
				Text = ActNumberSequence.Next(ui.State, initialYear).ToString(CultureInfo.InvariantCulture),
				Margin = new Thickness(0, 4, 0, 10)
			};
			panel.Children.Add(number);
			var reset = new Button
			{
				Content = "Начать с 1",
				HorizontalAlignment = HorizontalAlignment.Left,
				Margin = new Thickness(0, 0, 0, 12)
			};
			// This only changes the text. Nothing is stored until Save.
			reset.Click += delegate { number.Text = "1"; };
			panel.Children.Add(reset);
			panel.Children.Add(new TextBlock
			{
				Text = "Настройка применяется к следующим актам за выбранный год. " +
					"Старые номера сохраняются. При повторном отсчёте номера могут совпасть с прежними.",
				TextWrapping = TextWrapping.Wrap,
				FontSize = 14,
				Margin = new Thickness(0, 0, 0, 12)
			});
			var error = new TextBlock
			{
				Foreground = Brushes.Firebrick,
				TextWrapping = TextWrapping.Wrap
			};
			panel.Children.Add(error);
			var buttons = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				HorizontalAlignment = HorizontalAlignment.Right
			};
			var save = new Button { Content = "Сохранить", IsDefault = true, Margin = new Thickness(0, 8, 8, 0) };
			var cancel = new Button { Content = "Отмена", IsCancel = true, Margin = new Thickness(0, 8, 0, 0) };
			buttons.Children.Add(save);
			buttons.Children.Add(cancel);
			panel.Children.Add(buttons);
			year.TextChanged += delegate
			{
				int parsed;
				// A partial or out-of-range year, such as "20" while the user is typing, leaves
				// the number as it is.
				if (int.TryParse(year.Text, out parsed) && parsed >= 1 && parsed <= 9999)
					number.Text = ActNumberSequence.Next(ui.State, parsed).ToString(CultureInfo.InvariantCulture);
			};
			save.Click += delegate
			{
				int actYear, next;
				// int.TryParse rejects anything beyond int range, such as 2147483648, which keeps
				// the accepted range in line with the error message.
				if (!int.TryParse(year.Text, out actYear) || actYear < 1 || actYear > 9999
					|| !int.TryParse(number.Text, out next) || next < 1)
				{
					error.Text = "Укажите год от 1 до 9999 и целый номер от 1 до 2147483647.";
					return;
				}
				ActNumberSequence.SetNext(ui.State, actYear, next);
				// With no open document, the state is written straight to Store. Otherwise the
				// change is marked and saved through Saving.Save along with the open document.
				if (ui.Current == null)
				{
					try { Store.Save(ui.State); }
					catch (Exception ex)
					{
						error.Text = "Не удалось сохранить: " + ex.Message;
						return;
					}
					// Setting DialogResult closes the dialog and makes ShowDialog return.
					window.DialogResult = true;
					return;
				}
				UiChanges.Mark(ui);
				if (!Saving.Save(ui, false))
				{
					error.Text = "Не удалось сохранить настройку. Повторите сохранение.";
					return;
				}
				window.DialogResult = true;
			};
			// The number is focused and fully selected so that typing replaces it.
			window.Loaded += delegate { number.Focus(); number.SelectAll(); };
			window.ShowDialog();
		}
	}
}
