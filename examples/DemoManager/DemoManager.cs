/*
 * Console example that picks a configured server other than the default one and prints its
 * controller's status and each product's account-set codes. It then stops and restarts the server,
 * waiting for each state and probing the server's TCP port after each. It returns 1 when no
 * controller is found and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceProcess;
using ZalroVia.Business.SystemFramework;

namespace Demo
{
	/// <summary>
	/// The README's example, a manager on the same machine: controls the running DemoServer, the server of
	/// its .config that is not the product's DefaultServer, through SvcController.
	/// </summary>
	public static class DemoManager
	{
		public static int Main(string[] args)
		{
			BizApplication app = BizApplication.Init(new ApplicationInfo { Name = "Demo", Title = "Demo" });
			ServerInfo demoServer = null;
			// If several servers differ from DefaultServer, the last one wins. If none does,
			// demoServer stays null and is passed to GetInstance as null.
			foreach (ServerInfo server in app.Servers)
			{
				if (server.ServerID != app.DefaultServer)
					demoServer = server;
			}
			SvcController controller = SvcController.GetInstance(demoServer);
			if (controller == null)
			{
				Console.WriteLine("No controller at " + demoServer.URL);
				return 1;
			}
			Console.WriteLine("Status: " + controller.Status);
			foreach (BizApplication product in controller.GetProducts())
			{
				List<string> codes = new List<string>();
				foreach (AccountSet set in product.AccountSetList)
					codes.Add(set.Code);
				Console.WriteLine("Product: " + product.Name + ", account sets: " + string.Join(",", codes));
			}

			StatusListener listener = new StatusListener();
			// The handler is attached before Stop so the listener sees the change that Stop
			// causes.
			controller.StatusChange += listener.OnStatusChange;
			controller.Stop();
			listener.WaitFor(ServiceControllerStatus.Stopped, 30000);
			Console.WriteLine(demoServer.URL + " listens: " + Listens(demoServer));
			controller.Start();
			listener.WaitFor(ServiceControllerStatus.Running, 30000);
			Console.WriteLine("Status: " + controller.Status);
			Console.WriteLine(demoServer.URL + " listens: " + Listens(demoServer));
			return 0;
		}

		private static bool Listens(ServerInfo server)
		{
			try
			{
				// A successful TCP connect counts as listening, and a refused or unreachable one
				// (SocketException) counts as not. Any other exception propagates.
				new TcpClient(server.NameOrIP, server.TcpPort).Close();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}
	}
}
