/*
 * Declares how a user's permissions are read as a name-to-flag map.
 */
using System.Collections.Generic;
namespace ZalroVia.Business.Security
{
    public interface IPermissionProvider
    {
        Dictionary<string, bool> GetPermissions(string username);
    }
}
