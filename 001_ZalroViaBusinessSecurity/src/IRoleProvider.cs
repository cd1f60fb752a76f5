/*
 * Declares how callers obtain a user's roles as a role data table, either by user name alone or
 * within an enterprise.
 */
using System;
using static ZalroVia.Business.Security.Data.DSSecurity;
namespace ZalroVia.Business.Security
{
    public interface IRoleProvider
    {
        /// <summary>
        /// 获得用户注册的角色
        /// </summary>
        /// <param name="username">用户名</param>
        SECRolesDataTable GetRolesForUser(string username);
        SECRolesDataTable GetRolesForUser(string username, Guid EnterpriseId);
    }
}
