/*
 * Reads and changes the SECRoles table and the SECRoleUserRelation links between roles and users,
 * each call a parameterised statement sent through SqlHelper on one SqlConnection owned by the
 * instance. Lookups fill a typed DSSecurity roles table, or a plain DataTable for the membership
 * check. Update applies the pending changes of a roles table in one transaction, choosing INSERT,
 * UPDATE or DELETE from each row's state. The other writers run single statements without a
 * transaction.
 */
using System;
using System.Data.SqlClient;
using ZalroVia.Common.DataAccess.Sql;
using System.Data;
using ZalroVia.Business.Security.Data;

namespace ZalroVia.Business.Security.Sql
{
	public class Roles
	{
		private SqlConnection sqlConn;

		public Roles(string dbConnectionString)
		{
			// The connection is created closed; each call opens it and closes it again, Update in its
			// finally block.
			sqlConn = new SqlConnection(dbConnectionString);
		}

		/// <summary>
		/// Return ALL Roles
		/// </summary>
		/// <returns></returns>
		public DSSecurity.SECRolesDataTable GetAllRoles()
		{
			DSSecurity.SECRolesDataTable roleTable = new DSSecurity.SECRolesDataTable();

			SqlHelper.FillDataTable(sqlConn,CommandType.Text,"SELECT * FROM SECRoles ",roleTable);

			return roleTable;			
		}

		/// <summary>
		/// Get all roles for loginUser
		/// </summary>
		/// <param name="loginUsrID"></param>
		/// <returns></returns>
		public DSSecurity.SECRolesDataTable GetRolesForUser(Guid loginUsrID)
		{
			DSSecurity.SECRolesDataTable roleTable = new DSSecurity.SECRolesDataTable();

			// The inner join returns only roles the user is linked to; a user with no links gives
			// an empty table.
			SqlHelper.FillDataTable(sqlConn,CommandType.Text,
				"SELECT r.* FROM SECRoles r INNER JOIN SECRoleUserRelation rr ON r.ID = rr.RoleID WHERE rr.UserID = @usrID",	
				roleTable,
				new SqlParameter("@usrID",loginUsrID));

			return roleTable;
		}


		public DSSecurity.SECRolesDataTable GetRolesForUser(string userCode)
		{
			DSSecurity.SECRolesDataTable roleTable = new DSSecurity.SECRolesDataTable();

			// Although the joins are outer, the WHERE on u.UserName drops relation rows with no
			// matching user, so an unknown name gives no rows.
			SqlHelper.FillDataTable(sqlConn,CommandType.Text,
				@"SELECT      r.* 
                    FROM     SECRoleUserRelation AS re LEFT OUTER JOIN SECRoles AS r ON re.RoleID = r.ID 
                        LEFT OUTER JOIN SECUsers AS u ON re.UserID = u.UserId
                        WHERE     (u.UserName = @usrCode) ",	
				roleTable,
				new SqlParameter("@usrCode",userCode));

			return roleTable;
		}

		/// <summary>
		/// Remove multiple users from multiple roles. 
		/// Parameters are wild match.
		/// Means remove all match usercode with the roles.
		/// </summary>
		/// <param name="userCodes"></param>
		/// <param name="roleNames"></param>
		/// <returns></returns>
		public bool RemoveUsersFromRoles(string[] userCodes,string[] roleNames)
		{
			string userCode = "";
			string roleName = "";
			System.Collections.Generic.List<SqlParameter> ps = new System.Collections.Generic.List<SqlParameter>();

			// Builds a comma-separated list of parameters, one per name, for example {"a","b"} gives
			// @usrCode0,@usrCode1 after the trailing comma is cut.
			for (int i=userCodes.GetLowerBound(0);i<=userCodes.GetUpperBound(0);i++)
			{
				userCode = userCode + "@usrCode" + i + ",";
				// Only the placeholders are spliced into the SQL text; each name travels as a
				// parameter value.
				ps.Add(new SqlParameter("@usrCode" + i, userCodes[i]));
			}

			for (int i=roleNames.GetLowerBound(0);i<=roleNames.GetUpperBound(0);i++)
			{
				roleName = roleName + "@rolName" + i + ",";
				ps.Add(new SqlParameter("@rolName" + i, roleNames[i]));
			}

			// Cuts the trailing comma; an empty array leaves an empty string, and Substring(0, -1)
			// then throws ArgumentOutOfRangeException.
			userCode= userCode.Substring(0, userCode.Length -1);
			roleName = roleName.Substring(0,roleName.Length -1);

			// Deletes every link whose user is in the first list and whose role is in the second,
			// so users {a, b} with role {x} remove up to two rows.
			SqlHelper.ExecuteNonQuery(
				sqlConn,CommandType.Text,
				@"DELETE SECRoleUserRelation FROM   SECRoleUserRelation AS re LEFT OUTER JOIN SECRoles AS r ON re.RoleID = r.ID 
                        LEFT OUTER JOIN SECUsers AS u ON re.UserID = u.UserId
                        WHERE     (u.UserName IN (" + userCode + ") AND r.Name IN(" + roleName + ")) ",
				ps.ToArray());

			// Returns true whatever the row count; only an exception stops it.
			return true;
		}



