using System.Globalization;

namespace com.qualavan.optquest
{
/// <summary>
/// Localization helper static methods.
/// </summary>
public class Localization
{
  /// <summary>
  /// Determines if a character is the decimal separator.
  /// </summary>
  /// <param name="c">Character inspected</param>
  /// <returns>If your decimal separator is '.', then the method returns if the character is '.' or not.</returns>
  internal static bool IsDecimalSeparator(char c)
  {
    string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
    return c == separator[0];
  }

  /// <summary>
  /// Determines if a character is the list separator of the current culture.
  /// </summary>
  /// <param name="c">Character inspected</param>
  /// <returns>If your list separator is ',', then the method returns if the character is ',' or not.</returns>
  public static bool IsListSeparator(char c)
  {
    string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
    if (c == separator[0])
    {
      return true;
    }
    return false;
  }
}
}
