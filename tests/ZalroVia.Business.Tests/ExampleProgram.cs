using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ZalroVia.Business.Tests
{
	/// <summary>
	/// One of the README example's programs run as the README runs it (mono DemoServer.exe ...), from a copy
	/// of its build folder whose .config names the port given (and the HTTP port, where one is given) and the
	/// tests' SQL Server stand-in.
	/// </summary>
	public sealed class ExampleProgram : IDisposable
	{
		private readonly Process process;
		private readonly string folder;
		public readonly StringBuilder Output = new StringBuilder();

		public ExampleProgram(string example, int port, string configText, params string[] args)
			: this(example, port, -1, configText, args)
		{
		}

		public ExampleProgram(string example, int port, int httpPort, string configText, params string[] args)
		{
			string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;
			string built = Path.Combine(ProgramDomain.Root, "examples", example, "bin", configuration, "net48");
			folder = Path.Combine(Path.GetTempPath(), "zalrovia-" + example + "-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			foreach (string file in Directory.GetFiles(built))
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			string config = Path.Combine(folder, example + ".exe.config");
			File.WriteAllText(config, File.ReadAllText(config).Replace("TcpPort=\"18085\"", "TcpPort=\"" + port + "\"")
				.Replace("HttpPort=\"-1\"", "HttpPort=\"" + httpPort + "\"")
				.Replace("127.0.0.1,14330", "127.0.0.1,14331").Replace("</BizApplication>", "</BizApplication>" + configText));

			ProcessStartInfo start = new ProcessStartInfo("mono", example + ".exe " + string.Join(" ", args));
			start.WorkingDirectory = folder;
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.StandardOutputEncoding = Encoding.UTF8;
			process = Process.Start(start);
		}

		/// <summary>Reads the output up to the line that starts with text, and gives that line.</summary>
		public string ReadUntil(string text)
		{
			string line;
			while ((line = process.StandardOutput.ReadLine()) != null)
			{
				Output.AppendLine(line);
				if (line.StartsWith(text))
					return line;
			}
			throw new InvalidOperationException("No \"" + text + "\" in the output:\n" + Output);
		}

		/// <summary>Presses Enter, waits for the end and gives the whole output.</summary>
		public string Finish()
		{
			process.StandardInput.WriteLine();
			Output.Append(process.StandardOutput.ReadToEnd());
			process.WaitForExit();
			return Output.ToString();
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
			Directory.Delete(folder, true);
		}
	}
}
