using System;
using System.Text.RegularExpressions;

namespace TALNENOR.DOT.Util.Text
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public static class StringUtils
	{
		/// <summary>
		/// Replaces every occurrence of pFind in pInput with pReplacement, optionally ignoring case.
		/// A null or empty input, or an empty pFind, returns the input unchanged.
		/// </summary>
		public static string ReplaceString(string pInput, string pFind, string pReplacement, bool pIgnoreCase)
		{
			if (string.IsNullOrEmpty(pInput) || string.IsNullOrEmpty(pFind))
				return pInput;
			return Regex.Replace(pInput, Regex.Escape(pFind), (pReplacement ?? string.Empty).Replace("$", "$$"),
				pIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
		}
	}
}
