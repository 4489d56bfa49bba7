/*
 * Serves the cashier API's wallet queries and SMS verification code sends: bill summaries over a
 * date range, the bound phone, wallet balance, transaction records and bound payment accounts.
 * Each method turns request.Data into a typed parameter and works out which wallet to act on. That
 * wallet comes from the wallet key operator's loaded Wallet, from GetWalletId, from GetOperation,
 * or from a company ID mapped to an outer account. It then calls WalletManageHelper or UserHelper
 * and copies the result into a Response. Every Response starts at Code 400 and becomes 200 only
 * after the backing call reports success, so early returns and caught exceptions always answer
 * with a failure code.
 */
namespace Go.Wallet.Api.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Http;

    using ArxOne.MrAdvice.Annotation;

    using SoltaLin.NetFrameWork.Common.Code;
    using SoltaLin.NetFrameWork.Common.Encrypt;
    using SoltaLin.NetFrameWork.Common.Extension;
    using SoltaLin.NetFrameWork.Common.Write;
    using SoltaLin.NetFrameWork.Enum;
    using SoltaLin.User.Service.Model.Model;
    using SoltaLin.User.Service.WcfHelper;

    using Go.Log.Core.Log;
    using Go.Wallet.Api.Common;
    using Go.Wallet.Api.Models;
    using Go.Wallet.Model;
    using Go.Wallet.Model.Assist;
    using Go.Wallet.Model.Enums;
    using Go.Wallet.Model.Query;
    using Go.Wallet.Model.Response;
    using Go.Wallet.Model.View;
    using Go.Wallet.WcfHelper;

    using MPaymentAccount = Go.Wallet.Model.MPaymentAccount;

    /// <summary>
    /// 收银台API接口
    /// </summary>
    public partial class CashierController : BaseController
    {
        /// <summary>
        /// 根据时间区间统计账单记录V2 Shop/Wallet/Assets/QueryBillSummaryV2
        /// </summary>
        [ExecutionPoint]
        private Response QueryBillSummaryV2Impl([FromBody] Request request)
        {
            // Only the GetResponse call on the success path replaces this object, so every
            // validation return and every caught exception answers with this 400 response.
            var result = new Response { Code = 400 };
            // These are declared outside the try so the finally block can log them even when
            // parsing or the query throws; in that case they are still null.
            List<MBillSummaryView> queryResult = null;
            var responseData = new MBillSummaryViewsV2();
            BillSummaryRequestV2 param = null;
            try
            {
                // A null request gives a null param and the "参数错误" reply instead of an exception.
                param = request != null ? request.Data.DeserializeObject<BillSummaryRequestV2>() : null;
                if (param == null)
                {
                    result.Mesg = "参数错误";
                    return result;
                }

                // An end time equal to the start time is allowed; only a reversed range is
                // rejected.
                if (param.EndTime < param.Time)
                {
                    result.Mesg = "结束时间不能小于开始时间";
                    return result;
                }

                // TimeSpan.Days counts whole days only, so a span of 180 days plus some hours
                // gives Days = 180 and passes, while 181 whole days is rejected.
                if (param.EndTime.Subtract(param.Time).Days > 180)
                {
                    result.Mesg = "时间跨度超过180天，请重新选择时间范围";
                    return result;
                }

                var walletId = string.Empty;

                // A wallet key operator already has Wallet loaded, so no lookup is made; every
                // other caller is resolved from the OutAccount company ID and BizType.
                if (IsWalletKeyOperator())
                {
                    walletId = Wallet.ID;
                }
                else
                {
                    // If OutAccount cannot be converted to an int, the exception is caught below
                    // and the initial 400 response is returned.
                    var key = GetWalletOutAccountByCompanyId(Convert.ToInt32(param.OutAccount), param.BizType);
                    var walletResult = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(key, new MWalletOperation());
                    // The wallet service's own failure message is passed through to the caller
                    // unchanged.
                    if (!walletResult.IsSuccessed)
                    {
                        result.Mesg = walletResult.Message;
                        return result;
                    }

                    walletId = walletResult.Result.ID;
                }

                queryResult = WalletManageHelper.QueryBillSummaryV3(
                    walletId,
                    param.Time,
                    param.EndTime,
                    param.SummaryType);
                responseData.MBillSummaryViews = queryResult;
                // The totals are sums over the returned rows, so an empty list gives InAll and
                // OutAll of zero.
                responseData.InAll = queryResult.Sum(x => x.InCome);
                responseData.OutAll = queryResult.Sum(x => x.Expenditure);
                result = this.GetResponse(responseData);
            }
            catch (Exception ex)
            {
                // The failure is only logged; the reply is the initial 400 response built before
                // the try.
                Log.LogManager.Exception(
                    ex,
                    $"查询账单统计异常V2，信息：{request.SerializeObject()}");
            }
            finally
            {
                // Runs on every path, including the early returns, so each call logs the parsed
                // parameter and the raw rows, or null for whichever was not reached.
                Log.LogManager.Info("QueryBillSummaryV2", param, queryResult);
            }

            return result;
        }


        /// <summary>
        /// Looks up the decimal text of busid and falls back to that text when the key is missing:
        /// with dic {"3":"X"}, busid 3 gives "X" and busid 5 gives "5".
        /// </summary>
        [ExecutionPoint]
        private string GetValueOrBusinessId(Dictionary<string, string> dic, int busid)
        {
            if (dic.ContainsKey(busid.ToString()))
            {
                return dic[busid.ToString()];
            }

            return busid.ToString();
        }

        /// <summary>
        /// 获取绑定手机号
        /// 个人中心：/Auth/Personal/GetPhone
        /// 店铺：/Shop/Wallet/Setting/GetPhone
        /// </summary>
        [ExecutionPoint]
        private Response GetPhoneImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                var walletAccount = WalletOutAccount();
                var operation = GetOperation();
                // Both the outer account and the operation's WalletId must be present; the outer
                // account is checked first, so its message wins when both are missing.
                if (string.IsNullOrWhiteSpace(walletAccount) || string.IsNullOrWhiteSpace(operation.WalletId))
                {
                    result.Mesg = string.IsNullOrWhiteSpace(walletAccount) ? "获取钱包账户失败" : "获取钱包ID失败";
                    return result;
                }
                // The phone is looked up by the operation's wallet ID; walletAccount only acts as
                // a gate above.
                var queryResult = WalletManageHelper.QueryCellphone(operation.WalletId, operation);
                if (queryResult == null)
                {
                    result.Code = 400;
                    result.Mesg = "查询异常";
                }
                else
                {
                    // The service's Result goes into Data as returned, and its message is copied
                    // whether the call succeeded or not.
                    result.Code = queryResult.IsSuccessed ? 200 : 400;
                    result.Mesg = queryResult?.Message;
                    result.Data = queryResult.Result;
                }
            }
            catch (Exception ex)
            {
                // The exception text is returned to the caller as well as being logged.
                result.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "获取绑定手机号异常");
            }

            return result;
        }

        /// <summary>
        /// 获取绑定手机号
        /// 个人中心：/Auth/Personal/GetPhone
        /// 店铺：/Shop/Wallet/Setting/GetPhone
        /// </summary>
        [ExecutionPoint]
        private Response GetPhoneByAssetsImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                // The wallet comes from GetWalletId here, not from GetOperation as in
                // GetPhoneImpl.
                var walletId = GetWalletId();

                if ((string.IsNullOrEmpty(walletId)))
                {
                    result.Mesg = "钱包id读取失败";
                    return result;
                }

                // The assets view result uses IsSucceed and Data, unlike QueryCellphone, which
                // uses IsSuccessed and Result.
                var queryResult = WalletManageHelper.QueryAssetsView(walletId);
                if (queryResult == null)
                {
                    result.Code = 400;
                    result.Mesg = "查询异常";
                }
                else
                {
                    result.Code = queryResult.IsSucceed ? 200 : 400;
                    result.Mesg = queryResult?.Message;
                    // Data is a JSON object with Phone, Status and the resolved WalletID, so the
                    // client gets the wallet ID along with the phone; it is null when the view has
                    // no data.
                    result.Data = queryResult.Data == null ? null : new { Phone = queryResult.Data.Phone, Status = queryResult.Data.Status, WalletID = walletId }.SerializeObject();
                }
            }
            catch (Exception ex)
            {
                result.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "获取绑定手机号异常");
            }

            return result;
        }

        /// <summary>
        /// 获取绑定手机号
        /// 个人中心：/Auth/Personal/GetPhone
        /// 店铺：/Shop/Wallet/Setting/GetPhone
        /// </summary>
        /// 废弃
        [ExecutionPoint]
        private Response GetPhoneObsoleteImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                // This combines the two paths above: when GetWalletId yields nothing it falls back
                // to the GetPhoneImpl lookup, otherwise it reads the assets view.
                var walletId = GetWalletId();

                if ((string.IsNullOrEmpty(walletId)))
                {

                    var walletAccount = WalletOutAccount();
                    var operation = GetOperation();
                    if (string.IsNullOrWhiteSpace(walletAccount) || string.IsNullOrWhiteSpace(operation.WalletId))
                    {
                        result.Mesg = string.IsNullOrWhiteSpace(walletAccount) ? "获取钱包账户失败" : "获取钱包ID失败";
                        return result;
                    }
                    var queryResult = WalletManageHelper.QueryCellphone(operation.WalletId, operation);
                    if (queryResult == null)
                    {
                        result.Code = 400;
                        result.Mesg = "查询异常";
                    }
                    else
                    {
                        result.Code = queryResult.IsSuccessed ? 200 : 400;
                        result.Mesg = queryResult?.Message;
                        result.Data = queryResult.Result;
                    }

                }
                else
                {
                    var queryResult = WalletManageHelper.QueryAssetsView(walletId);
                    if (queryResult == null)
                    {
                        result.Code = 400;
                        result.Mesg = "查询异常";
                    }
                    else
                    {
                        result.Code = queryResult.IsSucceed ? 200 : 400;
                        result.Mesg = queryResult?.Message;
                        // Unlike GetPhoneByAssetsImpl, only the bare phone string is returned, not
                        // a serialized object.
                        result.Data = queryResult?.Data?.Phone;
                    }
                }


            }
            catch (Exception ex)
            {
                result.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "获取绑定手机号异常");
            }

            return result;
        }

        /// <summary>
        /// 获取钱包金额详细 /Auth/Personal/GetMoney
        /// </summary>
        [ExecutionPoint]
        private Response GetMoneyImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                // A wallet key operator gets the already loaded Wallet serialized, and
                // request.Data is never read.
                if (IsWalletKeyOperator())
                {
                    result.Code = 200;
                    result.Data = Wallet.SerializeObject();
                    return result;
                }

                if (string.IsNullOrWhiteSpace(request.Data))
                {
                    result.Mesg = "缺少参数";
                    return result;
                }

                var companyInfo = request.Data.DeserializeObject<CompanyInfo>();
                // A CompanyId of zero or below is treated the same as missing input.
                if (companyInfo == null || companyInfo.CompanyId <= 0)
                {
                    result.Mesg = "缺少参数";
                    return result;
                }

                // The company ID and BizType are mapped to an outer account key, and the base info
                // is then fetched by that key.
                var key = GetWalletOutAccountByCompanyId(
                    companyInfo.CompanyId,
                    companyInfo.BizType);
                var queryResult = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(key, GetOperation());
                result.Code = queryResult.IsSuccessed ? 200 : 400;
                result.Mesg = queryResult?.Message;
                // Data is the serialized wallet base info, or an empty string when queryResult is
                // null.
                result.Data = queryResult?.Result.SerializeObject() ?? "";
            }
            catch (Exception ex)
            {
                result.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "获取钱包金额详细异常");
            }

            return result;
        }

        #region 新接口

        /// <summary>
        /// 交易记录 查询回调
        /// /Shop/Wallet/Transaction/QueryCallbackRide
        /// </summary>
        [ExecutionPoint]
        private Response QueryCallbackRideImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                // The query's Params object is filled in place below and then passed as a whole to
                // the record query.
                var query = request.Data.DeserializeObject<PagingCondition<Go.Wallet.Model.Query.MainOfficePayRecordCondition>>();
                var thisEmployeeVip = GetEmployee().Model;
                query.Params.Paging = ToPaging(query);
                query.Params.Operation = GetOperation("查询个人交易列表");
                // Records are limited to those paid from the current Wallet's ID.
                query.Params.PaymentOwnWalletId = Wallet.ID;
                // IsPlatform is true only for a platform company account whose user type is not
                // Employee.
                query.Params.IsPlatform = (thisEmployeeVip.CompanyType == CompanyType.Platform
                                           && thisEmployeeVip.UserType != UserType.Employee);
                // PayeeOutAccount keeps the raw Account text; when Account is given,
                // PayeeOutAccountList also gets each matching user's computed outer account.
                query.Params.PayeeOutAccount = query.Params.Account;

                var userDic = new Dictionary<string, EmployeeAndVipInfo>();

                if (!string.IsNullOrWhiteSpace(query.Params.Account))
                {
                    // One login ID can match several users. The list receives every computed outer
                    // account, repeats included, while userDic keeps only the first user for each
                    // one.
                    var users = UserHelper.QueryUserListByLoginId(query.Params.Account);
                    query.Params.PayeeOutAccountList = new List<string>();
                    foreach (var user in users)
                    {
                        var walletOut = CalWalletOutAccount(user);

                        if (!userDic.ContainsKey(walletOut))
                        {
                            userDic.Add(walletOut, user);
                        }

                        query.Params.PayeeOutAccountList.Add(walletOut);
                    }
                }

                var pagedResult = WalletManageHelper.QueryMainOfficePayRecordByCondition(query.Params);
                result = this.GetResponse(pagedResult);
            }
            catch (Exception ex)
            {
                // The caller gets a generic retry message, while the exception and raw request
                // data go to the log.
                result.Mesg = "交易记录查询列表查询失败，请稍后再试";
                Log.LogManager.Exception(ex, "交易记录查询列表查询异常", request.Data, result);
            }

            return result;
        }

        /// <summary>
        /// 查询已绑定的支付账户列表
        /// /Auth/Personal/QueryPaymentAccountList
        /// </summary>
        [ExecutionPoint]
        private Response NewQueryPaymentAccountListImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            // This stays null unless CardType is -2 or -3; the filter after the query is skipped
            // when it is null or empty.
            List<string> lyOfflineBanks = null;
            try
            {
                var account = request.Data.DeserializeObject<MPaymentAccount>();
                // The query always runs with SignStatus.Success, whatever the caller sent.
                account.SignStatus = SignStatus.Success;
                // For these two card types, a list of payment accounts is read from Redis under
                // "Wallet_Ly_OfflineBank", keyed by the card type's text.
                if (account.CardType == -2 || account.CardType == -3)
                {
                    var lyOfflineBankStr = RedisHelper.GetParmRedisNew<string>("Wallet_Ly_OfflineBank",
                        account.CardType.ToString(), RedisConfig.redisDictionConfiguration);
                    lyOfflineBanks = lyOfflineBankStr.DeserializeObject<List<string>>();
                    // The service is queried with CardType 0, and the narrowing to the Redis list
                    // happens on the results afterwards.
                    account.CardType = 0;
                }
                var operation = GetOperation();
                // The wallet ID is taken from the operation's WalletId, then from GetWalletId,
                // then from Wallet?.ID, in that order.
                if (string.IsNullOrEmpty(operation?.WalletId))
                {
                    // This chained assignment writes the ID into both the account and the
                    // operation, so the service call sees it in both places.
                    account.WalletID = operation.WalletId = GetWalletId();
                }
                else
                    account.WalletID = operation.WalletId;
                // If the ID is still empty, Wallet.ID fills only the account, and the operation's
                // WalletId stays empty.
                if (string.IsNullOrWhiteSpace(operation?.WalletId))
                {
                    account.WalletID = Wallet?.ID;
                    if (string.IsNullOrWhiteSpace(account?.WalletID))
                    {
                        result.Mesg = "获取钱包账户失败";
                        return result;
                    }
                }

                var queryResult = WalletManageHelper.NewQueryPaymentAccountList(account, operation);
                if (queryResult != null && lyOfflineBanks != null && lyOfflineBanks.Count > 0)
                {
                    // Keeps accounts whose PaymentAccount is in the Redis list, plus every
                    // InOrOut.In account. For example, with list ["A"] and accounts A (Out), B
                    // (Out) and C (In), the result is A and C.
                    queryResult.Result = queryResult.Result
                        .Where(paymentAccount => lyOfflineBanks.Contains(paymentAccount.PaymentAccount) || paymentAccount.InOrOut == InOrOut.In)
                        .ToList();
                }

                // The account and operation are logged after the changes above, so the log shows
                // what was actually sent to the service.
                LogManager.Info("api-NewQueryPaymentAccountList", new { account, operation }, queryResult);

                if (queryResult == null)
                {
                    result.Code = 400;
                    result.Mesg = "获取失败";
                }
                else
                {
                    result.Code = queryResult.IsSuccessed ? 200 : 400;
                    result.Mesg = queryResult?.Message;
                    // Data is the serialized account list, or null when there is no result.
                    result.Data = queryResult?.Result?.SerializeObject();
                }
            }
            catch (Exception ex)
            {
                Log.LogManager.Exception(ex, "查询已绑定的支付账户列表异常", request?.Data, result);
                result.Code = 400;
                result.Mesg = "获取异常";
            }

            return result;
        }

        /// <summary>
        /// 交易记录 查询列表
        /// /Shop/Wallet/Transaction/QueryList
        /// </summary>
        [ExecutionPoint]
        private Response QueryCampusTransactionListImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                var query = request.Data.DeserializeObject<PagingCondition<Go.Wallet.Model.Query.MainOfficePayRecordCondition>>();

                // The wallet comes only from GetWalletId; if it is empty, the reply is a bare 400
                // with no message.
                var walletID = GetWalletId();
                if (string.IsNullOrWhiteSpace(walletID)) { return result; }

                query.Params.Paging = ToPaging(query);
                // The operation is built here rather than taken from GetOperation, and IsPlatform
                // is always false, unlike QueryCallbackRideImpl.
                query.Params.Operation = new MWalletOperation { WalletId = walletID, Content = "校园全接触查询交易记录" };
                query.Params.PaymentOwnWalletId = walletID;
                query.Params.IsPlatform = false;
                // From here the payee handling is the same as in QueryCallbackRideImpl: the raw
                // Account plus every matched user's computed outer account.
                query.Params.PayeeOutAccount = query.Params.Account;

                var userDic = new Dictionary<string, EmployeeAndVipInfo>();

                if (!string.IsNullOrWhiteSpace(query.Params.Account))
                {
                    var users = UserHelper.QueryUserListByLoginId(query.Params.Account);
                    query.Params.PayeeOutAccountList = new List<string>();
                    foreach (var user in users)
                    {
                        var walletOut = CalWalletOutAccount(user);

                        if (!userDic.ContainsKey(walletOut))
                        {
                            userDic.Add(walletOut, user);
                        }

                        query.Params.PayeeOutAccountList.Add(walletOut);
                    }
                }

                var pagedResult = WalletManageHelper.QueryMainOfficePayRecordByCondition(query.Params);
                result = this.GetResponse(pagedResult);
            }
            catch (Exception ex)
            {
                // The caller gets a generic retry message, and the details are logged with the raw
                // request data.
                result.Mesg = "交易记录查询列表查询失败，请稍后再试";
                Log.LogManager.Exception(ex, "交易记录查询列表查询异常", request.Data, result);
            }

            return result;
        }

        /// <summary>
        /// 发送短信验证码
        /// /Auth/User/SendSmsCode
        /// </summary>
        [ExecutionPoint]
        private Response SendSmsCodeImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                // Phone, GraphicCodeKey and GraphicCode are required; CustomException carries the
                // user-facing message to the first catch below.
                var param = request.Data.DeserializeObject<SendSmsCodeParam>();
                if (param == null || string.IsNullOrWhiteSpace(param.Phone) || string.IsNullOrWhiteSpace(param.GraphicCodeKey) || string.IsNullOrWhiteSpace(param.GraphicCode))
                    throw new CustomException("缺少参数");

                // The graphic code is checked before the pay password and before any SMS is sent.
                if (!UserUtility.ValidateValidateCode(param.GraphicCodeKey, param.GraphicCode))
                    throw new CustomException("图形验证码输入错误");

                // The pay password is checked only when WalletId is supplied; without it, the SMS
                // is sent once the graphic code passes.
                if (!string.IsNullOrWhiteSpace(param.WalletId))
                {
                    // 校验支付密码
                    var walletKey = System.Web.HttpContext.Current.Request.Headers["WalletKey"];

                    // The decryption key is the WalletKey header, or the first 32 characters of
                    // Authorization when WalletKey is empty.
                    if (walletKey.IsNullOrEmpty())
                    {
                        walletKey = System.Web.HttpContext.Current.Request.Headers["Authorization"].Substring(0, 32);
                    }
                    else
                    {
                        // A WalletKey longer than 32 characters is cut to 32, and a shorter one is
                        // used as it is.
                        walletKey = walletKey?.Length > 32 ? walletKey?.Substring(0, 32) : walletKey;
                    }
                    // PayPassword arrives AES-encrypted with that header key and is decrypted
                    // before being checked.
                    var payPassword = AES.Decrypt(param.PayPassword, walletKey);
                    var validate = WalletManageHelper.ValidatePayPassword(param.WalletId, payPassword);
                    // There are two separate failures: the check call itself failing, which
                    // returns its message, and Data false, meaning the password did not match.
                    if (!validate.IsSucceed)
                    {
                        throw new CustomException(validate.Message);
                    }

                    if (!validate.Data)
                    {
                        throw new CustomException("支付密码错误");
                    }
                }

                // The code is sent with SmsType.Register, and the send result is logged whether or
                // not it succeeded.
                var sendResult = UserHelper.SendValidateCode(param.Phone, SoltaLin.NetFrameWork.Enum.SmsType.Register);
                LogService.SaveLog("SendValidateCode", param.Phone, sendResult, SoltaLin.NetFrameWork.Enum.LogType.UserHelperApi);
                if (!sendResult.IsSucceed)
                {
                    throw new CustomException(sendResult.Message);
                }

                result.Code = 200;
            }
            catch (CustomException ex)
            {
                // Validation and send failures return their message without being logged; any
                // other exception below is logged twice.
                result.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                result.Mesg = ex.Message;
                Log.LogManager.Exception(ex, "SendSmsCode", request.Data, result);
                LogService.WriteLog(ex, $"发送短信验证码异常，信息：{request.SerializeObject()}");
            }

            return result;
        }

        /// <summary>
        /// 发送短信验证码 【不验证支付密码】
        /// /Auth/User/SendSmsCode
        /// </summary>
        [ExecutionPoint]
        private Response SendSmsCodeWithoutPayPasswordImpl([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                // request.Data is used directly as the phone number, as a raw string rather than
                // JSON.
                var param = request.Data;
                if (param.IsNullOrEmpty())
                {
                    result.Mesg = "手机号不能为空";
                    return result;
                }

                var sendResult = UserHelper.SendValidateCode(param, SoltaLin.NetFrameWork.Enum.SmsType.Register);
                LogService.SaveLog("SendValidateCode", param, sendResult, SoltaLin.NetFrameWork.Enum.LogType.UserHelperApi);
                if (!sendResult.IsSucceed)
                {
                    result.Mesg = sendResult.Message;
                    return result;
                }

                result.Code = 200;
            }
            catch (Exception ex)
            {
                // On an exception the reply keeps Code 400 with no message; only the log records
                // the request.
                LogService.WriteLog(ex, $"发送短信验证码异常，信息：{request.SerializeObject()}");
            }

            return result;
        }

        #endregion
    }
}
