/*
 * Reads and writes the SECPermissions table and its links to roles through one SqlConnection that
 * each instance creates from the given connection string. Reads build a typed DSSecurity table and
 * let SqlHelper fill it from a parameterised query. Single-row Insert, Update and Delete report
 * success only when exactly one row is affected. The table-level Insert and Update open the shared
 * connection, start a transaction and pass it to the row overloads, so the rows commit together.
 * Assign and UnAssign expand role and permission pairs and hand them to SqlHelper's in-transaction
 * call.
 */
using System;
using System.Data.SqlClient;
using ZalroVia.Common.DataAccess.Sql;
using System.Data;
using ZalroVia.Business.Security.Data;

namespace ZalroVia.Business.Security.Sql
{
	public class Permissions 
	{
		/// <summary>
		/// Shared by every method of the instance; the table-level Insert and Update open and close
		/// it themselves around their transaction.
		/// </summary>
		private SqlConnection sqlConn;

		public Permissions(string connString)
		{
			sqlConn  = new SqlConnection(connString);
		}

		/// <summary>
		/// Get all permissions
		/// </summary>
		/// <returns>All permissions</returns>
		public DSSecurity.SECPermissionsDataTable GetAllPermissions()
		{
			DSSecurity.SECPermissionsDataTable permissionTable = new DSSecurity.SECPermissionsDataTable();

			SqlHelper.FillDataTable(
				sqlConn,
				CommandType.Text,
				@"SELECT * FROM SECPermissions",
				permissionTable);

			return permissionTable; 
		}
			
		/// <summary>
		/// Get all permissions for user
		/// </summary>
		/// <param name="username"></param>
		/// <returns>all permissions for user</returns>
		public DSSecurity.SECPermissionsDataTable GetPermissionsForUser(string username)
		{
			DSSecurity.SECPermissionsDataTable permissionTable = new DSSecurity.SECPermissionsDataTable();

			// The left outer joins start from SECUsers, so a user who exists but has no roles, or
			// whose roles have no permissions, still yields one row with every p column null. An
			// unknown user name yields no rows. DISTINCT folds a permission granted through
			// several roles into one row.
			SqlHelper.FillDataTable(sqlConn,CommandType.Text,
				@"SELECT DISTINCT p.* FROM SECUsers u LEFT OUTER JOIN  SECRoleUserRelation re ON u.UserId = re.UserId LEFT OUTER JOIN   SECPermissionRoleRelation pe  ON re.RoleId = pe.RoleID LEFT OUTER JOIN  
                                                                                SECPermissions p ON pe.PermissionID = p.ID WHERE u.UserName = @username",
				permissionTable,
				new SqlParameter("@username",username));  
			
			return permissionTable;
		}



		/// <summary>
		/// Get all permissions for user
		/// </summary>
		/// <param name="userId"></param>
		/// <returns>all permissions for user</returns>
		public DSSecurity.SECPermissionsDataTable GetPermissionsForUser(Guid userId)
		{
			DSSecurity.SECPermissionsDataTable permissionTable = new DSSecurity.SECPermissionsDataTable();

			// Starts from SECRoleUserRelation, so a user with no role links gives no rows at all,
			// while a linked role without permissions gives a row of nulls.
			SqlHelper.FillDataTable(sqlConn,CommandType.Text,
				@"SELECT DISTINCT p.* FROM SECRoleUserRelation re LEFT OUTER JOIN   SECPermissionRoleRelation pe  ON re.RoleId = pe.RoleID LEFT OUTER JOIN  
                                                                                SECPermissions p ON pe.PermissionID = p.ID WHERE re.UserId = @userId",
				permissionTable,
				new SqlParameter("@userId",userId));  
			
			return permissionTable;
		}

		/// <summary>
		/// Get all permissions for role
		/// </summary>
		/// <param name="rolename"></param>
		/// <returns></returns>
		public DSSecurity.SECPermissionsDataTable GetPermissionsForRole(string rolename)
		{
			DSSecurity.SECPermissionsDataTable permissionTable = new DSSecurity.SECPermissionsDataTable();
			// A role with that name but no permissions gives one all-null row; an unknown role
			// name gives no rows.
			SqlHelper.FillDataTable(sqlConn,CommandType.Text,
				@"SELECT DISTINCT p.* FROM SECRoles r  LEFT OUTER JOIN   SECPermissionRoleRelation re  ON r.ID = re.RoleID LEFT OUTER JOIN  
                                                                                SECPermissions p ON re.PermissionID = p.ID WHERE r.Name = @rolename",
				permissionTable,
				new SqlParameter("@rolename",rolename));

			return permissionTable;    
		}

