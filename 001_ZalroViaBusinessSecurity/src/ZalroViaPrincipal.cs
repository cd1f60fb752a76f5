/*
 * Supplies a principal whose role list is captured once at login, together with the user, role and
 * permission providers used to build it. Each provider is resolved on first read and then kept in
 * a static field for the rest of the process. Login checks the credentials through the user
 * provider, loads the user's role names through the role provider and installs a new principal
 * holding them as the current thread's principal; Logout only clears the instance it is called on.
 */
using System;
using System.Security.Principal;
using System.Threading;
using static ZalroVia.Business.Security.Data.DSSecurity;

namespace ZalroVia.Business.Security
{
    /// <summary>
    /// 主要作用是提供一个角色列表，以提供角色对象的成员判断
    /// </summary>
    public class ZalroViaPrincipal : IPrincipal
    {
        /// <summary>
        /// Providers are static, so they are shared by all principals and threads; the identity and
        /// its roles belong to the instance.
        /// </summary>
        private IIdentity _Identity;
        /// <summary>
        /// Once set, these are never reset here, so a later change to the provider parameters or
        /// configuration is not picked up by the running process.
        /// </summary>
        private static IUserProvider _UserProvider;
        private static IRoleProvider _RoleProvider;
        private static IPermissionProvider _PermissionProvider;
        private string[] _Roles;

        /// <summary>
        /// A principal made with this constructor has no roles, so IsInRole is false for every
        /// role; only Login fills the role list.
        /// </summary>
        public ZalroViaPrincipal(IIdentity identity)
        {
            _Identity = identity;
        }

        /// <summary>
        /// IPrincipal Interface
        /// </summary>
        IIdentity IPrincipal.Identity
        {
            get 
            {
                // Null after Logout or when built with null; an identity with an empty name
                // reports itself as not authenticated.
                if (_Identity == null) 
                {
                    _Identity = new GenericIdentity("");
                }
                return _Identity;
            }
        }

        bool IPrincipal.IsInRole(string role)
        {
            // Checks the roles this principal's identity had at login; the match is exact and
            // case-sensitive.
            return _Roles != null && Array.IndexOf(_Roles, role) >= 0;
        }

        /// <summary>
        ///  提供角色提供程序
        /// </summary>
        public static IRoleProvider RoleProvider
        {
            get
            {
                if (_RoleProvider == null)
                {
                    // Lookup order: the application parameter, then the section's DefaultProvider,
                    // then the first configured provider, then the built-in Role. Example: no
                    // parameter, an empty default and one configured provider give that provider;
                    // a name that matches no setting also falls through to the first one.
                    string ProviderName = ZalroVia.Business.SystemFramework.BizApplication.Current.Parameters["RoleProviderName"].Value;
                    if (string.IsNullOrEmpty(ProviderName)) ProviderName = BizSecuritySection.Role.DefaultProvider;
                    if (!string.IsNullOrEmpty(ProviderName))
                    {
                        _RoleProvider = BizSecuritySection.Role.GetProvider(ProviderName);
                    }
                    if (_RoleProvider == null && BizSecuritySection.Role.Providers.Count > 0)
                        _RoleProvider = BizSecuritySection.Role.GetProvider(BizSecuritySection.Role.Providers[0]);

                    if (_RoleProvider == null)
                        _RoleProvider = new Role();
                }
                return _RoleProvider;
            }
        }
        /// <summary>
        ///  提供用户提供程序
        /// </summary>
        public static IUserProvider UserProvider
        {
            get
            {
                if (_UserProvider == null)
                {
                    string ProviderName = ZalroVia.Business.SystemFramework.BizApplication.Current.Parameters["UserProviderName"].Value;
                    // Same lookup order as RoleProvider, ending with the built-in User class.
                    if (string.IsNullOrEmpty(ProviderName)) ProviderName = BizSecuritySection.User.DefaultProvider;
                    if (!string.IsNullOrEmpty(ProviderName))
                    {
                        _UserProvider = BizSecuritySection.User.GetProvider(ProviderName);
                    }
                    if (_UserProvider == null && BizSecuritySection.User.Providers.Count > 0)
                        _UserProvider = BizSecuritySection.User.GetProvider(BizSecuritySection.User.Providers[0]);
                    if (_UserProvider == null)
                        _UserProvider = new User();
                }

                return _UserProvider;
            }
        }

        /// <summary>
        /// 提供权限提供程序
        /// </summary>
        public static IPermissionProvider PermissionProvider
        {
            get
            {
                if (_PermissionProvider == null)
                {
                    // Same lookup order again, ending with the built-in Permission class.
                    string ProviderName = ZalroVia.Business.SystemFramework.BizApplication.Current.Parameters["PermissionProviderName"].Value;
                    if (string.IsNullOrEmpty(ProviderName)) ProviderName = BizSecuritySection.Permission.DefaultProvider;
                    if (!string.IsNullOrEmpty(ProviderName))
                        _PermissionProvider = BizSecuritySection.Permission.GetProvider(ProviderName);
                    if (_PermissionProvider == null && BizSecuritySection.Permission.Providers.Count > 0)
                        _PermissionProvider = BizSecuritySection.Permission.GetProvider(BizSecuritySection.Permission.Providers[0]);
                    if (_PermissionProvider == null)
                        _PermissionProvider = new Permission();
                }

                return _PermissionProvider;
            }
        }

        /// <summary>
        /// Clears the identity and its roles; the thread principal stays as it was.
        /// </summary>
        public void Logout()
        {
            _Identity = null;
            _Roles = null;
        }

        /// <summary>
        /// 使用登陆验证提供程序模式
        /// </summary>
        public static void Login(string usrName, string usrPwd, bool isSecurity)
        {
            // A failed check leaves the roles and thread principal unchanged; the built-in user
            // provider raises a SecurityException for it.
            if (UserProvider != null && UserProvider.ValidateUser(usrName, usrPwd, isSecurity))//验证是否为有效用户
            {
                // Roles come from the single-name overload, so no enterprise is passed.
                SECRolesDataTable roles = RoleProvider.GetRolesForUser(usrName);

                // The new principal's roles; a user with no roles gets an empty array.
                string[] userRoles = new string[roles.Count];
                for (int i = 0; i < roles.Count; i++)
                {
                    userRoles[i] = roles[i].Name;
                }

                IIdentity currentIdentity = new ZalroViaIdentity(usrName, true);
                // Only the calling thread's principal is replaced; the new object gets the role
                // names through its private field, which this static method can reach.
                Thread.CurrentPrincipal = new ZalroViaPrincipal(currentIdentity) { _Roles = userRoles };

            }
        }
    }
}
