using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZalroVia.Business.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1 at the port of the "Security" connection
	/// string of the tests' .config, with a new database,
	/// once for the tests of the "SqlServer" collection, and stops it after them.
	/// </summary>
	public sealed class SqlServerFixture : IDisposable
	{
		private readonly Process process;
		private readonly string dbFile = Path.Combine(Path.GetTempPath(), "zalrovia-tests-" + Guid.NewGuid() + ".db");
		public readonly string ConnectionString;

		public SqlServerFixture()
		{
			string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
			string stub = Path.Combine(ProgramDomain.Root, "stubs", "SqlServer", "bin", configuration, "net10.0", "SqlServer.dll");

			ConnectionString = ConfigurationManager.ConnectionStrings["Security"].ConnectionString;
			string port = new SqlConnectionStringBuilder(ConnectionString).DataSource.Split(',')[1];
			process = Process.Start(new ProcessStartInfo("dotnet", "\"" + stub + "\" " + port + " \"" + dbFile + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			process.StandardOutput.ReadLine();
		}

		/// <summary>Empties every table, so that each test starts from an empty database.</summary>
		public void Clear()
		{
			using (SqlConnection conn = new SqlConnection(ConnectionString))
			{
				conn.Open();
				new SqlCommand("DELETE FROM SECRoleUserRelation; DELETE FROM SECPermissionRoleRelation; DELETE FROM SECUsers;"
					+ " DELETE FROM SECRoles; DELETE FROM SECPermissions;", conn).ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
			process.Kill();
			process.WaitForExit();
			File.Delete(dbFile);
		}
	}

	[CollectionDefinition("SqlServer")]
	public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
	{
	}
}
