// Stand-in for Enterprise Library's Data block: databases by connection-string name.
using System;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
	public static class DatabaseFactory
	{
		/// <summary>
		/// The database that the dataConfiguration section's defaultDatabase names.
		/// </summary>
		public static Database CreateDatabase()
		{
			DatabaseSettings settings = (DatabaseSettings)ConfigurationManager.GetSection(DatabaseSettings.SectionName);
			if (settings == null || string.IsNullOrEmpty(settings.DefaultDatabase))
				throw new ConfigurationErrorsException("No default database is configured in the " + DatabaseSettings.SectionName + " section");
			return CreateDatabase(settings.DefaultDatabase);
		}

		/// <summary>
		/// The database of the connection string of that name in the application's config.
		/// </summary>
		public static Database CreateDatabase(string name)
		{
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
			if (settings == null)
				throw new ConfigurationErrorsException("The database '" + name + "' is not defined in the connectionStrings section");
			return new SqlDatabase(settings.ConnectionString);
		}
	}
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Configuration
{
	/// <summary>
	/// The dataConfiguration section: &lt;dataConfiguration defaultDatabase="name" /&gt;.
	/// </summary>
	public class DatabaseSettings : ConfigurationSection
	{
		public const string SectionName = "dataConfiguration";

		[ConfigurationProperty("defaultDatabase")]
		public string DefaultDatabase
		{
			get { return (string)this["defaultDatabase"]; }
		}
	}
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
	public class SqlDatabase : Database
	{
		public SqlDatabase(string connectionString) : base(connectionString) { }
	}
}
