using System;
using System.Configuration;

namespace TALNENOR.DOT.Configuration
{
	/// <summary>
	/// Reads application settings.
	/// </summary>
	public static class ConfigManager
	{
		/// <summary>
		/// The appSettings value of pKey, or null when it is not set.
		/// </summary>
		public static string GetSetting(string pKey)
		{
			return ConfigurationManager.AppSettings[pKey];
		}
	}
}
