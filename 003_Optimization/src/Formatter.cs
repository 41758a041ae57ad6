using System;

namespace Optimization
{
internal class Formatter
{
  internal static string FormatEightDecimals(double num)
  {
    return string.Format("{0:#,###,###,###,##0.00000000}", num);
  }

  internal static string FormatTwoDecimals(double num)
  {
    return string.Format("{0:##########0.00}", num);
  }

  internal static string FormatTwoDecimals(double num, int space)
  {
    return string.Format("{0:##########0.00}", num).PadLeft(space);
  }

  internal static string GetTimestamp()
  {
    return System.DateTime.Now.ToString();
  }

  internal static string FormatEightDecimalsSpaced(double num, int space)
  {
    return string.Format("{0:#,###,###,###,##0.00000000}", num).PadLeft(space);
  }
}
}
