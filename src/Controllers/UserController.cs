/*
 * Exposes a POST endpoint that updates the contact-person field of an account. It deserializes
 * UpdateLinkParamAPI from request.Data and requires a non-blank ID and LinkMan. It attaches an
 * operation record, sends the serialized parameters to WalletManageHelper.UpdateLinkMan and turns
 * the result into a Response.
 */
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.Write;
using Go.Log.Core.AOP;
using Go.Log.Core.Log;
using Go.Wallet.Api.Models;
using Go.Wallet.WcfHelper;
using System;
using System.Web;
using System.Web.Http;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 用户相关接口、权限等相关接口
    /// </summary>
    [RunningLog]
    public class UserController : BaseController
    {
        /// <summary>
        /// 修改用户的联系人信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response UpdateLinkman([FromBody] Request request)
        {
            // The response stays at 400 unless the update call completes.
            Response response = new Response() { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<UpdateLinkParamAPI>();

                // A null result from deserialization gets a generic parameter message before any
                // field check.
                if (param == null)
                {
                    response.Mesg = "参数异常";
                    return response;
                }
                // Both the ID and LinkMan must hold non-whitespace text. A blank value is rejected
                // before the service is called.
                if (string.IsNullOrWhiteSpace(param.ID) || string.IsNullOrWhiteSpace(param.LinkMan))
                {
                    response.Mesg = "更新信息异常";
                    return response;
                }
                // The operation record is set before serialization so that it travels with the
                // update.
                param.Operation = GetOperation2("修改账号Linkman");
                SoltaLin.NetFrameWork.Common.Code.Result result = WalletManageHelper.UpdateLinkMan(param.SerializeObject());
                response = GetResponse(result);
            }
            catch (Exception e)
            {
                // Any exception keeps the 400 code, sets this message and logs the raw Data
                // together with the response.
                response.Mesg = "修改账号Linkman信息，请稍后再试";
                LogManager.Exception(e, "修改账号Linkman信息异常", request.Data, response);
            }
            return response;
        }
    }
}
