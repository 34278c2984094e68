/*
 * Argument guards that throw when a check fails and return silently otherwise, so callers place
 * them at the top of a method. The generic range checks compare against default(T), which is zero
 * for the numeric types.
 */
using System;

namespace TALNENOR.DOT.Validation
{
	/// <summary>
	/// Argument checks: each throws an ArgumentException (or a subclass) naming the parameter
	/// when its check fails.
	/// </summary>
	public static class ValidationUtils
	{
		public static void ArgumentConditionTrue(bool pCondition, string pParamName, string pMessage)
		{
			if (!pCondition)
				throw new ArgumentException(pMessage, pParamName);
		}

		public static void ArgumentNotNegative<T>(T pValue, string pParamName) where T : IComparable<T>
		{
			if (pValue.CompareTo(default(T)) < 0)
				throw new ArgumentOutOfRangeException(pParamName, pValue, pParamName + " can't be negative");
		}

		public static void ArgumentIsPositive<T>(T pValue, string pParamName) where T : IComparable<T>
		{
			// Unlike ArgumentNotNegative, zero fails here: for an int, -1 and 0 throw and 1
			// passes.
			if (pValue.CompareTo(default(T)) <= 0)
				throw new ArgumentOutOfRangeException(pParamName, pValue, pParamName + " must be positive");
		}

		public static void ArgumentNotNull(object pValue, string pParamName)
		{
			if (pValue == null)
				throw new ArgumentNullException(pParamName);
		}

		public static void ArgumentNotNullOrEmpty(string pValue, string pParamName)
		{
			// Null and empty give different exceptions, and null is tested first, so Length is
			// never read on a null string.
			if (pValue == null)
				throw new ArgumentNullException(pParamName);
			if (pValue.Length == 0)
				throw new ArgumentException(pParamName + " can't be an empty string", pParamName);
		}
	}
}
