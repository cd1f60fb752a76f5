/*
 * Controls the application server either as a Windows service, through the base ServiceController,
 * or as an in-process server reached by .NET Remoting. GetInstance builds a local controller for
 * the default server or a Windows-service server, and otherwise gets a remote one through
 * GetRemotCtrl. Start and Stop move the status through pending states, store it in
 * AppProfile.ServiceStatus and raise StatusChange. That event is also forwarded to
 * InstanceForRemoting and relayed from a remote proxy through OnProxyStatusChange. The in-process
 * path starts with AppManager.ServerInit and stops by running StopAccSets inside the AppManager
 * child domain, then unloading that domain.
 */
using System;
using System.ServiceProcess;
using System.Security.Principal;
using System.Reflection;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Configuration.Install;

using ZalroVia.Utility;
using ZalroVia.Utility.Remoting;
namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 服务状态改变事件处理程序
	/// </summary>
	public delegate void SvcStatusChangeEventHandler(object sender, SvcStatusChangeEventArgs e);
	
	/// <summary>
	/// 控制服务器类
	/// </summary>
	public class SvcController : System.ServiceProcess.ServiceController
	{
		/// <summary>
		/// 指定固定的服务名
		/// </summary>
		public const string MyServiceName = "ZalroViaEtpSvc";
		public const string URI = "ServiceController";
		/// <summary>
		/// Relay target for status changes: ChangeStatus forwards to it whenever it is a different
		/// object from the one changing status.
		/// </summary>
		internal static SvcController InstanceForRemoting;
		#region "非可侦听器"

		/// <summary>
		/// Used by remoting and by CreateInstanceAndUnwrap with non-public binding. Such instances
		/// never act on the Windows service and report their status from AppProfile.
		/// </summary>
		private SvcController()
		{
			_IsWindowsService = false;
			IsRemoting = true;
		}
		private bool IsRemoting;
		#endregion
		/// <summary>
		/// 发生状态改变(服务状态改变时发生)
		/// </summary>
		public event SvcStatusChangeEventHandler StatusChange;

		#region "构造函数"
			
		private bool _IsWindowsService = true;
		/// <summary>
		/// For a Windows service the controller is bound to the fixed service name on the server's
		/// machine. If that service is not stopped, a remote proxy is fetched at once so status
		/// changes get relayed. Errors, such as a missing service, are swallowed and leave the
		/// controller without a proxy.
		/// </summary>
		private SvcController(ServerInfo ser)
		{
			_IsWindowsService = ser.IsWindowService;
			if(_IsWindowsService)
			{
				this.ServiceName = MyServiceName;
				this.MachineName = ser.MachineName;
			}
			serInf = ser;
			try
			{
				if(_IsWindowsService)
				{
					//设置消息响应														
					if(base.Status  != ServiceControllerStatus.Stopped)
					{
						GetMyProxy();										
					}
				}
			}
			catch{}
		}

		public static SvcController GetInstance(ServerInfo ser)
		{
			SvcController sc = null;
			// Example: the default server, or any server marked as a Windows service, gets a local
			// controller. Any other server is reached remotely, and the result is null when that
			// fails.
			if(BizApplication.Current.DefaultServer == ser.ServerID || ser.IsWindowService)
			{
				sc = new SvcController(ser);
			}
			else
			{
				sc = GetRemotCtrl(ser);
			}
			return sc;
		}
		#endregion

		private ServerInfo serInf;
		private SvcController rmtSvcProxy;
		public bool IsValid
		{
			get
			{
				// Always true; GetRemotCtrl calls it only to check that a proxy answers.
				return true;
			}
		}
		public string[] GetManagerUrls()
		{
			try
			{
				// Asks the AppManager reached through AppManagerProxy.MyOwner to publish a new
				// SvcController and return its URLs; any failure returns null.
				return new AppManagerProxy().MyOwner.GetUrlsForType(typeof(SvcController));
			}
			catch
			{
				return null;
			}
		}
		private SvcController GetMyProxy()
		{
			// Cached after the first success. If the lookup yields null, the event subscription
			// throws and is swallowed, so rmtSvcProxy stays null and the next call tries again.
			if(rmtSvcProxy == null)
			{
				try
				{
					rmtSvcProxy = GetRemotCtrl(serInf);
					
					rmtSvcProxy.StatusChange += new SvcStatusChangeEventHandler(OnProxyStatusChange);
				}
				catch{}
			}
			return rmtSvcProxy;
		}
		#region "静态方法"
		private static SvcController GetRemotCtrl(ServerInfo ser)
		{
			SvcController ctrl = null;
			try
			{
				//回调通道：收听服务状态改变(控制器所在的域只有 TCP 通道)；服务器走 HTTP 时另加 HTTP 客户端通道
				RemotingUtil.RegisterChannel(ser.HttpPort > 0 ? 0 : -1, 0);
				ctrl = (SvcController)System.Activator.GetObject(typeof(SvcController)
					,ser.URL + URI);
				// The controller at the well-known URI only supplies URLs. Each URL is tried in
				// turn, and the first proxy whose IsValid call succeeds is kept. If every URL
				// fails or the array is empty, the result is null; if no URLs come back, the
				// well-known proxy itself is returned.
				string[] urls = ctrl.GetManagerUrls();
				if(urls != null)
				{
					ctrl = null;
					for(int i = urls.GetLowerBound(0);i <= urls.GetUpperBound(0);i++)
					{
						try
						{
							System.UriBuilder ub = new UriBuilder(urls[i]);
							ctrl = (SvcController)System.Activator.GetObject(typeof(SvcController)
								,ub.ToString());
							if(ctrl.IsValid)
							{
								break;
							}
						}
						catch
						{
							ctrl = null;
						}
					}
				}
				
				return ctrl;
			}
			catch(System.Exception)
			{
				return null;
			}
		}
		#endregion

		/// <summary>
		/// Example: a Windows-service controller asks the service manager. A remoting-created
		/// instance, or the default server's controller, reports AppProfile.ServiceStatus. Any
		/// other server reports the enum default 0, which matches none of the named states.
		/// </summary>
		public new ServiceControllerStatus Status
		{			
			get
			{
				if(this._IsWindowsService)
				{
					return base.Status;
				}
				if(IsRemoting || serInf.ServerID.Equals(BizApplication.Current.DefaultServer))
				{
					return AppProfile.ServiceStatus;
				}
				return default(ServiceControllerStatus);
			}
		}

		public BizApplicationCollection GetProducts()
		{
			// A Windows-service controller asks its remote proxy and returns null on any failure;
			// other controllers return the local configured collection.
			if(_IsWindowsService)
			{
				SvcController ctrl = GetMyProxy();
				if(ctrl != null)
				{
					try
					{
						return ctrl.GetProducts();
					}
					catch(System.Exception)
					{
					}
				}
				return null;	
			}
			else
			{				
				return BizApplicationCollection.Instance;
			}			
		}

		[OneWay()]
		public void OnProxyStatusChange(object sender, SvcStatusChangeEventArgs e)
		{
			if(StatusChange != null)
			{
				StatusChange(this, e);
			}
		}
		
		private void ChangeStatus(ServiceControllerStatus status)
		{
			// The shared status is stored first, then local handlers run, and then the relay
			// instance is told unless it is this object. Errors from the relay are ignored.
			AppProfile.ServiceStatus = status;
			if(StatusChange != null)
			{
				StatusChange(this, new SvcStatusChangeEventArgs(status));
			}
			if(InstanceForRemoting != null && !InstanceForRemoting.Equals(this))
			{
				try
				{
					InstanceForRemoting.OnProxyStatusChange(this, new SvcStatusChangeEventArgs(status));
				}
				catch(System.Exception){}
			}
		}

		[OneWay()]
		public new void Start()
		{		
			mStart(null);
		}
		[OneWay()]
		public new void Start(string[] args)
		{
			// Ports found in args are written to AppProfile.ServerInfo before starting; the same
			// args are still passed on to the service.
			ParseArgs(args);
			mStart(args);			
		}

		private void mStart(string[] args)
		{
			if(_IsWindowsService)
			{
				try
				{				
					// A service that can stop is stopped and waited for first, so Start acts as a
					// restart.
					if(CanStop)
					{
						base.Stop();
						base.WaitForStatus(ServiceControllerStatus.Stopped);
					}
					ChangeStatus(ServiceControllerStatus.StartPending);
					if(args != null)
					{
						base.Start(args);
					}
					else
					{
						base.Start();
					}
					ChangeStatus(ServiceControllerStatus.Running);
				}
				catch
				{
				}
			}
			else
			{
				ChangeStatus(ServiceControllerStatus.StartPending);
				// Called on the local singleton, so the OneWay attribute does not apply and
				// Running is reported only after ServerInit returns.
				AppManager.Instance.ServerInit();
				ChangeStatus(ServiceControllerStatus.Running);
			}
		}
		
		/// <summary>
		/// Reads up to two name/value pairs, with names compared case-insensitively. Example:
		/// {"tcpport","8085","HttpPort","8080"} sets TcpPort to 8085 and HttpPort to 8080. A pair
		/// with an unknown name or an unparsable number is ignored, and with three arguments only
		/// the first pair is read.
		/// </summary>
		private void ParseArgs(string[] args)
		{
			if(args != null && args.Length > 1)
			{
				if(args[0].ToLower() == "httpport")
				{
					try
					{
						AppProfile.ServerInfo.HttpPort = int.Parse(args[1]);
					}
					catch{}
				}
				if(args[0].ToLower() == "tcpport")
				{
					try
					{
						AppProfile.ServerInfo.TcpPort = int.Parse(args[1]);
					}
					catch{}
				}
				if(args.Length > 3)
				{
					if(args[2].ToLower() == "httpport")
					{
						try
						{
							AppProfile.ServerInfo.HttpPort = int.Parse(args[3]);
						}
						catch{}
					}
					if(args[2].ToLower() == "tcpport")
					{
						try
						{
							AppProfile.ServerInfo.TcpPort = int.Parse(args[3]);
						}
						catch{}
					}
				}
			}
		}

		/// <summary>
		/// Runs inside the AppManager child domain on the instance Stop creates there, which is the
		/// only kind with IsRemoting set. It stops and unregisters every remoting channel in that
		/// domain, then unloads each account set's domain.
		/// </summary>
		private void StopAccSets()
		{
			if(IsRemoting)
			{
				foreach(IChannel chn in ChannelServices.RegisteredChannels)
				{
					try
					{
						if(chn is IChannelReceiver)
						{
							((IChannelReceiver)chn).StopListening(null);
						}
						ChannelServices.UnregisterChannel(chn);
					}
					catch{}
				}
				foreach(BizApplication app in BizApplicationCollection.Instance)
				{
					try
					{
						foreach(AccountSet accSet in app.AccountSetList)
						{
							try
							{
								if(accSet.MyAppDomain != null)
								{
									System.AppDomain.Unload(accSet.MyAppDomain);
								}
							}
							catch{}
						}
					}
					catch{}
				}
			}
		}
		[OneWay()]
		public new void Stop()
		{
			// StopPending is announced before either path and Stopped after it, even when stopping
			// failed, because errors on both paths are swallowed.
			ChangeStatus(ServiceControllerStatus.StopPending);
			if(_IsWindowsService)
			{
				try
				{					
					if(CanStop)
					{
						base.Stop();
					}
				}
				catch
				{
				}
			}
			else
			{
				try
				{
					// IsFinalizingForUnload skips a domain that is already being unloaded.
					if(AppManager.CurrAppDomain != null && !AppManager.CurrAppDomain.IsFinalizingForUnload())
					{
						try
						{
							SvcController proxy = (SvcController)AppManager.CurrAppDomain.CreateInstanceAndUnwrap(
								typeof(SvcController).Assembly.FullName, 
								typeof(SvcController).FullName, 
								false, 
								BindingFlags.NonPublic | BindingFlags.Instance, 
								null, 
								null, 
								null, 
								null, 
								null); 
							if(proxy != null)
							{
								proxy.StopAccSets();
							}
							// The domain is unloaded only after StopAccSets returns, so its
							// channels and account-set domains are closed from inside it first.
							System.AppDomain.Unload(AppManager.CurrAppDomain);
						}
						catch(System.Exception)
						{}
					}
				}
				catch
				{	
				}
			}
			ChangeStatus(ServiceControllerStatus.Stopped);
		}
		public new void Pause()
		{
			
		}
		public new void Shutdown()
		{
			
		}
		/// <summary>
		/// 用于删除
		/// </summary>
		public new void Close()
		{
			base.Close();
			// Closes the remote proxy too, when one was obtained.
			if(rmtSvcProxy != null)
			{
				rmtSvcProxy.Close();
			}
		}
	}


	/// <summary>
	/// 智能服务状态改变事件
	/// </summary>
	[Serializable]
	public class SvcStatusChangeEventArgs:System.EventArgs
	{
		private ServiceControllerStatus _Status;
		/// <summary>
		/// The class is serializable, so status events are copied by value to remote handlers such
		/// as OnProxyStatusChange.
		/// </summary>
		public SvcStatusChangeEventArgs(ServiceControllerStatus status)
		{
			_Status = status;
		}
		/// <summary>
		/// 最新的服务状态
		/// </summary>
		public System.ServiceProcess.ServiceControllerStatus Status
		{
			get
			{
				return _Status;
			}
		}
	}

	/// <summary>
	/// 服务初始化事件
	/// </summary>
	[Serializable]
	public class AppInitEventArgs:System.EventArgs
	{
		private bool _IsComplete;
		private string _Msg;
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="isComplete">是否初始化完成</param>
		/// <param name="msg">服务初始化信息。初始化完成时Msg=null</param>
		public AppInitEventArgs(bool isComplete, string msg)
		{
			_IsComplete = isComplete;
			_Msg = msg;
		}
		/// <summary>
		/// 是否初始化完成
		/// </summary>
		public bool IsComplete
		{
			get{return _IsComplete;}
		}
		/// <summary>
		/// 服务初始化信息。初始化完成时Msg=null
		/// </summary>
		public string Msg
		{
			get{return _Msg;}
		}
	}
}
