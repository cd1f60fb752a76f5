/*
 * Serves per-product account sets and loads each one into its own application domain the first
 * time it is configured. GetAccSets and GetClassList look a product up by name in
 * BizApplicationCollection.Instance and return its configured lists, or null for an unknown name.
 * ConfigAccountSet creates the domain and unwraps an AppManagerProxy inside it. It then hands that
 * proxy the current profile and the product's remoting class list, and the account set the proxy
 * returns replaces the configured entry. The domain is kept on the account set, and all such
 * domains are unloaded when the hosting domain unloads.
 */
using System;
using System.Configuration.Install;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Security.Principal;
using System.Reflection;
using ZalroVia.Utility;
namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 帐套服务
	/// </summary>
	internal class AccountServer:System.MarshalByRefObject
	{
		internal AccountServer()
		{
			AppDomain.CurrentDomain.DomainUnload+= new EventHandler(CurrentDomain_DomainUnload);

		}
		/// <summary>
		/// Returning null gives this remoted object an unlimited lease, so it is not released while
		/// clients still hold proxies to it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
		
		public AccountSets GetAccSets(string ProductName)
		{
			BizApplication app = BizApplicationCollection.Instance[ProductName];
			if(app != null)
			{
				return app.AccountSetList;
			}
			return null;
		}
		
		public AccountSet ConfigAccountSet(string productName, string AccountSetCode)
		{
			BizApplication app = BizApplicationCollection.Instance[productName];
			if(app == null)
			{
				return null;
			}
			AccountSet set = app.AccountSetList[AccountSetCode];
			if(set == null)
			{
				return null;
			}
			// A set that already has a domain is returned as it is, so each set is configured only
			// once.
			if(set.MyAppDomain == null)
			{
				try
				{
					System.AppDomain domain = System.AppDomain.CreateDomain(productName + ":" + AccountSetCode);
					set.MyAppDomain = domain;
					AppManagerProxy proxy = (AppManagerProxy) domain.CreateInstanceAndUnwrap(
						typeof(AppManagerProxy).Assembly.FullName,
						typeof(AppManagerProxy).FullName);
					// The current set is assigned before the call because AppProfile.Instance
					// serializes CurrentAccSet into the new domain. It is assigned again
					// afterwards to the object the proxy returned.
					AppProfile.CurrentAccSet = set;
					set = proxy.ServerAccSetClassRegister(AppProfile.Instance, GetClassList(productName));
					app.AccountSetList[AccountSetCode] = set;
					AppProfile.CurrentAccSet = set;
				}
				catch(System.Exception)
				{
					// 帐套未能配置好：卸载它的域，下次调用时重新配置
					System.AppDomain failed = set.MyAppDomain;
					set.MyAppDomain = null;
					if(failed != null)
						System.AppDomain.Unload(failed);
					return null;
				}
			}
			return set;
		}
		public RemotingClassCollection GetClassList(string ProductName)
		{
			BizApplication app = BizApplicationCollection.Instance[ProductName];
			if(app != null)
			{
				return app.RemotingClassList;
			}
			return null;
		}
		private void CurrentDomain_DomainUnload(object sender, System.EventArgs e)
		{
			foreach(BizApplication app in BizApplicationCollection.Instance)
			{
				if(app.AccountSetList != null)
				{
					foreach(AccountSet accSet in app.AccountSetList)
					{
						try
						{
							// Unload throws for a null or already unloaded domain; the empty catch
							// lets the loop go on with the remaining sets.
							System.AppDomain.Unload(accSet.MyAppDomain);
						}
						catch{}
						
					}
				}
				
			}
		}
		
	}
}
