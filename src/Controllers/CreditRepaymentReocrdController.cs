/*
 * Serves paged credit repayment records through two POST actions. Each one parses a
 * PagingCondition<PageCreditRepaymentRecordView> from the request's Data JSON, copies its page
 * number and size into the view's PageInfo, sets the scope, and passes the view to
 * WalletManageHelper.CreditRefundRecord. The first action sets the scope by the kind of caller.
 * The second always scopes to the wallet id from GetWalletId. Both return a Response whose Code
 * starts at 400 and becomes 200 or 400 from the helper's IsSuccessed, with Data holding a
 * serialized PagingResult.
 */
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.View;
using Go.Wallet.WcfHelper;
using Go.WechatBusiness.Common;
using System;
using System.Net;
using System.Web.Http;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.AOP;

namespace Go.Wallet.Api.Controllers
{
    [RunningLog]
    public class CreditRepaymentReocrdController : BaseController
    {
        /// <summary>
        /// Returns credit repayment records scoped by the caller. Any exception is logged and
        /// turned into code 400 with a generic message.
        /// </summary>
        [HttpPost, CustomAction]
        public Response CreditRefundRecord([FromBody] Request request)
        {
            Response response = new Response
            {
                Code = 400
            };

            try
            {
                if (request == null || string.IsNullOrWhiteSpace(request.Data))
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                bool isWalletKeyOperator = IsWalletKeyOperator();

                var employee = GetEmployee();
                // A key operator may have no employee record, so only other callers need one; this
                // also guarantees employee.Model is non-null in the else branches below.
                if ((employee == null || employee.Model == null) && !isWalletKeyOperator)
                {
                    response.Mesg = "用户信息获取失败";
                    return response;
                }

                PagingCondition<PageCreditRepaymentRecordView> requestData = request.Data.DeserializeObject<PagingCondition<PageCreditRepaymentRecordView>>();

                var view = requestData.Params;
                // view and requestData.Params are the same object, so this PageInfo is what the
                // helper receives.
                view.PageInfo = new Model.Response.Paging
                {
                    PageIndex = requestData.PageNo,
                    PageSize = requestData.PageSize
                };

                // A key operator sees only its own Wallet.ID; wallet-company users who are not
                // salesmen get a company-type filter and no wallet id; every other caller is
                // limited to the wallet id of their operation.
                if (isWalletKeyOperator)
                {
                    requestData.Params.WalletId = Wallet.ID;
                }
                else if (employee.Model.CompanyType == SoltaLin.NetFrameWork.Enum.CompanyType.Wallet
                    && employee.Model.UserType != SoltaLin.NetFrameWork.Enum.UserType.Salesman)
                {
                    requestData.Params.CompanyType = (int)SoltaLin.NetFrameWork.Enum.CompanyType.Wallet;//别的钱包操作方筛选
                }
                else
                {
                    var operation = GetOperation();

                    requestData.Params.WalletId = operation.WalletId;
                }

                var result = WalletManageHelper.CreditRefundRecord(requestData.Params);
                response.Code = result.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                response.Mesg = result.Message;

                // Maps the helper's paging info to the response shape, for example PageIndex 2,
                // PageSize 20 and RowsCount 45 become PageIndex 2, PageSize 20, Total 45.
                PagingResult pagingResult = new PagingResult
                {
                    PageSize = result.Result.PageInfo.PageSize,
                    Total = result.Result.PageInfo.RowsCount,
                    PageIndex = result.Result.PageInfo.PageIndex,
                    Rows = result.Result.Data
                };

                response.Data = pagingResult.SerializeObject();
            }
            catch (Exception ex)
            {
                Go.Log.Core.Log.LogManager.Exception(ex, "获取授信账单异常", request.Data, response);
                response.Code = 400;
                response.Mesg = "获取异常";
            }

            return response;
        }


        /// <summary>
        /// 校园全接触账单流水(只有授信账户才能访问)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Response CreditSchoolRefundRecord([FromBody] Request request)
        {
            var response = new Response
            {
                Code = 400,
            };

            try
            {
                // When request is null the left side is null, and null != false is true, so a
                // missing request and blank Data are both rejected here.
                if (request?.Data.IsNullOrWhiteSpace() != false)
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                var walletId = GetWalletId(false);
                // Without a wallet id the default 400 response is returned.
                if (walletId.IsNullOrWhiteSpace()) return response;

                var requestData = request.Data.DeserializeObject<PagingCondition<PageCreditRepaymentRecordView>>();

                var view = requestData.Params;
                view.PageInfo = new Model.Response.Paging
                {
                    PageIndex = requestData.PageNo,
                    PageSize = requestData.PageSize
                };

                // Any CompanyType and WalletId sent by the client are overwritten, so the scope
                // comes only from GetWalletId.
                requestData.Params.CompanyType = 0;
                requestData.Params.WalletId = walletId;


                var result = WalletManageHelper.CreditRefundRecord(requestData.Params);
                response.Code = result.IsSuccessed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                response.Mesg = result.Message;

                PagingResult pagingResult = new PagingResult
                {
                    PageSize = result.Result.PageInfo.PageSize,
                    Total = result.Result.PageInfo.RowsCount,
                    PageIndex = result.Result.PageInfo.PageIndex,
                    Rows = result.Result.Data
                };

                response.Data = pagingResult.SerializeObject();
            }
            catch (Exception ex)
            {
                Go.Log.Core.Log.LogManager.Exception(ex, "CreditSchoolRefundRecord校园全接触获取还款记录异常", request.Data, response);
                response.Code = 400;
                response.Mesg = "获取异常";
            }

            return response;
        }
    }
}
