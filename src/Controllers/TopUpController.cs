/*
 * Takes wallet top-up requests over Web API. Each action reads a JSON or plain string from
 * Request.Data and checks it. It then builds an MRechargeInfo or a query condition and passes it
 * to WalletManageHelper, wrapping the outcome in a Response. The offline and online recharge
 * actions share GetSubBusinessCode to turn a source and payment type into a sub-business code.
 * When no company wallet is resolved, they fall back to the logged-in Wallet. The list and
 * download actions scope queries to the caller's wallet unless the employee's company type is
 * Jigou, and the download builds an Excel attachment from DataTables. Every action catches its own
 * exceptions and logs them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Enum;
using SoltaLin.User.Service.Model.View;
using SoltaLin.User.Service.WcfHelper;
using Go.Log.Core.AOP;
using Go.Log.Service.Model;
using Go.Log.Service.Model.Model;
using Go.Log.Service.Model.View;
using Go.Log.Service.WcfHelper;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Go.Wallet.WcfHelper;
using Go.WechatBusiness.Common;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 充值控制器
    /// </summary>
    [RunningLog]
    public class TopUpController : BaseController
    {
        /// <summary>
        /// 收银台支付
        /// </summary>
        [HttpGet, HttpPost]
        public Response PaymentByCashier([FromBody]Request request)
        {
            // Code starts at 400 so every early return already reports failure; only the success
            // branch below sets 200.
            Response response = new Response { Code = 400 };
            // Declared outside the try so the finally log can record the resolved company wallet,
            // including when it stayed null or an exception came first.
            string companyWalletID = null;
            // Default passed into GetSubBusinessCode; it survives only when model.Sour matches
            // none of that method's cases.
            int subBusinessCode = 4;
            try
            {
                // The null-conditional keeps a null request from throwing here; a null model then
                // ends the call as a parameter error.
                var model = request?.Data.DeserializeObject<RechargeParam>();
                if (model == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                // Validation goes through Common.Validate, not the private CheckMRechargeInfoParam
                // further down, which takes a RechargeOnlineParamV2.
                var check = Common.Validate.CheckMRechargeInfoParam(model);

                if (!check.IsSucceed)
                {
                    response.Mesg = check.Message;
                    return response;
                }

                // CompanyId is required because the company wallet lookup on the next step depends
                // on it.
                if (model.CompanyId == 0)
                {
                    response.Mesg = "入参CompanyId为0";
                    return response;
                }
                // The lookup may find nothing; ?.ID then leaves companyWalletID null, and the
                // WalletId assignment below falls back to Wallet.ID.
                companyWalletID = GetWalletForCompany(model.CompanyId)?.ID;

                // PaymentType is stored as the enum's integer text, so a value of 3 becomes "3".
                // PaymentDate is server time, and the trade number is a fixed text because an
                // offline application has none yet.
                MRechargeInfo mrecharge = new MRechargeInfo()
                {
                   
                    Amount = model.Amount,
                    BusinessCode = 1,
                    BusinessDescription = "钱包网站发起充值申请",
                    Operation = GetOperation("钱包网站发起充值申请"),
                    PaymentAccountName = model.PaymentAccountName,
                    PaymentAccount = model.PaymentAccount,
                    PaymentType = ((int)model.PaymentType).ToString(),
                    PaymentDate = DateTime.Now,
                    PayeeAccountId = model.ReceivablesId,
                    PaymentTradeNo = "无",
                    RechargeType = RechargeType.OffLine,
                    Remark = model.Remark ?? "",
                    SubBusinessCode = GetSubBusinessCode(subBusinessCode, model.Sour, (int)model.PaymentType),
                    WalletId = companyWalletID.IsNullOrEmpty() ? Wallet.ID : companyWalletID,
                    VankVoucherUrl = model.VankVoucherUrl ?? "",
                };
                // A message is only added to RechargeMessage after RechargeApplying succeeds. It
                // names the operator that GetOperation put into the recharge info.
                var result = WalletManageHelper.RechargeApplying(mrecharge);
                if (result.IsSuccessed)
                {
                    response.Code = 200;
                    response.Mesg = "操作成功";
                    RechargeMessage.Instance.Value.Add(string.Format("{0}，在钱包网站发起充值申请", mrecharge.Operation.OperatorName));
                }
                else
                {
                    response.Code = 400;
                    response.Mesg = result.Message;
                }
            }
            catch (Exception ex)
            {
                // The client never sees the exception text; it gets a fixed message while the
                // exception, raw Data and response go to the log.
                response.Mesg = "线下充值失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "线下充值异常", request?.Data, response);
            }
            finally
            {
                // Runs on every path, including the early returns, so each call is logged with its
                // final response and the company wallet ID it resolved.
                Log.Core.Log.LogManager.Info("线下充值-i", request?.Data, response, new Dictionary<string, object>() {
                    { "copanyWalletid",companyWalletID}
                });
            }
            return response;
        }



        /// <summary>
        /// 线上充值
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public Response RechargeByOnLine([FromBody]Request request)
        {

                // Same 400 default as the other actions; only a successful RechargeApplying
                // changes it.
                Response response = new Response { Code = 400 };
            try
            {

                int amount = 0;
                // Data must be the bare amount as an integer string, such as "100". Input like
                // "100.5", empty Data or a null request fails TryParse and returns the amount
                // error.
                if (!int.TryParse(request?.Data,out amount))
                {
                    response.Mesg = "充值金额输入错误";
                    return response;
                }
              
                // The payer and payee fields here are fixed values. SubBusinessCode is set to 4
                // directly without GetSubBusinessCode, and the wallet is always the current
                // Wallet.ID.
                MRechargeInfo mrecharge = new MRechargeInfo()
                {

                    Amount = amount,
                    BusinessCode = 1,
                    BusinessDescription = "钱包网站发起线上充值申请",
                    Operation = GetOperation("钱包网站发起线上充值申请"),
                    PaymentAccountName = "易宝",
                    PaymentAccount = "易宝",
                    PaymentType = ((int)PaymentType.yeepay).ToString(),
                    PaymentDate = DateTime.Now,
                    PayeeAccountId = "样例易宝",
                    PaymentTradeNo = "",
                    RechargeType = RechargeType.OnLine,
                    Remark = "",
                    SubBusinessCode = 4,
                    WalletId = Wallet.ID,
                    VankVoucherUrl = "",
                };
                var result = WalletManageHelper.RechargeApplying(mrecharge);
                if (result.IsSuccessed)
                {
                    response.Code = 200;
                    response.Mesg = "操作成功";
                    // Unlike the offline action, the helper's Result is passed back to the client
                    // in Data.
                    response.Data = result.Result;
                    RechargeMessage.Instance.Value.Add(string.Format("{0}，在钱包网站发起线上充值申请", mrecharge.Operation.OperatorName));
                }
                else
                {
                    response.Code = 400;
                    response.Mesg = result.Message;
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "线上充值失败，请稍后再试";
                Log.Core.Log.LogManager.Exception(ex, "线上充值异常", request?.Data, response);
            }
            return response;
        }


        /// <summary>
        /// 线上充值 v2
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public Response RechargeByOnLineV2([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            string companyWalletID = null;
            int subBusinessCode = 4;
            // Holds the Source value read from the cache under the WalletKey header; it stays 0
            // when the header is absent and is logged with the final code.
            int redisSour = 0;
            // Kept outside the try so the finally block can serialize whatever was built into the
            // log.
            MRechargeInfo mrecharge = null;

            try
            {
                // Data is read without a null-conditional here, so a null request throws and is
                // answered by the catch block.
                var model = request.Data.DeserializeObject<RechargeOnlineParamV2>();
                if (model == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                // Uses the private CheckMRechargeInfoParam below, which only requires the account
                // fields for PREWITHDRAWLCREDIT payments.
                var check = CheckMRechargeInfoParam(model);

                if (!check.IsSucceed)
                {
                    response.Mesg = check.Message;
                    return response;
                }

                if (model.CompanyId == 0)
                {
                    response.Mesg = "入参CompanyId为0";
                    return response;
                }
                // Even after the company lookup this may still be null; the WalletId assignment
                // further down then uses Wallet.ID.
                companyWalletID = model.WalletId;
                // 如果没有传钱包ID，主钱包ID
                if(companyWalletID.IsNullOrEmpty())
                    companyWalletID = GetWalletForCompany(model.CompanyId)?.ID;


                // Read from HttpContext.Current, so this action depends on running inside an
                // ASP.NET request.
                var walletKey = HttpContext.Current.Request.Headers["WalletKey"];
                if (!walletKey.IsNullOrEmpty())
                {
                    // A cached Source of 1 becomes code 19. Any other cached value, including 0,
                    // replaces the default 4 as is.
                    redisSour = new RedisHelper().GetParmRedis<int>(walletKey, "Source", RedisConfig.redisWalletConfiguration);
                    subBusinessCode = redisSour == 1 ? 19 : redisSour;
                }
                // Sour is applied after the header, so a matching Sour overrides it. For example,
                // header Source 1 gives 19; Sour 0 keeps 19, while Sour 5 turns it into 40.
                subBusinessCode = GetSubBusinessCode(subBusinessCode,model.Sour,model.PaymentType);
                // Same test as inside GetSubBusinessCode; here it decides whether the client IP,
                // AppId and OpenId are serialized into Remark.
                bool isWechat = model.PaymentType == (int)PaymentType.WEICHARTPAYMENT || model.PaymentType == (int)PaymentType.WECHARTPAYMENTV2;

                // Code 40 selects the balance description. PaymentTradeNo is filled from
                // PayeeAccount, and PaymentType is stored as the integer's text.
                mrecharge = new MRechargeInfo()
                {

                    Amount = model.Amount,
                    BusinessCode = 1,
                    BusinessDescription = subBusinessCode == 40 ? "钱包余额充值" : "钱包网站发起线上充值申请",
                    Operation = GetOperation("钱包网站发起线上充值申请"),
                    PaymentAccountName = model.PaymentAccountName,
                    PaymentAccount = model.PaymentAccount,
                    PaymentType = model.PaymentType.ToString(),
                    PaymentDate = DateTime.Now,
                    PayeeAccountId = model.PayeeAccountId,
                    PayeeAccountName = model.PayeeAccountName,
                    PaymentTradeNo = model.PayeeAccount,
                    RechargeType = RechargeType.OnLine,
                    Remark = isWechat ? new { RxIp = IPAddress, AppId = model.AppId, OpenId = model.OpenId }.SerializeObject() : string.Empty,
                    SubBusinessCode = subBusinessCode,
                    WalletId = companyWalletID.IsNullOrEmpty() ? Wallet.ID : companyWalletID,
                    VankVoucherUrl = "",
                    ArrivalAmount = model.ArrivalAmount,
                    RedirectUrl = model.RedirectUrl
                };
                var result = WalletManageHelper.RechargeApplying(mrecharge);
                if (result.IsSuccessed)
                {
                    response.Code = 200;
                    // On success the helper's own message is passed through rather than a fixed
                    // text.
                    response.Mesg = result.Message;
                    response.Data = result.Result;
                    RechargeMessage.Instance.Value.Add(string.Format("{0}，在钱包网站发起线上充值申请", mrecharge.Operation.OperatorName));
                }
                else
                {
                    response.Code = 400;
                    response.Mesg = result.Message;
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "线上充值失败，请稍后再试";
                Log.Core.Log.LogManager.Exception(ex, "RechargeByOnLineV2-e", request?.Data, response);
            }
            finally {
                // The combined field is written as "code|source"; for example, header Source 1
                // with Sour 0 logs "19|1".
                Log.Core.Log.LogManager.Info("RechargeByOnLineV2-i", request?.Data, response, new Dictionary<string, object>() {
                    { "copanyWalletid",companyWalletID},
                    { "subcdeAsour",$"{subBusinessCode}|{redisSour}"},
                    {"info",mrecharge.SerializeObject() }
                });
            }
            return response;
        }

        /// <summary>
        /// Maps a source and payment type to a sub-business code, testing cases in order and
        /// returning subCode unchanged when sour matches none. Sour 1, 4 and 5 give 19, 22 and 40
        /// for any payment type. For sour 2 and 3 the result depends on the type: with
        /// WEICHARTPAYMENT or WECHARTPAYMENTV2 they give 23 and 24, otherwise 20 and 21. For
        /// example, sour 2 with WECHARTPAYMENTV2 returns 23, and sour 0 with subCode 4 returns 4.
        /// </summary>
        private int GetSubBusinessCode(int subCode,int sour, int paymentType) {
            // Either of the two enum values counts; all other payment types take the non-matching
            // branch.
            var isWechat = paymentType == (int)PaymentType.WECHARTPAYMENTV2 || paymentType == (int)PaymentType.WEICHARTPAYMENT;
            
            if (sour == 1) subCode = 19;
            else if (sour == 2 && !isWechat) subCode = 20;
            else if (sour == 3 && !isWechat) subCode = 21;
            else if (sour == 2 && isWechat) subCode = 23;
            else if (sour == 3 && isWechat) subCode = 24;
            else if (sour == 4) subCode = 22;
            else if (sour == 5) subCode = 40;

            return subCode;

        }
        /// <summary>
        /// 充值参数检查
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private Result CheckMRechargeInfoParam(RechargeOnlineParamV2 param)
        {
            // Starts as failed so each early return only sets its Message; IsSucceed becomes true
            // only after every check has passed.
            Result result = new Result() { IsSucceed = false };
            if (param == null)
            {
                result.Message = "参数错误";
                return result;
            }
            // An amount of zero or below is rejected for every payment type.
            if (param.Amount <= 0)
            {
                result.Message = "充值金额必须大于0！";
                return result;
            }
            // The four account fields are checked only for PREWITHDRAWLCREDIT; every other payment
            // type passes with them blank.
            if(param.PaymentType == (int)PaymentType.PREWITHDRAWLCREDIT)
            {
                if (string.IsNullOrWhiteSpace(param.PaymentAccount))
                {
                    result.Message = "付款账号不能为空！";
                    return result;
                }
                if (string.IsNullOrWhiteSpace(param.PaymentAccountName))
                {
                    result.Message = "付款账号姓名不能为空！";
                    return result;

                }
                if (string.IsNullOrWhiteSpace(param.PayeeAccountId))
                {
                    result.Message = "收款账号不能为空！";
                    return result;

                }
                if (string.IsNullOrWhiteSpace(param.PayeeAccountName))
                {
                    result.Message = "收款账号姓名不能为空！";
                    return result;
                }
            }
            result.IsSucceed = true;
            return result;

        }

        /// <summary>
        /// 根据充值订单号获取充值信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public Response GetRechargeByTradeNo([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            try
            {
                // Data is the trade number itself, not JSON; null, empty or whitespace-only values
                // are rejected.
                if (string.IsNullOrWhiteSpace(request.Data))
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                // Whatever the helper returns is serialized into Data with Code 200; only an
                // exception leads to the failure message.
                var model = WalletManageHelper.GetRechargeByTradeNo(request.Data);
                response.Code = 200;
                response.Mesg = "操作成功";
                response.Data = model.SerializeObject();
            }
            catch (Exception ex)
            {
                response.Mesg = "充值详情获取失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "充值详情获取异常", request.Data, response);
            }
            return response;
        }

        /// <summary>
        /// 获取来自银行的图片
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public Response GetBankIconList([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            try
            {
                // Takes no input; request is used only when logging an exception.
                response.Code = 200;
                response.Mesg = "操作成功";
                response.Data = GetBankIcon().SerializeObject();
            }
            catch (Exception ex)
            {
                response.Mesg = "银行卡列表获取失败，请稍后再试";
                Log.Core.Log.LogManager.Exception(ex, "银行卡列表获取异常", request.Data, response);
            }
            return response;
        }

        /// <summary>
        /// 线下充值记录列表查询[根据钱包id]
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        [CustomAction]
        public Response QueryRechargeList([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            try
            {
                var model = request.Data.DeserializeObject<PagingCondition<QueryRechargeCondition>>();

                // An empty operation object is attached before the query.
                model.Params.Operation = new MWalletOperation();
                // Wallet-key callers are never treated as platform. Other callers count as
                // platform only when their employee's CompanyType is Jigou.
                if(BaseController.IsWalletKeyOperator())
                {
                    model.Params.IsPlatform = false;
                }
                else
                     model.Params.IsPlatform = GetEmployee().Model.CompanyType == CompanyType.Jigou;
                // Non-platform callers are pinned to their own Wallet.ID, replacing any WalletID
                // sent in the request.
                if (!model.Params.IsPlatform)
                {
                    model.Params.WalletID = Wallet.ID;
                }

                // ToPaging builds the service's paging settings from the outer paging condition.
                model.Params.Paging = ToPaging(model);

                var result = WalletManageHelper.QueryRechargeList(model.Params);
                response = GetResponse(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "线下充值记录列表查询失败，请稍后再试";
                Log.Core.Log.LogManager.Exception(ex, "线下充值记录列表查询异常", request.Data, response);
            }
            return response;
        }

        /// <summary>
        /// 线下充值记录列表查询[根据钱包id]
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public Response QuerySchoolRechargeList([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            try
            {
                var model = request.Data.DeserializeObject<PagingCondition<QueryRechargeCondition>>();
                // An empty wallet ID returns the 400 default with no message set.
                var walletId= GetWalletId();
                if (string.IsNullOrWhiteSpace(walletId))
                {
                    return response;
                }


                model.Params.Operation = new MWalletOperation() { WalletId = walletId, Content = "校园全接触查询线下充值列表" };
                // Always scoped to the one wallet from GetWalletId, never platform-wide.
                model.Params.IsPlatform = false;
                model.Params.WalletID = walletId;

                model.Params.Paging = ToPaging(model);

                var result = WalletManageHelper.QueryRechargeList(model.Params);
                response = GetResponse(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "线下充值记录列表查询失败，请稍后再试";
                Log.Core.Log.LogManager.Exception(ex, "QuerySchoolRechargeList线下充值记录列表查询异常", request.Data, response);
            }
            return response;
        }

        /// <summary>
        /// 充值记录报表下载
        /// </summary>
        /// <param name="val"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage DownLoadWithdrawList(string val,string token)
        {
            DataTable dt = null;
            try
            {
                // val comes from the query string as JSON, because this GET action has no request
                // body.
                var model = val.DeserializeObject<PagingCondition<QueryRechargeCondition>>();

                // Fetches everything in a single page of up to 60000 rows and skips the total row
                // count.
                model.Params.Paging =new Model.Response.Paging() { PageSize=60000,PageIndex=0,GetRowsCount=false,PageCount=0,RowsCount=0};

                // 身份验证
                if (token.IsNullOrEmpty() || WechatBusiness.Common.Redis.GetHashValue(token, "user", "redisUserConfiguration").IsNullOrEmpty())
                {
                    // An unauthorized caller gets HTTP 200 with a JSON body whose Code is 401, so
                    // clients must read the body rather than the status.
                    HttpResponseMessage msg = new HttpResponseMessage(HttpStatusCode.OK);
                    msg.Content = new StringContent(new Response() { Code = 401, Mesg = "Unauthorized" }.SerializeObject());
                    return msg;
                }
                // The employee is loaded from the token, not from the controller's current user,
                // because the download runs outside the usual request flow.
                var employee = UserUtility.GetEmployee(token);

                model.Params.Operation = new MWalletOperation();
                model.Params.IsPlatform = employee.Model.CompanyType == CompanyType.Jigou;
                if (!model.Params.IsPlatform)
                {
                    // Non-platform employees are limited to the wallet GetWallet resolves for
                    // them.
                    model.Params.WalletID = GetWallet(employee.Model).ID;
                }

                var result = WalletManageHelper.QueryRechargeList(model.Params);
                // An empty or missing result still yields a one-column table, so a workbook is
                // always produced.
                if (result?.Data == null || !result.Data.Any())
                {
                    dt = new DataTable("dataTable");
                    dt.Columns.Add("查询无数据导出", typeof(string));
                }
                else
                {
                    // Platform users get the wider table with user and handler columns; others get
                    // the per-wallet layout.
                    dt = model.Params.IsPlatform ? ToPlatformRechargeTable(result.Data) : ToRechargeTable(result.Data);
                }
                 
            }
            catch (Exception ex)
            {
                // After any failure the same placeholder table is used, so this endpoint returns
                // an Excel file rather than an error.
                Log.Core.Log.LogManager.Exception(ex, "充值记录异常，信息:" + val);
                dt = new DataTable("dataTable");
                dt.Columns.Add("查询无数据导出", typeof(string));
            }

            var stream = DownReportHelper.BuildToExcel(dt);

            // The stream is rewound so StreamContent sends the workbook from its first byte.
            stream.Seek(0,SeekOrigin.Begin);
            // The name is stamped to the second and ends in .xls to match the content type set
            // below.
            string fileName = "充值记录报表" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".xls";
            HttpResponseMessage responseMessage = new HttpResponseMessage(HttpStatusCode.OK);
            responseMessage.Content = new StreamContent(stream);
            responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            responseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };

            return responseMessage;
        }

        /// <summary>
        /// Builds the per-wallet export. Every column is a string, and the account columns join
        /// three values with "/". The payer column writes PaymentType as stored, while the payee
        /// column uses the name from GetGatheringType.
        /// </summary>
        private DataTable ToRechargeTable(List<RechargeListView> data)
        {
            DataTable dt = new DataTable("dataTable");
            dt.Columns.Add("充值时间", typeof(string));
            dt.Columns.Add("三方订单号", typeof(string));
            dt.Columns.Add("充值订单号", typeof(string));
            dt.Columns.Add("充值金额", typeof(string));
            dt.Columns.Add("充值方式", typeof(string));
            dt.Columns.Add("充值渠道", typeof(string));
            dt.Columns.Add("付款账号", typeof(string));
            dt.Columns.Add("收款账号", typeof(string));
            dt.Columns.Add("状态", typeof(string));
            dt.Columns.Add("审核意见", typeof(string));
            foreach (var item in data)
            {
                DataRow dr = dt.NewRow();

                dr["充值时间"] = item.ApplyDateTime;
                dr["三方订单号"] = item.OuterTradeNo;
                dr["充值订单号"] = item.TradeNo;
                dr["充值金额"] = item.Amount;
                dr["充值方式"] = GetRechargeType(item.RechargeType);
                dr["充值渠道"] = GetGatheringType(item.GatheringType);
                dr["付款账号"] = $"{item.PaymentType}/{item.PaymentAccountName}/{item.OutAccount}";
                dr["收款账号"] = $"{GetGatheringType(item.GatheringType)}/{item.GatheringPaymentName}/{item.GatheringPaymentAccount}";
                dr["状态"] = GetStatus(item.Status);
                dr["审核意见"] = item.AuditRemark;
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// Turns the recharge type into its display text; any unlisted value gives an empty cell.
        /// </summary>
        private string GetRechargeType(RechargeType type)
        {
            switch (type)
            {
                case RechargeType.OffLine:
                    return "线下充值";
                case RechargeType.OnLine:
                    return "线上充值";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds the platform export, which adds wallet, user, arrival amount, system and handler
        /// columns. Unlike the per-wallet table, the payer column converts PaymentType with Toint
        /// and GetGatheringTypeV2 into a name.
        /// </summary>
        private DataTable ToPlatformRechargeTable(List<RechargeListView> data)
        {
            DataTable dt = new DataTable("dataTable");
            dt.Columns.Add("充值时间", typeof(string));
            dt.Columns.Add("充值订单号", typeof(string));
            dt.Columns.Add("钱包账号", typeof(string));
            dt.Columns.Add("用户名称/用户账号/联系人", typeof(string));
            dt.Columns.Add("充值金额", typeof(string));
            dt.Columns.Add("到账金额", typeof(string));
            dt.Columns.Add("充值方式", typeof(string));
            dt.Columns.Add("充值渠道", typeof(string));
            dt.Columns.Add("充值系统", typeof(string));
            dt.Columns.Add("付款账号", typeof(string));
            dt.Columns.Add("收款账号", typeof(string));
            dt.Columns.Add("状态", typeof(string));
            dt.Columns.Add("处理人", typeof(string));
            dt.Columns.Add("审核意见", typeof(string));
            foreach (var item in data)
            {
                DataRow dr = dt.NewRow();

                dr["充值时间"] = item.ApplyDateTime;
                dr["充值订单号"] = item.TradeNo;
                dr["钱包账号"] = item.WalletID;
                // Joins user name, user ID and payer name with "/" into one cell.
                dr["用户名称/用户账号/联系人"] = $"{item.UserName}/{item.UserID}/{item.PaymentAccountName}";
                dr["充值金额"] = $"{item.Amount}";
                dr["到账金额"] = $"{item.ArrivalAmount}";
                dr["充值方式"] = $"{GetRechargeType(item.RechargeType)}";
                dr["充值渠道"] = $"{GetGatheringType(item.GatheringType)}";
                dr["充值系统"] = $"{item.RechargeSystem}";
                dr["付款账号"] = $"{GetGatheringTypeV2(item.PaymentType.Toint())}/{item.PaymentAccountName}/{item.OutAccount}";
                dr["收款账号"] = $"{GetGatheringType(item.GatheringType)}/{item.GatheringPaymentName}/{item.GatheringPaymentAccount}";
                dr["状态"] = $"{GetStatus(item.Status)}";
                dr["处理人"] = $"{item.OperatorName}";
                dr["审核意见"] = $"{item.AuditRemark}";
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// 处理线下充值
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Response HandleRechargeOffline([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            try
            {
                // TopUpState carries the trade number, target status and remark, which are passed
                // on with the current operator.
                var topupState = request.Data.DeserializeObject<TopUpState>();
                if (topupState == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                var result = WalletManageHelper.HandleRechargeOffline(topupState.TradeNo,
                    topupState.Status, topupState.Remark, GetOperation());
                // Code follows the helper's outcome, and its message is returned in both cases.
                response.Code = result.IsSuccessed ? 200 : 400;
                response.Mesg = result.Message;

            }
            catch (Exception ex)
            {
                response.Mesg = "线下充值失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "线下充值异常", request.Data, response);
            }
            return response;
        }

        /// <summary>
        /// 判断是否为IPv4地址格式
        /// </summary>
        /// <returns></returns>
        private bool IsIPAddress(string ip)
        {
            // Rejects by length first. 7 and 15 are the lengths of the shortest and longest
            // strings of four dot-separated groups of one to three digits.
            if (ip == null || ip == string.Empty || ip.Length < 7 || ip.Length > 15) return false;
            // Matches only that shape: four groups of one to three digits.
            string regformat = @"^\d{1,3}[\.]\d{1,3}[\.]\d{1,3}[\.]\d{1,3}$";
            Regex regex = new Regex(regformat, RegexOptions.IgnoreCase);
            return regex.IsMatch(ip);
        }

        /// <summary>
        /// 获取客户端IP地址 IPAddress
        /// </summary>
        /// <returns></returns>
        private String IPAddress
        {
            get
            {
                string result = String.Empty;

                // Looks in X-Forwarded-For first, then REMOTE_ADDR, then UserHostAddress, stopping
                // at the first one found.
                result = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (result != null && result != String.Empty)
                {
                    //可能有代理
                    if (result.IndexOf(".") == -1)    //没有“.”肯定是非IPv4格式 
                        result = null;
                    else
                    {
                        if (result.IndexOf(",") != -1)
                        {
                            //有“,”，估计多个代理。取第一个不是内网的IP。
                            result = result.Replace(" ", "").Replace("'", "");
                            // After spaces and quotes are removed, the list is split on commas or
                            // semicolons.
                            string[] ips = result.Split(",;".ToCharArray());
                            for (int i = 0; i < ips.Length; i++)
                            {
                                if (IsIPAddress(ips[i])
                                && ips[i].Substring(0, 3) != "10."
                                && ips[i].Substring(0, 7) != "192.168"
                                && ips[i].Substring(0, 7) != "172.16.")
                                {
                                    return ips[i];    //找到不是内网的地址
                                }
                            }
                            // No entry passed, so the value is cleared and the fallbacks below
                            // take over.
                            result = null;    //没有可用的外网地址，取连接的IP
                        }
                        else if (IsIPAddress(result))//代理即是IP格式
                            return result;
                        else
                            result = null;

                    }
                }


                // Also reached when the forwarded header had no dot or failed the format check.
                if (result == null || result == String.Empty)
                    result = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

                if (result == null || result == String.Empty)
                    result = HttpContext.Current.Request.UserHostAddress;

                return result;
            }
        }

        /// <summary>
        /// 获取H5充值手续费费率
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Response QueH5RechargeRate()
        {
            Response response = new Response { Code = 400 };
            try
            {
                // The rate is returned as a decimal in string form; Mesg stays empty on success.
                Result<decimal> result = WalletManageHelper.QueH5RechargeRate();
                response.Code = result.IsSucceed ? 200 : 400;
                response.Data = result.Data.ToString();

            }
            catch (Exception ex)
            {
                // Unlike the other actions, this one returns the exception's own message to the
                // client.
                response.Mesg = ex.Message;
                Go.Log.Core.Log.LogManager.Exception(ex, "获取h5充值手续费费率异常", response);
            }
            return response;

        }

        /// <summary>
        /// 微信获取 OpenId
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetOpenId([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            Result result = null;
            try
            {
                // Data is passed to the helper as is.
                result = WalletManageHelper.GetOpenId(request.Data);
                // A positive ErrorCode from the helper becomes the response code; otherwise the
                // code is 200 or 400 by IsSucceed. The helper's Message is placed in Data.
                response.Code = result.ErrorCode > 0 ? result.ErrorCode : (result.IsSucceed ? 200 : 400);
                response.Data = result.Message;

            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                Log.Core.Log.LogManager.Exception(ex, "获取h5充值手续费费率异常", response);
            }
            finally { Log.Core.Log.LogManager.Debug("GetOpenId-api", request.Data, result); }
            return response;
        }

        /// <summary>
        /// 查询同笔充值是否二次点击
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response RepeatVerifion([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            try
            {

                // Data is passed through as is to check for a repeated submission of the same
                // recharge.
                Result<bool> result = WalletManageHelper.RepeatVerifion(request.Data);
                if (result.IsSucceed)
                {
                    // The answer is inverted: a helper result of true sends "false", and false
                    // sends "true".
                    if (result.Data)
                        response.Data = "false";
                    else
                        response.Data = "true";
                    response.Code= 200;
                    response.Mesg = "操作成功";
                }
                else {
                    response.Code = 400;
                    response.Mesg = result.Message;
                }

            }
            catch (Exception ex)
            {
                // Mesg is not set here, so an exception returns the 400 default with no message.
                Log.Core.Log.LogManager.Exception(ex, "RepeatVerifion-e", request, response);
            }
            return response;
        }

        /// <summary>
        /// 游览记录
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetLogList([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            try
            {
                // Uses the log-specific ToLogPaging and GetLogResponse rather than the recharge
                // versions.
                var model = request.Data.DeserializeObject<PagingCondition<BizLogCondition>>();
                model.Params.Paging = ToLogPaging(model);
                var result = NewLogHelper.QueryBizLogByCondition(model.Params);
                response = GetLogResponse(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "获取日志查询失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "获取日志查询异常", request.Data, response);
            }
            return response;
        }


        /// <summary>
        /// 总部充值收款账号视图
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Response MainOfficeRechargeView([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            try
            {
                // Looks up the wallet for the fixed out-account ID "Z1", then lists its payment
                // accounts. If no wallet comes back, reading Result.ID throws and the catch
                // answers.
                var wallet = WalletManageHelper.QueryWalletBaseInfoByOutAccountId("Z1", GetOperation());
                var result = WalletManageHelper.QueryPaymentAccountList(wallet.Result.ID, GetOperation());
                response = GetResponse(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "充值视图收款账号查询失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "充值视图收款账号查询异常", request.Data, response);
            }
            return response;
        }

        /// <summary>
        /// 获取钱包信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetWalletInfo([FromBody]Request request)
        {
            Response response = new Response { Code = 400 };
            string walletId = null;
            try
            {
                // The wallet ID from GetWalletId takes priority; the walletId property in Data is
                // only read when that is empty.
                walletId = GetWalletId();
                if (walletId.IsNullOrEmpty())
                {
                    // Parsed as dynamic so a walletId property can be read from Data without a
                    // fixed model type.
                    dynamic model = request?.Data?.DeserializeObject<object>();
                    if (model == null || string.IsNullOrWhiteSpace(model.walletId?.ToString()))
                    {
                        response.Mesg = "头信息以及入参 缺少参数 walletId";
                        return response;
                    }
                    walletId = model.walletId.ToString();
                }

                var result = WalletManageHelper.GetWalletInfoById(walletId); 
                // A null result gives 400, with the serialized request included in the message.
                response.Code = result == null ? 400 : 200;
                response.Data = result?.SerializeObject();
                response.Mesg = result == null ? $"钱包id查询{request.SerializeObject()}，回参为空" : "";
            }
            catch (Exception ex)
            {
                response.Mesg = $"获取钱包信息失败，请稍后再试;{ex.Message}";
                Go.Log.Core.Log.LogManager.Exception(ex, "获取钱包信息异常", request, response);
            }
            return response;
        }
    }
}
