// SQL Server stand-in (stubs/): not SQL Server. A small TDS server on 127.0.0.1 that speaks as much of the
// protocol as Mono's System.Data.SqlClient needs (Encrypt=false, SQL logins) and hands the SQL to SQLite.
// Usage: SqlServer <port> <database file>. A new database file gets the security schema (Security.sql), its
// text compared without regard to case, as by SQL Server's default collation.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServer <port> <database file>");
                return 2;
            }
            string dbFile = Path.GetFullPath(args[1]);
            string connectionString = new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString();
            if (!File.Exists(dbFile))
            {
                string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Security.sql"));
                using (SqliteConnection db = SqlEngine.Open(connectionString))
                using (SqliteCommand command = db.CreateCommand())
                {
                    command.CommandText = System.Text.RegularExpressions.Regex.Replace(schema, @"nvarchar\(\d+\)", "$0 COLLATE NOCASE");
                    command.ExecuteNonQuery();
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", database " + dbFile);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, connectionString).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
