using System;
using System.Configuration;


namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// Summary description for RemotingClass.
	/// </summary>
	[Serializable]
	public class RemotingClass : ConfigurationElement
	{
		internal RemotingClass():base()
		{
			this.Properties.Add(new ConfigurationProperty("ClassType",typeof(string), ""));
			this.Properties.Add(new ConfigurationProperty("ClassURI", typeof(string), ""));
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
	public class RemotingClassCollection : ConfigurationElementCollection
	{
		private RemotingClassCollection() {}
		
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
			if(element != null && 
				element is RemotingClass)
				return ((RemotingClass)element).ClassType;
			
			return null;
		}
	}
}
