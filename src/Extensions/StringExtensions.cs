/*
 * Two string helpers: one splits a PascalCase or camelCase name into lower-case words joined by
 * underscores, the other keeps only a string's last characters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fusion.MobileHealthFund.Core.Extensions
{
    public static class StringExtensions
	{
		public static string ToSnakeCase(this string str)
		{
			// For example, "HTMLParser" gives "html_parser" and "MyValue2" gives "my_value2".
			// Matching that runs over two seconds throws RegexMatchTimeoutException.
			var pattern = new Regex(@"[A-Z]{2,}(?=[A-Z][a-z]+[0-9]*|\b)|[A-Z]?[a-z]+[0-9]*|[A-Z]|[0-9]+", RegexOptions.None, TimeSpan.FromSeconds(2));
			var tokens = pattern.Matches(str).Cast<Match>().Select(m => m.Value).ToArray();
			return string.Join("_", tokens).ToLower();
		}
		/// <summary>
		/// Returns the whole string when tailLength is at least its length. A negative tailLength
		/// makes Substring throw ArgumentOutOfRangeException.
		/// </summary>
		public static string GetLast(this string source, int tailLength)
		{
			if (tailLength >= source.Length)
			{
				return source;
			}
			return source.Substring(source.Length - tailLength);
		}
	}
}
