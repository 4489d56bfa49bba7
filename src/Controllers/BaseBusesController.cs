/*
 * Exposes a POST endpoint that takes a dictionary key from request.Data, looks up the matching
 * business entries through BusesCommon with the Redis dictionary configuration, and wraps the
 * result in a Response. The response starts as a failure and is only replaced when the lookup
 * finishes, and every call is logged whatever its outcome.
 */
using System;
using System.Web.Http;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.AOP;
using Go.Log.Core.Log;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 业务类
    /// </summary>
    [RunningLog]
    public class BaseBusesController : BaseController
    {
        /// <summary>
        /// 获取业务枚举列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetDicsInfo([FromBody] Request request)
        {
            // Starting at 400 means an empty key or a thrown exception both leave the caller with
            // a failure code.
            Response response = new Response()
            {
                Code = 400,
            };
            try
            {
                // An empty key returns at once, with no Redis lookup.
                if (request.Data.IsNullOrEmpty())
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                var result = BusesCommon.GetBussins(request.Data, RedisConfig.redisDictionConfiguration);
                response = GetResponse(result);
            }
            catch (Exception e)
            {
                Log.Core.Log.LogManager.Exception(e, "GetDicsInfo-e", request?.Data, response);
            }
            finally
            {
                // The finally block runs on the early return too, so rejected calls are logged as
                // well.
                Log.Core.Log.LogManager.Info("GetDicsInfo-i", request?.Data, response);
            }
            return response;
        }
    }
}
