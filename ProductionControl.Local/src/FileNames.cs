/*
 * Builds a default act file name from "Акт", the number when it is not blank, and the date.
 * Characters invalid in file names become underscores and the ends are trimmed. For example,
 * number "5/2" with no date gives "Акт 5_2".
 */
using System.IO;

namespace ProductionControl.Local
{
  public static class FileNames
  {
    public static string ForAct(Act act)
    {
      string name = "Акт" + (string.IsNullOrWhiteSpace(act.Number) ? "" : " " + act.Number) + " " + (act.Date ?? "");
      foreach (char bad in Path.GetInvalidFileNameChars()) name = name.Replace(bad, '_');
      return name.Trim();
    }
  }
}
