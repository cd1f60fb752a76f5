/*
 * Opens the application's configuration once, in the static constructor, and keeps the
 * ZalroVia.BizApplication section group from it. When an ASP.NET HttpContext exists, the web
 * configuration of the request's application path is used; otherwise the executable's
 * configuration is used. A missing group is added and saved at once. GetSection, Add and Save all
 * work on that one shared Configuration object. Sections added through Add therefore reach the
 * file only on the next Save.
 */
using System.Configuration;
using System.Configuration.Install;
using System.Web;
using System.Web.Configuration;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 应用程序产品配置节
	/// </summary>
	public class BizApplicationSectionGroup:System.Configuration.ConfigurationSectionGroup
	{
		public const string CONFIG_NAME = "ZalroVia.BizApplication";
		private static BizApplicationSectionGroup _Instance;
		private static System.Configuration.Configuration config;
		static BizApplicationSectionGroup()
		{
			// Get the configuration settings.
			System.Web.HttpContext cont = HttpContext.Current;
			if(cont != null)
			{
				config = WebConfigurationManager.OpenWebConfiguration(cont.Request.ApplicationPath);
			}
			else
			{
				config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			}			
			// Get the section.
			
			_Instance = config.GetSectionGroup(CONFIG_NAME) as BizApplicationSectionGroup;
			if(_Instance == null)
			{
				_Instance = new BizApplicationSectionGroup();
				config.SectionGroups.Add(CONFIG_NAME, _Instance);
				Save();
			}
		}
		private BizApplicationSectionGroup()
		{
		}
		/// <summary>
		/// 获取部分
		/// </summary>
		public static ConfigurationSection GetSection(string sectionName)
		{
			return _Instance.Sections[sectionName];
		}

		/// <summary>
		/// 添加一个部分
		/// </summary>
		public static void Add(string name, ConfigurationSection section)
		{
			_Instance.Sections.Add(name, section);	
		}
		
		/// <summary>
		/// 保存
		/// </summary>
		public static void Save()
		{		
			// Modified mode writes only the settings that have changed.
			config.Save(ConfigurationSaveMode.Modified);
		}
	}
}
