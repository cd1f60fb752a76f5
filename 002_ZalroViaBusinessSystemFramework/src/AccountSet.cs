/*
 * Describes one account set as a configuration element. Its named settings (code, name, connection
 * string name, default login, save flags and authorization type) live in the element's property
 * bag and are read and written through typed properties. The public fields TcpPort, HttpPort and
 * IsStop hold runtime state beside them. AppManagerProxy.ServerAccSetClassRegister writes the
 * ports it actually opened into those fields, and TcpUrl and HttpUrl combine them with the host of
 * AppProfile.ServerInfo. Custom serialization carries the configured properties, the runtime ports
 * and the stop flag, but never MyAppDomain.
 */
using System;
using System.Configuration;
using System.Runtime.Serialization;


namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 账套信息类
	/// </summary>
	[Serializable]
	public class AccountSet:ConfigurationElement, ISerializable
	{
		/// <summary>
		/// Runtime ports belong to this account set, not to its configuration properties. TcpUrl or
		/// HttpUrl returns null unless the matching port is above zero.
		/// </summary>
		public int TcpPort;
		public int HttpPort;
		public AppDomain MyAppDomain;
		public bool IsStop;
		
		/// <summary>
		/// Another instance may already have filled the property definitions, so the count check
		/// keeps them from being added twice. The third argument of each definition is the value
		/// returned when the configuration gives none.
		/// </summary>
		internal AccountSet():base()
		{
			if(Properties.Count > 0) return;
			this.Properties.Add(new ConfigurationProperty("Code", typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("Name", typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("ConnectionStringName", typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("DefaultLoginName", typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("DefaultPassword", typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("IsSavePassword", typeof(bool), false));
			this.Properties.Add(new ConfigurationProperty("IsSaveLoginName", typeof(bool), false));
			this.Properties.Add(new ConfigurationProperty("AuthorizationType", typeof(AuthorizationType), AuthorizationType.Form));
		}
		
		/// <summary>
		/// 账套的应用程序域留在服务器上，不随账套传递
		/// </summary>
		private AccountSet(SerializationInfo info, StreamingContext context):this()
		{
			// Chaining to the default constructor makes sure the property definitions exist before
			// stored values are read into them. The three runtime fields are read under the same
			// names that GetObjectData writes.
			ElementSerializer.GetProperties(this, info);
			TcpPort = info.GetInt32("TcpPort");
			HttpPort = info.GetInt32("HttpPort");
			IsStop = info.GetBoolean("IsStop");
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ElementSerializer.AddProperties(this, info);
			info.AddValue("TcpPort", TcpPort);
			info.AddValue("HttpPort", HttpPort);
			info.AddValue("IsStop", IsStop);
		}
		
		public string ConnectionString
		{
			get
			{
				// 未指定连接字符串名时：取程序自身 .config 中的第一个连接字符串，不取继承来的
				if(string.IsNullOrEmpty(ConnectionStringName))
					foreach(ConnectionStringSettings entry in ConfigurationManager.ConnectionStrings)
						if(entry.ElementInformation.IsPresent)
							return entry.ConnectionString;
				
				// This lookup by name runs when a name is set or when no local entry was found.
				// Null is returned when no entry exists, so callers must handle a missing
				// connection string.
				ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionStringName];
				if(settings != null)
					return settings.ConnectionString;
				
				return null;
			}
		}
		
		/// <summary>
		/// 获取或设置账套连接字符串名
		/// </summary>
		public string ConnectionStringName
		{
			get
			{
				return this["ConnectionStringName"] as string;
			}
			set
			{
				this["ConnectionStringName"] = value;
			}
		}
		
		/// <summary>
		/// 获取或设置当前账套默认登录名
		/// </summary>
		public string DefaultLoginName
		{
			get
			{
				return this["DefaultLoginName"] as string;
			}
			set
			{
				this["DefaultLoginName"] = value;
			}
		}
		
		/// <summary>
		/// 获取或设置当前账套默认登录名所对应的密码
		/// </summary>
		public string DefaultPassword
		{
			get
			{
				return this["DefaultPassword"] as string;
			}
			set
			{
				this["DefaultPassword"] = value;
			}
		}
		
		
		/// <summary>
		/// 获取或设置当前账套是否保存有效的登录名
		/// </summary>
		public bool IsSaveLoginName
		{
			get
			{
				return (bool)this["IsSaveLoginName"];
			}
			set
			{
				this["IsSaveLoginName"] = value;
			}
		}
		
		
		/// <summary>
		/// 获取或设置当前账套是否保存有效的密码
		/// </summary>
		public bool IsSavePassword
		{
			get
			{
				return (bool)this["IsSavePassword"];
			}
			set
			{
				this["IsSavePassword"] = value;
			}
		}
		
		/// <summary>
		/// 获取或设置当前账套授权方式
		/// </summary>
		public AuthorizationType AuthorizationType
		{
			get
			{
				return (AuthorizationType)this["AuthorizationType"];
			}
			set
			{
				this["AuthorizationType"] = value;
			}
		}
		
		/// <summary>
		/// 获取或设置账套代码
		/// </summary>
		public string Code
		{
			get
			{
				return this["Code"] as string;
			}
			set
			{
				this["Code"] = value;
			}
		}
		
		/// <summary>
		/// 获取或设置账套名
		/// </summary>
		public string Name
		{
			get
			{
				return this["Name"] as string;
			}
			set
			{
				this["Name"] = value;
			}
		}

		public string TcpUrl
		{
			get
			{
				if (AppProfile.ServerInfo.TcpPort > 0 && TcpPort > 0)
				{
					return "tcp://" + AppProfile.ServerInfo.NameOrIP + ":" + TcpPort + "/";
				}
				else
				{
					return null;
				}
			}
		}

		public string HttpUrl
		{
			get
			{
				// This follows the same rule as TcpUrl, using the HTTP ports of the server and of
				// the set.
				if (AppProfile.ServerInfo.HttpPort > 0 && HttpPort > 0)
				{
					return "http://" + AppProfile.ServerInfo.NameOrIP + ":" + HttpPort + "/";
				}
				else
				{
					return null;
				}
			}
		}

	}
}
