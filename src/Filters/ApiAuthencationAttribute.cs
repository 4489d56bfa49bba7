using System;
using System.Web.Http.Controllers;
using Go.Wallet.Api.Filters;

namespace Go.Wallet.Api.Filters
{
    /// <summary>
    /// Lets a request through only with a signed-in Authorization token or a WalletKey session, as
    /// CustomAction does; otherwise answers {"code":401,"mesg":"Unauthorized"}.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ApiAuthencationAttribute : CustomActionAttribute
    {
    }
}
