/*
 * Exercises the security library's User, Role, Users and Permissions classes against the shared
 * SQL Server database, which the constructor empties before every test. AddUsers and AddRoles seed
 * rows through the library itself. The tests then check login and the principal it produces, user
 * and role upkeep through the DataTable-based Save paths, and how permissions reach users through
 * their roles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using ZalroVia.Business.Security;
using ZalroVia.Business.Security.Data;
using ZalroVia.Business.SystemFramework;
using Xunit;

namespace ZalroVia.Business.Tests
{
	/// <summary>
	/// Jobs S1-S4 through the security library's own classes, on the SQL Server stand-in.
	/// </summary>
	[Collection("SqlServer")]
	public class SecurityTests
	{
		private readonly SqlServerFixture server;

		public SecurityTests(SqlServerFixture server)
		{
			this.server = server;
			server.Clear();
		}

		/// <summary>
		/// Each name n is added as user n with an upper-case friendly name and password n-pw, so a
		/// gives A and a-pw. Every Add must succeed.
		/// </summary>
		private User AddUsers(params string[] names)
		{
			User user = new User(server.ConnectionString);
			DSSecurity.SECUsersDataTable table = new DSSecurity.SECUsersDataTable();
			foreach (string name in names)
			{
				DSSecurity.SECUsersRow row = (DSSecurity.SECUsersRow)table.NewRow();
				row.UserName = name;
				row.FriendName = name.ToUpper();
				row.Password = name + "-pw";
				Assert.True(user.Add(row));
			}
			return user;
		}

		/// <summary>
		/// Role IDs follow the order of the names starting at 1, so later code can refer to r1 as 1
		/// and r2 as 2.
		/// </summary>
		private Role AddRoles(params string[] names)
		{
			Role role = new Role(server.ConnectionString);
			DSSecurity.SECRolesDataTable table = new DSSecurity.SECRolesDataTable();
			for (int i = 0; i < names.Length; i++)
			{
				DSSecurity.SECRolesRow row = (DSSecurity.SECRolesRow)table.NewRow();
				row.ID = i + 1;
				row.Name = names[i];
				Assert.True(role.Add(row));
			}
			return role;
		}

		[Fact]
		public void LoginGivesAPrincipalWithTheUsersRolesOnly()
		{
			// Init with Demo makes the principal's user provider resolve to SqlUsers.
			BizApplication.Init(new ApplicationInfo { Name = "Demo" });
			AddUsers("a", "b");
			Role role = AddRoles("r1", "r2");
			Assert.True(role.AddUsersToRoles(new[] { "a" }, new[] { "r1" }));
			Assert.Equal("SqlUsers", ((User)ZalroViaPrincipal.UserProvider).Name);

			ZalroViaPrincipal.Login("a", "a-pw", false);
			IPrincipal principal = Thread.CurrentPrincipal;
			Assert.IsType<ZalroViaPrincipal>(principal);
			Assert.Equal("a", principal.Identity.Name);
			Assert.True(principal.Identity.IsAuthenticated);
			Assert.True(principal.IsInRole("r1"));
			Assert.False(principal.IsInRole("r2"));
			// A later login replaces the current principal, but the earlier principal object keeps
			// a's roles.
			ZalroViaPrincipal.Login("b", "b-pw", false);
			Assert.False(Thread.CurrentPrincipal.IsInRole("r1"));
			Assert.True(principal.IsInRole("r1"));

			// With the last argument false, the message tells a wrong password apart from an
			// unknown name. With true, both cases give the same message.
			Assert.Equal("您输入的密码不正确！", Assert.Throws<SecurityException>(() => ZalroViaPrincipal.Login("a", "wrong", false)).Message);
			Assert.Equal("登录名“nobody”不存在！", Assert.Throws<SecurityException>(() => ZalroViaPrincipal.Login("nobody", "x", false)).Message);
			Assert.Equal("您输入的用户名或密码错误！", Assert.Throws<SecurityException>(() => ZalroViaPrincipal.Login("nobody", "x", true)).Message);
			Assert.Equal("您输入的用户名或密码错误！", Assert.Throws<SecurityException>(() => ZalroViaPrincipal.Login("a", "wrong", true)).Message);

			((ZalroViaPrincipal)principal).Logout();
			// Logout empties that principal's name and drops its authentication and roles.
			Assert.Equal("", principal.Identity.Name);
			Assert.False(principal.Identity.IsAuthenticated);
			Assert.False(principal.IsInRole("r1"));
			// Logging in as upper-case A must not throw, so the user name is matched without
			// regard to case.
			ZalroViaPrincipal.Login("A", "a-pw", false);
		}

		[Fact]
		public void UsersAreKeptChangedDeletedAndFoundByRole()
		{
			User user = AddUsers("a", "b", "c");
			Assert.Equal(3, user.GetUsers().Count);
			Assert.Equal("A", user.GetUser("a").FriendName);
			Assert.Null(user.GetUser("nobody"));

			// ChangePassword needs the current password, so b with a wrong one returns false.
			Assert.True(user.ChangePassword("a", "a-pw", "new"));
			Assert.False(user.ChangePassword("b", "wrong", "new"));
			Assert.True(user.ValidateUser("a", "new"));

			DataRow[] rows = user.MyData.Select("", "UserName");
			((DSSecurity.SECUsersRow)rows[0]).FriendName = "Changed";
			// Sorting by UserName puts a first and b second, so one Save renames a and deletes b.
			rows[1].Delete();
			user.Save();
			Assert.Equal("Changed", user.GetUser("a").FriendName);
			Assert.Null(user.GetUser("b"));
			DSSecurity.SECUsersRow added = (DSSecurity.SECUsersRow)user.MyData.NewRow();
			added.UserId = Guid.NewGuid();
			added.UserName = "d";
			user.MyData.Rows.Add(added);
			user.Save();
			user.Save();
			Assert.NotNull(user.GetUser("d"));
			DSSecurity.SECUsersRow clash = (DSSecurity.SECUsersRow)user.MyData.NewRow();
			clash.UserId = Guid.NewGuid();
			clash.UserName = "a";
			user.MyData.Rows.Add(clash);
			// A second row named a is rejected by the database, and Save lets the SqlException
			// through.
			Assert.Throws<SqlException>(() => user.Save());

			Role role = AddRoles("r1");
			Assert.True(role.AddUsersToRoles(new[] { "a", "c" }, new[] { "r1" }));
			// Role ID 1 is r1, the first name AddRoles was given.
			Assert.Equal(new[] { "a", "c" }, user.GetUsersInRole(1).Rows.Cast<DSSecurity.SECUsersRow>().Select(u => u.UserName).OrderBy(n => n));
			Assert.Equal(2, user.GetUsersInRole("r1").Count);

			Assert.True(user.Delete("c", false));
			Assert.Null(user.GetUser("c"));
		}

		[Fact]
		public void RolesAreAssignedRemovedSavedAndDeleted()
		{
			AddUsers("a", "b");
			Role role = AddRoles("r1", "r2", "r3");
			// r2 was the second name, so its ID is 2.
			Assert.Equal(2, role.GetRoleByName("r2").ID);
			Assert.Null(role.GetRoleByName("nobody"));

			Assert.True(role.AddUsersToRoles(new[] { "a", "b" }, new[] { "r1" }));
			// An unknown user or role makes the whole call return false.
			Assert.False(role.AddUsersToRoles(new[] { "nobody" }, new[] { "r2" }));
			Assert.False(role.AddUsersToRoles(new[] { "a" }, new[] { "nothing" }));
			Assert.True(role.IsUserInRole("a", "r1"));
			Assert.False(role.IsUserInRole("a", "r2"));
			Assert.Equal(new[] { "r1" }, role.GetRolesForUser("a").Rows.Cast<DSSecurity.SECRolesRow>().Select(r => r.Name));

			// Removing a from r2, which it never had, still returns true.
			Assert.True(role.RemoveUsersFromRoles(new[] { "a" }, new[] { "r1", "r2" }));
			Assert.False(role.IsUserInRole("a", "r1"));
			Assert.True(role.IsUserInRole("b", "r1"));

			DSSecurity.SECRolesDataTable roles = role.GetData();
			DataRow[] rows = roles.Select("", "ID");
			((DSSecurity.SECRolesRow)rows[0]).Description = "first";
			// Sorted by ID, row 0 is r1 and row 2 is r3, and only the changed rows are passed to
			// Save.
			rows[2].Delete();
			Assert.True(role.Save(roles.GetChanges() as DSSecurity.SECRolesDataTable));
			Assert.Equal("first", role.GetRoleByName("r1").Description);
			Assert.Null(role.GetRoleByName("r3"));

			Assert.True(role.Delete(1));
			Assert.True(role.Delete("r2"));
			Assert.Equal(0, role.GetData().Count);

			DSSecurity.SECRolesRow added = (DSSecurity.SECRolesRow)role.MyData.NewRow();
			added.ID = 4;
			added.Name = "r4";
			role.MyData.Rows.Add(added);
			Assert.True(role.Save());
			added.Description = "saved once";
			// The second Save updates the row that the first Save inserted.
			Assert.True(role.Save());
			Assert.Equal("saved once", role.GetRoleByName("r4").Description);
			// A connection to port 1 with a one-second timeout fails, and GetData raises
			// SqlException rather than returning an empty table.
			Assert.Throws<SqlException>(() => new Role("Data Source=127.0.0.1,1;User ID=sa;Password=sa;Encrypt=false;Connect Timeout=1").GetData());
		}

		[Fact]
		public void PermissionsAreAssignedToRolesAndGivenToTheirUsers()
		{
			BizApplication.Init(new ApplicationInfo { Name = "Demo" });
			User user = AddUsers("a", "b");
			AddRoles("r1", "r2");
			Security.Sql.Users users = new Security.Sql.Users(server.ConnectionString);
			Guid a = user.GetUser("a").UserId;
			// Role IDs 1 and 2 are assigned to a's GUID. After 2 is unassigned, assigning 1 again
			// returns false.
			Assert.True(users.Assign(new[] { 1, 2 }, a));
			Assert.True(users.UnAssign(2, new[] { a }));
			Assert.False(users.Assign(1, new[] { a }));

			Security.Sql.Permissions permissions = new Security.Sql.Permissions(server.ConnectionString);
			DSSecurity.SECPermissionsDataTable table = SqlStandInTests.PermissionTable(1, 2, 3);
			table[1].IsStop = true;
			Assert.True(permissions.Insert(table));
			// Role 1 gets permissions 1 and 2, and role 2 gets permission 3. User a is only in
			// role 1, so a has two permissions, and table[1], permission 2, is the stopped one.
			Assert.True(permissions.Assign(1, new[] { 1, 2 }));
			Assert.True(permissions.Assign(new[] { 2 }, 3));

			Assert.Equal(2, permissions.GetPermissionsForRole(1).Count);
			Assert.Equal(2, permissions.GetPermissionsForRole("r1").Count);
			Assert.Equal(2, permissions.GetPermissionsForUser("a").Count);
			Assert.Equal(2, permissions.GetPermissionsForUser(a).Count);

			Dictionary<string, bool> granted = ZalroViaPrincipal.PermissionProvider.GetPermissions("a");
			// Each function key maps to the opposite of its IsStop flag, so key1 is true and key2
			// is false. User b has no role, so b gets nothing.
			Assert.Equal(new Dictionary<string, bool> { { "key1", true }, { "key2", false } }, granted);
			Assert.Empty(ZalroViaPrincipal.PermissionProvider.GetPermissions("b"));

			table[0].Name = "renamed";
			table[0].IsStop = true;
			Assert.True(permissions.Update(table[0]));
			Assert.Equal("renamed True", PermissionNames(permissions)[0]);
			// Stopping permission 1 turns key1 to false for a.
			Assert.False(ZalroViaPrincipal.PermissionProvider.GetPermissions("a")["key1"]);
			foreach (DSSecurity.SECPermissionsRow row in table)
				row.Name = "all" + row.ID;
			Assert.True(permissions.Update(table));
			// IsStop is saved as the rows hold it: 1 and 2 were stopped above, and 3 was not.
			Assert.Equal(new[] { "all1 True", "all2 True", "all3 False" }, PermissionNames(permissions));
			Assert.False(permissions.Update(SqlStandInTests.PermissionTable(1, 9)));
			// ID 9 does not exist, so the update returns false. Permission 1 still reads all1
			// True, so none of the batch was applied.
			Assert.Equal("all1 True", PermissionNames(permissions)[0]);

			Assert.True(permissions.UnAssign(1, new[] { 2 }));
			Assert.True(permissions.UnAssign(new[] { 2 }, 3));
			// After unassigning, role 1 holds only permission 1 and role 2 holds none.
			Assert.Equal(new[] { 1 }, permissions.GetPermissionsForRole(1).Rows.Cast<DSSecurity.SECPermissionsRow>().Select(p => p.ID));
			Assert.Equal(0, permissions.GetPermissionsForRole(2).Count);
		}

		private static string[] PermissionNames(Security.Sql.Permissions permissions)
		{
			return permissions.GetAllPermissions().Rows.Cast<DSSecurity.SECPermissionsRow>().OrderBy(p => p.ID).Select(p => p.Name + " " + p.IsStop).ToArray();
		}
	}
}
