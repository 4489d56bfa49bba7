/*
 * Proxies paged bank and branch lookups to WalletManageHelper and repackages the service's paging
 * and rows into a PagingResult serialized as the response Data. Both actions follow one pattern:
 * the response defaults to 400, a body that fails to deserialize returns early, the code becomes
 * 200 only when the service reports success, and any exception is logged and answered with a fixed
 * message.
 */
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.Log;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using System;
using System.Web.Http;

namespace Go.Wallet.Api.Controllers
{
    public class BankInfoController : BaseController
    {
        [HttpPost]
        public Response GetBankInfo([FromBody]Request request)
        {
            var response = new Response() { Code = 400 };
            try
            {
                var model = request.Data.DeserializeObject<PagingCondition<BankInfo>>();
                // Only a null model is rejected here; a missing Params throws on the next line and
                // is reported by the catch.
                if (model == null)
                {
                    response.Mesg = "参数异常";
                    return response;
                }
                var result = Go.Wallet.WcfHelper.WalletManageHelper.GetBankInfo(model.Params.BankType, model.Params.BankName,model.PageNo,model.PageSize);
                // The service message is passed through for both success and failure.
                response.Code = result.IsSucceed ? 200 : 400;
                response.Mesg = result.Message;
                // Paging is read without checking success, so a null Data throws and the catch
                // replaces the service message with the generic one.
                var res = new PagingResult
                {
                    PageSize = result.Data.Paging.PageSize,
                    Total = result.Data.Paging.RowsCount,
                    PageIndex = result.Data.Paging.PageIndex,
                    Rows = result.Data.Data
                };
                // Data holds a JSON string, so clients parse the payload a second time to get the
                // paging object.
                response.Data = res.SerializeObject();
            }
            catch (Exception ex)
            {
                // The client sees only a fixed message; the exception detail goes to the log
                // alone.
                response.Mesg = "获取银行列表失败，请稍后再试";
                LogManager.Exception(ex, "获取银行列表异常", request?.Data, response);
            }
            return response;
        }

        [HttpPost]
        public Response GetBranchbankInfo([FromBody]Request request)
        {
            var response = new Response() { Code = 400 };
            try
            {
                var model = request.Data.DeserializeObject<PagingCondition<BranchBankInfo>>();
                if (model == null)
                {
                    response.Mesg = "参数异常";
                    return response;
                }
                // Branches are filtered by the parent BankId and a BranchName, paged the same way
                // as banks.
                var result = Go.Wallet.WcfHelper.WalletManageHelper.GetBranchbankInfo(model.Params.BankId, model.Params.BranchName, model.PageNo, model.PageSize);
                response.Code = result.IsSucceed ? 200 : 400;
                response.Mesg = result.Message;
                var res = new PagingResult
                {
                    PageSize = result.Data.Paging.PageSize,
                    Total = result.Data.Paging.RowsCount,
                    PageIndex = result.Data.Paging.PageIndex,
                    Rows = result.Data.Data
                };
                response.Data = res.SerializeObject();
            }
            catch (Exception ex)
            {
                // Same fallback as the bank list, with a branch-specific message and log tag.
                response.Mesg = "获取支行列表失败，请稍后再试";
                LogManager.Exception(ex, "获取支行列表异常", request?.Data, response);
            }
            return response;
        }
    }
}
