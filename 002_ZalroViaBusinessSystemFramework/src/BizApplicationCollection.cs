/*
 * Keyed collection of BizApplication elements, keyed by product Name, that can also travel between
 * domains by value. Serialization copies the elements into an array. On deserialization the array
 * is held until OnDeserialization, when the whole object graph is complete, and only then are its
 * elements added. Instance returns the collection loaded from the BizApplications configuration
 * section.
 */
using System;
using System.Configuration.Install;
using System.Configuration;
using System.Runtime.Serialization;

namespace ZalroVia.Business.SystemFramework
{	
	/// <summary>
	/// 应用程序产品集合
	/// </summary>
	[Serializable()]
	[ConfigurationCollection(typeof(BizApplicationCollection),AddItemName="BizApplication")]
	public class BizApplicationCollection:System.Configuration.ConfigurationElementCollection, ISerializable, IDeserializationCallback
	{
		private static BizApplicationCollection _Instance;
		private BizApplicationCollection()
		{
		}
		
		/// <summary>
		/// 反序列化得到的产品，反序列化完成后加入
		/// </summary>
		[NonSerialized]
		private BizApplication[] deserializedItems;
		
		private BizApplicationCollection(SerializationInfo info, StreamingContext context)
		{
			deserializedItems = (BizApplication[])info.GetValue("Items", typeof(BizApplication[]));
		}
		
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			// Elements are added here rather than in the constructor because the array's elements
			// may not be fully deserialized until the whole graph is.
			foreach(BizApplication app in deserializedItems)
			{
				Add(app);
			}
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			BizApplication[] items = new BizApplication[Count];
			CopyTo(items, 0);
			info.AddValue("Items", items);
		}
		public BizApplication this[string name]
		{
			get
			{				
				// BaseGet returns null for an unknown name rather than throwing.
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
				// An element that is not a BizApplication yields a null key.
				return app.Name;
			}
			return null;
		}
	}
}
