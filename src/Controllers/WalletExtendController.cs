/*
 * Reads and writes a wallet extension record through WalletManageHelper. Each endpoint unwraps the
 * Request body, hands it to the helper and maps the helper's IsSucceed flag onto a 200 or 400 code
 * in the Response envelope. Both accept GET or POST and start from a 400 response. Exceptions are
 * turned into a fixed message. The finally block writes the request and final response to the Info
 * log on every path, including early returns.
 */
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.Log;
using Go.Wallet.Api.Models;
using Go.Wallet.Model.View;
using Go.Wallet.WcfHelper;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Go.Wallet.Api.Controllers
{
    public class WalletExtendController : BaseController
    {
        /// <summary>
        /// 插入或更新短信通知配置
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public Response InsertOrUpdate([FromBody] Request request)
        {
            var response = new Response()
            {
                Code = (int)HttpStatusCode.BadRequest
            };
            InsertUpdateWalletExtendParam param = null;
            try
            {
                // The null-conditional only guards a null request. A body that yields no object
                // leaves param null and is rejected below with 参数错误 and a 400.
                param = request?.Data.DeserializeObject<InsertUpdateWalletExtendParam>();
                if (param == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                // The typed param goes to the helper unchanged. On success the response carries no
                // Data, only the fixed success message.
                var result = WalletManageHelper.InsertOrUpdate(param);
                if (result.IsSucceed)
                {
                    response.Code = (int)HttpStatusCode.OK;
                    response.Mesg = "操作成功";
                }
                else
                {
                    response.Code = (int)HttpStatusCode.BadRequest;
                    // On failure the helper's own message is passed through to the caller.
                    response.Mesg = result?.Message;
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "插入或更新短信通知配置失败，请稍后再试";
                // Mesg is set before logging, so the logged response already shows the message the
                // caller will receive.
                Log.LogManager.Exception(ex, "InsertOrUpdate-e", request?.Data, response);
            }
            finally
            {
                // finally also runs after the early parameter-error return, so every call produces
                // exactly one Info entry.
                Log.LogManager.Info("InsertOrUpdate-i", request?.Data, response);
            }

            return response;
        }

        /// <summary>
        /// 查询短信通知配置
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public Response QueWalletExtend([FromBody] Request request)
        {
            var response = new Response()
            {
                Code = (int)HttpStatusCode.BadRequest
            };
            string param = null;
            try
            {
                // Unlike InsertOrUpdate, the body is passed to the helper as a raw string without
                // deserializing. Only null is rejected, so an empty string still reaches the
                // helper.
                param = request?.Data;
                if (param == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                var result = WalletManageHelper.QueWalletExtend(param);
                if (result.IsSucceed)
                {
                    response.Code = (int)HttpStatusCode.OK;
                    // The helper's data is serialized back to a string. A null Data leaves
                    // response.Data null while the code is still 200.
                    response.Data = result.Data?.SerializeObject();
                    response.Mesg = "操作成功";
                }
                else
                {
                    response.Code = (int)HttpStatusCode.BadRequest;
                    response.Mesg = result?.Message;
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "查询短信通知配置失败，请稍后再试";
                Log.LogManager.Exception(ex, "QueWalletExtend-e", request?.Data, response);
            }
            finally
            {
                Log.LogManager.Info("QueWalletExtend-i", request?.Data, response);
            }

            return response;

        }
    }
}
