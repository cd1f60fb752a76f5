/*
 * Keeps the account sets as a configuration collection keyed by each set's Code, with lookup by
 * position or code and creation of blank entries. For remote transfer the entries are written as
 * one array under "Items". On the receiving side the array is held until the whole object graph is
 * complete and only then added, because the elements may not yet be filled in when the constructor
 * runs.
 */
using System;
using System.Configuration;
using System.Runtime.Serialization;


namespace ZalroVia.Business.SystemFramework
{
		[Serializable]
	public class AccountSets : ConfigurationElementCollection, ISerializable, IDeserializationCallback
	{
		
		/// <summary>
		/// 存储配置的区域节的名称。
		/// </summary>
		public const string CONFIG_NAME = "AccountSetList";
		
		/// <summary>
		/// 构造器
		/// </summary>
		private AccountSets():base()
		{
		}
		
		/// <summary>
		/// 反序列化得到的账套，反序列化完成后加入
		/// </summary>
		[NonSerialized]
		private AccountSet[] deserializedItems;
		
		private AccountSets(SerializationInfo info, StreamingContext context):this()
		{
			deserializedItems = (AccountSet[])info.GetValue("Items", typeof(AccountSet[]));
		}
		
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			foreach(AccountSet accSet in deserializedItems)
			{
				this.BaseAdd(accSet);
			}
		}
		
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			AccountSet[] items = new AccountSet[Count];
			CopyTo(items, 0);
			info.AddValue("Items", items);
		}
		
		/// <summary>
		/// 获取指定索引位置的账套信息
		/// </summary>
		/// <param name="i">账套列表中的索引位置</param>
		/// <returns>指定位置的账套信息</returns>
		public AccountSet this[int i]
		{
			get
			{
				return (AccountSet)BaseGet(i);
			}
		}
		
		/// <summary>
		/// 获取指定账套代码的账套信息
		/// </summary>
		/// <param name="AccCode">账套代码</param>
		/// <returns>指定账套代码所对应的账套信息</returns>
		public AccountSet this[string AccCode]
		{
			get
			{
				return BaseGet(AccCode) as AccountSet;
			}
			set
			{
				// The setter never adds or replaces an entry. It copies only the runtime TCP and
				// HTTP ports into the stored set with that code, and does nothing when either side
				// is null.
				AccountSet stored = BaseGet(AccCode) as AccountSet;
				if(stored != null && value != null)
				{
					stored.TcpPort = value.TcpPort;
					stored.HttpPort = value.HttpPort;
				}
			}
		}
		
		/// <summary>
		/// 创建新的账套对象
		/// </summary>
		/// <returns>新建的空白账套</returns>
		public AccountSet New()
		{
			AccountSet accSet = new AccountSet();
			accSet.Code = "newcode";
			accSet.Name = "newname";
			// Code is also the collection key, so every new entry starts out with the key value
			// "newcode".
			this.BaseAdd(accSet);
			return accSet;
		}
		
		protected override ConfigurationElement CreateNewElement()
		{
			return new AccountSet();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// Elements that are not account sets get no key.
			if(element != null && 
				element is AccountSet)
				return ((AccountSet)element).Code;
			
			return null;
		}
	}
}
