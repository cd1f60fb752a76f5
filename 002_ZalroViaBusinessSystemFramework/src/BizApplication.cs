/*
 * Describes one configured product as a configuration element. Its settings live in the Properties
 * bag under fixed names, and typed properties read and write that bag. It implements ISerializable
 * through ElementSerializer, so a product can be passed by value between domains. Init finds the
 * product named in an ApplicationInfo in the BizApplications section, adding and saving a new
 * element if none exists. It then makes that product Current and builds the AppProfile from it.
 * Current must therefore be set by Init before AppProfile or SvcController code reads it. Save
 * writes the modified configuration back to its file.
 */
using System;
using System.Configuration;
using System.Runtime.Serialization;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 应用程序产品
	/// </summary>
	[Serializable()]
	public class BizApplication:System.Configuration.ConfigurationElement, ISerializable
	{
		internal BizApplication()
		{
			//每类元素只加一次配置属性：Mono 中同类元素共用一个属性列表，且 Add 不跳过已有的名称
			if(Properties.Count > 0) return;
			// Registered defaults: empty name and title, login name used, user name not used,
			// security level "low", single-machine run and not a service. The account, server,
			// class-list, type and parameter settings default to null.
			Properties.Add(new System.Configuration.ConfigurationProperty("Name", typeof(string), ""));
			Properties.Add(new System.Configuration.ConfigurationProperty("Title", typeof(string), ""));
			Properties.Add(new System.Configuration.ConfigurationProperty("DefaultAccount", typeof(string), null));

			Properties.Add(new System.Configuration.ConfigurationProperty("DefaultServer", typeof(Guid), null));
			Properties.Add(new System.Configuration.ConfigurationProperty("IsUseLoginName", typeof(bool), true));
			Properties.Add(new System.Configuration.ConfigurationProperty("IsUseUserName", typeof(bool), false));
			Properties.Add(new System.Configuration.ConfigurationProperty("SecurityLevel", typeof(string), "low"));

			Properties.Add(new System.Configuration.ConfigurationProperty("RunAs", typeof(RunAs), RunAs.Single));


			Properties.Add(new System.Configuration.ConfigurationProperty(AccountSets.CONFIG_NAME, typeof(AccountSets), null));
			Properties.Add(new System.Configuration.ConfigurationProperty(ServerList.CONFIG_NAME, typeof(ServerList), null));
			Properties.Add(new System.Configuration.ConfigurationProperty("RemotingClassList", typeof(RemotingClassCollection), null));
			Properties.Add(new System.Configuration.ConfigurationProperty("IsService", typeof(bool), false));



			Properties.Add(new System.Configuration.ConfigurationProperty("Type", typeof(string), null));
			Properties.Add(new System.Configuration.ConfigurationProperty("Parameters", typeof(System.Configuration.NameValueConfigurationCollection), null));
		
		}

		internal BizApplication(string name, string title):this()
		{
			// Name and Title are set after the chained constructor has registered the properties
			// they write to.
			Name = name;
			Title = title;
		}
		
		/// <summary>
		/// 只带可序列化的设置(不带服务器列表和参数)
		/// </summary>
		private BizApplication(SerializationInfo info, StreamingContext context):this()
		{
			// The chained this() runs first, so the property bag exists before the stored settings
			// are read into it.
			ElementSerializer.GetProperties(this, info);
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ElementSerializer.AddProperties(this, info);
		}
		/// <summary>
		/// 是否是服务
		/// </summary>
		public bool IsService
		{
			get
			{
				// The unboxing cast relies on the registered default false when the configuration
				// sets nothing.
				return (bool)base["IsService"];
			}
			set
			{
				base["IsService"] = value;
			}
		}
		/// <summary>
		/// 类型
		/// </summary>
		public string Type
		{
			get
			{
				return base["Type"] as string;
			}
			set
			{
				base["Type"] = value;
			}
		}
		/// <summary>
		/// 名称
		/// </summary>
		public string Name
		{
			get
			{
				return base["Name"] as string;
			}
			set
			{
				base["Name"] = value;
			}
		}
		/// <summary>
		/// 标题
		/// </summary>
		public string Title
		{
			get
			{
				return base["Title"] as string;
			}
			set
			{
				base["Title"] = value;
			}
		}
		/// <summary>
		/// 默认帐套ID
		/// </summary>
		public string DefaultAccount
		{
			get
			{
				return base["DefaultAccount"] as string;
			}
			set
			{
				base["DefaultAccount"] = value;
			}
		}
		/// <summary>
		/// 默认服务器ID
		/// </summary>
		public Guid DefaultServer
		{
			get
			{
				return (Guid)base["DefaultServer"];
			}
			set
			{
				base["DefaultServer"] = value;
			}
		}
		/// <summary>
		/// 是否使用帐套登陆名
		/// </summary>
		public bool IsUseLoginName
		{
			get
			{
				return (bool)base["IsUseLoginName"];
			}
			set
			{
				base["IsUseLoginName"] = value;
			}
		}
		/// <summary>
		/// 是否使用公共登陆名
		/// </summary>
		public bool IsUseUserName
		{
			get
			{
				return (bool)base["IsUseUserName"];
			}
			set
			{
				base["IsUseUserName"] = value;
			}
		}
		/// <summary>
		/// 安全级别
		/// </summary>
		public string SecurityLevel
		{
			get
			{
				return (string)base["SecurityLevel"];
			}
			set
			{
				base["SecurityLevel"] = value;
			}
		}
		/// <summary>
		/// 运行方式
		/// </summary>
		public RunAs RunAs
		{
			get
			{
				return (RunAs)base["RunAs"];
			}
			set
			{
				base["RunAs"] = value;
			}
		}
		/// <summary>
		/// 参数
		/// </summary>
		public System.Configuration.NameValueConfigurationCollection Parameters
		{
			get
			{
				return base["Parameters"] as System.Configuration.NameValueConfigurationCollection;
			}
			set
			{
				base["Parameters"] = value;
			}
		}
		/// <summary>
		/// 服务器列表
		/// </summary>
		public ServerList Servers
		{
			get
			{
				return base[ServerList.CONFIG_NAME] as ServerList;
			}
			set
			{
				base[ServerList.CONFIG_NAME] = value;
			}
		}
		/// <summary>
		/// 帐套列表
		/// </summary>
		public AccountSets AccountSetList
		{
			get
			{
				// Read-only: the list comes from configuration and is changed through the returned
				// collection itself.
				return base[AccountSets.CONFIG_NAME] as AccountSets;
			}
		}
		/// <summary>
		/// 远程类列表
		/// </summary>
		public RemotingClassCollection RemotingClassList
		{
			get
			{
				return base["RemotingClassList"] as RemotingClassCollection;
			}
		}
		
		/// <summary>
		/// Example: on the first run for a product named A, the lookup returns null, so an element
		/// A is added and the configuration is saved. Later runs find A and only set Current and
		/// the profile.
		/// </summary>
		public static BizApplication Init(ApplicationInfo applicationInfo)
		{
			BizApplication app = BizApplicationSection.BizApplications[applicationInfo.Name];
			if(app == null)
			{
				app = new BizApplication(applicationInfo.Name, applicationInfo.Title);				
				BizApplicationSection.BizApplications.Add(app);
				BizApplicationSectionGroup.Save();
			}
			_Current = app;
			// The AppProfile constructor stores itself as AppProfile.Instance, so this local is
			// kept only for that side effect. It must come after _Current is set because the
			// constructor reads BizApplication.Current.
			AppProfile profile = new AppProfile(applicationInfo, null);	
			return app;
		}
		public static BizApplication Current
		{
			get
			{
				return _Current;
			}
		}
		
		public static void Save()
		{
			BizApplicationSectionGroup.Save();
		}
		
		/// <summary>
		/// Assigned only by Init.
		/// </summary>
		private static BizApplication _Current;
	}
}
