/*
 * Reads and writes the SECUsers table and the SECRoleUserRelation link table through SqlHelper,
 * using parameterized SQL text on one SqlConnection built from the constructor's connection
 * string. Each lookup fills a new typed SECUsersDataTable. Single-row writes report success from
 * the affected row count. Update replays a whole table of row changes inside one transaction. The
 * role methods expand role and user id lists into every pair and run them together in a
 * transaction. Only Update opens and closes the connection itself; every other method hands it to
 * SqlHelper.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using ZalroVia.Business.Security.Data;

using ZalroVia.Common.DataAccess;
using ZalroVia.Common.DataAccess.Sql;

namespace ZalroVia.Business.Security.Sql
{
    /// <summary>
    /// Derives from MarshalByRefObject, so a caller in another application domain holds a proxy and
    /// the queries run where the object lives.
    /// </summary>
    public class Users : MarshalByRefObject
    {
        /// <summary>
        /// Created once and shared by every method on this instance; Update opens and closes it
        /// explicitly, the other methods pass it to SqlHelper.
        /// </summary>
        private SqlConnection sqlConn;

        public Users(String dbConnectionString)
        {
            // Building the SqlConnection does not open it; the first query or Update does.
            sqlConn = new SqlConnection(dbConnectionString);
        }

        #region 查询/统计用户信息
        /// <summary>
        /// 根据登陆名返回用户信息
        /// </summary>
        /// <returns></returns>
        public DSSecurity.SECUsersRow GetUserByCode(String usrCode)
        {
            DSSecurity.SECUsersDataTable userTable = new DSSecurity.SECUsersDataTable();

            // UserName is not required to be unique here. When several rows match, the first row
            // filled is returned, and null when none match, so callers must check for null.
            SqlHelper.FillDataTable(sqlConn, CommandType.Text, "SELECT * FROM SECUsers WHERE UserName = @usrCode",
                                    userTable, new SqlParameter("@usrCode", usrCode));

            // 返回第一个用户
            if (userTable.Count > 0)
                return userTable[0];

            return null;
        }

        /// <summary>
        /// 根据电子邮件返回用户信息
        /// </summary>
        /// <returns></returns>
        public DSSecurity.SECUsersRow GetUserByEmail(String email)
        {
            DSSecurity.SECUsersDataTable userTable = new DSSecurity.SECUsersDataTable();

            // Same lookup by Email: the first matching row, or null when no user has that address.
            SqlHelper.FillDataTable(sqlConn, CommandType.Text, "SELECT * FROM SECUsers WHERE Email = @usrEmail",
                                    userTable, new SqlParameter("@usrEmail", email));

            // 返回第一个用户
            if (userTable.Count > 0)
                return userTable[0];

            return null;
        }
        #endregion

        #region 修改用户密码
        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <param name="username">用户登录名</param>
        /// <param name="newPassword">新密码</param>
        /// <param name="oldPassword">旧密码</param>
        /// <returns></returns>
        public Boolean ChangePassword(String username, String oldPassword, String newPassword)
        {
            // The WHERE clause needs both the login name and the current password to match. For
            // example, 'alice' with a stale old password matches 0 rows, nothing changes and the
            // method returns false.
            int effectedRowCount = SqlHelper.ExecuteNonQuery(sqlConn, CommandType.Text,
                                    "UPDATE SECUsers SET Password = @newPwd WHERE UserName = @usrCode AND Password = @oldPwd;",
                                    new SqlParameter("@usrCode", username), new SqlParameter("@oldPwd", oldPassword),
                                    new SqlParameter("@newPwd", newPassword));

            // Only exactly one affected row counts as success; if two rows shared that name and
            // password, both are updated yet false is returned.
            if (effectedRowCount == 1)
                return true;

            return false;
        }
        #endregion

        #region 按角色查找用户
        /// <summary>
        /// 返回所有的用户信息
        /// </summary>
        /// <returns></returns>
        public DSSecurity.SECUsersDataTable GetAllUsers()
        {
            DSSecurity.SECUsersDataTable userTable = new DSSecurity.SECUsersDataTable();

            // Loads the whole table in one round trip, with no filter or paging.
            SqlHelper.FillDataTable(sqlConn, CommandType.Text, "SELECT * FROM SECUsers ", userTable);

            return userTable;
        }

        /// <summary>
        /// 返回属于指定角色的所有用户信息
        /// </summary>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public DSSecurity.SECUsersDataTable GetUsersInRole(int roleID)
        {
            DSSecurity.SECUsersDataTable userTable = new DSSecurity.SECUsersDataTable();

            // Starts from the relation rows and left-joins users. A relation whose UserID has no
            // matching user still yields a row with null user columns, and an unknown roleID
            // yields an empty table.
            SqlHelper.FillDataTable(sqlConn, CommandType.Text, @"SELECT      u.* 
                    FROM     SECRoleUserRelation AS re LEFT OUTER JOIN SECUsers AS u ON re.UserID = u.UserId
                        WHERE     (re.RoleID = @rolID) ",
                                    userTable, new SqlParameter("@rolID", roleID));

            return userTable;
        }

        /// <summary>
        /// 返回属于指定角色的所有用户信息
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public DSSecurity.SECUsersDataTable GetUsersInRole(String roleName)
        {
            DSSecurity.SECUsersDataTable userTable = new DSSecurity.SECUsersDataTable();

            // The WHERE on r.Name drops relation rows with no matching role, so the first LEFT
            // JOIN behaves as an inner join. If two roles share a name, the users of both are
            // returned.
            SqlHelper.FillDataTable(sqlConn, CommandType.Text, @"SELECT      u.* 
                    FROM     SECRoleUserRelation AS re LEFT OUTER JOIN SECRoles AS r ON re.RoleID = r.ID 
                        LEFT OUTER JOIN SECUsers AS u ON re.UserID = u.UserId
                        WHERE     (r.Name = @rolName) ",
                                    userTable, new SqlParameter("@rolName", roleName));

            return userTable;
        }
        #endregion

        #region 添加、删除、修改用户信息
        /// <summary>
        /// 添加新用户信息
        /// </summary>
        /// <param name="usrRow"></param>
        /// <returns>返回True表示操作成功，否则返回False</returns>
        public Boolean Insert(DSSecurity.SECUsersRow usrRow)
        {
            // Writes UserName, FriendName, Password and Description from the row; UserId is not
            // among the columns, unlike the Added case in Update, which supplies it.
            int effectedRowCount = SqlHelper.ExecuteNonQuery(sqlConn, CommandType.Text,
                                ("INSERT INTO SECUsers(UserName,FriendName,Password,Description) "
                                + "VALUES (@usrCode,@usrName,@usrPassword,@usrDescribe)"),
                                new SqlParameter("@usrCode", usrRow.UserName),
                                new SqlParameter("@usrName", usrRow.FriendName),
                                new SqlParameter("@usrPassword", usrRow.Password),
                                new SqlParameter("@usrDescribe", usrRow.Description));

            // True only when exactly one row was inserted; exceptions from the statement are not
            // caught in this method and reach the caller.
            if (effectedRowCount == 1)
                return true;

            return false;
        }

        /// <summary>
        /// 根据用户ID删除用户信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>返回True表示操作成功，否则返回False</returns>
        public Boolean Delete(Guid userId)
        {
            // 验证数据有效性
            if (userId == Guid.Empty)
                return false;

            // An empty Guid is rejected before any SQL runs. After that, true is returned whenever
            // the statement runs, even if no row had that id, so the result says the delete was
            // issued, not that a row was removed.
            SqlHelper.ExecuteNonQuery(sqlConn, CommandType.Text,
                                      "DELETE SECUsers WHERE UserId = @userId",
                                      new SqlParameter("@userId", userId));

            return true;
        }

        /// <summary>
        /// 根据用户名删除用户信息
        /// </summary>
        /// <param name="username"></param>
        /// <returns>返回True表示操作成功，否则返回False</returns>
        public Boolean Delete(String username)
        {
            // 验证数据有效性
            if (String.IsNullOrEmpty(username))
                return false;

            // Null or empty names return false. As with the id overload, a true result does not
            // depend on how many rows were deleted.
            SqlHelper.ExecuteNonQuery(sqlConn, CommandType.Text,
                                      "DELETE SECUsers WHERE UserName = @username",
                                      new SqlParameter("@username", username));

            return true;
        }

        /// <summary>
        /// 将变化过的数据应用到数据库
        /// </summary>
        /// <param name="usrTable"></param>
        public void Update(DSSecurity.SECUsersDataTable usrTable)
        {
            // 验证参数
            if (usrTable == null || usrTable.Count < 1)
                return;

            // Opened here rather than inside SqlHelper because BeginTransaction needs an open
            // connection and every statement below must share the one transaction.
            sqlConn.Open();
            // 启动一个事务
            SqlTransaction trans = sqlConn.BeginTransaction();

            try
            {
                // Rows are replayed in table order. Unchanged rows match no case and send no
                // statement.
                foreach (DSSecurity.SECUsersRow row in usrTable)
                {
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            #region 添加处理
                            // Only UserId, UserName and FriendName are inserted, so the Password
                            // and Description of a new row are not written by this path.
                            SqlHelper.ExecuteNonQuery(trans, CommandType.Text,
                                            @"INSERT INTO SECUsers(UserId,UserName,FriendName) VALUES(@id,@username,@friendname)",
                                            new SqlParameter("@id", row.UserId),
                                            new SqlParameter("@username", row.UserName),
                                            new SqlParameter("@friendname", row.FriendName));
                            #endregion
                            break;
                        case DataRowState.Modified:
                            // The key is read from the Original version, so a row whose UserId was
                            // edited still updates the record it was loaded as. All other columns
                            // are written with their current values.
                            SqlHelper.ExecuteNonQuery(trans, CommandType.Text,
                                            @"UPDATE SECUsers SET UserName = @username,FriendName = @friendname,Password = @password,Description = @description WHERE UserId = @id",
                                            new SqlParameter("@id", row["UserId", DataRowVersion.Original]),
                                            new SqlParameter("@username", row.UserName),
                                            new SqlParameter("@friendname", row.FriendName),
                                            new SqlParameter("@password", row.Password),
                                            new SqlParameter("@description", row.Description));
                            break;
                        case DataRowState.Deleted:
                            // Reading current values of a Deleted row throws, so the Original
                            // UserId is the only way to get its key.
                            SqlHelper.ExecuteNonQuery(trans, CommandType.Text,
                                            "DELETE SECUsers WHERE UserId = @id",
                                            new SqlParameter("@id", row["UserId", DataRowVersion.Original]));
                            break;
                    }
                }

                // 事务提交
                trans.Commit();
            }
            catch
            {
                // 发生了异常，取消事务，并将异常交给调用者
                trans.Rollback();
                // Rollback undoes every statement sent in this call; the bare throw rethrows the
                // original exception with its stack trace intact.
                throw;
            }
            finally
            {
                if (sqlConn != null)
                {
                    // Runs after both commit and rollback, leaving the connection closed for the
                    // next call on this instance.
                    sqlConn.Close();
                }
            }
        }
        #endregion

        #region 实现用户与角色关联和解除关联操作
        private const String ASSIGN_SQL = "INSERT INTO SECRoleUserRelation(UserId,RoleId) VALUES(@userId,@roleId)";
        private const String UNASSIGN_SQL = "DELETE SECRoleUserRelation WHERE UserId = @userId AND RoleId = @roleId";

        /// <summary>
        /// 在一个事务中对每个角色与每个用户执行关联或解除关联
        /// </summary>
        private bool Relate(String sql, int[] roleIds, Guid[] userIds)
        {
            // Builds one parameter set per role and user pair. For example, roleIds {3, 5} with
            // users {a, b} give (3,a), (3,b), (5,a), (5,b): four runs of the same statement. Empty
            // arrays give an empty list, and a null array throws at its foreach.
            System.Collections.Generic.List<SqlParameter[]> pairs = new System.Collections.Generic.List<SqlParameter[]>();
            foreach (int roleId in roleIds)
                foreach (Guid userId in userIds)
                    pairs.Add(new SqlParameter[] { new SqlParameter("@userId", userId), new SqlParameter("@roleId", roleId) });

            // Every pair runs inside one transaction through SqlHelper, and its bool result is
            // returned unchanged.
            return SqlHelper.ExecuteNonQueryInTransaction(sqlConn, CommandType.Text, sql, pairs);
        }

        /// <summary>
        /// 将若干用户与指定角色关联
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public bool Assign(int roleId, Guid[] userIds)
        {
            // The single role is wrapped in a one-element array, so the pairs are that role with
            // each listed user.
            return Relate(ASSIGN_SQL, new int[] { roleId }, userIds);
        }

        /// <summary>
        /// 将指定用户与若干角色关联
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public bool Assign(int[] roleId, Guid userIds)
        {
            // The single user is wrapped in a one-element array, so the pairs are that user with
            // each listed role.
            return Relate(ASSIGN_SQL, roleId, new Guid[] { userIds });
        }

        /// <summary>
        /// 将若干用户与指定角色解除关联
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public bool UnAssign(int roleId, Guid[] userIds)
        {
            // Same pairing as Assign, but each pair deletes its link row; a pair with no existing
            // link matches no row.
            return Relate(UNASSIGN_SQL, new int[] { roleId }, userIds);
        }

        /// <summary>
        /// 将指定用户与若干角色解除关联
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public bool UnAssign(int[] roleId, Guid userIds)
        {
            // One user against each listed role, deleting each matching link within the shared
            // transaction.
            return Relate(UNASSIGN_SQL, roleId, new Guid[] { userIds });
        }
        #endregion
    }
}
