/*
 * Produces an act's period caption and the date used for sorting.
 */
using System;
using System.Globalization;
using System.Linq;

namespace ProductionControl.Local
{
  internal static class InspectionCaption
  {
    internal static string Period(Act act)
    {
      // Blank dates are dropped and equal ones merged, so equal begin and end dates show once. If
      // neither is set, Date is used, or a placeholder when Date is blank too.
      string text = string.Join(" — ", new[] { act.BeginDate, act.EndDate }.Where(value => !string.IsNullOrWhiteSpace(value)).Distinct());
      return text.Length > 0 ? text : string.IsNullOrWhiteSpace(act.Date) ? "Дата не указана" : act.Date;
    }
    internal static DateTime SortDate(Act act)
    {
      DateTime value;
      // Parses BeginDate, or Date if BeginDate is blank, with Russian culture. Text that cannot be
      // parsed sorts as DateTime.MinValue, before every real date.
      return DateTime.TryParse(string.IsNullOrWhiteSpace(act.BeginDate) ? act.Date : act.BeginDate, CultureInfo.GetCultureInfo("ru-RU"), DateTimeStyles.None, out value) ? value : DateTime.MinValue;
    }
  }
}
