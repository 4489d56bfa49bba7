/*
 * Authorizes Web API requests from two headers: the first Authorization value is resolved through
 * Redis.GetHashValue, and the first WalletKey value through RedisHelper.GetParmRedis. If neither
 * lookup yields a value, the action is cut short with a serialized Response whose Code is 401.
 */
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;
using Go.WechatBusiness.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Go.Wallet.Api.Filters
{
    /// <summary>
    /// Can be placed on a whole controller or on a single action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class CustomActionAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// 调用前执行
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            #region redis校验

            string user = null;
            string walletId = null;
            IEnumerable<string> authorizationHeaders;
            IEnumerable<string> walletKeys;

            // A missing header leaves the variable null, so that side counts as empty in the check
            // below.
            if (actionContext.Request.Headers.TryGetValues("Authorization", out authorizationHeaders))
            {
                user = authorizationHeaders?.FirstOrDefault();
                user = Redis.GetHashValue(user, "user", "redisUserConfiguration");
            }

            if (actionContext.Request.Headers.TryGetValues("WalletKey", out walletKeys))
            {
                walletId = walletKeys?.FirstOrDefault();
                walletId = new RedisHelper().GetParmRedis<string>(walletId, "WalletId", RedisConfig.redisWalletConfiguration);
            }

            // Either source alone is enough: for example, a request with no Authorization header
            // but with a WalletKey that resolves is let through.
            if (user.IsNullOrEmpty() && walletId.IsNullOrEmpty())
            {
                // The HTTP status stays 200 and the 401 is carried only in the JSON body's Code,
                // so clients must read the body to see the rejection.
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(new Response { Code = 401, Mesg = "Unauthorized" }.SerializeObject())
                };
            }

            #endregion

            base.OnActionExecuting(actionContext);
        }
    }
}
