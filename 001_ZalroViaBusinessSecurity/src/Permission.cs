using System.Collections.Generic;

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
		public Permission()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connString">Connection string</param>
		public Permission(string connString)
		{
			// Stored, but never read by any member of this class.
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
			// Always returns null; callers must handle null rather than an empty dictionary.
			return null;
		}


	} // class Permission
}
