/*
 * A remotable object that only stores the connection string it is given.
 */
using System;

namespace ZalroVia.Business.Security
{
	public class PermissionServer : MarshalByRefObject
	{
		private string ConnString;

		public PermissionServer(string connString)
		{
			ConnString = connString;
		}
	}
}
