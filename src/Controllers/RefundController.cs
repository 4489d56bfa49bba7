/*
 * Accepts refund and profit-refund applications. Each action parses its parameter model from the
 * request's Data, re-serializes it for the matching WalletHelper JSON method, logs the model with
 * the result, and turns the result into the Response with GetResponse. A missing model gives code
 * 400 with a parameter error. Exceptions are logged and give code 400 with a retry message.
 */
using Go.WechatBusiness.Common;
using System;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.AOP;
using Go.Wallet.WcfHelper;
using Go.Log.Core.Log;
using SoltaLin.NetFrameWork.Common.Code;
using Go.Wallet.Model.View;
using Go.Wallet.Api.Models;
using System.Web.Http;

namespace Go.Wallet.Api.Controllers
{
    [RunningLog]
    public class RefundController : BaseController
    {
        [HttpPost]
        public Response RefundApplying([FromBody] Request request)
        {
            var response = new Response
            {
                Code = 400
            };

            try
            {
                var model = request?.Data.DeserializeObject<MRefundApplyingParam>();
                if (model == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                // Re-serializing the typed model sends the helper JSON shaped by
                // MRefundApplyingParam rather than the raw request text.
                var data = WalletHelper.RefundApplyingByJsonStr(model.SerializeObject());
                // Logged as info on every call, whether it succeeds or not, with both the
                // parameter model and the helper result.
                LogManager.Info("WalletHelper.RefundApplying", model,data);
                response = GetResponse(data);
            }
            catch (Exception ex)
            {
                response.Mesg = "申请退款失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex,"申请退款异常", request?.Data, response);
            }

            return response;
        }

        /// <summary>
        /// 申请退分润
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response ProfitRefundApplying([FromBody]Request request)
        {
            var response = new Response
            {
                Code = 400
            };

            try
            {
                var model = request?.Data.DeserializeObject<MProfitRefundApplyParam>();
                if (model == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                // Same flow as RefundApplying, using MProfitRefundApplyParam and the profit-refund
                // helper.
                var data = WalletHelper.ProfitRefundApplyingByJsonStr(model.SerializeObject());
                LogManager.Info("WalletHelper.ProfitRefundApplying", model, data);
                response = GetResponse(data);
            }
            catch (Exception ex)
            {
                response.Mesg = "申请退分润失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "申请退分润异常", request?.Data, response);
            }

            return response;
        }
    }
}
