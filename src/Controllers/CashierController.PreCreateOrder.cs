/*
 * Looks up a pre-created cashier order. It parses the request's Data as JSON, requires a non-blank
 * Key, and passes it to WalletHelper.QueryPreCreateOrderInfo with an empty first argument. It then
 * copies that call's success flag, data and message into the Response. Any exception gives a
 * generic failure message and is logged with the request data and response.
 */
using ArxOne.MrAdvice.Annotation;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.Log;
using Go.Wallet.Api.Models;
using Go.Wallet.WcfHelper;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 收银台
    /// </summary>
    public partial class CashierController : BaseController
    {
        /// <summary>
        /// 查询预创建订单信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [ExecutionPoint]
        [HttpPost]
        public Response QueryPreCreateOrder([FromBody]Request request)
        {
            // Starting at BadRequest lets the early return and the catch path report failure
            // without setting Code again.
            Response response = new Response() { Code = (int)HttpStatusCode.BadRequest };
            try
            {
                dynamic json = request.Data.DeserializeObject<object>();
                // Null Data, a missing Key, or a Key that is only whitespace such as "  " all
                // return BadRequest.
                if (json == null || json.Key == null || string.IsNullOrWhiteSpace(json.Key.ToString()))
                {
                    response.Mesg = "缺少参数";
                    return response;
                }

                Result<string> result = WalletHelper.QueryPreCreateOrderInfo("", json.Key.ToString());
                // Only the success flag sets the status; data and message are passed through
                // either way.
                response.Code = result.IsSucceed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                response.Data = result.Data;
                response.Mesg = result.Message;
            }
            catch (Exception ex)
            {
                response.Mesg = "获取钱包信息失败，请稍后再试";
                // The logged response still carries the BadRequest code and the generic message.
                LogManager.Exception(ex, "收银台-获取钱包信息异常", request.Data, response);
            }

            return response;
        }
    }
}
