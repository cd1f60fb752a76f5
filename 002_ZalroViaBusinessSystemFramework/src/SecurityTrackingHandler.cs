/*
 * Watches .NET Remoting object tracking and stores each SvcController in
 * SvcController.InstanceForRemoting when it is marshaled. The disconnect and unmarshal
 * notifications do nothing. AppManagerProxy.ServerConfig registers this handler before publishing
 * its services.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Proxies;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// Summary description for SecurityTrackingHandler.
	/// </summary>
	public class SecurityTrackingHandler : ITrackingHandler
	{
		public SecurityTrackingHandler()
		{
		}

		#region ITrackingHandler 成员

		public void DisconnectedObject(object obj)
		{
		}

		/// <summary>
		/// Remoting calls through the interface reach this explicit implementation, not the public
		/// DisconnectedObject above.
		/// </summary>
		void ITrackingHandler.DisconnectedObject(object obj)
		{
		}

		void ITrackingHandler.MarshaledObject(object obj, ObjRef or)
		{
			if(obj is SvcController)
			{
				try
				{
					SvcController.InstanceForRemoting = obj as SvcController;
				}
				catch
				{
				}
			}
		}

		void ITrackingHandler.UnmarshaledObject(object obj, ObjRef or)
		{
		}

		#endregion

	}
}
