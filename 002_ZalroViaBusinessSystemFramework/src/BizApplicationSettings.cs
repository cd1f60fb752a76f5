using System.Configuration;

namespace ZalroVia.Business.SystemFramework
{	
	/// <summary>
	/// 保存生成环境配置设置的类
	/// </summary>	
	public class BizApplicationSettings:System.Configuration.ApplicationSettingsBase
	{		
		/// <summary>
		/// 构造函数
		/// </summary>
		public BizApplicationSettings()
			:base()
		{
			
		}		
	}
}
