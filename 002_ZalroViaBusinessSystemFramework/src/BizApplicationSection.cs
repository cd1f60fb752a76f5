/*
 * Configuration section that holds the BizApplications collection as its default collection. The
 * static constructor loads the section from BizApplicationSectionGroup, or creates, registers and
 * saves an empty one. As a result, BizApplications always reads a section that is present in the
 * configuration.
 */
using System.Configuration;
using System.Configuration.Install;



namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 应用程序产品配置节
	/// </summary>
	public class BizApplicationSection:System.Configuration.ConfigurationSection
	{
		
		public const string CONFIG_NAME = "BizApplications";		
		private static BizApplicationSection Instance;
		static BizApplicationSection()
		{
			//获取配置节
			Instance = BizApplicationSectionGroup.GetSection(CONFIG_NAME) as BizApplicationSection;
			if(Instance == null)
			{
				Instance = new BizApplicationSection();
				BizApplicationSectionGroup.Add(CONFIG_NAME, Instance);
				BizApplicationSectionGroup.Save();
			}
		}

		public BizApplicationSection()
		{
			// Skips registration when the property list already holds entries, the same guard used
			// in BizApplication.
			if(Properties.Count > 0) return;
			this.Properties.Add(new ConfigurationProperty(CONFIG_NAME, typeof(BizApplicationCollection),null,ConfigurationPropertyOptions.IsDefaultCollection));
		}
		
		/// <summary>
		/// 产品
		/// </summary>
		[ConfigurationCollection(typeof(BizApplicationCollection),AddItemName="BizApplication")]
		public static BizApplicationCollection BizApplications
		{
			get
			{
				return Instance[CONFIG_NAME] as BizApplicationCollection;
			}
		}
	}
	
}
