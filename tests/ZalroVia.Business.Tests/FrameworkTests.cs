/*
 * Drives the framework the way its example programs use it. Settings and logons saved in one
 * program domain are read back by a fresh domain through the same .config file. The example
 * server, client and manager are checked by what they print over TCP and HTTP, and AppManager's
 * events are raised directly. Each body given to Start or ProgramDomain.Run runs in a domain of
 * its own, so only what was saved to the config file carries over from one run to the next.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using ZalroVia.Business.SystemFramework;
using ZalroVia.Utility.Remoting;
using Xunit;

namespace ZalroVia.Business.Tests
{
	/// <summary>
	/// Jobs F1-F6 as the README's example joins them: its programs run as the README runs them, and the
	/// calls a program makes run in a domain of their own with a .config of their own.
	/// </summary>
	public class FrameworkTests
	{
		[Fact]
		public void SettingsOfANewProductAreSavedAndReadBack()
		{
			// The section group and section are declared by assembly-qualified type names so the
			// new domain can load them. The file already holds an application named Other and a
			// connection string named Main, and the second run must still see both after Shop is
			// saved.
			string config = ProgramDomain.NewConfig("<?xml version=\"1.0\"?><configuration><configSections>"
				+ "<sectionGroup name=\"ZalroVia.BizApplication\" type=\"" + typeof(BizApplicationSectionGroup).AssemblyQualifiedName + "\">"
				+ "<section name=\"BizApplications\" type=\"" + typeof(BizApplicationSection).AssemblyQualifiedName + "\" /></sectionGroup>"
				+ "</configSections><ZalroVia.BizApplication><BizApplications><BizApplications><BizApplication Name=\"Other\" Title=\"Other\" />"
				+ "</BizApplications></BizApplications></ZalroVia.BizApplication>"
				+ "<connectionStrings><add name=\"Main\" connectionString=\"Data Source=main\" /></connectionStrings></configuration>");
			// In the first run the captured string shows Single as the application type, because
			// RunAs is set to Client only after the string is built.
			Assert.Equal("Shop Shop Single", Start(config, args =>
			{
				BizApplication app = BizApplication.Init(new ApplicationInfo { Name = "Shop", Title = "Shop" });
				string started = BizApplication.Current.Name + " " + AppProfile.Product.Name + " " + AppProfile.AppType;
				app.RunAs = RunAs.Client;
				ServerInfo server = app.Servers.New();
				server.ServerID = Guid.NewGuid();
				server.TcpPort = 19001;
				server.HttpPort = -1;
				app.DefaultServer = server.ServerID;
				app.Servers.New();
				app.Servers.New();
				// Three servers are added and the one at index 2 is removed, so the saved list
				// holds 2, the count the second run prints.
				app.Servers.Remove(app.Servers[2]);
				app.AccountSetList.New().Code = "A01";
				AccountSet branch = app.AccountSetList.New();
				branch.Code = "A02";
				branch.Name = "Branch";
				app.Parameters.Add(new NameValueConfigurationElement("RoleProviderName", "Roles"));
				// Without Save nothing reaches the config file, and the second domain would find
				// no Shop settings.
				BizApplication.Save();
				return started;
			}));
			// The second run uses a fresh domain. A02's connection string is never set above, yet
			// it reads as Data Source=main, taken from the Main entry. A lookup at 19001 with HTTP
			// -1 gives the default server, and one at 19002 gives null.
			Assert.Equal("Client 2 19001 Branch Data Source=main Roles Other True True", Start(config, args =>
			{
				BizApplication app = BizApplication.Init(new ApplicationInfo { Name = "Shop" });
				ServerList servers = app.Servers;
				return AppProfile.AppType + " " + servers.Count + " " + servers[app.DefaultServer].TcpPort + " "
					+ app.AccountSetList["A02"].Name + " " + app.AccountSetList["A02"].ConnectionString + " " + app.Parameters["RoleProviderName"].Value + " "
					+ BizApplicationSection.BizApplications["Other"].Name + " "
					+ (servers.GetServerInfo("127.0.0.1", 19001, -1) == servers[app.DefaultServer]) + " "
					+ (servers.GetServerInfo("127.0.0.1", 19002, -1) == null);
			}));
		}

		[Fact]
		public void LogonsStartWithAdminAndAreKeptInTheConfig()
		{
			string config = ProgramDomain.NewConfig("<?xml version=\"1.0\"?><configuration></configuration>");
			// The first access to an empty configuration creates an admin logon with password
			// admin and stores it in appSettings under logon.
			Assert.Equal("admin", Start(config, args => Logons.Instance["admin"].Password));
			string stored = ConfigurationValue(config, "logon");
			Assert.False(string.IsNullOrEmpty(stored));
			Assert.Equal("admin", Start(config, args => Logons.Instance["admin"].Password));
			Assert.Equal(stored, ConfigurationValue(config, "logon"));

			// A different base64 string put in place of the stored value makes loading fail with
			// SerializationException. The bad value then stays in the file instead of being
			// replaced by a new admin list.
			File.WriteAllText(config, File.ReadAllText(config).Replace(stored, "bm90IGEgbG9nb24gbGlzdA=="));
			Assert.Throws<System.Runtime.Serialization.SerializationException>(() => Start(config, args => Logons.Instance["admin"].Password));
			Assert.Equal("bm90IGEgbG9nb24gbGlzdA==", ConfigurationValue(config, "logon"));
		}

		[Fact]
		public void ServerRunsWithItsObjectsUntilStopped()
		{
			int port = ProgramDomain.FreePort();
			string clock = "<BizApplication Name=\"Clock\" IsService=\"true\" Type=\"" + typeof(Server).AssemblyQualifiedName + "\" />";
			using (ExampleProgram server = new ExampleProgram("DemoServer", port, clock, "tcpport", port.ToString()))
			{
				// ReadUntil returns the first Status line, which shows the server listening on its
				// loopback TCP port.
				Assert.Equal("Status: Running at tcp://127.0.0.1:" + port + "/", server.ReadUntil("Status:"));
				using (ProgramDomain caller = new ProgramDomain("caller", ProgramDomain.ExampleConfig("DemoClient", port)))
				{
					Assert.Equal("True", caller.Run(args =>
					{
						// The main server object and the Clock service are published at different
						// object URIs on the same port. Both calls must return a real date for the
						// result to be True.
						Server mainServer = (Server)Activator.GetObject(typeof(Server), "tcp://127.0.0.1:" + args[0] + "/ZalroVia_Server");
						Server clockService = (Server)Activator.GetObject(typeof(Server), "tcp://127.0.0.1:" + args[0] + "/Service/Clock");
						return (mainServer.GetNowDateTime().Year > 2000 && clockService.GetNowDateTime().Year > 2000).ToString();
					}, port.ToString()));
				}
				// Finish returns everything the program printed, which ends with the StopPending,
				// Stopped sequence.
				Assert.Equal("StatusChange: StartPending\nStatusChange: Running\nStatus: Running at tcp://127.0.0.1:" + port + "/\n"
					+ "Press Enter to stop.\nStatusChange: StopPending\nStatusChange: Stopped\nStatus: Stopped\n", server.Finish());
				Assert.False(ProgramDomain.Listens(port));
			}
		}

		/// <summary>
		/// These tests share the SqlServer collection, so xUnit runs them one at a time with the
		/// other database tests. Each test gets a new instance whose constructor empties the
		/// database.
		/// </summary>
		[Collection("SqlServer")]
		public class ClientTests
		{
			public ClientTests(SqlServerFixture server)
			{
				server.Clear();
			}

			[Fact]
			public void ClientsConnectSelectAnAccountSetLogInAndStartTheirMain()
			{
				int port = ProgramDomain.FreePort();
				using (ExampleProgram server = new ExampleProgram("DemoServer", port, "", "tcpport", port.ToString()))
				{
					server.ReadUntil("Status:");
					string first = RunClient(port, "001", "demo", "demo-pw");
					// The account set's URL is read from just past the 22-character marker
					// "CurrentAccSet: 001 at " up to the end of that line, and it must differ from
					// the main server's URL.
					string url = first.Substring(first.IndexOf("CurrentAccSet: 001 at ") + 22).Split('\n')[0];
					Assert.StartsWith("tcp://127.0.0.1:", url);
					Assert.NotEqual("tcp://127.0.0.1:" + port + "/", url);
					// The first login into account set 001 adds user demo to the new database with
					// role DemoUsers and permission Demo.Open, then starts Main.
					Assert.Equal("Account set: 001 Demo account set\nCurrentAccSet: 001 at " + url + "\n"
						+ "Added user demo with its roles and permissions to the new database.\n"
						+ "User: demo, authenticated: True\n  IsInRole(DemoUsers): True\n  IsInRole(DemoAdmins): False\n"
						+ "  Permission Demo.Open: True\n  Permission Demo.Delete: False\n"
						+ "Main started in AppDomain 主域\nThe account set's domain answers: Demo:001\n", first);

					Assert.Contains("CurrentAccSet: 001 at " + url + "\n", RunClient(port, "001", "demo", "demo-pw"));
					// A fourth argument, wrong, makes the server refuse the login key. An unknown
					// account set code x and a wrong password each end with their own message.
					Assert.Equal("Connect failed: the server refused the login key.\n", RunClient(port, "001", "demo", "demo-pw", "wrong"));
					Assert.Equal("Account set: 001 Demo account set\n选择的帐套“x”不存在\n", RunClient(port, "x", "demo", "demo-pw"));
					Assert.EndsWith("您输入的密码不正确！\n", RunClient(port, "001", "demo", "wrong"));
					server.Finish();
				}
			}

			[Fact]
			public void ManagerStopsAndStartsTheRunningServer()
			{
				int port = ProgramDomain.FreePort();
				using (ExampleProgram server = new ExampleProgram("DemoServer", port, "", "tcpport", port.ToString()))
				{
					server.ReadUntil("Status:");
					string url = "tcp://127.0.0.1:" + port + "/";
					using (ExampleProgram manager = new ExampleProgram("DemoManager", port, ""))
					{
						// The manager stops the running server, sees it stop listening, starts it
						// again and sees it listen; a client afterwards still reaches account set
						// 001.
						Assert.Equal(ManagerOutput(url), manager.Finish());
					}
					Assert.EndsWith("The account set's domain answers: Demo:001\n", RunClient(port, "001", "demo", "demo-pw"));
					server.Finish();
				}
			}

			[Fact]
			public void ClientsAndTheManagerReachTheServerOverHttp()
			{
				int port = ProgramDomain.FreePort(), http = ProgramDomain.FreePort();
				string url = "http://127.0.0.1:" + http + "/";
				// The server is given both an HTTP and a TCP port and reports the HTTP URL in its
				// status.
				using (ExampleProgram server = new ExampleProgram("DemoServer", port, http, "", "httpport", http.ToString(), "tcpport", port.ToString()))
				{
					Assert.Equal("Status: Running at " + url, server.ReadUntil("Status:"));
					Assert.EndsWith("The account set's domain answers: Demo:001\n", RunClient(port, http, "001", "demo", "demo-pw"));
					Assert.EndsWith("The account set's domain answers: Demo:001\n", RunClient(port, http, "001", "demo", "demo-pw"));
					using (ExampleProgram manager = new ExampleProgram("DemoManager", port, http, ""))
					{
						Assert.Equal(ManagerOutput(url), manager.Finish());
					}
					Assert.EndsWith("The account set's domain answers: Demo:001\n", RunClient(port, http, "001", "demo", "demo-pw"));
					server.Finish();
				}
			}

			/// <summary>What DemoManager prints when it stops and starts the server at url.</summary>
			private static string ManagerOutput(string url)
			{
				// The listens line reads False between Stopped and StartPending, and True after
				// Running.
				return "Status: Running\nProduct: Demo, account sets: 001\nStatusChange: StopPending\nStatusChange: Stopped\n"
					+ url + " listens: False\nStatusChange: StartPending\nStatusChange: Running\nStatus: Running\n"
					+ url + " listens: True\n";
			}

			private static string RunClient(int port, params string[] args)
			{
				return RunClient(port, -1, args);
			}

			private static string RunClient(int port, int httpPort, params string[] args)
			{
				using (ExampleProgram client = new ExampleProgram("DemoClient", port, httpPort, "", args))
					return client.Finish();
			}
		}

		[Fact]
		public void AppManagerRaisesItsEvents()
		{
			List<string> raised = new List<string>();
			// The handler records manager only when the sender is AppManager.Instance, so the
			// expected list proves each instance event passes itself as the sender.
			EventHandler record = (sender, e) => raised.Add(sender == AppManager.Instance ? "manager" : "other");
			AppInitEventHandler init = (sender, e) => raised.Add(e.IsComplete + " " + e.Msg);
			AppManager.Instance.Exit += record;
			AppManager.Instance.ChangeUser += record;
			AppManager.Instance.ChangeAccSet += record;
			AppManager.AppInit += init;
			try
			{
				AppManager.Instance.OnExit();
				AppManager.Instance.OnChangeUser();
				AppManager.Instance.OnChangeAccSet();
				AppManager.Instance.OnAppInit("loading");
				AppManager.Instance.OnAppInit(true, null);
			}
			finally
			{
				// The static AppInit handler is removed even if a raise throws, so it cannot add
				// to this list from later code in the same domain.
				AppManager.AppInit -= init;
			}
			// OnAppInit with a message gives IsComplete False. OnAppInit(true, null) gives True
			// followed by an empty message.
			Assert.Equal(new[] { "manager", "manager", "manager", "False loading", "True " }, raised);

			using (ProgramDomain client = new ProgramDomain("client", ProgramDomain.ExampleConfig("DemoClient", 1)))
			{
				Assert.StartsWith("tcp://127.0.0.1:", (string)client.Run(args =>
				{
					// The client domain registers a channel first. After that, the first URL
					// AppManager returns for Server must start with the loopback TCP scheme.
					RemotingUtil.RegisterChannel(-1, 0);
					return AppManager.Instance.GetUrlsForType(typeof(Server))[0];
				}));
			}
		}

		private static string Start(string config, Func<string[], object> body)
		{
			using (ProgramDomain program = new ProgramDomain("program", config))
				return (string)program.Run(body);
		}

		/// <summary>
		/// Reads an appSettings value straight from the file, outside any program domain, and
		/// returns null when the key is absent.
		/// </summary>
		private static string ConfigurationValue(string config, string key)
		{
			ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = config };
			KeyValueConfigurationElement setting = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings[key];
			return setting == null ? null : setting.Value;
		}
	}
}
