using System;

namespace Demo
{
	/// <summary>
	/// The example product's remote class (its RemotingClassList): published by the server in each account
	/// set's AppDomain, it answers with that domain's name.
	/// </summary>
	public class AccountSetName : MarshalByRefObject
	{
		public string Name()
		{
			return AppDomain.CurrentDomain.FriendlyName;
		}
	}
}
