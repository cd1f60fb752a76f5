/*
 * Calls the Sql-layer Users and Permissions classes directly on the shared database, which the
 * constructor empties before every test. PermissionTable builds detached permission rows that
 * SecurityTests reuses.
 */
using System;
using System.Linq;
using ZalroVia.Business.Security.Data;
using ZalroVia.Business.Security.Sql;
using Xunit;

namespace ZalroVia.Business.Tests
{
	[Collection("SqlServer")]
	public class SqlStandInTests
	{
		private readonly SqlServerFixture server;

		public SqlStandInTests(SqlServerFixture server)
		{
			this.server = server;
			server.Clear();
		}

		[Fact]
		public void UsersInsertListChangePasswordAndDelete()
		{
			Users users = new Users(server.ConnectionString);
			DSSecurity.SECUsersDataTable table = new DSSecurity.SECUsersDataTable();
			foreach (string name in new[] { "a", "b" })
			{
				DSSecurity.SECUsersRow row = (DSSecurity.SECUsersRow)table.NewRow();
				row.UserName = name;
				row.Password = name + "-pw";
				// The rows carry no UserId, and Insert supplies distinct, non-empty GUIDs, as the
				// checks below show.
				Assert.True(users.Insert(row));
			}

			DSSecurity.SECUsersDataTable all = users.GetAllUsers();
			Assert.Equal(new[] { "a", "b" }, all.Rows.Cast<DSSecurity.SECUsersRow>().Select(u => u.UserName).OrderBy(n => n));
			Assert.NotEqual(all[0].UserId, all[1].UserId);
			Assert.NotEqual(Guid.Empty, all[0].UserId);

			// With a wrong old password, ChangePassword returns false and b's password is left as
			// it was.
			Assert.True(users.ChangePassword("a", "a-pw", "new"));
			Assert.False(users.ChangePassword("b", "wrong", "new"));
			Assert.Equal("new", users.GetUserByCode("a").Password);

			Assert.True(users.Delete("a"));
			Assert.Null(users.GetUserByCode("a"));
			Assert.NotNull(users.GetUserByCode("b"));
		}

		[Fact]
		public void PermissionsInsertOfATableCommitsAllOrRollsBackAll()
		{
			Permissions permissions = new Permissions(server.ConnectionString);
			Assert.True(permissions.Insert(PermissionTable(1, 2)));
			Assert.Equal(2, permissions.GetAllPermissions().Count);

			// IDs 3 and 3 clash, so the second insert fails and the first is rolled back, leaving
			// only 1 and 2.
			Assert.False(permissions.Insert(PermissionTable(3, 3)));
			Assert.Equal(new[] { 1, 2 }, permissions.GetAllPermissions().Rows.Cast<DSSecurity.SECPermissionsRow>().Select(p => p.ID).OrderBy(i => i));
		}

		/// <summary>
		/// For each id n it adds a row with function key keyn, name pn, type and parent 0, not
		/// stopped; for example, 2 gives key2 and p2.
		/// </summary>
		internal static DSSecurity.SECPermissionsDataTable PermissionTable(params int[] ids)
		{
			DSSecurity.SECPermissionsDataTable table = new DSSecurity.SECPermissionsDataTable();
			foreach (int id in ids)
			{
				DSSecurity.SECPermissionsRow row = (DSSecurity.SECPermissionsRow)table.NewRow();
				row.ID = id;
				row.FunctionKey = "key" + id;
				row.Name = "p" + id;
				row.Type = 0;
				row.ParentID = 0;
				row.IsStop = false;
				table.Rows.Add(row);
			}
			return table;
		}
	}
}
