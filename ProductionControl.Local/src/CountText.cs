/*
 * Formats a count with the matching Russian noun form. For example, 1 gives "1 пункт", 3 gives "3
 * пункта", 12 gives "12 пунктов" (the 11–14 rule wins), and 21 gives "21 пункт".
 */
namespace ProductionControl.Local
{
  public static class CountText
  {
    public static string Points(int count)
    {
      string word = count % 100 >= 11 && count % 100 <= 14 ? "пунктов" : count % 10 == 1 ? "пункт" : count % 10 >= 2 && count % 10 <= 4 ? "пункта" : "пунктов";
      return count + " " + word;
    }
  }
}