		/// <summary>
		/// Get all permissions for role
		/// </summary>
		/// <param name="roleId"></param>
		/// <returns></returns>
		public DSSecurity.SECPermissionsDataTable GetPermissionsForRole(int roleId)
		{
			DSSecurity.SECPermissionsDataTable permissionTable = new DSSecurity.SECPermissionsDataTable();
			// No SECRoles lookup here: only the relation rows for the role ID are read, so an ID
			// with no relation rows gives an empty table.
			SqlHelper.FillDataTable(sqlConn,CommandType.Text,
				@"SELECT DISTINCT p.* FROM SECPermissionRoleRelation re LEFT OUTER JOIN  
                                                                                SECPermissions p ON re.PermissionID = p.ID WHERE re.RoleId = @RoleId",
				permissionTable,
				new SqlParameter("@RoleId",roleId));

			return permissionTable;    
		}


		/// <summary>
		/// Add new permission
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public bool Insert(DSSecurity.SECPermissionsRow row)
		{
			return Insert(row,null);
		}

		public bool Insert(DSSecurity.SECPermissionsRow row,SqlTransaction tran)
		{
			// A null row returns false before any database call.
			if ( row == null )
				return false;

			int ret = 0;
			// Without a transaction the statement runs on the shared connection; with one it runs
			// inside that transaction, which is how the table-level Insert groups its rows.
			if (tran == null)
			{
				ret = SqlHelper.ExecuteNonQuery(
					sqlConn,CommandType.Text,
					@"INSERT INTO SECPermissions(ID,FunctionKey,Name,Description,Type,ParentID,IsStop)
                                                                       VALUES(@ID,@FunctionKey,@Name,@Description,@Type,@ParentID,@isStop)",
					new SqlParameter("@ID",row.ID),
					new SqlParameter("@FunctionKey",row.FunctionKey),
					new SqlParameter("@Name",row.Name),	
					new SqlParameter("@Description",row.Description),
					new SqlParameter("@Type",row.Type),
					new SqlParameter("@ParentID",row.ParentID),
					new SqlParameter("@isStop",row.IsStop));

			}
			else 
			{
				ret = SqlHelper.ExecuteNonQuery(
					tran,CommandType.Text,
					@"INSERT INTO SECPermissions(ID,FunctionKey,Name,Description,Type,ParentID,IsStop)
                                                                       VALUES(@ID,@FunctionKey,@Name,@Description,@Type,@ParentID,@isStop)",
					new SqlParameter("@ID",row.ID),
					new SqlParameter("@FunctionKey",row.FunctionKey),
					new SqlParameter("@Name",row.Name),
					new SqlParameter("@Description",row.Description),
					new SqlParameter("@Type",row.Type),
					new SqlParameter("@ParentID",row.ParentID),
					new SqlParameter("@isStop",row.IsStop));
			}



			// Success means exactly one inserted row; any other count gives false.
			if (ret == 1)
				return true;

			return false;
		}

		/// <summary>
		/// Insert multiple permission.
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public bool Insert(DSSecurity.SECPermissionsDataTable table)
		{
			// A null or empty table returns false without opening the connection.
			if (table == null || table.Count == 0)
				return false;

			SqlTransaction tran = null;
			try 
			{
				sqlConn.Open();
				tran = sqlConn.BeginTransaction();
				
				foreach (DSSecurity.SECPermissionsRow row in table)
				{
					// The first row that does not insert exactly once rolls back every earlier row
					// of this call and ends with false.
					if ( !Insert(row,tran) )
					{
						tran.Rollback();
						return false;
					}
				}

				tran.Commit();
			}
				
			catch 
			{
				// Any exception from opening, beginning or inserting lands here; tran is still
				// null if the failure came before BeginTransaction, so there is nothing to roll
				// back.
				if (tran != null)
					tran.Rollback();
				return false;
			}
			finally 
			{
				// Runs on every path, including the early return inside the loop, so the
				// connection is closed before the method returns.
				sqlConn.Close();
			}
			return true;
		}



		/// <summary>
		/// Delete a permission
		/// </summary>
		/// <param name="id"></param>
		/// <returns>Success or not</returns>
		public bool Delete(int id)
		{
			// Returns true only when one row matched the ID; an unknown ID deletes nothing and
			// gives false.
			int ret = SqlHelper.ExecuteNonQuery(sqlConn,CommandType.Text,
				@"DELETE SECPermissions WHERE ID = @id",
				new SqlParameter("@id",id));

			if (ret == 1)
				return true;

			return false;
		}

		/// <summary>
		/// Modify the permission.PermissionID is the same between attributes.
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		public bool Update(DSSecurity.SECPermissionsRow row)
		{
			return Update(row,null);
		}

