using System;
using ZalroVia.Business.SystemFramework;

namespace Demo
{
	/// <summary>
	/// The README's example, the host's part on the server: starts the product's application server
	/// (args such as "tcpport 18085"), and stops it on Enter.
	/// </summary>
	public static class DemoServer
	{
		public static void Main(string[] args)
		{
			BizApplication.Init(new ApplicationInfo { Name = "Demo", Title = "Demo" });
			SvcController controller = SvcController.GetInstance(AppProfile.ServerInfo);
			controller.StatusChange += (sender, e) => Console.WriteLine("StatusChange: " + e.Status);
			controller.Start(args);
			Console.WriteLine("Status: " + controller.Status + " at " + AppProfile.ServerInfo.URL);
			Console.WriteLine("Press Enter to stop.");
			Console.ReadLine();
			controller.Stop();
			Console.WriteLine("Status: " + controller.Status);
		}
	}
}
