/*
 * Runs SQLTask against the database configured under the task service's connection name. Results
 * are read back through a separate Enterprise Library connection to the same name, along with the
 * exception and message the task leaves on failure.
 */
using System;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.TaskService.Task;
using Xunit;

namespace TALNENOR.Tests
{
	public class SQLTaskTests
	{
		private const string Conn = "TALNENOR.DOT.TaskService";

		/// <summary>
		/// Reads one value through its own connection, so the check does not depend on SQLTask.
		/// </summary>
		private static object Scalar(string sql)
		{
			Database db = DatabaseFactory.CreateDatabase(Conn);
			return db.ExecuteScalar(db.GetSqlStringCommand(sql));
		}

		[Fact]
		public void ExecuteTask_RunsTheSqlOnTheNamedDatabase()
		{
			// A random mark tells this run's row apart from others already in the probe table.
			string mark = Guid.NewGuid().ToString("N");
			new SQLTask().ExecuteTask(Conn, "CREATE TABLE IF NOT EXISTS SQLTaskProbe (Mark VARCHAR(32) NOT NULL)");
			new SQLTask().ExecuteTask(Conn, "INSERT INTO SQLTaskProbe (Mark) VALUES ('" + mark + "')");

			Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SQLTaskProbe WHERE Mark = '" + mark + "'")));
		}

		[Fact]
		public void ExecuteTask_WithoutSql_Throws()
		{
			// Empty SQL is refused with ApplicationException.
			Assert.Throws<ApplicationException>(() => new SQLTask().ExecuteTask(Conn, ""));
		}

		[Fact]
		public void ExecuteTask_FailingSql_IsRethrownAsSqlExceptionByThePolicy()
		{
			SQLTask task = new SQLTask();
			SqlException ex = Assert.Throws<SqlException>(() => task.ExecuteTask(Conn, "SELECT * FROM NoSuchTable"));
			// The server's error number survives the rethrow, and the task keeps the same message
			// in ErrorMsg.
			Assert.Equal(1146, ex.Number);
			Assert.Equal(ex.Message, task.ErrorMsg);
		}
	}
}
