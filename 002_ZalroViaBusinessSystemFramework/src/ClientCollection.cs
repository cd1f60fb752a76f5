/*
 * Holds ClientInfo entries in one shared list that is created on first access, with typed reading
 * by index and internal add and remove. Add returns the new entry's index.
 */
using System.Collections;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// Summary description for ClientCollection.
	/// </summary>
	public class ClientCollection : CollectionBase
	{
		private static ClientCollection _Instance;
		
		private ClientCollection()
		{
		}
		
		public static ClientCollection Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new ClientCollection();
				}
				return _Instance;
			}
		}
		
		public ClientInfo this[int index]
		{
			get
			{
				return (ClientInfo) this.List[index];
			}
		}
		
		internal int Add(ClientInfo c)
		{
			return this.List.Add(c);
		}
		
		internal void Remove(ClientInfo c)
		{
			this.List.Remove(c);
		}
	}
}
