/*
 * Defines the Security configuration section and the elements it holds. Each element keeps a
 * provider settings collection and a default provider name; the Role, User and Permission
 * subclasses turn a setting into a provider by loading its type by name, creating it and
 * initializing it when it derives from ProviderBase. BizSecuritySection loads itself from the
 * application's section group once, creating and saving an empty section when none exists, and
 * exposes its three elements through static properties.
 */
using System;
using System.Configuration;
using System.Configuration.Provider;

namespace ZalroVia.Business.Security
{
    public class SecurityElement : ConfigurationElement
	{
		public SecurityElement()
		{
			// Both properties are registered here in the Properties collection; DefaultProvider
			// defaults to an empty string, which the provider lookups in ZalroViaPrincipal treat
			// as no default.
			this.Properties.Add(new ConfigurationProperty("Providers", typeof(ProviderSettingsCollection), null));
			this.Properties.Add(new ConfigurationProperty("DefaultProvider", typeof(string), ""));
		}
		[ConfigurationProperty("Providers")]
		public ProviderSettingsCollection Providers
		{
			get
			{
				return (ProviderSettingsCollection)this["Providers"];
			}
			set
			{
				this["Providers"] = value;
			}
		}

		[ConfigurationProperty("DefaultProvider")]
		public string DefaultProvider
		{
			get
			{
				return (string)this["DefaultProvider"];
			}
			set
			{
				this["DefaultProvider"] = value;
			}
		}
	}

    public class RoleElement : SecurityElement
	{
		public IRoleProvider GetProvider(string providername)
		{
			// An unknown name gives a null setting, and the overload below then returns null
			// rather than throwing.
			ProviderSettings setting = Providers[providername];
			return GetProvider(setting);
		}
		public IRoleProvider GetProvider(ProviderSettings provider)
		{
			if (provider != null)
			{
				// GetType with true throws when the type name cannot be loaded, and the type needs
				// a public parameterless constructor. Each call builds a new instance; a type not
				// implementing IRoleProvider comes back as null.
				object o = Activator.CreateInstance(Type.GetType(provider.Type,true));
				IRoleProvider _provider = o as IRoleProvider;
				if (_provider != null && o is ProviderBase)
					((ProviderBase)(_provider)).Initialize(provider.Name, provider.Parameters);
				return _provider;
			}
			return null;
		}
	}

	public class UserElement : SecurityElement
	{
		public IUserProvider GetProvider(string providername)
		{
			ProviderSettings setting = Providers[providername];
			return GetProvider(setting);
		}
		public IUserProvider GetProvider(ProviderSettings provider)
		{
			if (provider != null)
			{
				object o = Activator.CreateInstance(Type.GetType(provider.Type,true));
				IUserProvider _provider = o as IUserProvider;
				if (_provider != null && o is ProviderBase)
					((ProviderBase)(_provider)).Initialize(provider.Name, provider.Parameters);
				return _provider;
			}
			return null;
		}
	}

    public class PermissionElement : SecurityElement
    {
        public IPermissionProvider GetProvider(string providerName)
        {
            ProviderSettings setting = Providers[providerName];
            return GetProvider(setting);
        }

        public IPermissionProvider GetProvider(ProviderSettings provider)
        {
            if (provider != null)
            {
                object o = Activator.CreateInstance(Type.GetType(provider.Type,true));
                IPermissionProvider theProvider = o as IPermissionProvider;
                if (theProvider != null && o is ProviderBase)
                    ((ProviderBase)(theProvider)).Initialize(provider.Name, provider.Parameters);
                return theProvider;
            }
            return null;
        }
    }

	public class BizSecuritySection : ConfigurationSection 
	{
		/// <summary>
		/// Runs once, before the first use of any static member; if the section is missing it is
		/// added to the section group and saved, so the first read can write the configuration.
		/// </summary>
		static BizSecuritySection()
		{
			instance = ZalroVia.Business.SystemFramework.BizApplicationSectionGroup.GetSection(CONFIG_NAME) as BizSecuritySection;
			if (instance == null)
			{
				instance = new BizSecuritySection();
				ZalroVia.Business.SystemFramework.BizApplicationSectionGroup.Add(CONFIG_NAME, instance);
				ZalroVia.Business.SystemFramework.BizApplicationSectionGroup.Save();
			}
		}
		public const string CONFIG_NAME = "Security";
		private static BizSecuritySection instance = null;
		public BizSecuritySection()
		{
            this.Properties.Add(new ConfigurationProperty("Role", typeof(RoleElement), null));
			this.Properties.Add(new ConfigurationProperty("User", typeof(UserElement), null));
            this.Properties.Add(new ConfigurationProperty("Permission", typeof(PermissionElement), null));
		}

        /// <summary>
        /// The static properties read from the one section instance loaded in the static
        /// constructor, not from any instance made with the public constructor.
        /// </summary>
        [ConfigurationProperty("Role")]
        public static RoleElement Role
        {
            get
            { return (RoleElement) instance["Role"]; }
        }

        [ConfigurationProperty("User")]
        public static UserElement User
		{
			get 
			{ return (UserElement) instance["User"];}
		}

        [ConfigurationProperty("Permission")]
        public static PermissionElement Permission
        {
            get { return (PermissionElement)instance["Permission"]; }
        }
    }
}
