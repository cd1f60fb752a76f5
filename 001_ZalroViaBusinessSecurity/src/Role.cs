/*
 * Wraps role storage behind a provider: Role passes its calls to one lazily built RoleServer,
 * which creates new Sql.Roles or Sql.Users objects on its connection string for each request. Role
 * also caches the full role table once in MyData, with a DataView over it, and Save pushes only
 * that table's pending edits before accepting them. The connection string is fixed when the
 * instance is built, so all later calls on it use the same database.
 */
using System;
using System.Data;
using System.Configuration.Provider;
using static ZalroVia.Business.Security.Data.DSSecurity;
namespace ZalroVia.Business.Security
{
    [ProviderDescription("Role Provider")]
    public class Role: ProviderBase, IRoleProvider
	{		
		/// <summary>
		/// The parameterless form lets reflection-based creation and the fallback in
		/// ZalroViaPrincipal build a Role that uses the current account set's connection.
		/// </summary>
		public Role():this(null)
		{
		}
		public Role(string connStr)
		{
			// The account set's connection string is read once here; if the current account set
			// changes later, this instance keeps the old string.
			if (connStr == null)
				ConnString = ZalroVia.Business.SystemFramework.AppProfile.CurrentAccSet.ConnectionString;
			else
				ConnString = connStr;
		}
		/// <summary>
		/// Built over MyData on first read of MyDataView, so reading the view also loads the table.
		/// </summary>
		private DataView		_MyDataView;
        /// <summary>
        /// The cached table and the server belong to the instance and its connection string.
        /// </summary>
        private SECRolesDataTable _MyData;
		private RoleServer _MyServer;
		string ConnString;
		#region & 操作 Role: Add, Delete. &
    public bool Add(SECRolesRow row)
	{
		return this.MyServer.Add(row);
	}

	public bool Delete(int roleID)
	{
		return this.MyServer.Delete(roleID);
	}

    public bool Delete(string roleName)
    {
        return this.MyServer.Delete(roleName);
    }

	public bool AddUsersToRoles(string [] usernames, string [] roleNames)
	{
		return this.MyServer.AddUsersToRoles(usernames, roleNames);
	}
	#endregion

		#region & Server Agent &
		/// <summary>
		/// Created on first use and then reused by every later call on this instance, all sharing
		/// ConnString.
		/// </summary>
		private RoleServer MyServer
		{
			get
			{
				if (_MyServer == null) 
				{
					_MyServer = new RoleServer(ConnString);
				}
				return _MyServer;
			}
		}

		public SECRolesDataTable GetData()
		{
			return MyServer.GetData();
		}

        public SECRolesDataTable GetRolesForUser(string userCode)
        {
            return MyServer.GetRolesForUser(userCode);
        }

        public SECRolesRow GetRoleByName(string roleName)
        {
            return MyServer.GetRoleByName(roleName);
        }

        public bool RemoveUsersFromRoles(string[] userCodes, string[] roleNames)
        {
            return MyServer.RemoveUsersFromRoles(userCodes, roleNames);
        }

        public bool IsUserInRole(string userName, string roleName)
        {
            return MyServer.IsUserInRole(userName, roleName);
        }

		/// <summary>
		/// A DataView stays live over its table, so edits made to MyData show through it without
		/// rebuilding the view.
		/// </summary>
		public System.Data.DataView MyDataView
		{
			get
			{
				if (_MyDataView == null) 
				{
					_MyDataView = new DataView(MyData);
				}

				return _MyDataView;
			}
		}

        /// <summary>
        /// Loaded once for this instance; later changes in the database are not seen in it.
        /// </summary>
        public SECRolesDataTable MyData
		{
			get
			{
				if (_MyData == null)
				{
					_MyData = GetData();
				}
				return _MyData;
			}
		}


		/// <summary>
		/// Only changed rows are sent; GetChanges gives null when nothing has changed. Saved rows are
		/// accepted, so they are not sent again.
		/// </summary>
		public bool Save()
		{
			bool saved = Save(this.MyData.GetChanges() as SECRolesDataTable);
			// On failure the edits stay pending in MyData, so the next Save sends them again.
			if (saved)
				this.MyData.AcceptChanges();
			return saved;
		}

        /// <summary>
        /// Sends the given table as it is and leaves MyData untouched; accepting its changes is
        /// left to the caller.
        /// </summary>
        public bool Save(SECRolesDataTable roleTable)
		{
			return MyServer.Save(roleTable);
		}
		#endregion

        #region IRoleProvider 成员

        SECRolesDataTable IRoleProvider.GetRolesForUser(string username)
        {
            return GetRolesForUser(username);
        }

        SECRolesDataTable IRoleProvider.GetRolesForUser(string username, Guid EnterpriseId)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }

    /// <summary>
    /// Holds only the connection string; each method makes a fresh Sql.Roles or Sql.Users object
    /// for that one call and keeps nothing between calls.
    /// </summary>
    internal class RoleServer: MarshalByRefObject
	{
		string ConnString;
		internal RoleServer(string connStr)
		{
			ConnString = connStr;
		}
		public SECRolesDataTable GetData()
		{
            return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).GetAllRoles();
		}

        public bool Save(SECRolesDataTable roleTable)
		{
            return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).Update(roleTable);
		}

		/// <summary>
		/// False when a user or a role is not found (nothing is changed then), or when an assignment fails.
		/// </summary>
		public bool AddUsersToRoles(string [] usernames, string [] roleNames)
		{
			ZalroVia.Business.Security.Sql.Users users = new ZalroVia.Business.Security.Sql.Users(this.ConnString);
			// A null usernames array fails here and a null roleNames array fails at its Length
			// below; an empty usernames array skips the user lookups and assignments and gives
			// true once every role name resolves.
			Guid[] userIds = new Guid[usernames.Length];
			for (int i = 0; i < usernames.Length; i++)
			{
				SECUsersRow user = users.GetUserByCode(usernames[i]);
				if (user == null)
					return false;
				userIds[i] = user.UserId;
			}

			int[] roleIds = new int[roleNames.Length];
			for (int i = 0; i < roleNames.Length; i++)
			{
				// Each role name is resolved through this class's own lookup, which opens a new
				// Sql.Roles per name.
				SECRolesRow role = GetRoleByName(roleNames[i]);
				if (role == null)
					return false;
				roleIds[i] = role.ID;
			}

			// Each user gets all role IDs in one Assign call. Example: users a and b with roles x
			// and y give two calls; if b's call fails the method returns false, and a's
			// assignment, already made, is not undone here.
			foreach (Guid userId in userIds)
			{
				if (!users.Assign(roleIds, userId))
					return false;
			}
			return true;
		}

        public bool Add(SECRolesRow row)
		{
			return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).Insert(row);
	
		}

		public bool Delete(int roleID)
		{
			return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).Delete(roleID);
		}

        public bool Delete(string roleName)
        {
            return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).Delete(roleName);
        }

        public SECRolesDataTable GetRolesForUser(string userCode)
        {
            return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).GetRolesForUser(userCode);
        }

        public SECRolesRow GetRoleByName(string roleName)
        {
            return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).GetRoleByName(roleName);
        }

        public bool RemoveUsersFromRoles(string[] userCodes, string[] roleNames)
        {
            return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).RemoveUsersFromRoles(userCodes, roleNames);
        }

        public bool IsUserInRole(string userName, string roleName)
        {
            return (new ZalroVia.Business.Security.Sql.Roles(this.ConnString)).IsUserInRole(userName, roleName);
        }

    }

}
