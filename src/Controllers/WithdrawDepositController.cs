/*
 * Exposes the wallet's withdrawal endpoints: submitting a withdrawal, listing and exporting
 * withdrawal records, auditing and annotating them, and binding Alipay, bank-card or WeChat payout
 * accounts. It also serves the captcha, SMS and pay-password checks that gate these steps. Most
 * actions deserialize a JSON payload from Request.Data, validate it and call the wallet or user
 * services through static helpers. The outcome goes into a Response whose Code starts at 400 and
 * changes only when a step succeeds. WeChat binding is a two-step flow over one Redis record:
 * GetBindWechatQrCode stores it under a key hashed from the wallet id,
 * BindWithdrawAccountForWechat reads it and writes the scanned user back, and
 * GetBoundWithdrawAccoutInfo derives the same key to read that user.
 */
using Go.Log.Core.Log;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.Request;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Go.Wallet.WcfHelper;
using Go.WeiXinShop.UserService.Model.Model;
using Go.WeiXinShop.UserService.Model.Model.WechatPlan;
using Go.WeiXinShop.UserService.Model.View;
using Go.WeiXinShop.UserService.WcfHelper;
using Go.WechatBusiness.Common;
using Go.Log.Core.AOP;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using SoltaLin.User.Service.Model.Model;
using SoltaLin.User.Service.Model.View;
using SoltaLin.User.Service.WcfHelper;
using System.Data.SqlClient;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.Write;
using Go.Wallet.Api.Filters;
using Go.Wallet.Model;
using UserHelperApi = SoltaLin.User.Service.WcfHelper.UserHelper;
namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 钱包提现控制器
    /// </summary>
    [RunningLogAttribute]
    public class WithdrawDepositController : BaseController
    {
        /// <summary>
        /// 提现
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response WithdrawCash([FromBody]Request request)
        {
            // Starts as a failure. Only a successful wallet-service result raises the code, and
            // any exception replaces the whole object in the catch block.
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                //解析请求参数

                var param = request.Data.DeserializeObject<WithdrawCashParam>();
                // Blank or whitespace-only values count as missing. The CustomException text
                // reaches the client because the catch block copies ex.Message into Mesg.
                if (param == null || string.IsNullOrWhiteSpace(param.WalletId) || string.IsNullOrWhiteSpace(param.PayeeAccount)
                    || string.IsNullOrWhiteSpace(param.PayeeAccountName) || string.IsNullOrWhiteSpace(param.PaymentPassword))
                    throw new CustomException("缺少参数");
                // PayType 1, 2 and 3 are the only channels accepted. The same numbers are mapped
                // to Alipay, WeChat and bank card by ToWalletPaymentType and by the
                // WithDrawChannel choice below, so all three places must agree.
                if (param.PayType != 1 && param.PayType != 2 && param.PayType != 3)
                    throw new CustomException("暂不支持该渠道提现");
                // Per-channel cap on this single request: an Alipay Amount of 50000 passes and
                // 50000.01 is rejected. Bank card, type 3, has no cap in this action.
                if (param.PayType == 1 && param.Amount > 50000)
                    throw new CustomException("支付宝单笔可提现金额上限为50000元");
                // Only this request's Amount is compared with 20000; earlier withdrawals of the
                // day are not summed here.
                if (param.PayType == 2 && param.Amount > 20000)
                    throw new CustomException("微信每日可提现金额上限为20000元");

                // The AES key is the first 32 characters of the Authorization header. A header
                // shorter than 32 characters makes Substring throw, and the action then returns
                // 400 from the catch block.
                string key = HttpContext.Current.Request.Headers["Authorization"].Substring(0, 32);
                // The client sends the payment password encrypted with that same key, and the
                // decrypted text is what the wallet service receives.
                var password = SoltaLin.NetFrameWork.Common.Encrypt.AES.Decrypt(param.PaymentPassword, key);
                //调用钱包服务提现接口
                var withdrawInfo = new MWithdrawCashInfo()
                {
                    PayeeAccount = param.PayType == 1 ? param.PayeeAccount : param.PayeeAccount.Split(',')[0],
                    PayeeAccountName = param.PayeeAccountName,
                    PaymentPassword = password,
                    Amount = param.Amount,
                    BusinessCode = 1,
                    BusinessDescription = "钱包网站提现",
                    Operation = new MWalletOperation(),
                    PaymentType = ToWalletPaymentType(param.PayType),
                    Remark = "申请提现",
                    WithDrawChannel = param.PayType == 1 ? SoltaLin.NetFrameWork.Enum.SecretAccountType.ChannelAlipayUser : param.PayType == 2 ? SoltaLin.NetFrameWork.Enum.SecretAccountType.WeiXinWithdraw : SoltaLin.NetFrameWork.Enum.SecretAccountType.MerchantHeadOfficeBankCard,
                    SubBusinessCode = param.BusinessType == 1 ? 2910 : 1206,
                    WalletId = param.WalletId,
                    PaymentAccountId = param.PaymentAccountId,
                    Images = param.Images == null || param.Images.Count == 0 ? "[]" : param.Images.SerializeObject()
                };
                // The request carries the plain password, the channel mapping and SubBusinessCode,
                // which is 2910 when BusinessType is 1 and 1206 otherwise. For types 2 and 3 only
                // the text before the first comma of PayeeAccount is sent, so "abc,12" becomes
                // "abc". Images become "[]" when null or empty.
                var mWalletResult = WalletManageHelper.WithdrawCash(withdrawInfo);
                // Clears the plain password before the object is written to the log on the next
                // line.
                withdrawInfo.PaymentPassword = null;
                LogManager.Info("WalletManageHelperApi", withdrawInfo, mWalletResult);
                // IsSuccessed chooses between 200 with the serialized result as Data and 400 with
                // only the service message.
                if (mWalletResult.IsSuccessed)
                {
                    response.Code = 200;
                    response.Mesg = mWalletResult.Message;
                    response.Data = mWalletResult.SerializeObject();
                }
                else
                {
                    response.Code = 400;
                    response.Mesg = mWalletResult.Message;
                }
                // The message text then overrides the code whatever IsSuccessed said. The
                // pending-review message gives 201 and the insufficient third-party balance
                // message gives 202, so clients must treat 201 and 202 as outcomes separate from
                // 200 and 400.
                if (mWalletResult.Message == "申请提现成功，等待审核处理")
                {
                    response.Code = 201; //申请提现等待审核处理
                }
                if (mWalletResult.Message == "第三方余额不足")
                {
                    response.Code = 202; //第三方余额不足
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the validation CustomExceptions above, gives a fresh
                // 400 response that carries the exception message.
                response = new Response()
                {
                    Data = "",
                    Code = 400,
                    Mesg = ex.Message
                };
                LogService.WriteLog(ex, "提现账号信息异常，信息：" + request.SerializeObject());
            }
            finally
            {
                // Runs on every path, so each call leaves one debug entry holding the request and
                // the final response.
                LogManager.Debug("WalletManageHelperApi-De", request, response);
            }
            return response;
        }
        /// <summary>
        /// 钱包支付方式转换
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private PaymentType ToWalletPaymentType(int payType)
        {
            // Must match the PayType check and WithDrawChannel mapping in WithdrawCash. Values 1,
            // 2 and 3 map to Alipay, WeChat and bank card, and any other number throws a
            // CustomException.
            switch (payType)
            {
                case 1:
                    return PaymentType.ChannelAlipayUser;
                case 2:
                    return PaymentType.WeiXinWithdraw;
                case 3:
                    return PaymentType.MerchantHeadOfficeBankCard;
                default:
                    throw new CustomException("暂不支持该提现方式");
            }
        }
        /// <summary>
        /// 获取提现渠道
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetChannel(int payType)
        {
            // Any value other than 1 or 2, including 0 or a negative number, is reported as bank
            // card rather than rejected.
            switch (payType)
            {
                case 1:
                    return "支付宝";
                case 2:
                    return "微信";
                default:
                    return "银行卡";
            }
        }
        /// <summary>
        /// 查询当前登录用户的可用于提现的账号列表
        /// 提供学校12月企采营销日活动的账户列表接口
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response QueryWithdrawAccounts([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            // Declared outside the try so the finally block can log whatever wallet id and account
            // list were reached, even after an exception.
            string walletId = null;
            MWithdrawAccountsView withdrawAccounts = null;
            try
            {
                // Wallet-key operators skip the payload and get the platform wallet's accounts
                // through QueryWithdrawAccounts2. The early return still runs finally, but
                // walletId is still null there, so that log entry shows no id.
                if (IsWalletKeyOperator())//策略调用平台账户
                {
                    // Declared dynamic because WalletId is read by name at run time. If the
                    // returned object has no such member, the runtime binder throws and the
                    // generic catch handles it.
                    dynamic platformWalletId = GetWalletIdV2(0);
                    withdrawAccounts = WalletManageHelper.QueryWithdrawAccounts2(platformWalletId.WalletId);
                    return GetResponse<MWithdrawAccountsView>(withdrawAccounts);
                }
                // Missing Data and a non-positive CompanyId both return the default 400 with the
                // same message, without throwing.
                if (string.IsNullOrWhiteSpace(request.Data))
                {
                    response.Mesg = "缺少参数";
                    return response;
                }
                var param = request.Data.DeserializeObject<CompanyInfo>();
                if (param == null || param.CompanyId <= 0)
                {
                    response.Mesg = "缺少参数";
                    return response;
                }
                // The wallet id comes from CompanyId and BizType on the server side, not from the
                // client, and it is the id the account query uses.
                walletId = GetWalletOutAccountByCompanyId(param.CompanyId, param.BizType);
                withdrawAccounts = WalletManageHelper.QueryWithdrawAccounts(walletId);
                response = GetResponse(withdrawAccounts);
            }
            catch (Exception ex)
            {
                // Code stays 400 from the initial response, and the exception detail goes only to
                // the log.
                response.Mesg = "查询提现账号信息失败，请稍后再试";
                LogService.WriteLog(ex, "查询提现账号信息异常，信息：" + request.SerializeObject());
            }
            finally
            {
                LogManager.Info("WalletManageHelper.QueryWithdrawAccounts", walletId, withdrawAccounts);
            }
            return response;
        }
        /// <summary>
        /// 获取图形验证码
        /// </summary>
        /// <param name="key"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage GetValidateCode(string key, int? width, int? height)
        {
            // Builds the captcha image for this key and optional size. SendSmsCode later checks
            // the typed answer against the same key through ValidateValidateCode.
            byte[] img = Common.UserUtility.GenerateValidateCode(key, width, height);
            // The stream is left open because StreamContent reads it when the response body is
            // written.
            MemoryStream ms = new MemoryStream(img);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(ms)
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpg");
            return result;
        }
        /// <summary>
        /// 发送短信验证码
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response SendSmsCode([FromBody]Request request)
        {
            // Code stays 400 unless every gate passes in order: captcha, then the optional pay
            // password, then the SMS send.
            Response response = new Response() { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<SendSmsCodeParam>();
                if (param == null || string.IsNullOrWhiteSpace(param.Phone) || string.IsNullOrWhiteSpace(param.GraphicCodeKey)
                    || string.IsNullOrWhiteSpace(param.GraphicCode))
                    throw new CustomException("缺少参数");
                // The captcha answer must match the one issued by GetValidateCode under
                // GraphicCodeKey before any password check or SMS happens.
                if (!Common.UserUtility.ValidateValidateCode(param.GraphicCodeKey, param.GraphicCode))
                    throw new CustomException("图形验证码输入错误");
                Result result;
                // The pay-password check runs only when WalletId is supplied. Without it, the SMS
                // is sent after the captcha alone.
                if (!string.IsNullOrWhiteSpace(param.WalletId))
                {
                    // Ids whose length is not 18 get an "S" prefix, so a 17-character id becomes
                    // 18 characters and an 18-character id is kept as is. SetWalletPayPassword
                    // applies the same rule.
                    param.WalletId = param.WalletId.Length != 18 ? "S" + param.WalletId : param.WalletId;
                    string key = null;
                    // Key operators decrypt with the WalletKey header, cut to its first 32
                    // characters or used whole if shorter. Other callers use the first 32
                    // characters of Authorization, as WithdrawCash does.
                    if (IsWalletKeyOperator())
                    {
                        key = HttpContext.Current.Request.Headers["WalletKey"];
                        key = key.Length > 32 ? key.Substring(0, 32) : key;
                    }
                    else
                    {
                        key = HttpContext.Current.Request.Headers["Authorization"].Substring(0, 32);
                    }
                    var password = SoltaLin.NetFrameWork.Common.Encrypt.AES.Decrypt(param.PayPassword, key);
                    // The wallet service compares the decrypted password. IsSucceed false means
                    // the check itself failed and Data false means the password was wrong, and
                    // each case gives the client its own message.
                    var validateResult = WalletManageHelper.ValidatePayPassword(param.WalletId, password);
                    LogManager.Debug("ValidatePayPassword", new { param.WalletId, param.PayPassword }, validateResult);
                    if (!validateResult.IsSucceed)
                        throw new CustomException(validateResult.Message);
                    if (!validateResult.Data)
                        throw new CustomException("支付密码错误");
                }
                // Sends a Withdraw-type code. ValidateSmsCode checks against the same
                // SmsType.Withdraw, so the two types must stay equal.
                result = UserHelperApi.SendValidateCode(param.Phone, SoltaLin.NetFrameWork.Enum.SmsType.Withdraw);
                LogService.SaveLog("SendValidateCode", param.Phone, result, "UserHelperApi");
                if (!result.IsSucceed)
                    throw new CustomException(result.Message);
                response.Code = 200;
            }
            catch (CustomException ce)
            {
                // Only CustomException messages reach the client. Any other exception leaves Mesg
                // empty and is only logged.
                response.Mesg = ce.Message;
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "发送短信验证码异常，信息：" + request.SerializeObject());
            }
            return response;
        }
        /// <summary>
        /// 校验短信验证码
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response ValidateSmsCode([FromBody]Request request)
        {
            Response response = new Response() { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<ValidateSmsCodeParam>();
                if (param == null || string.IsNullOrWhiteSpace(param.Phone) || string.IsNullOrWhiteSpace(param.SmsCode))
                    throw new CustomException("缺少参数");
                // Checks the code for this phone and the Withdraw type used by SendSmsCode. A
                // false result becomes a CustomException so its text reaches the client.
                bool isCorrect = UserHelperApi.IsValidateCodeCorrect(param.Phone, param.SmsCode, SoltaLin.NetFrameWork.Enum.SmsType.Withdraw);
                LogService.SaveLog("IsValidateCodeCorrect", new { param.Phone, param.SmsCode }, isCorrect, "UserHelperApi");
                if (!isCorrect)
                    throw new CustomException("短信验证码错误");
                // Success carries no Data, so callers read only Code.
                response.Code = 200;
            }
            catch (CustomException ce)
            {
                response.Mesg = ce.Message;
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "查询提现账号信息异常，信息：" + request.SerializeObject());
            }
            return response;
        }
        /// <summary>
        /// 提供校园全接(12月企采营销日活动)
        /// 在钱包基础之上进行扩展
        /// 当前登录用户提现账号的提现记录
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet]
        [HttpPost]
        public Response QuerySchoolWithdrawCashRecordList([FromBody]Request request)
        {
            Response response = new Response() { Code = 400 };
            try
            {
                // The payload is a paging wrapper whose Params hold the filter. If Params is
                // missing, the assignments below throw and the catch message is returned.
                var param = request.Data.DeserializeObject<PagingCondition<QueryWithdrawCondition>>();

                // Looks up the wallet of the current login. When none is found, the default 400 is
                // returned with no message.
                var walletId = GetWalletId(false);
                if (string.IsNullOrWhiteSpace(walletId))
                {
                    return response;
                }
                // ToPaging turns the wrapper's paging fields into the Paging object the wallet
                // service reads inside Params.
                param.Params.Paging = this.ToPaging(param);

                // IsPlatform is always false here, while QueryWithdrawCashRecordList works it out
                // from the employee.
                param.Params.IsPlatform = false;

                // The server-side wallet id overwrites any id in the payload, so the list stays
                // limited to the caller's wallet.
                param.Params.WalletId = walletId;
                Dictionary<string, EmployeeAndVipInfo> UserDic = new Dictionary<string, EmployeeAndVipInfo>(); //记录查询出来的可以提现的用户信息（需要员工）
                // With an Account filter, each user whose login id matches is turned into a
                // wallet-out account id by CalWalletOutAccount and added to UserIdList, and the
                // service filters by those ids. UserDic keeps only the first user for each id, but
                // UserIdList still receives repeats.
                if (!string.IsNullOrWhiteSpace(param.Params.Account))
                {
                    var userList = UserHelperApi.QueryUserListByLoginId(param.Params.Account);
                    param.Params.UserIdList = new List<string>();
                    foreach (var item in userList)
                    {
                        var walletoutaccount = CalWalletOutAccount(item);
                        if (!UserDic.ContainsKey(walletoutaccount))
                        {
                            UserDic.Add(walletoutaccount, item);
                        }
                        param.Params.UserIdList.Add(walletoutaccount);
                    }
                }
                // Records the caller's wallet and a fixed description as the operation passed to
                // the wallet service.
                param.Params.Operation = new MWalletOperation()
                {
                    WalletId = walletId,
                    Content = "校园全接触查询提现列表查询",
                };
                // Whatever GetResponse builds from the result replaces the default 400 response.
                var data = WalletManageHelper.QueryWithdrawCashList(param.Params);
                response = GetResponse(data);
            }
            catch (Exception ex)
            {
                response.Mesg = "提现列表查询列表查询失败，请稍后再试";
                LogManager.Exception(ex, "QuerySchoolWithdrawCashRecordList提现列表查询列表查询异常", request.Data, response: response);
            }
            return response;
        }
        /// <summary>
        /// 查询提现记录
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [HttpGet]
        [CustomAction]
        public Response QueryWithdrawCashRecordList([FromBody]Request request)
        {
            Response response = new Response() { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<PagingCondition<QueryWithdrawCondition>>();
                // GetEmployee() may yield null, handled by the ?. operator. A missing employee
                // means a non-platform query.
                EmployeeAndVipInfo me = GetEmployee()?.Model;
                param.Params.Paging = this.ToPaging(param);
                // The platform view is chosen only for a school-type company whose user is not a
                // back-office user. The same rule in DownLoadWithdrawList picks the export layout.
                if (me == null)
                    param.Params.IsPlatform = false;
                else
                    param.Params.IsPlatform = GetEmployee().Model.CompanyType == SoltaLin.NetFrameWork.Enum.CompanyType.学校 && me.UserType != SoltaLin.NetFrameWork.Enum.UserType.后台用户;
                // The ID of the base-class current Wallet replaces any wallet id in the payload.
                param.Params.WalletId = Wallet.ID;
                Dictionary<string, EmployeeAndVipInfo> UserDic = new Dictionary<string, EmployeeAndVipInfo>(); //记录查询出来的可以提现的用户信息（需要员工）
                // Same Account-to-UserIdList expansion as QuerySchoolWithdrawCashRecordList and
                // DownLoadWithdrawList.
                if (!string.IsNullOrWhiteSpace(param.Params.Account))
                {
                    var userList = UserHelperApi.QueryUserListByLoginId(param.Params.Account);
                    param.Params.UserIdList = new List<string>();
                    foreach (var item in userList)
                    {
                        string walletoutaccount = CalWalletOutAccount(item);
                        if (!UserDic.ContainsKey(walletoutaccount))
                        {
                            UserDic.Add(walletoutaccount, item);
                        }
                        param.Params.UserIdList.Add(walletoutaccount);
                    }
                }
                // GetOperation builds the operation record with this description for the service
                // call.
                param.Params.Operation = GetOperation("查询提现列表");
                var data = WalletManageHelper.QueryWithdrawCashList(param.Params);
                response = GetResponse(data);
            }
            catch (Exception ex)
            {
                response.Mesg = "提现列表查询列表查询失败，请稍后再试";
                LogManager.Exception(ex, "提现列表查询列表查询异常", request.Data, response: response);
            }

            return response;
        }

        /// <summary>
        /// 审核提现
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response examinerecord([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400
            };
            try
            {
                //解析请求参数
                var param = request.Data.DeserializeObject<MWithdrawCashAuditInfo>();
                // The audit payload comes straight from the client. Only Operation is set on the
                // server side before HandleWithdrawCash.
                param.Operation = GetOperation("提现审核");
                Result result = WalletManageHelper.HandleWithdrawCash(param);
                response = GetResponse(result);
                // Code and Mesg are overwritten after GetResponse. Success always reads 200 with a
                // fixed success text, and failure reads 400 with the service message.
                response.Code = result.IsSucceed ? 200 : 400;
                response.Mesg = result.IsSucceed ? "审核成功" : result.Message;
            }
            catch (Exception ex)
            {
                response.Mesg = "审核提现审核失败，请稍后再试";
                LogManager.Exception(ex, "审核提现审核异常", request.Data, response: response);
            }

            return response;
        }
        /// <summary>
        /// Saves a remark on one withdrawal, found by TradeNo, through the wallet service. Success
        /// gives 200, a service failure gives 400 with its message, and an exception gives 400 with
        /// a generic text.
        /// </summary>
        [HttpPost]
        public Response withdrawcashremark([FromBody]Request request)
        {
            try
            {
                //解析请求参数
                var param = request.Data.DeserializeObject<WithdrawalsRemark>();
                Result result = WalletManageHelper.WithdrawCashRemark(param.TradeNo, param.Rremark);
                Response response = new Response()
                {
                    Code = result.IsSucceed ? 200 : 400,
                    Mesg = result.IsSucceed ? "请求成功" : result.Message
                };
                return response;
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "WithdrawCashRemark");
                Response response = new Response()
                {
                    Code = 400,
                    Mesg = "请求失败"
                };
                return response;
            }
        }

        /// <summary>
        /// 下载报表
        /// </summary>
        /// <param name="val"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage DownLoadWithdrawList(string val, string token)
        {
            // Declared before the try so the finally block can log the parsed condition and the
            // service result on every path.
            DataTable dt = null;
            PagingCondition<QueryWithdrawCondition> param = null;
            MWalletPagedResult<WithdrawCashListView> withdrawList = null;
            try
            {
                // val carries the same paging JSON the list actions take, sent in the query string
                // because this action is a GET download. token is used below to look up the
                // employee.
                param = val.DeserializeObject<PagingCondition<QueryWithdrawCondition>>();
                // Client paging is ignored. One page of at most 10000 rows is fetched from index 0
                // with no row count, so an export stops at 10000 records.
                param.Params.Paging = new Model.Response.Paging()
                {
                    PageSize = 10000,
                    PageIndex = 0,
                    GetRowsCount = false,
                    PageCount = 0,
                    RowsCount = 0
                };
                // A null employee or Model makes the next line throw, which lands in the catch and
                // produces the placeholder sheet.
                var employee = Common.UserUtility.GetEmployee(token);
                // Same platform rule as QueryWithdrawCashRecordList: a school-type company whose
                // user is not a back-office user.
                param.Params.IsPlatform = employee.Model.CompanyType == SoltaLin.NetFrameWork.Enum.CompanyType.学校 && employee.Model.UserType != SoltaLin.NetFrameWork.Enum.UserType.后台用户;
                // GetWallet resolves the employee's wallet, and its ID scopes the export.
                param.Params.WalletId = GetWallet(employee.Model).ID;

                Dictionary<string, EmployeeAndVipInfo> UserDic = new Dictionary<string, EmployeeAndVipInfo>(); //记录查询出来的可以提现的用户信息（需要员工）
                if (!string.IsNullOrWhiteSpace(param.Params.Account))
                {
                    var userList = UserHelperApi.QueryUserListByLoginId(param.Params.Account);
                    param.Params.UserIdList = new List<string>();
                    foreach (var item in userList)
                    {
                        var walletoutaccount = CalWalletOutAccount(item);
                        if (!UserDic.ContainsKey(walletoutaccount))
                        {
                            UserDic.Add(walletoutaccount, item);
                        }
                        param.Params.UserIdList.Add(walletoutaccount);

                    }
                }
                param.Params.Operation = new MWalletOperation();
                withdrawList = WalletManageHelper.QueryWithdrawCashList(param.Params);
                // A null result, null Data or an empty list produce a one-column placeholder
                // table, so the download always returns a workbook.
                if (withdrawList?.Data == null || !withdrawList.Data.Any())
                {
                    dt = new DataTable("dataTable");
                    dt.Columns.Add("查询无数据导出", typeof(string));
                }
                else
                {
                    // Platform exports get two extra leading columns for the applicant's name and
                    // login id.
                    dt = param.Params.IsPlatform ? ToPlatformWithdrawTable(withdrawList.Data) : ToWithdrawTable(withdrawList.Data);
                }


            }
            catch (Exception ex)
            {
                LogManager.Exception(ex, "下载提现记录异常，信息:" + val + token);
                // Errors also produce the placeholder sheet, so this action never answers with an
                // error status.
                dt = new DataTable("dataTable");
                dt.Columns.Add("查询无数据导出", typeof(string));
            }
            finally
            {
                LogManager.Debug("DownLoadWithdrawList-debug", param, withdrawList);
            }


            // The stream is rewound because StreamContent sends from the current position, which
            // is at the end right after writing.
            var ms = Common.DownReportHelper.BuildToExcel(dt);
            ms.Seek(0, SeekOrigin.Begin);
            // The name holds the local date followed by hour, minute and second, so repeated
            // exports get different file names.
            var fileName = "提现记录报表" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".xls";
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(ms);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue(@"application/vnd.ms-excel");
            // An attachment disposition with FileName makes the browser save the file rather than
            // display it.
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue(@"attachment")
            { FileName = fileName };

            return result;
        }


        /// <summary>
        /// 钱包提现记录转为datatable
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DataTable ToWithdrawTable(List<WithdrawCashListView> data)
        {
            // Every column is a string, so the sheet shows preformatted text. The column names are
            // also the keys used when filling each row, so a rename must change both places.
            DataTable dt = new DataTable("dataTable");
            dt.Columns.Add("交易流水号", typeof(string));
            dt.Columns.Add("提现订单号", typeof(string));
            dt.Columns.Add("申请时间", typeof(string));
            dt.Columns.Add("提现渠道", typeof(string));
            dt.Columns.Add("收款人", typeof(string));
            dt.Columns.Add("账号", typeof(string));
            dt.Columns.Add("提现金额", typeof(string));
            dt.Columns.Add("交易状态", typeof(string));
            dt.Columns.Add("备注", typeof(string));
            foreach (var item in data)
            {
                var row = dt.NewRow();
                row["交易流水号"] = item.TradeNo;
                row["提现订单号"] = item.OuterTradeNo;
                // Times use a fixed 24-hour format with seconds.
                row["申请时间"] = item.ApplyDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                // GetGatheringType and GetStatus turn the numeric channel and status codes into
                // display text.
                row["提现渠道"] = GetGatheringType(item.PayeeType);
                row["收款人"] = item.PayeeAccountName;
                row["账号"] = item.PayeeAccount;
                // "0.####" keeps up to four decimals and drops trailing zeros, so 12.50 becomes
                // 12.5, 3.00 becomes 3 and 1.23456 becomes 1.2346.
                row["提现金额"] = item.Amount.ToString("0.####");
                row["交易状态"] = GetStatus(item.Status);
                row["备注"] = item.Remark;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// 官方钱包记录转为datatable
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DataTable ToPlatformWithdrawTable(List<WithdrawCashListView> data)
        {
            // Same columns and formatting as ToWithdrawTable, preceded by the applicant's name and
            // login id, so changes to one builder usually belong in both.
            DataTable dt = new DataTable("dataTable");
            dt.Columns.Add("提现申请人", typeof(string));
            dt.Columns.Add("申请人帐号", typeof(string));
            dt.Columns.Add("交易流水号", typeof(string));
            dt.Columns.Add("提现订单号", typeof(string));
            dt.Columns.Add("申请时间", typeof(string));
            dt.Columns.Add("提现渠道", typeof(string));
            dt.Columns.Add("收款人", typeof(string));
            dt.Columns.Add("账号", typeof(string));
            dt.Columns.Add("提现金额", typeof(string));
            dt.Columns.Add("交易状态", typeof(string));
            dt.Columns.Add("备注", typeof(string));
            foreach (var item in data)
            {
                var row = dt.NewRow();
                row["提现申请人"] = item.ApplicantsName;
                row["申请人帐号"] = item.OutLoginId;
                row["交易流水号"] = item.TradeNo;
                row["提现订单号"] = item.OuterTradeNo;
                row["申请时间"] = item.ApplyDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                row["提现渠道"] = GetGatheringType(item.PayeeType);
                row["收款人"] = item.PayeeAccountName;
                row["账号"] = item.PayeeAccount;
                row["提现金额"] = item.Amount.ToString("0.####");
                row["交易状态"] = GetStatus(item.Status);
                row["备注"] = item.Remark;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// 绑定微信账号时，调用微信扫一扫
        /// 生成绑定二维码
        /// </summary>
        /// <param name="walletId"></param>
        /// <param name="thirdAccountId"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage GetBindWechatQrCode(string walletId, string thirdAccountId, int scale = 4)
        {
            // Stays null until the QR bytes are built. The catch block returns 500 before it could
            // be used.
            System.IO.Stream stream = null;
            try
            {
                // The state parameter is the encrypted form of a CommissionId whose only non-zero
                // slot is the base-class shop id.
                CommissionId commission = new CommissionId(0, 0, 0, RalmevanShopId, 0, 0, 0, 0, 0);
                var state = commission.Encrypting();
                // The key is "BindWechat" followed by the MD5 string of "BindWechat" plus
                // walletId, so it is fixed per wallet. GetBoundWithdrawAccoutInfo rebuilds it the
                // same way, and a newer QR overwrites the older record.
                string qrKey = "BindWechat" + string.Format("BindWechat{0}", walletId).ToMD5String();
                // The QR encodes a link to the WAP page that carries state and the same qrKey used
                // as the Redis key below.
                string content = string.Format("{0}/html/applyAutoLogin.html?state={1}&qrKey={2}", WapHostUrl, state, qrKey);
                CreateBindwithdrawAccountQrCodeParam bindWithdrawAccountQrCode = new CreateBindwithdrawAccountQrCodeParam()
                {
                    ExpireTime = DateTime.Now.AddMinutes(5),
                    Key = qrKey,
                    VipUser = null,
                    WalletId = walletId,
                    ThirdAccountId = thirdAccountId ?? string.Empty
                };
                // The record is stored with a five-minute expiry. VipUser stays null until
                // BindWithdrawAccountForWechat writes the scanned user back. A null thirdAccountId
                // is stored as empty, which that method treats as a request for a new binding.
                Redis.SetRedis(bindWithdrawAccountQrCode.Key, bindWithdrawAccountQrCode, bindWithdrawAccountQrCode.ExpireTime, UserRedisConnectString);
                SoltaLin.NetFrameWork.QrCode.QrCode qr = new SoltaLin.NetFrameWork.QrCode.QrCode(content);
                qr.ImgBackSize = 50;
                // Scale comes from the caller and defaults to 4.
                qr.Scale = scale;
                var img = qr.CreateCodeByte();
                stream = new MemoryStream(img);

            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "生成绑定微信提现账号异常，信息：" + walletId);
                // Any failure returns a bare 500 with no body, and the wallet id goes only to the
                // log.
                return new HttpResponseMessage(HttpStatusCode.InternalServerError);
            }
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(stream)
            };
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpg");
            return result;
        }
        /// <summary>
        /// 绑定提现账号为支付宝
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response BindWithdrawAccountForAliPay([FromBody]Request request)
        {
            Response response = new Response() { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<BindAliPayWithdrawAccountParam>();
                if (param == null || string.IsNullOrWhiteSpace(param.WalletId) || string.IsNullOrWhiteSpace(param.Account)
                    || string.IsNullOrWhiteSpace(param.AccountName))
                    throw new CustomException("缺少参数");
                // IsCallersWallet must accept the wallet before any binding call is made.
                if (!IsCallersWallet(param.WalletId))
                    throw new CustomException("无权操作该钱包");

                //调用钱包服务绑定账号
                MWalletResult<string> result;
                // No ThirdAccountId means a new Alipay payout account is bound. Otherwise the
                // account with that id is updated through SetPaymentAccount.
                if (string.IsNullOrWhiteSpace(param.ThirdAccountId))
                {
                    //绑定支付宝账户
                    result = WalletManageHelper.BindPaymentAccount(param.WalletId,
                        PaymentType.ChannelAlipayUser, param.Account, param.AccountName, InOrOut.Out, new MWalletOperation()
                        {
                            WalletId =param.WalletId
                        });
                    LogService.SaveLog("BindPaymentAccount", new
                    {
                        WalletId = param.WalletId,
                        PaymentType = PaymentType.ChannelAlipayUser,
                        Account = param.Account,
                        AccountName = param.AccountName,
                        InOrOut = InOrOut.Out
                    }, result, "WalletManageHelperApi");
                    if (!result.IsSuccessed) //如果失败
                        throw new CustomException(result.Message);
                }
                else
                {
                    var executeResult = WalletManageHelper.SetPaymentAccount(param.WalletId, param.ThirdAccountId, param.Account, param.AccountName, true, new MWalletOperation() {
                        WalletId = param.WalletId
                    });
                    LogService.SaveLog("SetPaymentAccount", new
                    {
                        WalletId = param.WalletId,
                        ThirdAccountId = param.ThirdAccountId,
                        Account = param.Account,
                        AccountName = param.AccountName
                    }, executeResult, "WalletManageHelperApi");
                    if (!executeResult.IsSuccessed) //如果失败
                        throw new CustomException(executeResult.Message);
                }

                // Reached only when the chosen call succeeded. A failure throws a CustomException
                // and returns its message with 400.
                response.Code = 200;
            }
            catch (CustomException ae)
            {
                response.Mesg = ae.Message;
            }
            catch (Exception ex)
            {
                // Other exceptions leave Mesg empty and are only logged.
                LogService.WriteLog(ex, "绑定支付宝作为提现账号信息异常，信息：" + request.SerializeObject());
            }
            return response;
        }
        /// <summary>
        /// 设置银行卡作为提现账号
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response BindWithdrawAccountForBank([FromBody]Request request)
        {
            Response response = new Response() { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<BindBankForWithdrawAccountParam>();
                if (param == null || param.WalletId.IsNullOrEmpty() || param.BankAccountName.IsNullOrEmpty()
                    || param.BankCardNo.IsNullOrEmpty())
                    throw new CustomException("缺少参数");
                // Ownership is checked before either branch, as in the Alipay method.
                if (!IsCallersWallet(param.WalletId))
                    throw new CustomException("无权操作该钱包");
                //调用钱包服务绑定账号
                MWalletResult result;

                // Same rule as the Alipay method in reverse order: an existing ThirdAccountId is
                // updated and an absent one binds a new bank card. Both calls pass
                // BranchBankInfoId.
                if (!param.ThirdAccountId.IsNullOrEmpty())
                {
                    //设置为提现账号
                    result = WalletManageHelper.SetPaymentAccount(param.WalletId, param.ThirdAccountId,
                        param.BankCardNo, param.BankAccountName, true, new MWalletOperation()
                        {
                            WalletId = param.WalletId
                        }, param.BranchBankInfoId);
                    // Service failures return directly with the service message instead of
                    // throwing.
                    if (!result.IsSuccessed)
                    {
                        response.Mesg = result.Message;
                        return response;
                    }
                }
                else
                {
                    //绑定银行卡账号
                    var mWalletResult = WalletManageHelper.BindPaymentAccount(param.WalletId, PaymentType.MerchantHeadOfficeBankCard, param.BankCardNo, param.BankAccountName, InOrOut.Out,
                           new MWalletOperation()
                           {
                               WalletId = param.WalletId
                           }, param.BranchBankInfoId);
                    LogManager.Info("WalletManageHelper.BindPaymentAccount", new { param.WalletId, Type = PaymentType.MerchantHeadOfficeBankCard, param.BankCardNo, param.BankAccountName, InOrOut = InOrOut.Out, BranchBankInfoId = param.BranchBankInfoId }, mWalletResult);
                    if (!mWalletResult.IsSuccessed)
                    {
                        response.Mesg = mWalletResult.Message;
                        return response;
                    }
                }
                response.Code = 200;
            }
            catch (CustomException ae)
            {
                response.Mesg = ae.Message;
            }
            catch (Exception ex)
            {
                // Unexpected errors get a fixed message and are logged with the raw Data.
                // request?.Data keeps a null request from throwing inside the catch.
                response.Mesg = "绑定失败";
                LogManager.Exception(ex, "绑定银行卡作为提现账号异常", request?.Data, response: response);
            }
            return response;
        }

        /// <summary>
        /// 绑定提现账号为微信
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response BindWithdrawAccountForWechat([FromBody]Request request)
        {
            Response response = new Response() { Code = 400 };
            try
            {
                // Key is expected to be the qrKey from GetBindWechatQrCode. OpenidInfo has the
                // form "openid,accountId" and is also stored as the payout account itself.
                var param = request.Data.DeserializeObject<BindWechatWithdrawAccountParam>();
                if (string.IsNullOrWhiteSpace(param.Key) || string.IsNullOrWhiteSpace(param.OpenidInfo)
                    || string.IsNullOrWhiteSpace(param.RealName))
                    throw new CustomException("参数错误");
                var redisParam = Redis.GetRedis<CreateBindwithdrawAccountQrCodeParam>(param.Key, UserRedisConnectString);
                // The record must exist and be unexpired. ExpireTime is checked here as well as
                // being passed to Redis when the record was stored.
                if (redisParam == null || redisParam.Key == null || redisParam.ExpireTime < DateTime.Now)
                {
                    throw new CustomException("二维码已过期，请重新获取二维码!");
                }
                // Parses "openid,accountId" into a tuple. Malformed input throws before any
                // binding happens.
                var userInfo = AnalysisOpenIdInfo(param.OpenidInfo);
                // Resolves the member through the cache or the user service, and a user without a
                // positive Id is rejected.
                var user = GetWechatUser(userInfo.Item1, userInfo.Item2);
                if (user == null || user.Id <= 0)
                {
                    throw new CustomException("用户信息错误，请重新获取二维码!");
                }
                MWalletResult<string> result;
                // The literal text "null" is treated like a blank id, so such a record binds a new
                // WeChat account instead of updating one.
                if (string.IsNullOrWhiteSpace(redisParam.ThirdAccountId) || redisParam.ThirdAccountId == "null")
                {
                    //绑定微信账户
                    result = WalletManageHelper.BindPaymentAccount(redisParam.WalletId,
                        PaymentType.WeiXinWithdraw, param.OpenidInfo, param.RealName, InOrOut.Out, new MWalletOperation()
                        {
                            WalletId = redisParam.WalletId
                        });
                    LogService.SaveLog("BindPaymentAccount", new
                    {
                        WalletId = redisParam.WalletId,
                        PaymentType = PaymentType.WeiXinWithdraw,
                        Account = param.OpenidInfo,
                        AccountName = param.RealName,
                        InOrOut = InOrOut.Out
                    }, result, "WalletManageHelperApi");
                    if (!result.IsSuccessed) //如果失败
                        throw new CustomException(result.Message);
                }
                else
                {
                    var executeResult = WalletManageHelper.SetPaymentAccount(redisParam.WalletId, redisParam.ThirdAccountId, param.OpenidInfo, param.RealName, true, new MWalletOperation()
                    {
                        WalletId = redisParam.WalletId
                    });
                    LogService.SaveLog("SetPaymentAccount", new
                    {
                        WalletId = redisParam.WalletId,
                        ThirdAccountId = redisParam.ThirdAccountId,
                        Account = param.OpenidInfo,
                        AccountName = param.RealName
                    }, executeResult, "WalletManageHelperApi");
                    if (!executeResult.IsSuccessed) //如果失败
                        throw new CustomException(executeResult.Message);
                }
                // Writes the resolved user into the same record with its original expiry.
                // GetBoundWithdrawAccoutInfo reads it to report that binding has finished.
                redisParam.VipUser = user;
                Redis.SetRedis(redisParam.Key, redisParam, redisParam.ExpireTime, UserRedisConnectString);
                response.Code = 200;
            }
            catch (CustomException ae)
            {
                response.Mesg = ae.Message;
            }
            catch (Exception ex)
            {
                // System errors replace Mesg with a fixed text, and the detail goes only to the
                // log.
                response.Mesg = "系统错误";
                LogService.WriteLog(ex, "绑定微信提现账号异常，信息:" + request.SerializeObject());
            }
            return response;
        }
        /// <summary>
        /// 通过传入的openidinfo,解析出openid和公众号Id
        /// </summary>
        /// <param name="openinfo">这个值只可能是默认值null和“openid,公众号”Id这种形式的，如果是其他值属性用户有误传参</param>
        /// <returns></returns>
        public Tuple<string, int> AnalysisOpenIdInfo(string openinfo)
        {
            // Exactly one comma is required: "o123,7" gives ("o123", 7), while "a,b,c" or text
            // without a comma is rejected.
            if (string.IsNullOrWhiteSpace(openinfo))
                throw new CustomException("传入的用户信息有误");

            //实例用户的openid取得用户信息
            var openIdDataParams = openinfo.Split(',');
            if (openIdDataParams.Length != 2)
                throw new CustomException("传入的用户信息有误");

            // A non-numeric second part makes Convert.ToInt32 throw FormatException rather than
            // CustomException, so callers report it as a system error.
            return new Tuple<string, int>(openIdDataParams[0], Convert.ToInt32(openIdDataParams[1]));
        }
        /// <summary>
        /// Looks up the member cached under "openId,officialAccountId". A cached entry without a
        /// positive Id or UserCenterUserId is refreshed from the user service.
        /// </summary>
        public static VipUser GetWechatUser(string openId, int officialAccountId)
        {
            string redisKey = string.Format("{0},{1}", openId, officialAccountId);
            VipUser user = Redis.GetRedis<VipUser>(redisKey, UserRedisConnectString);
            if (user == null || user.Id <= 0 || user.UserCenterUserId <= 0)
            {
                user = WeiXinShopUserHelper.QueryVipInfoByOpenId(openId, officialAccountId);
                // A member with no user-center id is first added through AddNewVip and then
                // queried again, so the cached copy carries the new id.
                if (user != null && user.UserCenterUserId <= 0)
                {
                    //同步会员
                    WeiXinShopUserHelper.AddNewVip(user.OpenId, user.OfficialAccountsId, 0, 0, 0, user.ShopId);
                }
                user = WeiXinShopUserHelper.QueryVipInfoByOpenId(openId, officialAccountId);
                // If the second query still lacks valid ids, the method throws and nothing is
                // cached.
                if (user == null || user.Id < 1 || user.UserCenterUserId < 1)
                {
                    throw new CustomException("未获取到微信用户信息");
                }
                // Only a complete user is cached, for one day.
                Redis.SetRedis(redisKey, user, DateTime.Now.AddDays(1), UserRedisConnectString);
            }
            return user;
        }
        /// <summary>
        /// 检查提现账号绑定信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpGet]
        public Response IsAuthorized()
        {
            Response response = new Response();
            // OPTIONS preflight requests get an empty 200 without any lookup.
            if (HttpContext.Current.Request.HttpMethod == "OPTIONS")
            {
                return new Response()
                {
                    Code = 200,
                    Data = null,
                    Mesg = ""
                };
            }
            var headers = HttpContext.Current.Request.Headers;
            //第2步调用捋一遍方法后传入从cookie获取到的openidinfo ，这时候返回的code = 0表示已经获取到code并已经取到用户信息
            string openidinfo = string.Empty;
            //获取openidinfo数据，这个值只可能是默认值null和“openid,公众号”Id这种形式的，如果是其他值属性用户有误传参
            if (headers.AllKeys.Contains("openidinfo", StringComparer.OrdinalIgnoreCase))
            {
                openidinfo = headers["openidinfo"];
                if (openidinfo == "-1")
                {
                    openidinfo = string.Empty;
                }
            }
            var url = string.Empty;
            if (headers.AllKeys.Contains("url", StringComparer.OrdinalIgnoreCase))
            {
                url = headers["url"];
            }
            AuthorizeParam authorizeParam = new AuthorizeParam()
            {
                OpenIdInfo = openidinfo,
                Url = url
            };
            //判断url是否存在
            if (string.IsNullOrWhiteSpace(authorizeParam.Url))
            {
                return new Response()
                {
                    Code = -1,
                    Data = null,
                    Mesg = "url参数不能为空"
                };
            }
            // Both branches below build the same response, with the service Message as Data and
            // OpenIdInfo as Mesg, so codes 0, 2 and every other code pass through unchanged.
            var data = WeiXinShopUserHelper.IsAuthorize(authorizeParam);
            if (data.Code != 0 && data.Code != 2)
            {
                return new Response()
                {
                    Code = data.Code,
                    Data = data.Message,
                    Mesg = data?.OpenIdInfo ?? string.Empty
                };
            }
            return new Response()
            {
                Code = data.Code,
                Data = data.Message,
                Mesg = data?.OpenIdInfo ?? string.Empty
            };
        }
        /// <summary>
        /// 查询绑定提现账号信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetBoundWithdrawAccoutInfo([FromBody]Request request)
        {
            Response response = new Response() { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<GetBoundWithdrawAccoutParam>();
                // Rebuilds the qrKey exactly as GetBindWechatQrCode does, so one wallet id always
                // maps to the same record.
                string qrKey = "BindWechat" + string.Format("BindWechat{0}", param.WalletId).ToMD5String();
                var redisParam = Redis.GetRedis<CreateBindwithdrawAccountQrCodeParam>(qrKey, UserRedisConnectString);
                // VipUser is null until BindWithdrawAccountForWechat writes it, and also once the
                // record has expired.
                VipUser user = redisParam?.VipUser;
                response = GetResponse(user);
            }
            catch (Exception ex)
            {
                // On error the default 400 response with no message is returned.
                LogManager.Exception(ex, "检查微信提现账号绑定信息异常，信息:" + request.SerializeObject());
            }
            return response;
        }
        /// <summary>
        /// 设置钱包支付密码
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response SetWalletPayPassword([FromBody]Request request)
        {
            Response response = new Response() { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<SetWalletPayPasswordParam>();
                if (param == null || string.IsNullOrWhiteSpace(param.WalletId) || string.IsNullOrWhiteSpace(param.PayPassword))
                    throw new CustomException("参数错误");
                // Same "S"-prefix rule as SendSmsCode, applied before the ownership check so both
                // steps see the same id.
                param.WalletId = param.WalletId.Length != 18 ? "S" + param.WalletId : param.WalletId;
                if (!IsCallersWallet(param.WalletId))
                    throw new CustomException("无权操作该钱包");
                // PayPassword goes to the service as received, with no decryption step in this
                // action.
                Result result = WalletManageHelper.SetWalletPayPassword(param.WalletId, param.PayPassword);
                LogService.SaveLog("SetWalletPayPassword", param.WalletId, result, "WalletManageHelperApi");
                response = GetResponse(result);
            }
            catch (CustomException ce)
            {
                // Only CustomException text reaches the client. Other exceptions return 400 with
                // an empty message and are only logged.
                response.Mesg = ce.Message;
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "设置钱包支付密码异常");
            }
            return response;
        }
    }
}
