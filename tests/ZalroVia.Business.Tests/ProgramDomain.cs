using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ZalroVia.Business.Tests
{
	/// <summary>
	/// An AppDomain with a .config of its own, standing for one program of the product (a server, a client),
	/// as its process would run it. Run executes a lambda without captures there.
	/// </summary>
	public sealed class ProgramDomain : IDisposable
	{
		public readonly AppDomain Domain;

		public ProgramDomain(string name, string configFile)
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = configFile;
			Domain = AppDomain.CreateDomain(name, null, setup);
		}

		public object Run(Func<string[], object> body, params string[] args)
		{
			Runner runner = (Runner)Domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
			return runner.Run(body, args);
		}

		public void Dispose()
		{
			AppDomain.Unload(Domain);
		}

		public class Runner : MarshalByRefObject
		{
			public object Run(Func<string[], object> body, string[] args)
			{
				return body(args);
			}
		}

		/// <summary>The project's root: the folder of ZalroVia.sln above the tests' assembly.</summary>
		public static string Root
		{
			get
			{
				string dir = Path.GetDirectoryName(new Uri(typeof(ProgramDomain).Assembly.CodeBase).LocalPath);
				while (!File.Exists(Path.Combine(dir, "ZalroVia.sln")))
					dir = Path.GetDirectoryName(dir);
				return dir;
			}
		}

		/// <summary>A new .config in the temp folder: the text given, with each pair of strings replaced.</summary>
		public static string NewConfig(string text, params string[] replacements)
		{
			for (int i = 0; i < replacements.Length; i += 2)
				text = text.Replace(replacements[i], replacements[i + 1]);
			string file = Path.Combine(Path.GetTempPath(), "zalrovia-" + Guid.NewGuid() + ".config");
			File.WriteAllText(file, text);
			return file;
		}

		/// <summary>The README example's .config of DemoServer or DemoClient, with its port replaced.</summary>
		public static string ExampleConfig(string example, int port)
		{
			return NewConfig(File.ReadAllText(Path.Combine(Root, "examples", example, "App.config")),
				"TcpPort=\"18085\"", "TcpPort=\"" + port + "\"",
				"127.0.0.1,14330", "127.0.0.1,14331");
		}

		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public static bool Listens(int port)
		{
			try
			{
				new TcpClient("127.0.0.1", port).Close();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}
	}
}
