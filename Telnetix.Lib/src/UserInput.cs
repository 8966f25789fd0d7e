using System;
using System.Text.RegularExpressions;

namespace Telnetix.Lib
{
    public static class UserInput
	{
		public static int ToInt32(string aValue)
		{
			return ToInt32(aValue, 0);
		}

        /// <summary>
        /// Null, empty or unparsable input, and values outside the Int32 range, return defaultValue
        /// instead of throwing.
        /// </summary>
        public static int ToInt32(string inputValue, int defaultValue)
		{
			int outputValue = defaultValue;
			if (!string.IsNullOrEmpty(inputValue))
			{
				try
				{
                    outputValue = Convert.ToInt32(inputValue);
                }
				catch (Exception)
				{
					outputValue = defaultValue;
				}
			}
			return outputValue;
		}

		/// <summary>
		/// Trims all trailing delimiter xxx in thisXxx, returns all before xxx
		/// that is up to but not including the (last) occurrence of xxx
		/// Eg RemoveTrailingCharacters("/this/folder/","/") = "/this/folder"
		/// </summary>
        public static string RemoveTrailingCharacters(string input, string character)
		{
            // The argument is escaped and repeated as a whole, so "." or "|" match only themselves.
            return Regex.Replace(input, "(?:" + Regex.Escape(character) + ")+$", "");
		}
		
		/// <summary>
		/// Remove the very last character from the string, eg for a replaced comma, or a full stop
		/// </summary>
		/// <param name="input"></param>
		/// <param name="lastChar"></param>
		/// <returns>
		/// The string with no last character - if the string is empty, returns empty string
		/// If the terminator can't be found returns the original input
		/// </returns>
        public static string RemoveLastCharacter(string input, string lastChar)
		{
            var output = input;
			// The non-short-circuit & means a null lastChar throws even when input is empty.
			if (input.Length > 0 & lastChar.Length == 1)
			{
				if (input.LastIndexOf(lastChar) == input.Length - 1)
				{
					output = input.Substring(0, input.Length - 1);
				}
				else
				{
					//lastChar not where it should be, can't handle, but to be clear, we take no action
				}
			}
            return output;
		}

		public static string Left(string aString, int numberOfCharacters)
		{
			// Clamps the count so Substring does not run past the end; a negative count still
			// throws.
			if (aString.Length < numberOfCharacters)
			{
				numberOfCharacters = aString.Length;
			}
			return aString.Substring(0, numberOfCharacters);
		}
	}
}
