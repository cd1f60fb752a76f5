/*
 * Typed DataSet for security data. A generic base table builds its columns from name/type pairs
 * and makes ADO.NET create a chosen DataRow subclass. Three concrete tables (users, roles,
 * permissions) each pair with a row class whose properties read and write cells by column name.
 * Rows are only built by each table's NewRowFromBuilder, which is why the row constructors are
 * internal. The CreateInstance overrides keep Clone and Copy typed. DSSecurity declares no
 * constructor or table members, so callers create the tables and add them.
 */
using System;
using System.Collections;
using System.Data;

namespace ZalroVia.Business.Security.Data
{
	/// <summary>
	/// 安全数据集：用户、角色、权限三张表及其强类型行。
	/// </summary>
	public class DSSecurity : DataSet
	{
		/// <summary>
		/// 行为强类型 TRow 的表
		/// </summary>
		public abstract class SECDataTable<TRow> : DataTable where TRow : DataRow
		{
			/// <param name="columns">依次为列名与列类型</param>
			protected SECDataTable(string tableName, params object[] columns) : base(tableName)
			{
				// The columns argument alternates names and types, e.g. ("ID", typeof(int),
				// "Name", typeof(string)) gives two columns. An odd count throws
				// IndexOutOfRangeException on the last name, and a swapped pair throws
				// InvalidCastException.
				for (int i = 0; i < columns.Length; i += 2)
				{
					Columns.Add((string)columns[i], (Type)columns[i + 1]);
				}
			}

			/// <summary>
			/// Count and the indexer mirror Rows. The indexer's cast holds because GetRowType and
			/// NewRowFromBuilder make every row of the table a TRow.
			/// </summary>
			public int Count
			{
				get { return Rows.Count; }
			}

			public TRow this[int index]
			{
				get { return (TRow)Rows[index]; }
			}

			/// <summary>
			/// DataTable is not enumerable itself, so this method lets foreach walk the rows. It
			/// yields plain objects, so a foreach typed on TRow casts each one.
			/// </summary>
			public IEnumerator GetEnumerator()
			{
				return Rows.GetEnumerator();
			}

			/// <summary>
			/// Names the row class; each subclass's NewRowFromBuilder must actually construct that
			/// same type, or the indexer's cast fails.
			/// </summary>
			protected override Type GetRowType()
			{
				return typeof(TRow);
			}
		}

		public class SECUsersDataTable : SECDataTable<SECUsersRow>
		{
			public SECUsersDataTable() : base("SECUsers", "UserId", typeof(Guid), "UserName", typeof(string),
				"FriendName", typeof(string), "Password", typeof(string), "Description", typeof(string))
			{
			}

			/// <summary>
			/// DataTable.Clone and Copy create the new table through CreateInstance, so returning
			/// the typed table keeps copies typed.
			/// </summary>
			protected override DataTable CreateInstance()
			{
				return new SECUsersDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new SECUsersRow(builder);
			}
		}

		public class SECUsersRow : DataRow
		{
			internal SECUsersRow(DataRowBuilder builder) : base(builder)
			{
			}

			public Guid UserId
			{
				// The Guid cast throws InvalidCastException on a DBNull cell, e.g. a freshly
				// created row before UserId is set.
				get { return (Guid)this["UserId"]; }
				set { this["UserId"] = value; }
			}

			public string UserName
			{
				// Using as string gives null for a DBNull cell instead of throwing; all the string
				// properties read this way.
				get { return this["UserName"] as string; }
				set { this["UserName"] = value; }
			}

			public string FriendName
			{
				get { return this["FriendName"] as string; }
				set { this["FriendName"] = value; }
			}

			public string Password
			{
				get { return this["Password"] as string; }
				set { this["Password"] = value; }
			}

			public string Description
			{
				get { return this["Description"] as string; }
				set { this["Description"] = value; }
			}
		}

		public class SECRolesDataTable : SECDataTable<SECRolesRow>
		{
			public SECRolesDataTable() : base("SECRoles", "ID", typeof(int), "Name", typeof(string),
				"Description", typeof(string))
			{
			}

			protected override DataTable CreateInstance()
			{
				return new SECRolesDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new SECRolesRow(builder);
			}
		}

		public class SECRolesRow : DataRow
		{
			internal SECRolesRow(DataRowBuilder builder) : base(builder)
			{
			}

			public int ID
			{
				// Like every int and bool property here, this getter throws on a DBNull cell.
				get { return (int)this["ID"]; }
				set { this["ID"] = value; }
			}

			public string Name
			{
				get { return this["Name"] as string; }
				set { this["Name"] = value; }
			}

			public string Description
			{
				get { return this["Description"] as string; }
				set { this["Description"] = value; }
			}
		}

		public class SECPermissionsDataTable : SECDataTable<SECPermissionsRow>
		{
			/// <summary>
			/// Type, ParentID and IsStop are value-type columns, so their getters below need a
			/// non-null cell in every row that is read.
			/// </summary>
			public SECPermissionsDataTable() : base("SECPermissions", "ID", typeof(int), "FunctionKey", typeof(string),
				"Name", typeof(string), "Description", typeof(string), "Type", typeof(int), "ParentID", typeof(int),
				"IsStop", typeof(bool))
			{
			}

			protected override DataTable CreateInstance()
			{
				return new SECPermissionsDataTable();
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new SECPermissionsRow(builder);
			}
		}

		public class SECPermissionsRow : DataRow
		{
			internal SECPermissionsRow(DataRowBuilder builder) : base(builder)
			{
			}

			public int ID
			{
				get { return (int)this["ID"]; }
				set { this["ID"] = value; }
			}

			public string FunctionKey
			{
				get { return this["FunctionKey"] as string; }
				set { this["FunctionKey"] = value; }
			}

			public string Name
			{
				get { return this["Name"] as string; }
				set { this["Name"] = value; }
			}

			public string Description
			{
				get { return this["Description"] as string; }
				set { this["Description"] = value; }
			}

			public int Type
			{
				get { return (int)this["Type"]; }
				set { this["Type"] = value; }
			}

			public int ParentID
			{
				// A row with no parent must still hold a number here, or reading ParentID throws;
				// the raw row indexer returns DBNull instead.
				get { return (int)this["ParentID"]; }
				set { this["ParentID"] = value; }
			}

			public bool IsStop
			{
				get { return (bool)this["IsStop"]; }
				set { this["IsStop"] = value; }
			}
		}
	}
}
