using System;

namespace ZalroVia.Business.Security
{
	/// <summary>
	/// Security exception class
	/// </summary>
	public class SecurityException : System.ApplicationException
	{
		/// <summary>
		/// Carries only a message; no inner exception or error code.
		/// </summary>
		public SecurityException(string message):base(message)
		{
		}
	}
}
