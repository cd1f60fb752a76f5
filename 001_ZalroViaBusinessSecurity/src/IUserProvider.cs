using System;
using static ZalroVia.Business.Security.Data.DSSecurity;
namespace ZalroVia.Business.Security
{
    /// <summary>
    /// Login calls only the three-argument overload, so that is the one every provider must
    /// support.
    /// </summary>
    public interface IUserProvider
    {
        /// <summary>
        ///  验证用户操作
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password"> 用户口令</param>
        /// <param name="isSecurity"> 是否使用安全验证</param>
        bool ValidateUser(string username, string password, bool isSecurity);
        /// <summary>
        ///  用户验证操作
        /// </summary>
        /// <param name="username"> 用户名</param>
        /// <param name="password"> 用户口令</param>
        bool ValidateUser(string username, string password);
        /// <summary>
        /// Enterprise overloads scope the check to one enterprise.
        /// </summary>
        bool ValidateUser(string username, string password, bool isSecurity, Guid EnterpriseId);
        bool ValidateUser(string username, string password, Guid EnterpriseId);

        SECUsersDataTable GetUsers();
        SECUsersDataTable GetUsers(Guid EnterpriseId);
        /// <summary>
        /// Looks up a single user's row by user name.
        /// </summary>
        SECUsersRow GetUser(string username);


    }
}
