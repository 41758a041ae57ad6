using System;

namespace Optimization
{

	/// <summary>
	/// This class contains utility methods that process strings.
	/// </summary>
	internal class TextUtil
	{
		//  process the input string removing all spaces

		internal static string RemoveSpaces(string inString)
		{
			// Only the space character is removed; tabs and other whitespace remain.
			return inString.Replace(" ", "");
		}

		// split the string based on commas

		internal static string[] SplitByComma(string inString)
		{
			// Empty fields are kept, so "a,,b" yields three parts.
			return inString.Split(',');
		}

		// determine the current time

		internal static string GetShortTime()
		{
		  // Uses local time, formatted by the current culture.
		  return DateTime.Now.ToShortTimeString();
		}
	}
}
