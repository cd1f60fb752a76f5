/*
 * Captures the local process and user environment as a ClientInfo and logs it in to the server
 * through the Client singleton. A successful Login starts a background thread that calls
 * Server.Instance.KeepConnect every 30 seconds until Logout stops it. Login always logs out first,
 * so only one such thread runs.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

using ZalroVia.Utility.Remoting;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// Summary description for ClientInfo.
	/// </summary>
	[Serializable]
	public class ClientInfo
	{
		internal int TickCount;
		/// <summary>
		/// The ID stays -1 until Login stores the number returned by the server.
		/// </summary>
		internal int ID = -1;
		private string _CommandLine;
		private string _CurrentDirectory;
		private string _MachineName;
		/// <summary>
		/// The OS version is not serialized, so OSVersion is null in any copy the other side
		/// receives.
		/// </summary>
		[NonSerialized]
		private OperatingSystem _OSVersion;
		private string _SystemDirectory;
		private string _UserDomainName;
		private string _UserName;
		private Version _Version;
		private ApplicationInfo _Product;
		private string _LoginKey;
		internal string[] _Uris;
		
		public ClientInfo(string loginKey)
		{
			_CommandLine = Environment.CommandLine;
			_CurrentDirectory = Environment.CurrentDirectory;
			_MachineName = Environment.MachineName;
			_OSVersion = Environment.OSVersion;
			_SystemDirectory = Environment.SystemDirectory;
			_UserDomainName = Environment.UserDomainName;
			_UserName = Environment.UserName;
			_Version = Environment.Version;
			// Product starts as an empty ApplicationInfo and keeps that value when
			// AppProfile.Product cannot be read.
			_Product = new ApplicationInfo();
			try
			{
				_Product = AppProfile.Product;
			}
			catch
			{
			}
			_LoginKey = loginKey;
			_Uris = null;
		}
		
		public string CommandLine
		{
			get
			{
				return _CommandLine;
			}
		}
		
		public string CurrentDirectory
		{
			get
			{
				return _CurrentDirectory;
			}
		}
		
		public string MachineName
		{
			get
			{
				return _MachineName;
			}
		}
		
		public OperatingSystem OSVersion
		{
			get
			{
				return _OSVersion;
			}
		}
		
		public string SystemDirectory
		{
			get
			{
				return _SystemDirectory;
			}
		}
		
		public string UserDomainName
		{
			get
			{
				return _UserDomainName;
			}
		}
		
		public string UserName
		{
			get
			{
				return _UserName;
			}
		}
		
		public Version Version
		{
			get
			{
				return _Version;
			}
		}
		
		public ApplicationInfo Product
		{
			get
			{
				return _Product;
			}
		}
		
		public string LoginKey
		{
			get
			{
				return _LoginKey;
			}
		}
		
		public string[] Uris
		{
			get
			{
				return _Uris;
			}
		}
	}
	
	public class Client
	{
		private static Client _Instance = new Client();
		
		internal bool IsAuthenticated;
		private ClientInfo clientInfo;
		private Thread thKeep;
		private Client()
		{
		}
		
		public static Client Instance
		{
			get
			{
				return _Instance;
			}
		}
		
		public bool Login(ClientInfo ci)
		{
			Logout();
			clientInfo = ci;
			
			ci.ID = Server.Instance.Login(ci);
			// A negative number from the server means the login was refused. IsAuthenticated then
			// stays false, as Logout left it.
			if (ci.ID >= 0)
			{
				IsAuthenticated = true;
				thKeep = new Thread(new ThreadStart(KeepConnect));
				// A background thread does not keep the process alive once the foreground threads
				// end.
				thKeep.IsBackground = true;
				thKeep.Start();
				return true;
			}
			return false;
		}
		
		public void KeepConnect()
		{
			while (true)
			{
				try
				{
					Server.Instance.KeepConnect(clientInfo);
				}
				catch (Exception)
				{
					// a failed keep-alive is tried again at the next one
				}
				Thread.Sleep(30000);
			}
		}
		
		public bool Logout()
		{
			if(thKeep != null)
			{
				// The keep-alive loop never ends on its own, so it is aborted and joined before
				// the flag is cleared. The method always reports true.
				thKeep.Abort();
				thKeep.Join();
			}
			IsAuthenticated = false;
			return true;
		}
		
		public ClientInfo MyInfo
		{
			get
			{
				return clientInfo;
			}
		}
	}
}
