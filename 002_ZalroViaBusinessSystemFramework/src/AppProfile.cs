/*
 * Holds the application profile in static fields shared by the whole domain: product info, run
 * mode, server info, current account set and service status. Constructing an instance, directly or
 * by deserialization, overwrites those statics and makes the new object the Instance. A profile
 * passed to another domain by value therefore installs its settings there. Custom serialization
 * writes the four fields under fixed names. CurrentAccSet is read inside a try, so a missing or
 * unreadable entry leaves the existing static value in place.
 */
using System;
using System.ServiceProcess;
using System.Runtime.Serialization;
using System.Security.Principal;
namespace ZalroVia.Business.SystemFramework
{
	
	/// <summary>
	/// AppProfile 的摘要说明。
	/// 应用程序配置实体
	/// </summary>
	[Serializable]
	public class AppProfile:ISerializable
	{
		private static AppProfile _Instance = null;
		internal AppProfile(ApplicationInfo product, AccountSet accSet)
		{
			AppProfile._Product = product;
			_AppType = BizApplication.Current.RunAs;
			// Single-machine runs have no server, so ServerInfo is left to be filled in lazily on
			// its first read.
			if(_AppType != RunAs.Single)
			{
				_ServerInfo = BizApplication.Current.Servers[BizApplication.Current.DefaultServer];
			}
			_CurrentAccSet = accSet;
			_Instance = this;
		}

		public AppProfile(SerializationInfo info, StreamingContext context)
		{			
			_Product  = (ApplicationInfo)info.GetValue("product",typeof(ApplicationInfo));
			_ServerInfo = (ServerInfo)info.GetValue("ServerInfo", typeof(ServerInfo));
			_AppType = (RunAs)info.GetValue("AppType",typeof(RunAs));
			try
			{
				_CurrentAccSet = (AccountSet)info.GetValue("CurrentAccSet", typeof(AccountSet));
			}
			catch(System.Exception)
			{
			}
			_Instance = this;
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("product", _Product);
			info.AddValue("ServerInfo", _ServerInfo);
			info.AddValue("AppType", _AppType);	
			info.AddValue("CurrentAccSet", _CurrentAccSet);
		}
		private static RunAs _AppType;
		public static RunAs AppType
		{
			get
			{
				return _AppType;
			}
			set
			{
				_AppType = value;
			}
		}
		
		private static ServerInfo _ServerInfo = null;
		
		/// <summary>
		/// 服务详细信息
		/// </summary>
		public static ServerInfo ServerInfo
		{
			get
			{
				// A missing server is taken from Servers.New() on first read and kept for later
				// reads.
				if(_ServerInfo == null)
				{
					_ServerInfo = BizApplication.Current.Servers.New();
				}
				return _ServerInfo;
			}
			set
			{
				_ServerInfo = value;
			}
		}

		private static ApplicationInfo _Product;		
		#region "应用类程配置"
		/// <summary>
		/// 产品信息
		/// </summary>
		public static ApplicationInfo Product
		{
			get
			{
				return _Product;
			}
		}
		/// <summary>
		/// 实例(如果没有，则创建无帐套根据app.config配置一个产品配置实例)
		/// </summary>
		public static AppProfile Instance
		{
			get
			{
				// The default profile has an empty ApplicationInfo and no account set. Its
				// constructor reads BizApplication.Current, so BizApplication.Init has to run
				// first.
				if(_Instance == null)
				{
					_Instance = new AppProfile(new ApplicationInfo(), null);					
				}
				return _Instance;
			}
		}
		
		private static AccountSet _CurrentAccSet=null;
		/// <summary>
		/// 当前帐套
		/// </summary>
		public static AccountSet CurrentAccSet
		{
			get
			{
				// Never returns null: an empty AccountSet is created on first read when none has
				// been set.
				if(_CurrentAccSet == null)
				{
					_CurrentAccSet = new AccountSet();
				}
				return _CurrentAccSet;
			}
			internal set
			{
				_CurrentAccSet = value;
			}			
		}
		#endregion

		
		private static ServiceControllerStatus _ServiceStatus;
		/// <summary>
		/// 服务状态。通知服务器配置应用服务
		/// </summary>
		public static ServiceControllerStatus ServiceStatus
		{
			get
			{
				return _ServiceStatus;
			}
			internal set
			{
				_ServiceStatus = value;
			}
		}
	}
}
