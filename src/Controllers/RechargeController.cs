/*
 * Handles the offline recharge review workflow: listing recharges, locking one, approving it,
 * unlocking it and force-unlocking it. The four single-record actions share one flow. Each parses
 * an MRecharge from the request's Data and throws a CustomException when it or its TradeNo is
 * missing. It then stamps the current employee's UserID as LockUserId, gets the caller's operation
 * with GetOperation, and passes both to the matching WalletManageHelper method. The response
 * starts at code 400 and becomes 200 only when the helper reports success; CustomException
 * messages go back to the client as they are, while other exceptions are logged.
 */
using Go.WechatBusiness.Common;
using System;
using System.Net;
using System.Web.Http;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.AOP;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Response;
using Go.Wallet.WcfHelper;
using SoltaLin.NetFrameWork.Common.Code;
using Go.Wallet.Model.Response.ListPage;
using Go.Wallet.Model.View;

namespace Go.Wallet.Api.Controllers
{
    [RunningLog]
    public class RechargeController : BaseController
    {
        /// <summary>
        /// 解锁 审核
        /// </summary>
        /// <param name="request"></param>
        [HttpPost]
        public Response ForceUnlockHandleRechargeOffline([FromBody] Request request)
        {
            var response = new Response
            {
                Code = 400
            };

            try
            {
                var employee = GetEmployee();
                // With a null request the null-conditional yields null, and the check below throws
                // the parameter error.
                var rechargeModel = request?.Data.DeserializeObject<MRecharge>();

                if (rechargeModel == null || string.IsNullOrWhiteSpace(rechargeModel.TradeNo))
                {
                    // Thrown so the CustomException handler puts this message in the response
                    // without logging it.
                    throw new CustomException("参数错误");
                }
                // LockUserId always comes from the signed-in employee and overwrites any value in
                // the request body.
                rechargeModel.LockUserId = employee.Model.UserID;

                var operation = GetOperation();

                var data = WalletManageHelper.ForceUnlockHandleRechargeOffline(rechargeModel, operation);

                response.Code = data.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                response.Mesg = data.Message;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged with the raw request data, and the response keeps
                // code 400.
                Go.Log.Core.Log.LogManager.Exception(ex, "解锁 审核", request?.Data, response);
            }

            return response;
        }
        /// <summary>
        /// Accepts GET and POST; in both cases the condition is read from the body's Data as a
        /// PagingCondition&lt;GetRechargeCondition&gt;.
        /// </summary>
        [HttpGet][HttpPost]
        public Response GetRechargeList([FromBody] Request request)
        {
            var response = new Response
            {
                Code = 400
            };

            try
            {
                var pagingView = request?.Data.DeserializeObject<PagingCondition<GetRechargeCondition>>();

                // The caller's operation and the paging built by ToPaging are written into Params,
                // so the helper gets the filter, scope and page in one object.
                pagingView.Params.Operation = GetOperation();
                pagingView.Params.Paging = ToPaging(pagingView);

                MWalletPagedResult<RechargeListView> results = WalletManageHelper.GetRechargeList(pagingView.Params);
                // GetResponse replaces the default response, so the code and data come from the
                // paged result.
                response = GetResponse(results);
            }
            catch (Exception ex)
            {
                // Any exception ends here, including one from a missing body when Params is read;
                // the client then gets this message.
                response.Mesg = "线下充值审核列表查询失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "线下充值审核列表查询异常", request?.Data, response);
            }

            return response;
        }

        /// <summary>
        /// 线下充值锁定
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response LockHandleRechargeOffline([FromBody]Request request)
        {
            var response = new Response
            {
                Code = 400
            };

            try
            {
                // GetEmployee is called before the input is checked; its Model is read below to
                // stamp the lock owner.
                var employee = GetEmployee();
                var rechargeModel = request?.Data.DeserializeObject<MRecharge>();

                if (rechargeModel == null || string.IsNullOrWhiteSpace(rechargeModel.TradeNo))
                {
                    throw new CustomException("参数错误");
                }
                // Locking stores both the id and the name of the employee who takes the recharge,
                // while the other actions set only LockUserId.
                rechargeModel.LockUserId = employee.Model.UserID;
                rechargeModel.LockUserName = employee.Model.UserName;
                var operation = GetOperation();

                var data = WalletManageHelper.LockHandleRechargeOffline(rechargeModel, operation);
                response.Code = data.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                response.Mesg = data.Message;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                response.Mesg = "线下充值锁定失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "线下充值锁定异常", request?.Data, response);
            }

            return response;
        }
        /// <summary>
        /// 线下充值审核
        /// </summary>
        /// <param name="request"></param>
        [HttpPost]
        public Response NewHandleRechargeOffline([FromBody]Request request)
        {
            var response = new Response
            {
                Code = 400
            };

            try
            {
                var employee = GetEmployee();
                var rechargeModel = request?.Data.DeserializeObject<MRecharge>();
                if (rechargeModel == null || string.IsNullOrWhiteSpace(rechargeModel.TradeNo))
                {
                    throw new CustomException("参数错误");
                }

                // Approval also stamps LockUserId, so the helper receives the id of the acting
                // employee.
                rechargeModel.LockUserId = employee.Model.UserID;
                var operation = GetOperation();

                var data = WalletManageHelper.NewHandleRechargeOffline(rechargeModel, operation);
                response.Code = data.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                response.Mesg = data.Message;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                response.Mesg = "线下充值审核失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "线下充值审核异常", request?.Data, response);
            }

            return response;
        }

        /// <summary>
        /// Normal unlock; it follows the same flow as ForceUnlockHandleRechargeOffline but calls
        /// UnlockHandleRechargeOffline.
        /// </summary>
        [HttpPost]
        public Response UnlockHandleRechargeOffline([FromBody] Request request)
        {
            var response = new Response
            {
                Code = 400
            };

            try
            {
                var employee = GetEmployee();
                var rechargeModel = request?.Data.DeserializeObject<MRecharge>();

                if (rechargeModel == null || string.IsNullOrWhiteSpace(rechargeModel.TradeNo))
                {
                    throw new CustomException("参数错误");
                }
                rechargeModel.LockUserId = employee.Model.UserID;

                var operation = GetOperation();

                var data = WalletManageHelper.UnlockHandleRechargeOffline(rechargeModel, operation);

                response.Code = data.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                response.Mesg = data.Message;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                Go.Log.Core.Log.LogManager.Exception(ex, "解锁 审核", request?.Data, response);
            }

            return response;
        }
    }
}
