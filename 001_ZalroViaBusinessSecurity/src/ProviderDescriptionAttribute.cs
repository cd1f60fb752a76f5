/*
 * Class attribute holding one description string, fixed by the constructor and read back through
 * Description.
 */
using System;

namespace ZalroVia.Business.Security
{
	/// <summary>
	/// 提供程序的说明
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ProviderDescriptionAttribute : Attribute
	{
		private string _Description;

		public ProviderDescriptionAttribute(string description)
		{
			_Description = description;
		}

		public string Description
		{
			get { return _Description; }
		}
	}
}
