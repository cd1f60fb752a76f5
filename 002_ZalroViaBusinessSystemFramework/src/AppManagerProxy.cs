/*
 * Handles account-set selection and .NET Remoting registration on either side of the client/server
 * split chosen by AppProfile.AppType. On a server, ServerConfig opens the configured channels and
 * publishes the shared services. ServerAccSetClassRegister then opens channels for one account set
 * and publishes its classes. On a client, SelectAccountSet asks the remote account server for a
 * set, and ClientClassRegister points the listed classes at that set's URL. Both register methods
 * read AppProfile.CurrentAccSet, which SelectAccountSet sets, so selection must come first.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Web.Hosting;
using ZalroVia.Utility;
using ZalroVia.Utility.Remoting;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// Summary description for AppManagerProxy.
	/// 
	/// </summary>
	/// 
	internal class AppManagerProxy : MarshalByRefObject
	{
		private const string ACCOUNTSERVER_URI = "cylaNix.AccountServer";
		/// <summary>
		/// The owner is static, so every proxy instance reads and writes the same one.
		/// </summary>
		private static AppManager _MyOwner;
		
		public AppManagerProxy()
		{
		}
		
		internal  AppManager MyOwner
		{
			get
			{
				return _MyOwner;
			}
			set
			{
				_MyOwner = value;
			}
		}
		
		
		internal  AccountSet SelectAccountSet(string AccountSetCode)
		{
			AccountSets list = AccServer.GetAccSets(AppProfile.Product.Name);
			
			if (list == null)
				return null;
			
			AccountSet accSet = null;
			
			// A client asks the server to configure the chosen set, while a server looks the set
			// up in its own list. A code that is not found leaves CurrentAccSet null.
			if (AppProfile.AppType == RunAs.Client)
			{
				accSet = AccServer.ConfigAccountSet(AppProfile.Product.Name, AccountSetCode);
			}
			else
			{
				accSet = list[AccountSetCode];
			}
			
			AppProfile.CurrentAccSet = accSet;
			
			return accSet;
		}
		
		
		internal  AccountServer AccServer
		{
			get
			{
				if (AppProfile.AppType == RunAs.Client)
				{
					// On a client, each read gives a fresh proxy to the account server at
					// ServerInfo.URL plus the fixed URI. Elsewhere, each read makes a new local
					// instance.
					return (AccountServer) Activator.GetObject(typeof(AccountServer), AppProfile.ServerInfo.URL + ACCOUNTSERVER_URI);
				}
				
				return new AccountServer();
			}
		}
		
		
		internal  void ServerConfig(AppProfile appProfile)
		{
			ServerInfo si = AppProfile.ServerInfo;
			RemotingUtil.RegisterChannel(si.HttpPort, si.TcpPort);
			// The tracking handler is registered before any service type, so it is in place when
			// the SvcController singleton is first marshaled.
			System.Runtime.Remoting.Services.TrackingServices.RegisterTrackingHandler(new SecurityTrackingHandler());
			
			System.Runtime.Remoting.RemotingConfiguration.ApplicationName = "ZalroViaServer";
			
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(AccountServer), ACCOUNTSERVER_URI, WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(SvcController), SvcController.URI, WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(Server), Server.URI, WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterActivatedServiceType(typeof(Client));
			
			try
			{
				foreach (BizApplication bizApp in BizApplicationCollection.Instance)
				{
					if ((bizApp != null) && bizApp.IsService)
					{
						try
						{
							// A business application whose type cannot be registered is skipped,
							// so the others are still published under "Service/" plus their names.
							RemotingConfiguration.RegisterWellKnownServiceType(Type.GetType(bizApp.Type), "Service/" + bizApp.Name, WellKnownObjectMode.Singleton);
						}
						catch (System.Exception)
						{
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
		
		
		internal void CreateInstance(Type formType, AppManager appMan)
		{
			Activator.CreateInstance(formType, new object[] {appMan});
		}
		
		
		internal void ClientClassRegister(AppProfile appfile)
		{
			AccountSet accSet = AppProfile.CurrentAccSet;
			
			if ((accSet == null) || (AppProfile.AppType != RunAs.Client))
				return;
			
			string serverURL = null;
			
			// HTTP is chosen over TCP whenever the server has an HTTP port. The URL still comes
			// from the account set's own port, so a zero port there gives null and nothing is
			// registered.
			if (AppProfile.ServerInfo.HttpPort > 0)
			{
				RemotingUtil.RegisterChannel(0, -1);
				serverURL = accSet.HttpUrl;
			}
			else if (AppProfile.ServerInfo.TcpPort > 0)
			{
				serverURL = accSet.TcpUrl;    
			}
			
			if (serverURL == null)
				return;
			
			RemotingClassCollection list = AccServer.GetClassList(AppProfile.Product.Name);
			
			System.Runtime.Remoting.WellKnownClientTypeEntry[] entryArray = System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes();
			bool isFind;
			string serUri;
			int j;
			
			foreach (RemotingClass rc in list)
			{
				isFind = false;
				serUri = serverURL + rc.ClassURI;
				
				for (j = 0; j < entryArray.Length; j++)
				{
					if (entryArray[j].ObjectType == Type.GetType(rc.ClassType))
					{
						isFind = true;
						break;
					}
				}
				
				if (isFind == false)
				{
					System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownClientType(Type.GetType(rc.ClassType), serUri);
				}
				
			}
			
		}
		
		internal AccountSet ServerAccSetClassRegister(AppProfile appProfile, RemotingClassCollection clsList)
		{
			AccountSet accSet = AppProfile.CurrentAccSet;
			if (((clsList == null) || (accSet == null)))
				return accSet;
			
			int HttpPort = - 1;
			int TcpPort = - 1;
			// The requested ports go in and the ports actually opened come back. Writing them into
			// the account set makes its TcpUrl and HttpUrl point at what is really listening.
			RemotingUtil.RegisterChannel(accSet.HttpPort, accSet.TcpPort, out HttpPort, out TcpPort);
			accSet.HttpPort = HttpPort;
			accSet.TcpPort = TcpPort;
			
			foreach (RemotingClass rc in clsList)
			{
				try
				{
					// Type.GetType returns null for a name it cannot resolve, which makes
					// registration throw ArgumentNullException. Such classes are skipped, while
					// other errors propagate.
					RemotingConfiguration.RegisterWellKnownServiceType(Type.GetType(rc.ClassType), rc.ClassURI, WellKnownObjectMode.Singleton);
				}
				catch (System.ArgumentNullException)
				{
				}
			}
			return accSet;
		}
		
		
		public override Object InitializeLifetimeService()
		{
			// A null lease means this object never expires while remoted.
			return null;
		}
	}
}
