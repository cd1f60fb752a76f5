/*
 * Copies a configuration element's property values into a SerializationInfo, keyed by property
 * name, and back again. GetProperties expects the names that AddProperties wrote.
 */
using System.Configuration;
using System.Runtime.Serialization;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// 配置元素在应用程序域之间、远程调用之间按值传递时，其配置属性的序列化
	/// </summary>
	internal static class ElementSerializer
	{
		/// <summary>
		/// 写入各配置属性中可序列化的值
		/// </summary>
		internal static void AddProperties(ConfigurationElement element, SerializationInfo info)
		{
			foreach(PropertyInformation p in element.ElementInformation.Properties)
			{
				// Null values are still written. A non-serializable value is skipped, so after
				// reading back that property keeps the element's default.
				if(p.Value != null && !p.Value.GetType().IsSerializable)
					continue;
				info.AddValue(p.Name, p.Value);
			}
		}

		/// <summary>
		/// 读回 AddProperties 写入的配置属性的值
		/// </summary>
		internal static void GetProperties(ConfigurationElement element, SerializationInfo info)
		{
			foreach(SerializationEntry entry in info)
			{
				PropertyInformation p = element.ElementInformation.Properties[entry.Name];
				// Entries whose name has no matching property are ignored.
				if(p != null)
					p.Value = entry.Value;
			}
		}
	}
}
