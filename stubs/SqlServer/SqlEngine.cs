// SQL Server stand-in (stubs/): runs the client's T-SQL on SQLite, rewriting only what SQLite lacks
// (DELETE without FROM, DELETE ... FROM ... JOIN) and providing NEWID().
using System;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class SqlEngine
    {
        private static readonly Regex DeleteWithoutFrom = new Regex(
            @"^(\s*DELETE)\s+(?!FROM\b)(\w+)\s+(?=WHERE\b)", RegexOptions.IgnoreCase);

        private static readonly Regex DeleteFromJoin = new Regex(
            @"^\s*DELETE\s+(\w+)\s+FROM\s+(\w+)(\s+AS\s+(\w+))?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static SqliteConnection Open(string connectionString)
        {
            SqliteConnection db = new SqliteConnection(connectionString);
            db.Open();
            db.CreateFunction("NEWID", () => Guid.NewGuid().ToString());
            return db;
        }

        /// <summary>T-SQL DELETE forms SQLite lacks, in SQLite's words; any other text stays as it is.</summary>
        public static string Rewrite(string sql)
        {
            Match join = DeleteFromJoin.Match(sql);
            if (join.Success)
            {
                string table = join.Groups[2].Value;
                string alias = join.Groups[4].Success ? join.Groups[4].Value : table;
                return "DELETE FROM " + table + " WHERE rowid IN (SELECT " + alias + ".rowid FROM " + table
                    + join.Groups[3].Value + join.Groups[5].Value + ")";
            }
            return DeleteWithoutFrom.Replace(sql, "$1 FROM $2 ");
        }

        /// <summary>A value of the client's parameter as SQLite stores it.</summary>
        public static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case Guid g: return g.ToString();
                case bool b: return b ? 1L : 0L;
                default: return value;
            }
        }
    }
}
