/*
 * Registers .NET Remoting HTTP and/or TCP channels for the current application domain and reports
 * the ports they actually listen on. Both channels use binary formatting with full type filtering.
 * ChannelProperties gives each channel a unique name and binds it to the configured address when
 * one is set. The HTTP client side also gets a sink that buffers and closes each response.
 * Register reads the port back from the channel's published URI, which is how a requested port of
 * 0 becomes the free port the channel chose.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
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
			// The actual ports are discarded.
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
			// Port 0 still registers a channel; only negative ports skip it.
			if(httpPort >= 0)
			{
				IClientChannelSinkProvider clientSink = ClientSink();
				// The channel appends its own transport sink provider to the end of this chain.
				// That fills ClosingResponseSinkProvider.next, so the closing sink sits between
				// the binary formatter and the HTTP transport.
				clientSink.Next = new ClosingResponseSinkProvider();
				HttpPort = Register(new HttpChannel(ChannelProperties("http", httpPort), clientSink, ServerSink()));
			}
			if(tcpPort >= 0)
			{
				// TCP channels get no closing sink.
				TcpPort = Register(new TcpChannel(ChannelProperties("tcp", tcpPort), ClientSink(), ServerSink()));
			}
		}

		private static IDictionary ChannelProperties(string scheme, int port)
		{
			IDictionary props = new Hashtable();
			// ChannelServices refuses two channels with the same name, so a new Guid lets this
			// method run more than once per scheme.
			props["name"] = scheme + ":" + Guid.NewGuid();
			props["port"] = port;
			string address = ConfigurationManager.AppSettings[ADDRESS_KEY];
			if(!string.IsNullOrEmpty(address))
			{
				// bindTo limits listening to that address, and machineName puts the same address
				// in the URLs the channel publishes. With no setting, both keep their defaults.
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
			// Full accepts every serializable type in incoming calls, including object references
			// passed back by clients, which the default Low level rejects.
			provider.TypeFilterLevel = TypeFilterLevel.Full;
			return provider;
		}

		private static int Register(IChannelReceiver channel)
		{
			ChannelServices.RegisterChannel(channel, false);
			ChannelDataStore data = channel.ChannelData as ChannelDataStore;
			return new Uri(data.ChannelUris[0]).Port;
		}

		/// <summary>
		/// HTTP 客户端通道的应答：复制后关闭传输的应答流。Mono 的 HTTP 客户端通道不关闭应答，
		/// 每次调用都占住一个连接，连接数用尽后调用就一直等待。
		/// </summary>
		private class ClosingResponseSinkProvider : IClientChannelSinkProvider
		{
			private IClientChannelSinkProvider next;

			public IClientChannelSinkProvider Next
			{
				get { return next; }
				set { next = value; }
			}

			public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
			{
				// This relies on next having been filled by the channel before any sink is
				// created.
				return new ClosingResponseSink(next.CreateSink(channel, url, remoteChannelData));
			}
		}

		private class ClosingResponseSink : IClientChannelSink
		{
			private readonly IClientChannelSink next;

			public ClosingResponseSink(IClientChannelSink next)
			{
				this.next = next;
			}

			public IClientChannelSink NextChannelSink
			{
				get { return next; }
			}

			public IDictionary Properties
			{
				get { return null; }
			}

			public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
				out ITransportHeaders responseHeaders, out Stream responseStream)
			{
				Stream transportStream;
				next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out transportStream);
				// Reads the whole response into memory and closes the transport stream before
				// anything above this sink reads it, so the connection is released at once. This
				// costs memory equal to the response size.
				MemoryStream copy = new MemoryStream();
				transportStream.CopyTo(copy);
				transportStream.Close();
				copy.Position = 0;
				responseStream = copy;
			}

			public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
			{
				next.AsyncProcessRequest(sinkStack, msg, headers, stream);
			}

			public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
			{
				// Asynchronous responses go up the stack without the copy-and-close; only
				// synchronous calls are buffered.
				sinkStack.AsyncProcessResponse(headers, stream);
			}

			public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
			{
				return next.GetRequestStream(msg, headers);
			}
		}
	}
}
