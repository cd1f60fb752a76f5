using System;
using System.Configuration.Install;
using System.Configuration;

namespace ZalroVia.Business.SystemFramework
{	
	/// <summary>
	/// 应用程序产品集合
	/// </summary>
	[Serializable()]
	[ConfigurationCollection(typeof(BizApplicationCollection),AddItemName="BizApplication")]
	public class BizApplicationCollection:System.Configuration.ConfigurationElementCollection
	{
		private static BizApplicationCollection _Instance;
		private BizApplicationCollection()
		{
		}
		public BizApplication this[string name]
		{
			get
			{				
				return base.BaseGet(name) as BizApplication;
			}
		}
		public void Add(BizApplication app)
		{
			base.BaseAdd(app, false);
		}
		public static BizApplicationCollection Instance
		{
			get
			{
				if(_Instance == null)
				{
					_Instance = BizApplicationSection.BizApplications;
				}
				return _Instance;
			}
		}

		protected override ConfigurationElement CreateNewElement()
		{			
			return new BizApplication();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{			
			BizApplication app = element as BizApplication;
			if(app != null)
			{
				return app.Name;
			}
			return null;
		}
	}
}
