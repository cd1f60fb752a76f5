/*
 * Runs the application's work inside a child application domain named 主域, and replaces that domain
 * whenever a new proxy is needed. MainEx on the client side and ServerInit on the server side both
 * call GetNewDomainProxy. That method unloads the previous child domain, creates a fresh one and
 * gives its AppManagerProxy a reference back to the singleton Instance. Each caller then passes
 * AppProfile.Instance to the proxy to register classes and open a form, or to configure the
 * server. Connect registers a remoting channel and logs in unless the application runs single. The
 * On methods raise the Exit, ChangeUser, ChangeAccSet and static AppInit events.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using ZalroVia.Utility;
using ZalroVia.Utility.Remoting;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 应用程序启动完成事件处理程序。
	/// </summary>
	public delegate void AppInitEventHandler(object sender, AppInitEventArgs e);
	
	/// <summary>
	/// 应用程序的一个实例。
	/// 
	/// </summary>
	
	public class AppManager:MarshalByRefObject
	{
				#region "事件"
		/// <summary>
		/// 退出
		/// </summary>
		public event EventHandler Exit;
		/// <summary>
		/// 改变用户
		/// </summary>
		public event EventHandler ChangeUser;
		/// <summary>
		/// 改变帐套
		/// </summary>
		public event EventHandler ChangeAccSet;
		/// <summary>
		/// 服务初始化
		/// </summary>
		public static event AppInitEventHandler AppInit;
		#endregion

		#region "构造函数"
		private AppManager()
		{
			
		}
		#endregion

		#region "公共方法 "
		public void OnAppInit(string Msg)
		{
			OnAppInit(false,Msg);
		}
		public void OnAppInit(bool isComplete, string Msg)
		{
			if(AppInit != null)
			{
				AppInitEventArgs arg = new AppInitEventArgs(isComplete, Msg);
				AppInit(this, arg);
			}
		}
		/// <summary>
		/// Remote callers of a OneWay method return at once and never see exceptions thrown inside
		/// it.
		/// </summary>
		[OneWay()]
		public void ServerInit(AppProfile appPro)
		{
			ServerInit();
			
		}
		private static AppManager _Instance = null;

		
		[OneWay()]
		public void ServerInit()
		{
			// Without a profile no child domain is created and the call does nothing.
			if(AppProfile.Instance != null)
			{
				AppManagerProxy proxy = GetNewDomainProxy();	
				proxy.ServerConfig(AppProfile.Instance);
			}			
		}

		public static bool Connect()
		{
			if(AppProfile.AppType == RunAs.Single)
			{
				return true;
			}
			ServerInfo si = AppProfile.ServerInfo;
			// An HTTP port takes precedence over a TCP port. When neither is positive, no channel
			// is registered before the login is attempted.
			if(si.HttpPort > 0)
			{
				RemotingUtil.RegisterChannel(0, -1);
			}
			else if(si.TcpPort > 0)
			{
				RemotingUtil.RegisterChannel(-1, 0);
			}
			
			return Client.Instance.Login(new ClientInfo(si.LoginKey));
		}
		public static void DisCounnect()
		{
			Client.Instance.Logout();
		}

		public static AppManager Instance 
		{ 
			get 
			{
				if(_Instance == null)
				{
					_Instance = new AppManager();
				}
				return _Instance; 
			} 
		}
		/// <summary>
		/// Set once the in-domain channel and tracking handler are registered, so later calls skip
		/// that setup.
		/// </summary>
		private static bool IsChannelRegistered = false;
		public string[] GetUrlsForType(Type type)
		{
			try
			{
				if(!IsChannelRegistered)
				{
					//本域的通道，及设置 SvcController.InstanceForRemoting 的跟踪处理程序
					RemotingUtil.RegisterChannel(-1, 0);
					System.Runtime.Remoting.Services.TrackingServices.RegisterTrackingHandler(new SecurityTrackingHandler());
					IsChannelRegistered = true;
				}
				// The type is created through its non-public instance constructor in this domain
				// and then marshaled so the channel can publish URLs for it. A failure in Marshal
				// is ignored and the URLs are still requested; any other failure returns null.
				MarshalByRefObject ctrl = (MarshalByRefObject)AppDomain.CurrentDomain.CreateInstanceAndUnwrap(
					type.Assembly.FullName, 
					type.FullName, 
					false, 
					BindingFlags.NonPublic | BindingFlags.Instance, 
					null, 
					null, 
					null, 
					null, 
					null); 
				if(ctrl != null)
				{
					try
					{
						RemotingServices.Marshal(ctrl);
					}
					catch{}
					return ChannelServices.GetUrlsForObject(ctrl);
				}
				return null;
			}
			catch(System.Exception)
			{
				return null;
			}
		}
		[OneWay()]
		public void OnExit()
		{
			if(Exit != null)
			{
				Exit(this, null);
			}
		}
		[OneWay()]
		public void OnChangeUser()
		{
			if(ChangeUser != null)
			{
				ChangeUser(this, null);
			}
		}
		public void OnChangeAccSet()
		{
			if(ChangeAccSet != null)
			{
				ChangeAccSet(this, null);
			}
		}
		#endregion
		
		private static AppManagerProxy Proxy
		{
			get
			{
				// Each read builds a new AppManagerProxy in the current domain; no proxy is
				// cached.
				return new AppManagerProxy();
			}
		}
		
		public static AppDomain CurrAppDomain;
		public static void MainEx(Type formType)
		{
			AppManagerProxy proxy = GetNewDomainProxy();				
			proxy.ClientClassRegister(AppProfile.Instance);
			proxy.CreateInstance(formType, Instance);
		}
		[OneWay()]
		internal void UnloadAppDomain()
		{
			if(CurrAppDomain != null)
			{
				try
				{
					System.AppDomain.Unload(CurrAppDomain);
				}
				catch{}
			}
		}
		private static AppManagerProxy GetNewDomainProxy()
		{
			try
			{
				// The handler is removed before it is added, so it stays attached exactly once
				// however often this runs. Unload failures are swallowed so that a fresh domain is
				// always created.
				System.AppDomain.CurrentDomain.DomainUnload -= new System.EventHandler(CurrentDomain_DomainUnload);
				System.AppDomain.CurrentDomain.DomainUnload += new System.EventHandler(CurrentDomain_DomainUnload);
				if(CurrAppDomain != null)
				{
					AppDomain.Unload(CurrAppDomain);
				}
			}
			catch{}
			CurrAppDomain = AppDomain.CreateDomain("主域");
			AppManagerProxy proxy = (AppManagerProxy) CurrAppDomain.CreateInstanceAndUnwrap(
				typeof(AppManagerProxy).Assembly.FullName,
				typeof(AppManagerProxy).FullName);
			// Gives the child-domain proxy a reference back to this domain's AppManager singleton.
			proxy.MyOwner = Instance;
			return proxy;
		}
		public static AccountSets GetAccountSets()
		{
			return Proxy.AccServer.GetAccSets(AppProfile.Product.Name);			
		}
		public static void SelectAccSet(string AccSetCode)
		{
			// Throws ApplicationException when the proxy finds no set with that code; on success
			// the set becomes AppProfile.CurrentAccSet.
			AccountSet set = Proxy.SelectAccountSet(AccSetCode);
			if(set == null)
			{
				throw new ApplicationException("选择的帐套“" + AccSetCode + "”不存在");
			}
			AppProfile.CurrentAccSet = set;
		}
		private static void CurrentDomain_DomainUnload(object sender, System.EventArgs e)
		{
			if(CurrAppDomain != null)
			{
				try
				{
					System.AppDomain.Unload(CurrAppDomain);
				}
				catch{}
			}
		}

		/// <summary>
		/// 重载
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// A null lease keeps the singleton alive for remote callers indefinitely.
			return null;
		}
	}
}
