using System;

namespace TALNENOR.DOT.Common
{
	/// <summary>
	/// Replaces missing configuration values with defaults.
	/// </summary>
	public static class Mask
	{
		/// <summary>
		/// Returns pDefault when pValue is null or empty, else pValue.
		/// </summary>
		public static string EmptyString(string pValue, string pDefault)
		{
			return string.IsNullOrEmpty(pValue) ? pDefault : pValue;
		}

		/// <summary>
		/// Returns an empty string for null, else pValue.
		/// </summary>
		public static string NullString(string pValue)
		{
			return pValue ?? string.Empty;
		}

		/// <summary>
		/// Returns pDefault when pValue is null, else pValue.
		/// </summary>
		public static object NullObject(object pValue, object pDefault)
		{
			return pValue ?? pDefault;
		}
	}
}
