/*
 * Remote entry point for client logins. Instance returns a remoting proxy to the server URL plus
 * URI when the application runs as a client, and a new local object otherwise. Login looks up the
 * Logon named by LoginKeyGener for the client's login key and compares passwords. On success it
 * registers the client and returns its ID; every failure returns -1. KeepConnect stamps the
 * client's TickCount so its last activity is recorded.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using ZalroVia.Utility.Remoting;
namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 服务器
	/// </summary>
	public class Server:MarshalByRefObject
	{
		#region "构造函数"
		private Server()
		{
		}
		#endregion
		public const string URI = "ZalroVia_Server";
		public static Server Instance
		{
			get
			{
				Server server;
				if(AppProfile.AppType == RunAs.Client)
				{
					// Each read returns a new proxy or object; callers never share an instance.
					server = (Server)System.Activator.GetObject(typeof(Server), AppProfile.ServerInfo.URL + URI);
				}
				else
				{
					server = new Server();
				}
				return server;
			}						
		}
		
		/// <summary>
		/// 客户端登陆
		/// </summary>
		/// <returns>
		/// -1:登陆失败;
		/// else:唯一登陆序列
		/// </returns>
		public int Login(ClientInfo cInf)
		{
			if(cInf == null)
			{
				return -1;
			}
			LoginKeyGener keyGener = LoginKeyGener.GetLoginKeyGener(cInf.LoginKey);
			if(keyGener == null)
			{
				return -1;
			}
			Logon log = Logons.Instance[keyGener.LoginName];
			if(log == null)
			{
				return -1;
			}
			if(log.Password == keyGener.Password)
			{
				// Environment.TickCount counts milliseconds since system start and wraps after
				// about 24.9 days.
				cInf.TickCount = Environment.TickCount;
				cInf.ID = ClientCollection.Instance.Add(cInf);
				return cInf.ID;
			}
			else
			{
				return -1;
			}
		}
		public void KeepConnect(ClientInfo cInf)
		{
			if(cInf == null)
			{
				return ;
			}
			ClientCollection.Instance[cInf.ID].TickCount = Environment.TickCount;
		}
		
		public DateTime GetNowDateTime()
		{
			return DateTime.Now;
		}
	}


}
