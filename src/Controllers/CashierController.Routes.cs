using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Http;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Models;
using Go.Wallet.Model.Assist;
using Go.Wallet.WcfHelper;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.Write;
using SoltaLin.User.Service.WcfHelper;
using SmsType = SoltaLin.NetFrameWork.Enum.SmsType;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 收银台: the public routes of the [ExecutionPoint]/*Impl bodies, and the helper members the other partial files call.
    /// </summary>
    public partial class CashierController : BaseController
    {
        [HttpPost, CustomAction]
        public Response GetPhone([FromBody] Request request) => GetPhoneImpl(request);

        [HttpPost, CustomAction]
        public Response GetPhoneByAssets([FromBody] Request request) => GetPhoneByAssetsImpl(request);

        [HttpPost, CustomAction]
        public Response GetPhoneObsolete([FromBody] Request request) => GetPhoneObsoleteImpl(request);

        [HttpPost, CustomAction]
        public Response GetMoney([FromBody] Request request) => GetMoneyImpl(request);

        [HttpPost, CustomAction]
        public Response QueryCallbackRide([FromBody] Request request) => QueryCallbackRideImpl(request);

        [HttpPost, CustomAction]
        public Response NewQueryPaymentAccountList([FromBody] Request request) => NewQueryPaymentAccountListImpl(request);

        [HttpPost, CustomAction]
        public Response QueryCampusTransactionList([FromBody] Request request) => QueryCampusTransactionListImpl(request);

        [HttpPost]
        public Response SendSmsCode([FromBody] Request request) => SendSmsCodeImpl(request);

        [HttpPost]
        public Response SendSmsCodeWithoutPayPassword([FromBody] Request request) => SendSmsCodeWithoutPayPasswordImpl(request);

        /// <summary>The business names of the dictionary, for the bill queries and exports that name the Redis section.</summary>
        private Dictionary<string, string> GetBussins(string key, Common.RedisConfig con) => BusesCommon.GetBussins(key, con);

        private Response response(string code, string mesg, object data = null) =>
            new Response { Code = int.Parse(code), Mesg = mesg, Data = data as string ?? data?.SerializeObject() };

        private Response response(object data) =>
            data as Response ?? (data is Result result && !result.IsSucceed ? response(result.ret.ToString(), result.Message) : response("200", "success", data));

        /// <summary>The company of the WalletKey session.</summary>
        private string SchoolID => Convert.ToString(GetWalletIdV2(1)?.CompanyID);

        private static void WriteLog(Exception ex, string message) => LogService.WriteLog(ex, message);

        /// <summary>The caller's operation with the phone of its wallet.</summary>
        private MWalletOperation Operator => GetOperationNoCashierKey(null);

        /// <summary>
        /// The caller's operation: the wallet of the encrypted wallet token when one is sent, else of the
        /// signed-in employee or the WalletKey session; with that wallet's phone and holder, the holder's app (id, secret,
        /// pages) and the caller's wallet token.
        /// </summary>
        private MWalletOperation GetOperationNoCashierKey(string encry)
        {
            var oper = GetOperationV3();
            if (!string.IsNullOrWhiteSpace(encry)) oper.WalletId = GetWalletId(false, encry);
            var wallet = string.IsNullOrWhiteSpace(oper.WalletId) ? null : WalletManageHelper.GetWalletInfoById(oper.WalletId);
            oper.Phone = wallet == null ? null : GetPhoneByWalletId(wallet.ID).Data;
            oper.userModel = wallet == null ? null : UserManagerService.UserService.GetModelByWalletId(wallet.ID);
            var appUser = wallet == null ? null : SoltaLin.UserWcf.Agent.Common.UserService.GetModelByWalletId(wallet.ID);
            oper.RequestUrl = appUser?.RequestUrl;
            oper.ReceivedCodeUrl = appUser?.ReceivedCodeUrl;
            oper.SweepCodeUrl = appUser?.SweepCodeUrl;
            oper.AppId = appUser?.AppId;
            oper.AppSecret = appUser?.AppSecret;
            oper.AccessToken = string.IsNullOrWhiteSpace(encry) ? System.Web.HttpContext.Current.Request.Headers["WalletKey"] : encry;
            return oper;
        }

        private MWalletOperation GetOperationV4(string encry) => GetOperationNoCashierKey(encry);

        /// <summary>Checks a code sent to the operation's phone (or the given phone) for the purpose; a right code is used up.</summary>
        private Result ValidateSmsCodeLogic(string code, string phone, MWalletOperation oper, SmsType type = SmsType.WalletYiBao)
        {
            phone = string.IsNullOrWhiteSpace(phone) ? oper?.Phone : phone;
            if (string.IsNullOrWhiteSpace(phone)) return new Result(false, "获取手机号失败！");
            return UserHelper.IsValidateCodeCorrect(phone, code, type) ? new Result(true, "验证成功") : new Result(false, "短信验证码错误");
        }

        private Result ValidateSmsCodeLogic(string code, MWalletOperation oper) => ValidateSmsCodeLogic(code, "", oper);

        /// <summary>Checks the "SmsCode" of a request body against the phone of the operation (the caller's wallet when none is given).</summary>
        private Result ValidateSmsCodeForInterface(Dictionary<string, dynamic> body, MWalletOperation oper = null, string oldpwd = null) =>
            ValidateSmsCodeLogic(Convert.ToString(body["SmsCode"]), "", oper ?? Operator);

        private static readonly string smsCodeActivitySalt = ConfigurationManager.AppSettings["SmsCodeActivitySalt"] ?? string.Empty;

        /// <summary>
        /// Signed request data of SendSmsCodeV3: S must be the 16-character MD5 (BCodeUtilityTool.MD5Encypt16) of
        /// data + "&" + MC + the signing key of the wallet holder's app (setting or system parameter
        /// "Wallet_SafeDataKey_{appId}"); an app without a key signs nothing.
        /// </summary>
        private bool verifySafeData(string appId, string data, string mc, string s, string ip)
        {
            var key = string.IsNullOrEmpty(appId) ? null : RedisConfigMap.GetConfig()["Wallet_SafeDataKey_" + appId];
            if (key.IsNullOrEmpty() || mc.IsNullOrEmpty() || s.IsNullOrEmpty()) return false;
            return string.Equals(s, SoltaLin.Common.BCode.BCodeUtilityTool.MD5Encypt16(data + "&" + mc + key), StringComparison.OrdinalIgnoreCase);
        }
    }
}
