/*
 * Reads and changes the contact phone number stored for a wallet id. Both endpoints sit behind the
 * CustomAction filter and delegate to WalletManageHelper. Each starts from a 400 response,
 * validates the body and gets the current operator from BaseController: GetOperation for the read,
 * GetOperationV3 for the write. It then calls the helper and maps IsSuccessed onto 200 or 400,
 * copying the helper's message. Exceptions put the raw exception message into Mesg, and the
 * finally block writes a Debug entry on every path.
 */
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Redis;
using Go.Log.Core.Log;
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Models;
using Go.Wallet.Model.Assist;
using Go.Wallet.WcfHelper;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 钱包参数服务
    /// </summary>
    public class WalletParameterController : BaseController
    {
        /// <summary>
        /// 根据钱包id查询联系手机号
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [CustomAction]
        public Response QueryCellphoneV4([FromBody] Request request)
        {
            var response = new Response()
            {
                Code = (int)HttpStatusCode.BadRequest
            };
            try
            {
                // The body holds a serialized string containing the wallet id, so it is
                // deserialized to string rather than used raw. A null or empty id is rejected
                // before any lookup.
                var param = request.Data.DeserializeObject<string>();
                if (param.IsNullOrEmpty())
                {
                    response.Mesg = "入参walletId为空！";
                    return response;
                }

                // Operator info is passed to the helper along with the id. Its null case is not
                // checked here, unlike in SetCellphoneV4.
                var ope = GetOperation();
                var returnResult = WalletManageHelper.QueryCellphone(param, ope);
                // A null helper result counts as a failed query and gets a generic message.
                if (returnResult == null)
                {
                    response.Code = (int)HttpStatusCode.BadRequest;
                    response.Mesg = "查询异常";
                }
                else
                {
                    response.Code = returnResult.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                    response.Mesg = returnResult?.Message;
                    // Result is forwarded as-is, whether or not the call succeeded.
                    response.Data = returnResult.Result;
                }
            }
            catch (Exception ex)
            {
                // The exception's own message is returned to the caller as Mesg.
                response.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "QueryCellphoneV4-e", request.Data, response);
            }
            finally
            {
                Log.LogManager.Debug("QueryCellphoneV4-d", request.Data, response);
            }
            return response;
        }

        /// <summary>
        /// 根据钱包id修改联系手机号
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [CustomAction]
        public Response SetCellphoneV4([FromBody] Request request)
        {
            var response = new Response()
            {
                Code = (int)HttpStatusCode.BadRequest
            };
            try
            {
                var ope = GetOperationV3();
                // Only an operator whose OperatorCompanyId is exactly the string "1" may change
                // the number. A missing operator is rejected the same way, before the body is even
                // parsed.
                if (ope == null || ope.OperatorCompanyId != "1")
                {
                    response.Mesg = "操作人信息异常！";
                    return response;
                }

                var param = request.Data?.DeserializeObject<SetPhoneMod>();
                // Both Phone and WalletId must be non-empty. No format check is made on the phone
                // here.
                if (param == null || param.Phone.IsNullOrEmpty() || param.WalletId.IsNullOrEmpty())
                {
                    response.Mesg = "入参为空！";
                    return response;
                }

                // The two "-999" arguments are fixed for every call from this endpoint. Only the
                // wallet id, the new phone and the operator vary.
                var returnResult = WalletManageHelper.SetWalletCellphone(param.WalletId, "-999", "-999", param.Phone, ope);
                if (returnResult == null)
                {
                    response.Code = (int)HttpStatusCode.BadRequest;
                    response.Mesg = "SetWalletCellphone异常";
                }
                else
                {
                    // Success carries no Data, only the helper's message.
                    response.Code = returnResult.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                    response.Mesg = returnResult?.Message;
                }
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "SetCellphoneV4-e", request.Data, response);
            }
            finally
            {
                Log.LogManager.Debug("QueryCellphoneV4-d", request.Data, response);
            }
            return response;
        }
    }
}
