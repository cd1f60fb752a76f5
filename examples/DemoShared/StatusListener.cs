using System;
using System.ServiceProcess;
using System.Threading;
using ZalroVia.Business.SystemFramework;

namespace Demo
{
	/// <summary>
	/// DemoManager's listener of the server's StatusChange. The server calls it back, so it is a
	/// MarshalByRefObject of an assembly the server loads too.
	/// </summary>
	public class StatusListener : MarshalByRefObject
	{
		private ServiceControllerStatus heard;

		public void OnStatusChange(object sender, SvcStatusChangeEventArgs e)
		{
			Console.WriteLine("StatusChange: " + e.Status);
			lock (this)
			{
				heard = e.Status;
				Monitor.PulseAll(this);
			}
		}

		/// <summary>Waits until the status given is heard; false after the time given.</summary>
		public bool WaitFor(ServiceControllerStatus status, int milliseconds)
		{
			lock (this)
			{
				while (heard != status)
				{
					if (!Monitor.Wait(this, milliseconds))
						return false;
				}
				return true;
			}
		}
	}
}
