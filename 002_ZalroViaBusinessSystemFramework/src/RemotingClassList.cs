/*
 * Describes a remotable class as a configuration element that pairs a type name (ClassType) with
 * the URI it is published or reached under (ClassURI). The collection keeps these entries keyed by
 * ClassType. AppManagerProxy registers each entry either as a server singleton or as a client type
 * at the account set's URL. Both classes have custom serialization so the list can be passed
 * between client and server.
 */
using System;
using System.Configuration;
using System.Runtime.Serialization;


namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// Summary description for RemotingClass.
	/// </summary>
	[Serializable]
	public class RemotingClass : ConfigurationElement, ISerializable
	{
		internal RemotingClass():base()
		{
			// Another instance may already have filled the property definitions, so they are added
			// only once.
			if(Properties.Count > 0) return;
			this.Properties.Add(new ConfigurationProperty("ClassType",typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("ClassURI", typeof(string), ""));
		}
		
		private RemotingClass(SerializationInfo info, StreamingContext context):this()
		{
			ElementSerializer.GetProperties(this, info);
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ElementSerializer.AddProperties(this, info);
		}
		
		public string ClassType
		{
			get
			{
				return this["ClassType"] as string;
			}
			set
			{
				this["ClassType"] = value;
			}
		}
		
		public string ClassURI
		{
			get
			{
				return this["ClassURI"] as string;
			}
			set
			{
				this["ClassURI"] = value;
			}
		}
	}
	
	/// <summary>
	/// Summary description for ClassList.
	/// </summary>
	[Serializable]
	public class RemotingClassCollection : ConfigurationElementCollection, ISerializable, IDeserializationCallback
	{
		private RemotingClassCollection() {}
		
		/// <summary>
		/// 反序列化得到的远程类，反序列化完成后加入
		/// </summary>
		[NonSerialized]
		private RemotingClass[] deserializedItems;
		
		private RemotingClassCollection(SerializationInfo info, StreamingContext context)
		{
			// The array is only held here. Its items are added in OnDeserialization, once the
			// whole object graph is complete.
			deserializedItems = (RemotingClass[])info.GetValue("Items", typeof(RemotingClass[]));
		}
		
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			foreach(RemotingClass rc in deserializedItems)
			{
				BaseAdd(rc);
			}
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Entries travel as a single array under "Items", the name the deserialization
			// constructor reads back.
			RemotingClass[] items = new RemotingClass[Count];
			CopyTo(items, 0);
			info.AddValue("Items", items);
		}
		
		public RemotingClass this[int i]
		{
			get
			{
				return (RemotingClass)BaseGet(i);
			}
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new RemotingClass();
		}
		protected override object GetElementKey(ConfigurationElement element)
		{
			// Entries with the same ClassType share one key.
			if(element != null && 
				element is RemotingClass)
				return ((RemotingClass)element).ClassType;
			
			return null;
		}
	}
}
