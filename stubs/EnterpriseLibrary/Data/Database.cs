// Stand-in for Enterprise Library's Data block (no registry serves Enterprise Library): the
// members the project calls, run on MariaDB through MySqlConnector.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
	/// <summary>
	/// A database reached through one connection string. Stored procedures called with a value
	/// list have their parameters discovered and the values bound by position.
	/// </summary>
	public abstract class Database
	{
		private readonly string connectionString;

		protected Database(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
				throw new ArgumentException("The connection string is empty", "connectionString");
			this.connectionString = connectionString;
		}

		public string ConnectionString { get { return connectionString; } }

		#region Commands and parameters

		public DbCommand GetStoredProcCommand(string storedProcedureName)
		{
			return new MySqlCommand(storedProcedureName) { CommandType = CommandType.StoredProcedure };
		}

		/// <summary>
		/// Enterprise Library caches the parameters it discovers for a procedure; this stub asks
		/// the server again on every call and opens a connection each time.
		/// </summary>
		public DbCommand GetStoredProcCommand(string storedProcedureName, params object[] parameterValues)
		{
			DbCommand command = GetStoredProcCommand(storedProcedureName);
			DiscoverParameters(command);
			AssignParameterValues(command, parameterValues);
			return command;
		}

		public DbCommand GetSqlStringCommand(string query)
		{
			return new MySqlCommand(query) { CommandType = CommandType.Text };
		}

		public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
		{
			AddParameter(command, name, dbType, 0, ParameterDirection.Input, value);
		}

		public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
		{
			AddParameter(command, name, dbType, size, ParameterDirection.Output, DBNull.Value);
		}

		public object GetParameterValue(DbCommand command, string name)
		{
			return command.Parameters[name].Value;
		}

		/// <summary>
		/// Adds the procedure's parameters to the command, each named with a leading '@'.
		/// </summary>
		public void DiscoverParameters(DbCommand command)
		{
			using (MySqlConnection connection = OpenConnection())
			{
				MySqlCommand discovery = new MySqlCommand(command.CommandText, connection) { CommandType = CommandType.StoredProcedure };
				try
				{
					MySqlCommandBuilder.DeriveParameters(discovery);
				}
				catch (MySqlException ex)
				{
					throw ToSqlException(ex);
				}
				foreach (MySqlParameter parameter in discovery.Parameters)
				{
					MySqlParameter copy = (MySqlParameter)parameter.Clone();
					copy.ParameterName = "@" + parameter.ParameterName.TrimStart('@', '?');
					command.Parameters.Add(copy);
				}
			}
		}

		private static void AddParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, object value)
		{
			DbParameter parameter = command.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = dbType;
			parameter.Size = size;
			parameter.Direction = direction;
			parameter.Value = value ?? DBNull.Value;
			command.Parameters.Add(parameter);
		}

		private static void AssignParameterValues(DbCommand command, object[] values)
		{
			values = values ?? new object[0];
			List<DbParameter> parameters = new List<DbParameter>();
			foreach (DbParameter parameter in command.Parameters)
			{
				if (parameter.Direction != ParameterDirection.ReturnValue)
					parameters.Add(parameter);
			}
			if (parameters.Count != values.Length)
				throw new InvalidOperationException(string.Format(
					"The number of parameter values ({0}) does not match the number of parameters ({1}) of {2}",
					values.Length, parameters.Count, command.CommandText));
			for (int i = 0; i < values.Length; i++)
				parameters[i].Value = values[i] ?? DBNull.Value;
		}

		#endregion

		#region Execution

		public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
		{
			return ExecuteDataSet(GetStoredProcCommand(storedProcedureName, parameterValues));
		}

		public DataSet ExecuteDataSet(DbCommand command)
		{
			return Run(command, delegate (MySqlCommand c)
			{
				DataSet dataSet = new DataSet();
				using (MySqlDataAdapter adapter = new MySqlDataAdapter(c))
				{
					adapter.Fill(dataSet);
				}
				return dataSet;
			});
		}

		public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
		{
			return ExecuteNonQuery(GetStoredProcCommand(storedProcedureName, parameterValues));
		}

		public int ExecuteNonQuery(CommandType commandType, string commandText)
		{
			return ExecuteNonQuery(new MySqlCommand(commandText) { CommandType = commandType });
		}

		public int ExecuteNonQuery(DbCommand command)
		{
			return Run(command, delegate (MySqlCommand c) { return c.ExecuteNonQuery(); });
		}

		public object ExecuteScalar(string storedProcedureName, params object[] parameterValues)
		{
			return ExecuteScalar(GetStoredProcCommand(storedProcedureName, parameterValues));
		}

		public object ExecuteScalar(DbCommand command)
		{
			return Run(command, delegate (MySqlCommand c) { return c.ExecuteScalar(); });
		}

		/// <summary>
		/// Returns a DbDataReader that closes its connection when it is closed.
		/// </summary>
		public IDataReader ExecuteReader(string storedProcedureName, params object[] parameterValues)
		{
			MySqlCommand command = (MySqlCommand)GetStoredProcCommand(storedProcedureName, parameterValues);
			MySqlConnection connection = OpenConnection();
			command.Connection = connection;
			try
			{
				return command.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (MySqlException ex)
			{
				connection.Dispose();
				throw ToSqlException(ex);
			}
		}

		/// <summary>
		/// Runs the command on a new connection. Return-value parameters, which MariaDB procedures
		/// lack, are taken off for the call and set to 0 once it succeeds; T-SQL text is rewritten
		/// to MariaDB's form for the call.
		/// </summary>
		private T Run<T>(DbCommand command, Func<MySqlCommand, T> action)
		{
			MySqlCommand mySqlCommand = (MySqlCommand)command;
			List<MySqlParameter> returnValues = new List<MySqlParameter>();
			foreach (MySqlParameter parameter in mySqlCommand.Parameters)
			{
				if (parameter.Direction == ParameterDirection.ReturnValue)
					returnValues.Add(parameter);
			}
			foreach (MySqlParameter parameter in returnValues)
				mySqlCommand.Parameters.Remove(parameter);

			string commandText = mySqlCommand.CommandText;
			if (mySqlCommand.CommandType == CommandType.Text)
				mySqlCommand.CommandText = ToMariaDbText(commandText);
			try
			{
				using (MySqlConnection connection = OpenConnection())
				{
					mySqlCommand.Connection = connection;
					T result = action(mySqlCommand);
					foreach (MySqlParameter parameter in returnValues)
						parameter.Value = 0;
					return result;
				}
			}
			catch (MySqlException ex)
			{
				throw ToSqlException(ex);
			}
			finally
			{
				mySqlCommand.Connection = null;
				mySqlCommand.CommandText = commandText;
				foreach (MySqlParameter parameter in returnValues)
					mySqlCommand.Parameters.Add(parameter);
			}
		}

		private MySqlConnection OpenConnection()
		{
			MySqlConnection connection = new MySqlConnection(connectionString);
			try
			{
				connection.Open();
			}
			catch (MySqlException ex)
			{
				connection.Dispose();
				throw ToSqlException(ex);
			}
			return connection;
		}

		#endregion

		#region SQL Server forms

		private static readonly Regex SelectTop = new Regex(@"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+(.*?)[\s;]*$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex DboPrefix = new Regex(@"\bdbo\.", RegexOptions.IgnoreCase);

		/// <summary>
		/// "SELECT TOP n ..." becomes "SELECT ... LIMIT n", and the "dbo." schema prefix goes.
		/// </summary>
		public static string ToMariaDbText(string commandText)
		{
			if (string.IsNullOrEmpty(commandText))
				return commandText;
			string text = DboPrefix.Replace(commandText, string.Empty);
			// For example "SELECT TOP 5 * FROM dbo.T;" first loses "dbo." and then becomes "SELECT
			// * FROM T LIMIT 5", because the lazy group stops before the trailing semicolon. Only
			// a TOP at the very start of the text is rewritten. Enterprise Library sends command
			// text unchanged.
			return SelectTop.Replace(text, "SELECT $2 LIMIT $1");
		}

		/// <summary>
		/// A SqlException with the MariaDB error's number and message, so callers that catch
		/// SqlException and test Number work unchanged. Mono's SqlException.Message puts its own
		/// message before the errors' unless it is the default text given here.
		/// </summary>
		public static SqlException ToSqlException(MySqlException ex)
		{
			const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Instance;
			SqlError error = (SqlError)typeof(SqlError).GetConstructor(Internal, null,
				new[] { typeof(int), typeof(byte), typeof(byte), typeof(string), typeof(string), typeof(string), typeof(int), typeof(Exception) }, null)
				.Invoke(new object[] { ex.Number, (byte)0, (byte)16, "MariaDB", ex.Message, string.Empty, 0, null });
			SqlErrorCollection errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
			typeof(SqlErrorCollection).GetMethod("Add", Internal).Invoke(errors, new object[] { error });
			return (SqlException)typeof(SqlException).GetConstructor(Internal, null,
				new[] { typeof(string), typeof(SqlErrorCollection), typeof(Exception), typeof(Guid) }, null)
				.Invoke(new object[] { "SQL Exception has occured.", errors, ex, Guid.Empty });
		}

		#endregion
	}
}