		/// <summary>
		/// Get Role Entity by name.
		/// </summary>
		/// <param name="roleName"></param>
		/// <returns></returns>
		public DSSecurity.SECRolesRow GetRoleByName(string roleName)
		{
			DSSecurity.SECRolesDataTable roleTable = new DSSecurity.SECRolesDataTable();

			SqlHelper.FillDataTable(sqlConn,CommandType.Text
				,
				@"SELECT   *   FROM     SECRoles      WHERE     (Name = @rolName) ",	
				roleTable,
				new SqlParameter("@rolName",roleName));

			// When several roles share the name, the first row filled is returned; no match gives
			// null.
			if (roleTable.Count > 0)
			{
				return roleTable[0];
			}

			return null;
		}



		/// <summary>
		/// Create Role
		/// </summary>
		/// <param name="r"></param>
		/// <returns></returns>
		public bool Insert(DSSecurity.SECRolesRow r)
		{
			int ret = SqlHelper.ExecuteNonQuery(
				sqlConn,CommandType.Text,
				@"INSERT INTO SECRoles(ID,Name,Description) VALUES(@rolID,@rolName,@rolDesc)",
				new SqlParameter("@rolID",r.ID),
				new SqlParameter("@rolName",r.Name),
				new SqlParameter("@rolDesc",r.Description));

			// True only for exactly one inserted row.
			if (ret == 1)
				return true;

			return false;
		}

		public bool Delete(int roleID)
		{
			SqlHelper.ExecuteNonQuery(sqlConn,CommandType.Text,
				"DELETE SECRoles WHERE ID = @rolID",
				new SqlParameter("@rolID",roleID));
			// True whenever the DELETE runs without an exception, even when no role had that ID.
			return true;
		}

		public bool Delete(string roleName)
		{
			SqlHelper.ExecuteNonQuery(sqlConn,CommandType.Text,
				@"DELETE SECRoles WHERE Name = @rolName",
				new SqlParameter("@rolName",roleName));
			// As in the ID overload, a name with no matching role still returns true.
			return true;
		}

		public bool Update(DSSecurity.SECRolesDataTable roleTable)
		{
			if (roleTable == null || roleTable.Count < 1)
				return false;

			// Open and BeginTransaction run before the try, so an exception from them reaches the
			// caller instead of producing false.
			sqlConn.Open();
			SqlTransaction tran = sqlConn.BeginTransaction();

			try
			{
				foreach (DSSecurity.SECRolesRow rol in roleTable)
				{
					// Unchanged rows are skipped.
					switch (rol.RowState)
					{
						case DataRowState.Added:
							// Row counts from ExecuteNonQuery are ignored here; only an exception
							// rolls the batch back.
							SqlHelper.ExecuteNonQuery(tran,CommandType.Text,
								@"INSERT INTO SECRoles(ID,Name,Description) VALUES(@rolID,@rolName,@rolDesc)",
								new SqlParameter("@rolID",rol.ID),
								new SqlParameter("@rolName",rol.Name),
								new SqlParameter("@rolDesc",rol.Description));
							break;

						case DataRowState.Modified:
							SqlHelper.ExecuteNonQuery(tran,CommandType.Text,
								@"UPDATE SECRoles SET Name =@rolName,Description=@rolDesc WHERE ID = @rolID ",
								new SqlParameter("@rolID",rol.ID),
								new SqlParameter("@rolName",rol.Name),
								new SqlParameter("@rolDesc",rol.Description));
							break;

						case DataRowState.Deleted:
							// A deleted row's current values cannot be read, so its ID comes from
							// the Original version.
							SqlHelper.ExecuteNonQuery(tran,CommandType.Text,
								"DELETE SECRoles WHERE ID = @rolID",
								new SqlParameter("@rolID",rol["ID", DataRowVersion.Original]));
							break;
					}
				}

				// Row states are not accepted afterwards, so passing the same table again resends
				// the same statements.
				tran.Commit();
			} 
			catch (Exception)
			{
				// Undoes every statement of this call, so the table's changes are applied together
				// or not at all.
				tran.Rollback();
				return false;
			}
			finally 
			{
				if (sqlConn != null)
					sqlConn.Close();
			}

			return true;
		}


		/// <summary>
		/// Determine whether the specified login user is in the specified role
		/// </summary>
		/// <param name="username"></param>
		/// <param name="rolename"></param>
		/// <returns></returns>
		public bool IsUserInRole(string username,string rolename)
		{
			// Counts the rows the query gives.
			DataTable userTable = new DataTable();
			SqlHelper.FillDataTable(sqlConn,CommandType.Text,
				@"SELECT u.UserName FROM SECRoles r  LEFT OUTER JOIN SECRoleUserRelation re ON r.ID = re.roleID 
                                        LEFT OUTER JOIN SECUsers u ON re.userID = u.UserId WHERE r.Name = @rolename AND u.userName = @username",
				userTable,
				new SqlParameter("@username",username),
				new SqlParameter("@rolename",rolename));
			// True only for exactly one row. The WHERE on u.userName removes the null rows from
			// the outer joins, so no link gives zero rows and duplicate links for the same pair
			// give two; both cases return false.
			int ret = userTable.Rows.Count;

			if (ret == 1)
				return true;
			return false;
		}
	}
}
