using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace ZalroVia.Utility.Remoting
{
	/// <summary>
	/// 注册当前域的远程通道(二进制格式化，完全类型筛选)。
	/// appSettings 的 "RemotingAddress" 给出通道侦听的地址，也是通道发出的 URL 中的地址。
	/// </summary>
	public static class RemotingUtil
	{
		public const string ADDRESS_KEY = "RemotingAddress";

		public static void RegisterChannel(int httpPort, int tcpPort)
		{
			int HttpPort, TcpPort;
			RegisterChannel(httpPort, tcpPort, out HttpPort, out TcpPort);
		}

		/// <summary>
		/// 端口小于0不注册该类通道，等于0侦听任一空闲端口，大于0侦听该端口。
		/// </summary>
		/// <param name="HttpPort">实际侦听的 HTTP 端口(未注册为-1)</param>
		/// <param name="TcpPort">实际侦听的 TCP 端口(未注册为-1)</param>
		public static void RegisterChannel(int httpPort, int tcpPort, out int HttpPort, out int TcpPort)
		{
			HttpPort = -1;
			TcpPort = -1;
			if(httpPort >= 0)
			{
				HttpPort = Register(new HttpChannel(ChannelProperties("http", httpPort), ClientSink(), ServerSink()));
			}
			if(tcpPort >= 0)
			{
				TcpPort = Register(new TcpChannel(ChannelProperties("tcp", tcpPort), ClientSink(), ServerSink()));
			}
		}

		private static IDictionary ChannelProperties(string scheme, int port)
		{
			IDictionary props = new Hashtable();
			props["name"] = scheme + ":" + Guid.NewGuid();
			props["port"] = port;
			string address = ConfigurationManager.AppSettings[ADDRESS_KEY];
			if(!string.IsNullOrEmpty(address))
			{
				props["bindTo"] = address;
				props["machineName"] = address;
			}
			return props;
		}

		private static IClientChannelSinkProvider ClientSink()
		{
			return new BinaryClientFormatterSinkProvider();
		}

		private static IServerChannelSinkProvider ServerSink()
		{
			BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
			provider.TypeFilterLevel = TypeFilterLevel.Full;
			return provider;
		}

		private static int Register(IChannelReceiver channel)
		{
			ChannelServices.RegisterChannel(channel, false);
			ChannelDataStore data = channel.ChannelData as ChannelDataStore;
			return new Uri(data.ChannelUris[0]).Port;
		}
	}
}
