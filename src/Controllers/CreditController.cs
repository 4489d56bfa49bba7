/*
 * Exposes HTTP actions that manage wallet credit accounts: opening, editing and freezing them,
 * listing and exporting wallets with their owners' names, repayment notification groups, manual
 * balance adjustments and withdrawal fee settings. Most actions deserialize request.Data, check
 * the required fields, stamp the operator from the logged-in employee and pass the model to
 * WalletManageHelper. A wallet's external account is a string: "V" plus a user ID, or "S" plus a
 * company ID. GetUserByOutAccount splits these strings into ID lists and UserHelperV2 resolves the
 * lists. The callers then rebuild the same prefixed key to attach each user back to its wallet. A
 * positive adjustment needs a code that SendAdjustSmsCode has already sent.
 */
using ArxOne.MrAdvice.Annotation;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core;
using Go.Log.Core.AOP;
using Go.Log.Core.Log;
using Go.WechatBusiness.Common;
using Go.Wallet.Model;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using System;
using System.Collections.Generic;
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Common;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using SoltaLin.NetFrameWork.Common;
using Go.Wallet.Api.Models;
using SoltaLin.NetFrameWork.Enum;
using SoltaLin.User.Service.Model.View;
using Go.Wallet.WcfHelper;
using SoltaLin.User.Service.WcfHelper;
using System.Data;
using System.Diagnostics;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// Every POST action except GetBizTypes starts from a Response with Code 400 and overwrites it
    /// only once the helper has answered. A failed check and a caught exception therefore both
    /// return 400 with a message, and no exception escapes.
    /// </summary>
    [RunningLog]
    public class CreditController : BaseController
    {
        /// <summary>
        /// 开通授信账户
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response Open([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                MCreditOpening model = request.Data.DeserializeObject<MCreditOpening>();
                if (model == null)
                {
                    response.Mesg = "参数异常";
                }
                else if (string.IsNullOrWhiteSpace(model.WalletId))
                {
                    response.Mesg = "钱包账号异常";
                }
                else
                {
                  
                    // Operation is overwritten with the current employee's UserName, so any value
                    // the client put in the payload is discarded and the helper records who opened
                    // the account.
                    model.Operation = GetEmployee().Model.UserName;
                    var result =  WalletManageHelper.AddCreditAccount(model);
                    // GetResponse replaces the whole 400 response, so the code and message come
                    // from the helper result from here on.
                    response = GetResponse(result);
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "开通授信账号失败，请稍后再试";
                LogManager.Exception(ex, "开通授信账号异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 更新授信账户信息
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response UpdateCreditInfo([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                MCreditOpening model = request.Data.DeserializeObject<MCreditOpening>();
                // This action reuses MCreditOpening but also requires CreditAccountId, which Open
                // does not check, because that ID picks the account to change.
                if (model == null)
                {
                    response.Mesg = "参数异常";
                }
                else if (string.IsNullOrWhiteSpace(model.WalletId) || string.IsNullOrWhiteSpace(model.CreditAccountId))
                {
                    response.Mesg = "钱包账号信息异常";
                }
                else
                {
                  
                    // As in Open, the operator is forced to the current employee before the update
                    // is sent.
                    model.Operation = GetEmployee().Model.UserName;
                    var result = WalletManageHelper.UpdateCreditAccount(model);
                    response = GetResponse(result);
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "修改授信账号信息失败，请稍后再试";
                LogManager.Exception(ex, "修改授信账号信息异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 获取钱包账号列表
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        [CustomAction]
        public Response GetWallteList([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                var condition = request.Data.DeserializeObject<PagingCondition<QueryWalletCondition>>();
                // The paging built by ToPaging from the wrapper is copied into Params before the
                // query, because the wallet query reads paging from Params only.
                condition.Params.Paging = ToPaging(condition);

                // A user account or name filter is first turned into wallet external accounts,
                // because the wallet query filters by OutAccounts, not by user fields.
                if (!string.IsNullOrWhiteSpace(condition.Params.UserAccount) || !string.IsNullOrWhiteSpace(condition.Params.UserName))
                {
                    var outAccount = GetUserOutAccount(condition.Params.UserName, condition.Params.UserAccount);
                    // When no user matches, a fresh random GUID becomes the only external account.
                    // The filter then still narrows the query instead of being dropped, which
                    // would return every wallet.
                    condition.Params.OutAccounts = outAccount.Any() ? outAccount : new List<string>() { Guid.NewGuid().ToString() };
                }
                // The Stopwatch times the wallet query and the user enrichment separately, and
                // each duration is logged at Info. Debug.WriteLine only writes when DEBUG is
                // defined. The second label names UserHelperV2.GetUserIdsInfo because
                // GetWalletListAndUser reaches that service through GetUserByOutAccount.
                Stopwatch watch = new Stopwatch();
                watch.Start();

                var result = WalletManageHelper.QueryMWalletListViews(condition.Params);
                watch.Stop();
                TimeSpan time = watch.Elapsed;
                Debug.WriteLine("打开窗口代码执行时间：{0}(毫秒)", time.TotalMilliseconds);
                LogManager.Info(string.Format("QueryMWalletListViews代码执行时间：{0}(毫秒)", time.TotalMilliseconds), "QueryMWalletListViews代码执行时间");

                // Restart sets the elapsed time back to zero, so time2 covers only
                // GetWalletListAndUser and not the query before it.
                watch.Restart();
                result.Data = GetWalletListAndUser(result.Data);
                watch.Stop();
                TimeSpan time2 = watch.Elapsed;
                LogManager.Info(string.Format("UserHelperV2.GetUserIdsInfo代码执行时间：{0}(毫秒)", time2.TotalMilliseconds), "UserHelperV2.GetUserIdsInfo代码执行时间");

                response = GetResponse(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "获取钱包账号列表查询失败，请稍后再试";
                LogManager.Exception(ex, "获取钱包账号列表查询异常", request.Data, response);
            }
            return response;
        }

        /// <summary>
        /// 获取钱包账号列表(优化版)
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        [CustomAction]
        public Response GetWallteListV2([FromBody]Request request)
        {
            var response = new Response()
            {
                Code = 400
            };
            try
            {
                var condition = request.Data.DeserializeObject<PagingCondition<QueryWalletConditionV2>>();
                condition.Params.Paging = ToPaging(condition);

                if (!string.IsNullOrWhiteSpace(condition.Params.UserName))
                {
                    // The V2 filter uses only the user name; the account argument is passed as an
                    // empty string.
                    var outAccount = GetUserOutAccount(condition.Params.UserName, "");
                    condition.Params.OutAccounts = outAccount.Any() ? outAccount : new List<string>() { Guid.NewGuid().ToString() };
                }

                var result = WalletManageHelper.QueryMWalletListViewsV2(condition.Params);
                // Rows without a WalletId or OutAccount are removed before enrichment. The
                // dictionary in GetWalletListAndUserV2 then has a key for every remaining row, and
                // each row has an account to resolve.
                result.Data.RemoveAll(p => string.IsNullOrEmpty(p.WalletId) || string.IsNullOrEmpty(p.OutAccount));
                // After this call, each row's OutAccount holds its former OutAccountName, and
                // OutAccountName holds the matched user's name or is empty.
                result.Data = GetWalletListAndUserV2(result.Data);

                response = GetResponse(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "获取钱包账号列表查询失败，请稍后再试";
                LogManager.Exception(ex, "获取钱包账号列表查询异常", request.Data, response);
            }
            return response;
        }


        /// <summary>
        /// Exports the V2 wallet list as an Excel download. A GET has no body, so the filter
        /// arrives as JSON in the val query value and the caller is identified by token.
        /// </summary>
        [ExecutionPoint]
        [HttpGet]
        public HttpResponseMessage DownLoadWallteV2Rept(string val, string token)
        {
            var condition = val.DeserializeObject<PagingCondition<QueryWalletConditionV2>>();
            DataTable dtExcel = null;
            // One page of at most 20000 rows from index 0, with no row count, replaces any paging
            // the client sent. Larger result sets are cut at that size.
            condition.Params.Paging = new Go.Wallet.Model.Response.Paging()
            {
                PageSize = 20000,
                PageIndex = 0,
                GetRowsCount = false,
                PageCount = 0,
                RowsCount = 0,
            };

            var emp = UserUtility.GetEmployee(token);
            // Only an employee whose CompanyType equals the enum value checked here may export. A
            // token that resolves to no employee also fails the check through the null-conditional
            // chain, and either case gets 406 Not Acceptable.
            if (emp?.Model?.CompanyType != CompanyType.易出行)
            {
                return new HttpResponseMessage(System.Net.HttpStatusCode.NotAcceptable);
            }

            if (!string.IsNullOrWhiteSpace(condition.Params.UserName))
            {
                var outAccount = GetUserOutAccount(condition.Params.UserName, "");
                condition.Params.OutAccounts = outAccount.Any() ? outAccount : new List<string>() { Guid.NewGuid().ToString() };
            }

            var result = WalletManageHelper.QueryMWalletListViewsV2(condition.Params);
            result.Data = GetWalletListAndUserV2(result.Data);
            // An empty result still produces a workbook: a table with a single column whose header
            // carries a no-data notice.
            if (result?.Data == null || !result.Data.Any())
            {
                dtExcel = new System.Data.DataTable("dataTable");
                dtExcel.Columns.Add("查询无数据导出", typeof(string));
            }
            else
            {
                System.Data.DataTable dt = new System.Data.DataTable("dataTable");
                // Column names become the sheet headers, and the decimal columns keep the amounts
                // numeric in the file.
                dt.Columns.Add("钱包账号", typeof(string));
                dt.Columns.Add("联系人", typeof(string));
                dt.Columns.Add("用户账号", typeof(string));
                dt.Columns.Add("用户名称", typeof(string));
                dt.Columns.Add("现金余额", typeof(decimal));
                dt.Columns.Add("冻结金额", typeof(decimal));
                dt.Columns.Add("授信状态", typeof(string));
                dt.Columns.Add("授信额度", typeof(decimal));
                dt.Columns.Add("已用额度", typeof(decimal));
                dt.Columns.Add("授信备注", typeof(string));
                foreach (var item in result.Data)
                {
                    var dr = dt.NewRow();
                    dr["钱包账号"] = item.WalletId;
                    // The user-account column receives OutAccount, which GetWalletListAndUserV2
                    // filled from the row's earlier OutAccountName. The contact column receives
                    // OutAccountName, which now holds the resolved user name.
                    dr["联系人"] = item.OutAccountName;
                    dr["用户账号"] = item.OutAccount;
                    dr["用户名称"] = item.LinkMan;
                    dr["现金余额"] = item.Balance;
                    dr["冻结金额"] = item.FreezeBalance;
                    // The numeric credit status is stored as text through GetCreditStatusText.
                    dr["授信状态"] = GetCreditStatusText(item.CreditAccountStatus);
                    dr["授信额度"] = item.CreditLimit;
                    dr["已用额度"] = item.UseCreditLimit;
                    dr["授信备注"] = item.Remark;
                    dt.Rows.Add(dr);
                }
                dtExcel = dt;
            }
            var stream = DownReportHelper.BuildToExcel(dtExcel);
            // StreamContent reads from the stream's current position, so the stream is rewound to
            // offset 0 after BuildToExcel writes it. Without this the body could come out empty.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            // The name carries the local date and time to the second, so two exports in the same
            // second get the same file name.
            var fileName = "授信账户" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".xls";
            var resultMsg = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new System.Net.Http.StreamContent(stream) };
            resultMsg.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/vnd.ms-excel");
            // The attachment disposition makes browsers save the file under fileName instead of
            // showing it.
            resultMsg.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment") { FileName = fileName };
            return resultMsg;

        }

        [ExecutionPoint]
        private string GetCreditStatusText(int status)
        {
            // Codes 0 to 3 each get a fixed label. Any other value, such as -1 or 4, gets the
            // unknown label instead of an exception, so an unexpected status still exports.
            switch (status)
            {
                case 0://未开通
                    {
                        return "未开通";
                    }
                case 1://正常
                    {
                        return "正常";
                    }
                case 2://冻结中 
                    {
                        return "冻结中";
                    }
                case 3://停用
                    {
                        return "停用";
                    }

                default: return "未知";
            }
        }
        /// <summary>
        /// 冻结授信账户
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response FreezeAccountCredit([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                MFreezeStatus model = request.Data.DeserializeObject<MFreezeStatus>();
                // Freezing uses its own MFreezeStatus model but the same checks as
                // UpdateCreditInfo: both WalletId and CreditAccountId must be present.
                if (model == null)
                {
                    response.Mesg = "参数异常";
                }
                else if (string.IsNullOrWhiteSpace(model.WalletId) || string.IsNullOrWhiteSpace(model.CreditAccountId))
                {
                    response.Mesg = "钱包账号信息异常";
                }
                else
                {
                    // The operator is stamped from the current employee, as in the other edit
                    // actions.
                    model.Operation = GetEmployee().Model.UserName;
                    var result = WalletManageHelper.UpdateFreezeStatus(model);
                    response = GetResponse(result);
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "冻结授信账号失败，请稍后再试";
                LogManager.Exception(ex, "冻结授信账号异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 获取授信账户详情
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response QueryCreditOpeningById([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                CreditIdViewModel model = request.Data.DeserializeObject<CreditIdViewModel>();
                if (model == null)
                {
                    response.Mesg = "参数异常";
                }
                else if (string.IsNullOrWhiteSpace(model.WalletId) || string.IsNullOrWhiteSpace(model.CreditAccountId))
                {
                    response.Mesg = "钱包账号信息异常";
                }
                else
                {
                    // The detail is fetched first. The user lookup then runs in its own try block,
                    // so a failure there is only logged and the detail is still returned with its
                    // raw external account.
                    var result = WalletManageHelper.QueryCreditOpeningById(model.WalletId, model.CreditAccountId);
                    try
                    {
                        List<int> userIds = new List<int>();
                        List<int> companyIds = new List<int>();
                        if (result != null)
                        {
                            // For example, a detail with OutAccount "V42" puts 42 into userIds. If
                            // the service returns a user, OutAccount is replaced by that user's
                            // LoginID and OutAccountName by the UserName. An account without a
                            // parsable V or S prefix yields no ID.
                            List<string> outAccounts = new List<string>() { result.OutAccount };
                            var info = GetUserByOutAccount(outAccounts, userIds, companyIds);
                            if (info.Any())
                            {
                                // Only the first user returned is used, even if the service
                                // returns several.
                                var user = info.FirstOrDefault();
                                if (user != null)
                                {
                                    result.OutAccount = user.LoginID;
                                    result.OutAccountName = user.UserName;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {

                        LogManager.Exception(e, "授信账号详情 获取用户信息异常");
                    }
                    response = GetResponse(result);
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "授信账号详情查询失败，请稍后再试";
                LogManager.Exception(ex, "授信账号详情查询异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 授信账户列表
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response GetUserIdsInfoList([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                // The request is used only for logging on failure; every caller gets the same full
                // list.
                response = GetResponse(GetUserIdsWalletList());
            }
            catch (Exception ex)
            {
                response.Mesg = "获取授信账号失败，请稍后再试";
                LogManager.Exception(ex, "获取授信账号异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 授信账户列表
        /// </summary>
        /// <returns></returns>
        [ExecutionPoint]
        private List<UserIdsInfoWallet> GetUserIdsWalletList()
        {
            // Lists the users behind every credit account external account, each tagged with its
            // wallet ID. userIds and companyIds are filled by GetUserByOutAccount and then used to
            // match users back to wallets.
            var walletList = WalletManageHelper.GetOutAcountList();
            List<int> userIds = new List<int>();
            List<int> companyIds = new List<int>();
            var userIdsInfos = GetUserByOutAccount(walletList.Select(p => p.OutAccount).ToList(), userIds, companyIds);
            return GetUserIdsInfoWalletList(userIdsInfos, userIds, companyIds, walletList);

        }
        /// <summary>
        /// 查询授信账户的钱包账号
        /// </summary>
        /// <param name="list"></param>
        [ExecutionPoint]
        private List<MWalletListView> GetWalletListAndUser(List<MWalletListView> list)
        {
            // Enriches the rows in place and returns the same list object. userIds and companyIds
            // start empty, are filled by GetUserByOutAccount and drive the two matching passes
            // below.
            List<string> outAccount = new List<string>();
            List<int> userIds = new List<int>();
            List<int> companyIds = new List<int>();
            try
            {
                if (list.Any())
                {
                    // Keys are wallet IDs and values are their external accounts; rows without a
                    // WalletId are left out. A repeated WalletId makes ToDictionary throw, and the
                    // catch at the end then returns the list unchanged.
                    Dictionary<string, string> walletDic = list.Where(temp => !string.IsNullOrEmpty(temp.WalletId)).ToDictionary(temp => temp.WalletId, temp => temp.OutAccount);
                    outAccount.AddRange(walletDic.Values);
                    //成功或失败都要清空，这样导出的结果与列表结果一样
                    foreach (var w in list)
                    {
                        w.OutAccount = "";
                        w.OutAccountName = "";
                    }
                    var info = GetUserByOutAccount(outAccount, userIds, companyIds);

                    if (info.Any())
                    {
                        foreach (var companyId in companyIds)
                        {
                            // Rebuilding "S" plus the company ID finds the wallet whose account
                            // produced that ID; company 7, for example, looks for the value "S7".
                            // The first returned user with that CompanyID supplies the login and
                            // name.
                            KeyValuePair<string, string> wallet = walletDic.FirstOrDefault(p => p.Value == "S" + companyId);
                            SoltaLin.User.Service.Model.View.UserIdsInfo user = info.FirstOrDefault(p => p.CompanyID == companyId);
                            if (user != null)
                            {
                                // The matched wallet ID selects the row to overwrite. Rows that no
                                // user matched keep the empty strings set above.
                                MWalletListView temp = list.FirstOrDefault(p => p.WalletId == wallet.Key);
                                if (temp != null)
                                {
                                    temp.OutAccount = user.LoginID;
                                    temp.OutAccountName = user.UserName;
                                }
                            }
                        }
                        foreach (var userId in userIds)
                        {
                            // The user pass works like the company pass, with "V" plus the user ID
                            // as the key; user 42, for example, looks for "V42".
                            var wallet = walletDic.FirstOrDefault(p => p.Value == "V" + userId);
                            SoltaLin.User.Service.Model.View.UserIdsInfo user = info.FirstOrDefault(p => p.UserID == userId);

                            if (user != null)
                            {
                                MWalletListView temp = list.FirstOrDefault(p => p.WalletId == wallet.Key);
                                if (temp != null)
                                {
                                    temp.OutAccount = user.LoginID;
                                    temp.OutAccountName = user.UserName;
                                }
                            }
                        }
                    }

                }
                else
                {
                    return list;
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e, "通过钱包外部账号获取用户信息异常");
            }
            return list;
        }

        [ExecutionPoint]
        private List<MWalletListViewV2> GetWalletListAndUserV2(List<MWalletListViewV2> list)
        {
            List<string> outAccount = new List<string>();
            List<int> userIds = new List<int>();
            List<int> companyIds = new List<int>();
            try
            {
                if (list.Any())
                {
                    Dictionary<string, string> walletDic = list.Where(temp => !string.IsNullOrEmpty(temp.WalletId)).ToDictionary(temp => temp.WalletId, temp => temp.OutAccount);
                    outAccount.AddRange(walletDic.Values);
                    //成功或失败都要清空，这样导出的结果与列表结果一样
                    foreach (var w in list)
                    {
                        // Every row is moved before the lookup, so that a failed lookup leaves the
                        // rows moved too. Rows with no matched user keep an empty name.
                        w.OutAccount = w.OutAccountName;
                        w.OutAccountName =string.Empty;
                    }
                    var info = GetUserByOutAccount(outAccount, userIds, companyIds);

                    if (info.Any())
                    {
                        foreach (var companyId in companyIds)
                        {
                            KeyValuePair<string, string> wallet = walletDic.FirstOrDefault(p => p.Value == "S" + companyId);
                            SoltaLin.User.Service.Model.View.UserIdsInfo user = info.FirstOrDefault(p => p.CompanyID == companyId);
                            if (user != null)
                            {
                                MWalletListViewV2 temp = list.FirstOrDefault(p => p.WalletId == wallet.Key);
                                if (temp != null)
                                {
                                    // Unlike GetWalletListAndUser, this version writes only the
                                    // user name from the service and never LoginID. OutAccount
                                    // keeps the value moved into it above.
                                    temp.OutAccountName = user.UserName;
                                }
                            }
                        }
                        foreach (var userId in userIds)
                        {
                            var wallet = walletDic.FirstOrDefault(p => p.Value == "V" + userId);
                            SoltaLin.User.Service.Model.View.UserIdsInfo user = info.FirstOrDefault(p => p.UserID == userId);

                            if (user != null)
                            {
                                MWalletListViewV2 temp = list.FirstOrDefault(p => p.WalletId == wallet.Key);
                                if (temp != null)
                                {
                                    temp.OutAccountName = user.UserName;
                                }
                            }
                        }
                    }

                }
                else
                {
                    return list;
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e, "通过钱包外部账号获取用户信息异常");
            }
            return list;
        }

        [ExecutionPoint]
        private List<UserIdsInfo>  GetUserByOutAccount(List<string> outAccount,List<int> userIds,List<int> companyIds)
        {
            // Each entry is split by its first character, and the numeric rest is appended to
            // userIds for "V" or to companyIds for "S". Both lists are output parameters that
            // callers read afterwards, so callers pass them empty. Empty entries are skipped, and
            // a value such as "Vabc" or a bare "V" fails int.TryParse and is dropped, as is any
            // other prefix. Example: ["V42","S7","X1"] gives userIds [42] and companyIds [7].
            // Repeated entries are added again.
            foreach (var item in outAccount)
            {
                if (string.IsNullOrEmpty(item))
                    continue;

                string key = item.Substring(0, 1);
                if (key == "V")
                {
                    int userId;
                    if (int.TryParse((item.Substring(1, item.Length - 1)), out userId))
                    {
                        userIds.Add(userId);
                    }
                }
                if (key == "S")
                {
                    int companyId;
                    if (int.TryParse((item.Substring(1, item.Length - 1)), out companyId))
                    {
                        companyIds.Add(companyId);
                    }
                }
            }
            // Both ID lists go to UserHelperV2 in a single call. The returned Data is logged as
            // serialized text and returned as it is.
            var info = UserHelperV2.GetUserIdsInfo(userIds, companyIds).Data;
            LogManager.Info(info.SerializeObject(), "UserHelperV2.GetUserIdsInfo");

            return info;
        }

        [ExecutionPoint]
        private List<UserIdsInfo> GetUserInfo(string name,string account)
        {
            List<UserIdsInfo> info;
            // Any exception from the user service is logged and turned into an empty list. Callers
            // treat that as "no user matched" and fall back to the GUID placeholder instead of
            // failing the request.
            try
            {
                info = UserHelperV2.GetUserInfo(name, account).Data;
            }
            catch (Exception e)
            {
                LogManager.Exception(e, "UserHelperV2.GetUserInfo(name, account)异常");
                info = new List<UserIdsInfo>();
            }
            return info;
        }


        [ExecutionPoint]
        private List<string> GetUserOutAccount(string name, string account)
        {
            var info = GetUserInfo(name, account);
            var outAccounts = new List<string>();
            // Builds the same prefixed keys that wallets store: UserType 2 gives "V" plus UserID,
            // and UserType 1 gives "S" plus CompanyID. Other types add nothing. Example: type 2
            // with UserID 42 yields "V42".
            if (info.Any())
            {
                foreach (var i in info)
                {
                    if (i.UserType == 2)
                    {
                        outAccounts.Add("V" + i.UserID);
                    }
                    if (i.UserType == 1)
                    {
                        outAccounts.Add("S" + i.CompanyID);
                    }
                }
            }
            return outAccounts;
        }

        [ExecutionPoint]
        private List<UserIdsInfoWallet> GetUserIdsInfoWalletList(List<UserIdsInfo> userIdsInfos, List<int> userIds, List<int> companyIds, List<MCreditOutAccount> walletList)
        {
            // Each user becomes a UserIdsInfoWallet with no WalletId. The loops below fill
            // WalletId from walletList by the prefixed key, taking the first wallet that has that
            // key.
            var info = userIdsInfos.Select(ToUserIdsInfoWallet).ToList();
            try
            {
                foreach (var userId in userIds)
                {
                    var item = info.Where(p => p.UserID == userId).ToList();
                    if (item.Any())
                    {
                        var wallet = walletList == null ? null : walletList.FirstOrDefault(p => p.OutAccount == "V" + userId);
                        if (wallet != null)
                        {
                            foreach (var i in item)
                            {
                                i.WalletId = wallet.WalletId;
                            }
                        }
                    }

                }
                // The company pass runs after the user pass and overwrites it. A user with UserID
                // 42 and CompanyID 7, where wallets exist for both "V42" and "S7", ends up with
                // the "S7" wallet. Entries matched by neither pass keep the default WalletId.
                foreach (var companyId in companyIds)
                {
                    var item = info.Where(p => p.CompanyID == companyId).ToList();
                    if (item.Any())
                    {
                        var wallet = walletList == null ? null : walletList.FirstOrDefault(p => p.OutAccount == "S" + companyId);
                        if (wallet != null)
                        {
                            foreach (var i in item)
                            {
                                i.WalletId = wallet.WalletId;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Exception(e, "通过钱包外部账号获取用户信息异常");
            }
            // Distinct compares entries with UserIdsInfoWallet's own equality.
            return info.Distinct().ToList();
        }
        [ExecutionPoint]
        private UserIdsInfoWallet ToUserIdsInfoWallet(UserIdsInfo info)
        {
            // Only the four identity fields are copied; WalletId is set later by
            // GetUserIdsInfoWalletList.
            UserIdsInfoWallet wallet = new UserIdsInfoWallet();
            wallet.UserName = info.UserName;
            wallet.CompanyID = info.CompanyID;
            wallet.LoginID = info.LoginID;
            wallet.UserID = info.UserID;
            return wallet;
        }
        #region 通知管理
        /// <summary>
        /// 获取通知规则分组列表
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response GetRepaymentNotifyGroupList([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                // A missing payload, or one with both fields blank, skips the user lookup
                // entirely.
                var model = request.Data.DeserializeObject<UserNameAndLoginId>();
                List<string> walletIds = new List<string>();
                if (model != null && (!string.IsNullOrWhiteSpace(model.UserName) || !string.IsNullOrWhiteSpace(model.LoginID)))
                {
                    // The full list of credit-account users is fetched and filtered in memory by
                    // exact string equality on UserName and LoginID.
                    var userIdsWalletList = GetUserIdsWalletList();
                    if (!string.IsNullOrWhiteSpace(model.UserName))
                    {
                        // Name and login ID matches are appended, so both filters widen the set
                        // rather than narrow it.
                        walletIds.AddRange(userIdsWalletList.Where(p => p.UserName == model.UserName).Select(p => p.WalletId));
                    }
                    if (!string.IsNullOrWhiteSpace(model.LoginID))
                    {
                        walletIds.AddRange(userIdsWalletList.Where(p => p.LoginID == model.LoginID).Select(p => p.WalletId));
                    }
                    // No wallet matches: a fresh GUID as the only id, so that no group is returned instead of every one.
                    if (!walletIds.Any()) walletIds.Add(Guid.NewGuid().ToString());
                }
                // Without a filter the empty list is sent as null.
                walletIds = walletIds.Any() ? walletIds : null;
                var result = WalletManageHelper.GetRepaymentNotifyGroupList(walletIds);
                response = GetResponse(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "获取通知规则分组列表失败，请稍后再试";
                LogManager.Exception(ex, "获取通知规则分组列表异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 开通授信还款通知规则
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response CreateRepayment([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                EditorRepaymentNotify model = request.Data.DeserializeObject<EditorRepaymentNotify>();
                if (model == null)
                {
                    response.Mesg = "参数异常";
                }
                else if (string.IsNullOrWhiteSpace(model.GroupName))
                {
                    response.Mesg = "分组名称异常";
                }
                else
                {
                   
                    // Creating a group requires only GroupName. OperatorName is forced to the
                    // current employee whatever the payload says.
                    model.OperatorName = GetEmployee().Model.UserName;
                    var result = WalletManageHelper.CreateRepayment(model);
                    response = GetResponse(result);
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "开通用户通知规则分组失败，请稍后再试";
                LogManager.Exception(ex, "开通用户通知规则分组异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 更新授信还款通知规则
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response UpdateRepayment([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                EditorRepaymentNotify model = request.Data.DeserializeObject<EditorRepaymentNotify>();
                // Updating also requires GroupId, which identifies the group. Both missing-field
                // cases return the same message.
                if (model == null)
                {
                    response.Mesg = "参数异常";
                }
                else if (string.IsNullOrWhiteSpace(model.GroupName) || string.IsNullOrWhiteSpace(model.GroupId))
                {
                    response.Mesg = "分组名称异常";
                }
                else
                {
                  
                    model.OperatorName = GetEmployee().Model.UserName;
                    var result = WalletManageHelper.UpdateRepayment(model);
                    response = GetResponse(result);
                }
            }
            catch (Exception ex)
            {
                response.Mesg = "更新用户通知规则分组失败，请稍后再试";
                LogManager.Exception(ex, "更新用户通知规则分组异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 删除授信还款通知规则
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response DeleteRepayment([FromBody]Request request)
        {
            Response response = new Response()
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
                // The raw Data string itself is passed as the group identifier; it is not
                // deserialized.
                var result = WalletManageHelper.DeleteRepayment(request.Data);
                response = GetResponse(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "删除用户通知规则分组失败，请稍后再试";
                LogManager.Exception(ex, "删除用户通知规则分组异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 获取用户通知规则分组详情
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response GetRepaymentNotifyDetails([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                if (request == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                if (string.IsNullOrWhiteSpace(request.Data))
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                var result = WalletManageHelper.GetRepaymentNotifyDetails(request.Data);
                // The result is typed as EditorRepaymentNotify, the same model that the create and
                // update actions accept.
                response = GetResponse<EditorRepaymentNotify>(result);
            }
            catch (Exception ex)
            {
                response.Mesg = "获取用户通知规则分组详情失败，请稍后再试";
                LogManager.Exception(ex, "获取用户通知规则分组详情异常", request.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 获取当前钱包的授信账户信息
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response GetCreditInfoByWalletId([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            MWallet wallet = null;
            Result<CreditAccountView> result = null;
            try
            {
                // WalletV2 comes from the base controller and holds the caller's wallet. A null
                // value is answered as an expired login.
                wallet = WalletV2;
                if (wallet == null)
                {
                    response.Mesg = "账号信息过期，请重新登录";
                    return response;
                }
                result = WalletManageHelper.GetCreditInfoByWalletId(wallet.ID);
                // Code follows IsSucceed, and Data carries the serialized view whether or not the
                // call succeeded.
                response.Code = result.IsSucceed ? 200 : 400;
                response.Mesg = result.Message;
                response.Data = result.Data.SerializeObject();
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex, "获取授信账单异常", request.Data, response);
                response.Code = 400;
                response.Mesg = "获取异常";
            }
            finally
            {
                // The finally block also runs after the early return, so this log line is written
                // on every call, with a null wallet or result when they were not reached.
                LogManager.Info("GetCreditInfoByWalletId-i", wallet, result);
            }
            return response;
        }

        #endregion
        #region 调账
        /// <summary>
        /// 调账（现金账户-只 钱包账号、调账金额、短信验证码、备注）
        /// </summary>
        /// <param name="request">请求</param>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response Adjust([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                // A null request gives a null model here instead of throwing, which leads to the
                // parameter error.
                AdjustParam model = request == null ? null : request.Data.DeserializeObject<AdjustParam>();
                if (model == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                // The first 32 characters of the Authorization header serve as the AES key for the
                // password field. A missing or shorter header throws, and the catch then returns
                // the generic failure message.
                var authorization = System.Web.HttpContext.Current.Request.Headers["Authorization"].Substring(0, 32);
                var pwd = SoltaLin.NetFrameWork.Common.Encrypt.AES.Decrypt(model.Pwd, authorization);
                // The decrypted password must equal the configured admin password before the
                // amount is looked at.
                if (pwd != Config.GetAdminPassword())
                {
                    response.Mesg = " 密码错误";
                    return response;
                }

                // Only positive (upward) adjustments need the SMS code; zero and negative amounts
                // skip it. The code checked is the one SendAdjustSmsCode sent to the configured
                // admin phone with the same SmsType, so that call must come first.
                if (model.Amount > 0)
                {
                    var phone = Config.GetAdminPhone();
                    if (phone.IsNullOrEmpty())
                    {
                        response.Mesg = "未配置手机号";
                        return response;
                    }
                    //验证zscode
                    var verify = WalletManageHelper.GetPhoneVerify(model.WalletId, Config.GetAdminPhone(), model.SmsCode, new Go.Wallet.Model.Assist.MWalletOperation(), (int)Go.Wallet.Model.Enums.SmsType.授信账号调账验证其手机号);
                    if (!verify.IsSuccessed)
                    {
                        response.Mesg = verify.Message;
                        return response;
                    }
                }

                // The remark shows the absolute amount. An amount of 50 gives the upward text with
                // 50; -30 is negated to give the downward text with 30. Zero counts as downward.
                var remark = model.Amount > 0 ? string.Format("向上调账{0}元", model.Amount) : string.Format("向下调账{0}元", -model.Amount);
                // The direction also picks SubBusinessCode 10 for upward and 11 otherwise, plus
                // the description and the operation label. The client's remark is appended after a
                // separator.
                MAdjustInfo adjustInfo = new MAdjustInfo()
                {
                    Amount = model.Amount,
                    BusinessCode = 1,
                    BusinessDescription = model.Amount > 0 ? "向上调账" : "向下调账",
                    Operation = BaseController.GetOperation(model.Amount > 0 ? "向上调账" : "向下调账"),
                    OutOrderNo = "",
                    Remark = remark + " ； " + model.Remark,
                    SubBusinessCode = model.Amount > 0 ? 10 : 11,
                    WalletId = model.WalletId
                };
                var result = WalletManageHelper.Adjust(adjustInfo);
                LogManager.Info("WalletManageHelper.Adjust", adjustInfo, result);
                // The outcome comes from IsSuccessed on the adjust result, which is logged
                // together with the request first.
                response.Code = result.IsSuccessed ? 200 : 400;
                response.Mesg = result.Message;
            }
            catch (Exception ex)
            {
                response.Mesg = "调账失败";
                LogManager.Exception(ex, "调账异常", request?.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 发送调账验证码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response SendAdjustSmsCode([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                SendSmsCodeForAdjustParam model = request == null ? null : request.Data.DeserializeObject<SendSmsCodeForAdjustParam>();
                if (model == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                // A wallet ID is required, but the phone always comes from configuration, so the
                // code goes to the admin phone and not to the wallet owner.
                if (model.WalletId.IsNullOrEmpty())
                {
                    response.Mesg = "钱包id不能为空";
                    return response;
                }
                var phone = Config.GetAdminPhone();
                // The amount is formatted with "0.####": 100 gives "100", 12.5 gives "12.5" and
                // 1.23456 gives "1.2346". It is passed as the last argument to SendSmsCode.
                var result = WalletManageHelper.SendSmsCode(model.WalletId, phone, Go.Wallet.Model.Enums.SmsType.授信账号调账验证其手机号, new Go.Wallet.Model.Assist.MWalletOperation(), model.Amount.ToString("0.####"));
                LogManager.Info("WalletManageHelper.SendSmsCode", new { request = request.Data, phone = phone }, result);
                response.Code = result.IsSuccessed ? 200 : 400;
                response.Mesg = result.Message;
            }
            catch (Exception ex)
            {
                response.Mesg = "发送失败";
                LogManager.Exception(ex, "发送调账验证码异常", request?.Data, response);
            }
            return response;
        }
        #endregion
        #region 设置与查看提现费率


        /// <summary>
        /// 获取业务线配置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response GetBizTypes()
        {
            // No Code is set up front, so after a failure Code keeps its default and Data stays
            // unset.
            var response = new Response() { };
            try
            {
                List<CreditBizType> list = new List<CreditBizType>();
                // The setting is one string of entries separated by "|", each entry being
                // "name,value". For example, "A,1|B,2" yields two entries: A with 1 and B with 2.
                // An empty or missing value returns an empty list with Code 200.
                var value = Redis.GetRedis<string>("Wallet_Credit_BizType", "redisStringConfiguration");
                if (!value.IsNullOrEmpty())
                {
                    var pairs = value.Split('|');
                    if (pairs != null && pairs.Any())
                    {
                        foreach (var item in pairs)
                        {
                            CreditBizType bizType = new CreditBizType();
                            // An entry without a comma makes parts[1] throw, and a non-numeric
                            // value makes Convert.ToInt32 throw. Either one abandons the whole
                            // list through the catch.
                            var parts = item.Split(',');
                            bizType.Name = parts[0];
                            bizType.Value = Convert.ToInt32(parts[1]);
                            list.Add(bizType);
                        }
                    }
                }
                response.Data = list.SerializeObject();
                response.Code = 200;
            }
            catch (Exception ex)
            {

                LogManager.Exception(ex, "获取业务线配置异常");
            }

            return response;

        }



        /// <summary>
        /// 设置提现手续费率
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ExecutionPoint]
        public Response SetWithdrawExtraRate([FromBody]Request request)
        {
            var response = new Response()
            {
                Code = 400
            };
            try
            {
                // Apart from requiring a payload, the action passes WalletId and Rate to the
                // helper as received, together with an operation label.
                WithdrawExtraRateParam param = request == null ? null : request.Data.DeserializeObject<WithdrawExtraRateParam>();
                if (param == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                var result = WalletManageHelper.SetWithdrawExtraRate(param.WalletId, param.Rate, BaseController.GetOperation("设置提现手续费费率"));

                LogManager.Info("WalletManageHelper.SetWithdrawExtraRate", param, result);
                response.Code = result.IsSucceed ? 200 : 400;
                response.Mesg = result.Message;
            }
            catch (Exception ex)
            {
                response.Mesg = "设置失败";

                // This catch logs the request data but not the response, unlike the other actions.
                LogManager.Exception(ex, "设置提现手续费率异常", request?.Data);
            }

            return response;
        }
        #endregion
    }
}
