using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using ZalroVia.Business.Security;
using ZalroVia.Business.Security.Data;
using ZalroVia.Business.SystemFramework;

namespace Demo
{
	/// <summary>
	/// The README's example, the host's part on a client:
	/// DemoClient &lt;account set code&gt; &lt;user name&gt; &lt;password&gt; [admin password, "admin" if left out]
	/// </summary>
	public static class DemoClient
	{
		public static int Main(string[] args)
		{
			BizApplication.Init(new ApplicationInfo { Name = "Demo", Title = "Demo" });
			LoginKeyGener key = LoginKeyGener.GetLoginKeyGener();
			key.LoginName = "admin";
			key.Password = args.Length > 3 ? args[3] : "admin";
			AppProfile.ServerInfo.LoginKey = key.LoginKey;
			if (!AppManager.Connect())
			{
				Console.WriteLine("Connect failed: the server refused the login key.");
				return 1;
			}
			try
			{
				foreach (AccountSet set in AppManager.GetAccountSets())
					Console.WriteLine("Account set: " + set.Code + " " + set.Name);
				AppManager.SelectAccSet(args[0]);
				Console.WriteLine("CurrentAccSet: " + AppProfile.CurrentAccSet.Code + " at " + AppProfile.CurrentAccSet.TcpUrl);

				AddDemoUser(args[1], args[2]);
				ZalroViaPrincipal.Login(args[1], args[2], false);
				IPrincipal principal = Thread.CurrentPrincipal;
				Console.WriteLine("User: " + principal.Identity.Name + ", authenticated: " + principal.Identity.IsAuthenticated);
				foreach (DSSecurity.SECRolesRow role in new Role().GetData())
					Console.WriteLine("  IsInRole(" + role.Name + "): " + principal.IsInRole(role.Name));
				foreach (KeyValuePair<string, bool> permission in ZalroViaPrincipal.PermissionProvider.GetPermissions(args[1]))
					Console.WriteLine("  Permission " + permission.Key + ": " + permission.Value);

				AppManager.MainEx(typeof(DemoMain));
				return 0;
			}
			catch (ApplicationException e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}
			finally
			{
				AppManager.DisCounnect();
			}
		}

		/// <summary>
		/// A user not yet in the database, in role DemoUsers; on a new database also the roles DemoUsers and
		/// DemoAdmins, and the permissions of DemoUsers: Demo.Open and Demo.Delete, the latter stopped.
		/// </summary>
		private static void AddDemoUser(string name, string password)
		{
			User user = new User();
			if (user.GetUser(name) != null)
				return;
			DSSecurity.SECUsersRow userRow = (DSSecurity.SECUsersRow)new DSSecurity.SECUsersDataTable().NewRow();
			userRow.UserName = name;
			userRow.Password = password;
			user.Add(userRow);

			Role role = new Role();
			if (role.GetRoleByName("DemoUsers") != null)
			{
				role.AddUsersToRoles(new[] { name }, new[] { "DemoUsers" });
				Console.WriteLine("Added user " + name + " in role DemoUsers.");
				return;
			}
			string[] roles = { "DemoUsers", "DemoAdmins" };
			for (int i = 0; i < roles.Length; i++)
			{
				DSSecurity.SECRolesRow roleRow = (DSSecurity.SECRolesRow)new DSSecurity.SECRolesDataTable().NewRow();
				roleRow.ID = i + 1;
				roleRow.Name = roles[i];
				role.Add(roleRow);
			}
			role.AddUsersToRoles(new[] { name }, new[] { "DemoUsers" });

			DSSecurity.SECPermissionsDataTable permissions = new DSSecurity.SECPermissionsDataTable();
			string[] keys = { "Demo.Open", "Demo.Delete" };
			for (int i = 0; i < keys.Length; i++)
			{
				DSSecurity.SECPermissionsRow row = (DSSecurity.SECPermissionsRow)permissions.NewRow();
				row.ID = i + 1;
				row.FunctionKey = keys[i];
				row.Name = keys[i];
				row.Type = 0;
				row.ParentID = 0;
				row.IsStop = i == 1;
				permissions.Rows.Add(row);
			}
			ZalroVia.Business.Security.Sql.Permissions sqlPermissions = new ZalroVia.Business.Security.Sql.Permissions(AppProfile.CurrentAccSet.ConnectionString);
			sqlPermissions.Insert(permissions);
			sqlPermissions.Assign(1, new[] { 1, 2 });
			Console.WriteLine("Added user " + name + " with its roles and permissions to the new database.");
		}
	}

	/// <summary>
	/// The example's main class: AppManager.MainEx creates it in a new AppDomain, where the account set's
	/// remote classes are registered.
	/// </summary>
	public class DemoMain : MarshalByRefObject
	{
		public DemoMain(AppManager manager)
		{
			Console.WriteLine("Main started in AppDomain " + AppDomain.CurrentDomain.FriendlyName);
			// through a local: Mono's JIT runs a call made on "new AccountSetName()" itself in place, past the proxy
			AccountSetName accountSet = new AccountSetName();
			Console.WriteLine("The account set's domain answers: " + accountSet.Name());
		}
	}
}
