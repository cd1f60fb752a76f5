/*
 * Describes the servers a client can connect to. ServerInfo is a configuration element holding
 * host, port, proxy and login key settings, and it derives display and connection URLs from them.
 * ServerList keeps these entries keyed by ServerID and holds the chosen one in SelectedServer.
 * AppProfile.ServerInfo supplies the host and ports that AppManagerProxy uses to open channels and
 * build remote URLs.
 */
using System;
using System.Configuration;
using System.Runtime.Serialization;
using ZalroVia.Utility;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// Summary description for ServerInfo.
	/// </summary>
	[Serializable]
	public class ServerInfo : ConfigurationElement, ISerializable
	{
		/// <summary>
		/// Service status is runtime state outside the configuration properties, but GetObjectData
		/// carries it.
		/// </summary>
		public System.ServiceProcess.ServiceControllerStatus State;
		
		internal ServerInfo():base()
		{
			if(Properties.Count > 0) return;
			this.Properties.Add(new ConfigurationProperty("ServerID", typeof(Guid), new Guid()));
			this.Properties.Add(new ConfigurationProperty("NameOrIP", typeof(string), "127.0.0.1"));
			this.Properties.Add(new ConfigurationProperty("Describe", typeof(string), "本机"));
			this.Properties.Add(new ConfigurationProperty("MachineName", typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("TcpPort", typeof(int), 0));
			this.Properties.Add(new ConfigurationProperty("HttpPort", typeof(int), 80));
			this.Properties.Add(new ConfigurationProperty("IsWindowService", typeof(bool), false));
			this.Properties.Add(new ConfigurationProperty("IsUseProxy", typeof(bool), false));
			this.Properties.Add(new ConfigurationProperty("ProxyName", typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("ProxyPort", typeof(int), 0));
			this.Properties.Add(new ConfigurationProperty("LoginKey", typeof(string), ""));
		}
		
		private ServerInfo(SerializationInfo info, StreamingContext context):this()
		{
			ElementSerializer.GetProperties(this, info);
			State = (System.ServiceProcess.ServiceControllerStatus)info.GetValue("State", typeof(System.ServiceProcess.ServiceControllerStatus));
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ElementSerializer.AddProperties(this, info);
			info.AddValue("State", State);
		}
		
		
		/// <summary>
		/// Reporting not read-only lets the properties change at run time even when the element
		/// came from a loaded configuration.
		/// </summary>
		public override bool IsReadOnly()
		{
			return false;
		}
		
		/// <summary>
		/// Always reporting a change makes every configuration save write this element.
		/// </summary>
		protected override bool IsModified()
		{
			return true;
		}
		
		public Guid ServerID
		{
			get
			{
				return (Guid)this["ServerID"];
			}
			set
			{
				this["ServerID"] = value;
			}
		}
		
		public string NameOrIP
		{
			get
			{
				return this["NameOrIP"] as string;
			}
			set
			{
				this["NameOrIP"] = value;
			}
		}
		
		public string Describe
		{
			get
			{
				return this["Describe"] as string;
			}
			set
			{
				this["Describe"] = value;
			}
		}
		
		
		public string MachineName
		{
			get
			{
				return this["MachineName"] as string;
			}
			set
			{
				this["MachineName"] = value;
			}
		}
		
		public int TcpPort
		{
			get
			{
				return (int)this["TcpPort"];
			}
			set
			{
				this["TcpPort"] = value;
			}
		}
		
		
		public int HttpPort
		{
			get
			{
				return (int)this["HttpPort"];
			}
			set
			{
				this["HttpPort"] = value;
			}
		}
		
		
		public bool IsWindowService
		{
			get
			{
				return (bool)this["IsWindowService"];
			}
			set
			{
				this["IsWindowService"] = value;
			}
		}
		
		public bool UseProxy
		{
			get
			{
				return (bool)this["IsUseProxy"];
			}
			set
			{
				this["IsUseProxy"] = value;
			}
		}
		
		public string ProxyName
		{
			get
			{
				return this["ProxyName"] as string;
			}
			set
			{
				this["ProxyName"] = value;
			}
		}
		
		public int ProxyPort
		{
			get
			{
				return (int)this["ProxyPort"];
			}
			set
			{
				this["ProxyPort"] = value;
			}
		}
		
		public string LoginKey
		{
			get
			{
				return this["LoginKey"] as string;
			}
			set
			{
				this["LoginKey"] = value;
			}
		}
		
		public string FriendName
		{
			get
			{
				return this.Describe + "[" + NameOrIP + ":" + (HttpPort > 0 ? "HTTP:" + HttpPort + "," : "") + (TcpPort > 0 ? ("TCP:" + TcpPort) : "") + "]";
			}
		}
		
		public string URL
		{
			get
			{
				if (HttpPort > 0)
				{
					return "http://" + NameOrIP + ":" + HttpPort + "/";
				}
				else
				{
					return "tcp://" + NameOrIP + ":" + TcpPort + "/";
				}
			}
		}
		
		
	}
	
	/// <summary>
	/// Summary description for ServerList.
	/// </summary>
	public class ServerList : ConfigurationElementCollection
	{
		public const string CONFIG_NAME = "Servers";
		private ServerInfo _SelectedServer;
		
		private ServerList()
		{
		}
		
		protected override ConfigurationElement CreateNewElement()
		{
			return new ServerInfo();
		}
		
		protected override Object GetElementKey(ConfigurationElement element)
		{
			ServerInfo si = element as ServerInfo;
			return si.ServerID;
		}
		
		public ServerInfo this[int i]
		{
			get
			{
				return BaseGet(i) as ServerInfo;
			}
		}
		
		public ServerInfo this[Guid id]
		{
			get
			{
				return BaseGet(id) as ServerInfo;
			}
		}
		
		public ServerInfo New()
		{
			ServerInfo si = new ServerInfo();
			// A fresh Guid keeps each new entry's key distinct from the others.
			si.ServerID = Guid.NewGuid();
			this.BaseAdd(si);
			return si;
		}
		
		public void Remove(ServerInfo si)
		{
			if (si != null)
			{
				// Removal goes by ServerID, and a null argument is ignored.
				this.BaseRemove(si.ServerID);
			}
		}
		
		public ServerInfo GetServerInfo(string nameOrIp, int tcpPort, int httpPort)
		{
			foreach (ServerInfo si in this)
			{
				// The first entry whose host and both ports match exactly is returned, or null if
				// none does.
				if (si.NameOrIP == nameOrIp && si.TcpPort == tcpPort && si.HttpPort == httpPort)
					return si;
			}
			return null;
		}
		
		public ServerInfo SelectedServer
		{
			get
			{
				return _SelectedServer;
			}
			// Only code in this assembly can change the selection.
			internal set
			{
				_SelectedServer = value;
			}
		}

    }
}
