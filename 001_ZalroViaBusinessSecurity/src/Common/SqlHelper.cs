/*
 * Runs SQL Server commands through one private factory, CreateCommand, which binds the command to
 * a connection and an optional transaction and turns null parameter values into DBNull. The
 * single-call methods open a closed connection only for that call and leave an open one open.
 * ExecuteNonQueryInTransaction instead always opens and closes the connection itself, so it needs
 * a closed one. It runs every parameter set through the transaction overload, so a single rollback
 * undoes them all.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ZalroVia.Common.DataAccess.Sql
{
	/// <summary>
	/// 在 SQL Server 上执行命令。关闭的连接在调用时打开、调用后关闭；已打开的连接保持打开。
	/// </summary>
	public static class SqlHelper
	{
		public static void FillDataTable(SqlConnection connection, CommandType commandType, string commandText,
			DataTable dataTable, params SqlParameter[] commandParameters)
		{
			// No state check is needed here: SqlDataAdapter.Fill opens a closed connection itself
			// and closes it again, and leaves an already open one open.
			using (SqlCommand command = CreateCommand(connection, null, commandType, commandText, commandParameters))
			using (SqlDataAdapter adapter = new SqlDataAdapter(command))
			{
				adapter.Fill(dataTable);
			}
		}

		/// <returns>受影响的行数</returns>
		public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText,
			params SqlParameter[] commandParameters)
		{
			// The flag records whether this call opened the connection, so the finally block
			// closes only what this call opened.
			bool mustClose = connection.State == ConnectionState.Closed;
			if (mustClose)
				connection.Open();
			try
			{
				using (SqlCommand command = CreateCommand(connection, null, commandType, commandText, commandParameters))
				{
					return command.ExecuteNonQuery();
				}
			}
			finally
			{
				if (mustClose)
					connection.Close();
			}
		}

		/// <summary>
		/// 在事务的连接上、事务之内执行
		/// </summary>
		public static int ExecuteNonQuery(SqlTransaction transaction, CommandType commandType, string commandText,
			params SqlParameter[] commandParameters)
		{
			using (SqlCommand command = CreateCommand(transaction.Connection, transaction, commandType, commandText, commandParameters))
			{
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 在一个事务中对每组参数执行一次；有一次失败则全部回滚并返回 false
		/// </summary>
		public static bool ExecuteNonQueryInTransaction(SqlConnection connection, CommandType commandType,
			string commandText, IEnumerable<SqlParameter[]> parameterSets)
		{
			// Open throws on a connection that is already open, so the caller must pass a closed
			// one.
			connection.Open();
			SqlTransaction transaction = connection.BeginTransaction();
			try
			{
				// An empty parameterSets commits an empty transaction and returns true.
				foreach (SqlParameter[] commandParameters in parameterSets)
					ExecuteNonQuery(transaction, commandType, commandText, commandParameters);
				transaction.Commit();
				return true;
			}
			catch (SqlException)
			{
				// Only SqlException is caught. Any other exception propagates with the transaction
				// uncommitted, and the Close in finally then rolls it back.
				transaction.Rollback();
				return false;
			}
			finally
			{
				connection.Close();
			}
		}

		private static SqlCommand CreateCommand(SqlConnection connection, SqlTransaction transaction,
			CommandType commandType, string commandText, SqlParameter[] commandParameters)
		{
			SqlCommand command = new SqlCommand(commandText, connection, transaction);
			command.CommandType = commandType;
			// A SqlParameter can belong to only one command's collection at a time, so each call
			// and each parameter set needs its own parameter objects. A null Value is replaced on
			// the caller's object, because SqlClient treats a null Value as not supplied.
			foreach (SqlParameter p in commandParameters)
			{
				if (p.Value == null)
					p.Value = DBNull.Value;
				command.Parameters.Add(p);
			}
			return command;
		}
	}
}