		public bool Update(DSSecurity.SECPermissionsRow row,SqlTransaction tran)
		{
			if ( row == null )
				return false;

			string sqlText = @"UPDATE SECPermissions SET FunctionKey = @FunctionKey,Name=@Name,Description = @Description,
                                            Type = @Type,ParentID = @ParentID,IsStop = @IsStop
                                                      WHERE ID=@ID";
			// Every column but ID is overwritten from the row; ID only selects which record
			// changes.
			SqlParameter[] ps = {
									new SqlParameter("@ID",row.ID),
									new SqlParameter("@FunctionKey",row.FunctionKey),
									new SqlParameter("@Name",row.Name),
									new SqlParameter("@Description",row.Description),
									new SqlParameter("@Type",row.Type),
									new SqlParameter("@ParentID",row.ParentID),
									new SqlParameter("@isStop",row.IsStop)
								};
			int ret ;
			// Same branch as in Insert: the transaction overload lets the table-level Update group
			// its rows.
			if (tran == null)
			{
				ret = SqlHelper.ExecuteNonQuery(sqlConn,CommandType.Text,sqlText,ps);
			}
			else 
			{
				ret = SqlHelper.ExecuteNonQuery(tran,CommandType.Text,sqlText,ps);
			}

			// An ID with no record updates zero rows and so returns false.
			if (ret == 1)
				return true;
			
			return false;
 
		}

		/// <summary>
		/// Modify multiple permission
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public bool Update(DSSecurity.SECPermissionsDataTable table)
		{
			if (table == null || table.Count == 0)
				return false;


			SqlTransaction tran = null;
			try 
			{
				sqlConn.Open();
				tran = sqlConn.BeginTransaction();
				
				foreach (DSSecurity.SECPermissionsRow row in table)
				{
					// Any row whose update does not affect exactly one record rolls back the whole
					// batch, for example a row whose ID is not in the table.
					if ( !Update(row,tran) )
					{
						tran.Rollback();
						return false;
					}
				}

				tran.Commit();
			}
				
			catch 
			{
				// Rolls back only when the transaction was started; a failure in Open leaves tran
				// null.
				if (tran != null)
					tran.Rollback();
				return false;
			}
			finally 
			{
				sqlConn.Close();
			}
			return true;			


		}

		/// <summary>
		/// Both statements take the same two parameters, so Relate can run either one over the same
		/// pair list.
		/// </summary>
		private const string ASSIGN_SQL = "INSERT INTO SECPermissionRoleRelation(RoleID,PermissionID) VALUES(@roleId,@permissionId)";
		private const string UNASSIGN_SQL = "DELETE SECPermissionRoleRelation WHERE RoleID = @roleId AND PermissionID = @permissionId";

		/// <summary>
		/// Assigns or cancels each permission for each role, all in one transaction.
		/// </summary>
		private bool Relate(string sql, int[] roleIds, int[] permissionIds)
		{
			// Builds one parameter set per role and permission pair; for example roles {1, 2} and
			// permissions {10, 11, 12} give six sets, (1,10) through (2,12). A null array throws
			// NullReferenceException in the foreach.
			System.Collections.Generic.List<SqlParameter[]> pairs = new System.Collections.Generic.List<SqlParameter[]>();
			foreach (int roleId in roleIds)
				foreach (int permissionId in permissionIds)
					pairs.Add(new SqlParameter[] { new SqlParameter("@roleId", roleId), new SqlParameter("@permissionId", permissionId) });

			// The statement and the pair list go to SqlHelper together, and its boolean result is
			// returned unchanged.
			return SqlHelper.ExecuteNonQueryInTransaction(sqlConn, CommandType.Text, sql, pairs);
		}

		/// <summary>
		/// Assign a set of permissions to a role
		/// </summary>
		/// <param name="roleid"></param>
		/// <param name="permissionIds"></param>
		/// <returns></returns>
		public bool Assign(int roleid,int[] permissionIds)
		{
			// Wraps the single role in a one-element array so Relate pairs it with every
			// permission ID.
			return Relate(ASSIGN_SQL, new int[] { roleid }, permissionIds);
		}

		/// <summary>
		/// Assign a permission to a set of roles
		/// </summary>
		/// <param name="roleIds"></param>
		/// <param name="permissionId"></param>
		/// <returns></returns>
		public bool Assign(int[] roleIds,int permissionId)
		{
			// Wraps the single permission so each role in roleIds is paired with it.
			return Relate(ASSIGN_SQL, roleIds, new int[] { permissionId });
		}

		/// <summary>
		/// Cancel a set of permissions from a role
		/// </summary>
		/// <param name="roleid"></param>
		/// <param name="permissionIds"></param>
		/// <returns></returns>
		public bool UnAssign(int roleid,int[] permissionIds)
		{
			return Relate(UNASSIGN_SQL, new int[] { roleid }, permissionIds);
		}

		/// <summary>
		/// Cancel a permission from a set of roles
		/// </summary>
		/// <param name="roleIds"></param>
		/// <param name="permissionId"></param>
		/// <returns></returns>
		public bool UnAssign(int[] roleIds,int permissionId)
		{
			return Relate(UNASSIGN_SQL, roleIds, new int[] { permissionId });
		}
		
	} // class Permissions
}
