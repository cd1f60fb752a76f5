/*
 * Declares a static holder for one identity and a string-to-flag permission map, both shared by
 * the whole process.
 */
using System.Security.Principal;
using ZalroVia.Business.SystemFramework;
using static ZalroVia.Business.Security.Data.DSSecurity;
namespace ZalroVia.Business.Security
{
    /// <summary>
    /// 表示握有权限的对象.
    /// </summary>
    public static class BizSecurityManager
    {
        private static ZalroViaIdentity CurrentIdentity;
        private static System.Collections.Generic.Dictionary<string, bool> permissions;
    }
}
