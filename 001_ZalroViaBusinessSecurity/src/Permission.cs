using System.Collections.Generic;
using ZalroVia.Business.Security.Data;

namespace ZalroVia.Business.Security
{
	/// <summary>
	/// Permission service
	/// </summary>
	public class Permission : IPermissionProvider
	{
		/// <summary>
		/// Connection string, connecting to database
		/// </summary>
		private string ConnString;

		/// <summary>
		/// Default constructor
		/// </summary>
		public Permission() : this(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connString">Connection string; null takes the current account set's</param>
		public Permission(string connString)
		{
			if (connString == null)
				ConnString = ZalroVia.Business.SystemFramework.AppProfile.CurrentAccSet.ConnectionString;
			else
				ConnString = connString;
		}

		/// <summary>
		/// Read users' all permissions, which are saved in a Dictionary
		/// Key indicates Function key "FunctionKey", 
		/// Value indicates access qualification, 
		/// True indicates accessible, while false denotes the opposite
		/// </summary>
		/// <param name="username">User name</param>
		/// <returns>Permission set of the specific user</returns>
		Dictionary<string, bool> IPermissionProvider.GetPermissions(string username)
		{
			Dictionary<string, bool> permissions = new Dictionary<string, bool>();
			foreach (DSSecurity.SECPermissionsRow row in new Sql.Permissions(ConnString).GetPermissionsForUser(username))
			{
				// A user without permissions gives one all-null row.
				if (row.IsNull("FunctionKey"))
					continue;
				permissions[row.FunctionKey] = !row.IsStop;
			}
			return permissions;
		}


	} // class Permission
}
