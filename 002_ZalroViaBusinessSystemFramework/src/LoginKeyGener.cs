/*
 * Turns a login name and password into a Base64 login key and back. The key is this whole object
 * written with BinaryFormatter, and reading it back admits only this type through LoginKeyBinder.
 * Setting LoginName or Password regenerates the key, and setting LoginKey decodes it into the name
 * and password.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace ZalroVia.Business.SystemFramework
{
	/// <summary>
	/// Summary description for LoginKeyGener.
	/// </summary>
	[Serializable]
	public class LoginKeyGener
	{
		string name;
		string password;
		string loginkey;
		
		private LoginKeyGener() : base()
		{
		}
		
		private LoginKeyGener(SerializationInfo info, StreamingContext context)
		{
			
		}
		
		public static LoginKeyGener GetLoginKeyGener()
		{
            return new LoginKeyGener();
		}
		
		public static LoginKeyGener GetLoginKeyGener(string loginKey)
		{
			// Null input, bad Base64, a rejected type or a failed cast all give null instead of an
			// exception.
			if(loginKey == null)
				return null;
			
			try
			{
				byte[] bytes = Convert.FromBase64String(loginKey);
				IFormatter formatter = new BinaryFormatter();
				formatter.Binder = new LoginKeyBinder();
				Stream stream = new MemoryStream(bytes);
				stream.Position = 0;
				LoginKeyGener key = (LoginKeyGener)formatter.Deserialize(stream);
				stream.Close();
				return key;
			}
			catch(Exception)
			{
				return null;
			}
		}
		
		public string LoginName
		{
			get
			{
				return name;
			}
			set
			{
				// Assigning the current value does nothing, so the key is rebuilt only on a real
				// change.
				if(name != value)
				{
					name = value;
					Gen();
				}
			}
		}
		
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				if(password != value)
				{
					password = value;
					Gen();
				}
			}
		}

		public string LoginKey
		{
			get
			{
				return loginkey;
			}
			set
			{
				if(loginkey != value)
				{
					loginkey = value;
					UnGen(value);
				}
			}
		}

		private void Gen()
		{
			// Any failure leaves the previous key in place.
			try
			{
				IFormatter formatter = new BinaryFormatter();
				Stream stream = new MemoryStream();
				formatter.Serialize(stream, this);
				stream.Position = 0;
				System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
				byte[] bytes = reader.ReadBytes((int)stream.Length);
				loginkey = Convert.ToBase64String(bytes);
				stream.Close();
			}
			catch
			{
			}
		}
		
		private void UnGen(string loginKey)
		{
			// The fields are written directly, not through the properties, so Gen does not run and
			// the key just assigned is kept.
			LoginKeyGener lk = GetLoginKeyGener(loginKey);
			if(lk == null)
			{
				name = null;
				password = null;
			}
			else
			{
				name = lk.LoginName;
				password = lk.Password;
			}
		}

		/// <summary>
		/// Only lets a login key be read back, no other type.
		/// </summary>
		private sealed class LoginKeyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Only the full type name is compared, so the assembly name in the stream is not
				// checked.
				if(typeName == typeof(LoginKeyGener).FullName)
					return typeof(LoginKeyGener);
				
				throw new SerializationException("Type not allowed: " + typeName);
			}
		}
	}
}
