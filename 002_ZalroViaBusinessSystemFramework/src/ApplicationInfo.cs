using System;
namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 应用程序详细信息配置
	/// </summary>
	[Serializable()]	
	public struct ApplicationInfo
	{
		/// <summary>
		/// 公司名称
		/// </summary>
		public string CompanyName;
		/// <summary>
		/// 公司网址
		/// </summary>
		public string CompanyUrl;
		/// <summary>
		/// 公司电话
		/// </summary>
		public string CompanyTel;
		/// <summary>
		/// 公司地址
		/// </summary>
		public string CompanyAddress;
		
		/// <summary>
		/// 公司简介
		/// </summary>
		public string CompanyDescription;
		/// <summary>
		/// 公司版权
		/// </summary>
		public string CopyRight;
		
		/// <summary>
		/// 名称
		/// </summary>
		public string Name;
		/// <summary>
		/// 标题
		/// </summary>
		public string Title;
		
		/// <summary>
		/// 描述
		/// </summary>
		public string Description;
		/// <summary>
		/// 版本号
		/// </summary>
		public string Version;
		/// <summary>
		/// 主页
		/// </summary>
		public string HelpUrl;
	}
}
