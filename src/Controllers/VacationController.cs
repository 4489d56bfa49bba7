/*
 * Exposes one POST endpoint that calls WalletManageHelper.JudgeVacation, which takes no arguments,
 * and wraps its outcome in the common Response envelope. The request body is not read except for
 * exception logging.
 */
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.AOP;
using Go.Wallet.Model.View;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Go.Log.Core.Log;
using Go.Wallet.Api.Models;
using Go.Wallet.WcfHelper;
using Go.WechatBusiness.Common;
using Go.WeiXinShop.UserService.WcfHelper;
using Go.Wallet.Model.Enums;

namespace Go.Wallet.Api.Controllers
{
    [RunningLogAttribute]
    public class VacationController : BaseController
    {
        /// <summary>
        /// 判断节假日
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response JudgeVacation([FromBody] Request request)
        {
            // Response starts as 400, so any path that does not reach a successful result reports
            // failure.
            var response = new Response()
            {
                Code = (int)HttpStatusCode.BadRequest
            };
            try
            {
                var result = WalletManageHelper.JudgeVacation();
                response.Code = result.IsSucceed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                response.Mesg = result.Message;
                // A null Data throws here after Code and Mesg are already set, and the catch then
                // overwrites both with the generic failure values.
                response.Data = result.Data.ToString();
            }
            catch (Exception ex)
            {
                Log.LogManager.Exception(ex, "获取授信账单异常", request.Data, response);
                response.Code = (int)HttpStatusCode.BadRequest;
                response.Mesg = $"获取异常";
            }
            return response;
        }
    }
}
