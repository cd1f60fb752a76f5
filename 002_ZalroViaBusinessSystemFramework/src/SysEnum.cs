using System;

namespace ZalroVia.Business.SystemFramework
{
	
	/// <summary>
	/// 运行方式
	/// </summary>
	public enum RunAs
	{
		/// <summary>
		/// 单机运行
		/// </summary>
		Single = 0,
		/// <summary>
		/// 作为客户端远程连接在线服务
		/// </summary>
		Client = 1,
		/// <summary>
		/// 作为服务端在线运行(如windows服务)
		/// </summary>
		Other = 2
	}
	/// <summary>
	/// 远程Client端授权使用类型
	/// </summary>
	public enum AuthorizationType
	{
		/// <summary>
		/// 按用户窗口方式
		/// </summary>
		Window,
		/// <summary>
		/// 按用户窗体方式(用于小范围访问)
		/// </summary>
		Form
	}
	/// <summary>
	/// 远程协议类型
	/// </summary>
	public enum ProtocolType
	{
		/// <summary>
		/// TCP协议
		/// </summary>
		TCP,
		/// <summary>
		/// Http协议
		/// </summary>
		HTTP
	}
}
