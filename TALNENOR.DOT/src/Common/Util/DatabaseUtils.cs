using System;

namespace TALNENOR.DOT.Util.Database
{
	/// <summary>
	/// Helpers for values read from data rows.
	/// </summary>
	public static class DatabaseUtils
	{
		/// <summary>
		/// True for null and for DBNull.Value.
		/// </summary>
		public static bool IsNull(object pValue)
		{
			return pValue == null || Convert.IsDBNull(pValue);
		}
	}
}
