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
            var reponse = new Response()
            {
                Code = (int)HttpStatusCode.BadRequest
            };
            try
            {
                var param = request.Data.DeserializeObject<string>();
                if (param.IsNullOrEmpty())
                {
                    reponse.Mesg = "入参walletId为空！";
                    return reponse;
                }

                var ope = GetOperation();
                var returnResult = WalletManageHelper.QueryCellphone(param, ope);
                if (returnResult == null)
                {
                    reponse.Code = (int)HttpStatusCode.BadRequest;
                    reponse.Mesg = "查询异常";
                }
                else
                {
                    reponse.Code = returnResult.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                    reponse.Mesg = returnResult?.Message;
                    reponse.Data = returnResult.Result;
                }
            }
            catch (Exception ex)
            {
                reponse.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "QueryCellphoneV4-e", request.Data, reponse);
            }
            finally
            {
                Log.LogManager.Debug("QueryCellphoneV4-d", request.Data, reponse);
            }
            return reponse;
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
            var reponse = new Response()
            {
                Code = (int)HttpStatusCode.BadRequest
            };
            try
            {
                var ope = GetOperationV3();
                if (ope == null || ope.OperatorCompanyId != "1")
                {
                    reponse.Mesg = "操作人信息异常！";
                    return reponse;
                }

                var param = request.Data?.DeserializeObject<SetPhoneMod>();
                if (param == null || param.Phone.IsNullOrEmpty() || param.WalletId.IsNullOrEmpty())
                {
                    reponse.Mesg = "入参为空！";
                    return reponse;
                }

                var returnResult = WalletManageHelper.SetWalletCellphone(param.WalletId, "-999", "-999", param.Phone, ope);
                if (returnResult == null)
                {
                    reponse.Code = (int)HttpStatusCode.BadRequest;
                    reponse.Mesg = "SetWalletCellphone异常";
                }
                else
                {
                    reponse.Code = returnResult.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                    reponse.Mesg = returnResult?.Message;
                }
            }
            catch (Exception ex)
            {
                reponse.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "SetCellphoneV4-e", request.Data, reponse);
            }
            finally
            {
                Log.LogManager.Debug("QueryCellphoneV4-d", request.Data, reponse);
            }
            return reponse;
        }
    }
}
