/*
 * Serves the wallet-settings endpoints of the cashier controller. These read the wallet's phone,
 * send and check SMS codes, set or change the pay password, bind, set or delete payment accounts,
 * and build the merchant first-page summary. Most endpoints first resolve the calling wallet
 * through a GetOperation variant using request.Encry, then get the bound phone through GetPhone,
 * and only then read request.Data as a dictionary or model. The response usually starts at 400 and
 * is raised to 200, or to the downstream service's code, only after every check passes. Exceptions
 * put their message into Mesg and are logged. GetBussins and QueryBussinsName supply business-line
 * names that are shared with the export code in the other part of this partial class.
 */
using SoltaLin.Integral.Model;
using SoltaLin.ModelExtension;
using SoltaLin.NetFrameWork.Common;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Encrypt;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.FileService;
using SoltaLin.NetFrameWork.Common.Hash;
using SoltaLin.NetFrameWork.Common.Web;
using SoltaLin.NetFrameWork.Common.Write;
using SoltaLin.NetFrameWork.Enum;
using SoltaLin.NetFrameWork.QrCode.Core;
using SoltaLin.User.Service.Model;
using SoltaLin.User.Service.WcfHelper;
using Go.Log.Core.AOP;
using Go.Log.Service.Model;
using Go.Wallet.Api.App_Start;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Models;
using Go.Wallet.BaseService.WcfHelper;
using Go.Wallet.Common;
using Go.Wallet.Model;
using Go.Wallet.Model.Admin;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Response;
using Go.Wallet.WcfHelper;
using Go.WechatBusiness.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Web.Http;
using SmsType = SoltaLin.NetFrameWork.Enum.SmsType;
using RedisConfig = Go.Wallet.Api.Common.RedisConfigMap;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 收银助记，人脸支付，钱包2.0
    /// </summary>
    public partial class CashierController : BaseController
    {
        /// <summary>
        /// Gets the business-line JSON through CacheHelper.OnceGeValueForDb under the given key.
        /// The lambda supplies that JSON with an HTTP GET of con.MerchantDataUrl whenever the cache
        /// helper calls it. The JSON is read as a total plus a content array whose items carry $id
        /// and busname.
        /// </summary>
        private Dictionary<string, string> GetBussins(string key, RedisConfig con)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string json = CacheHelper.OnceGeValueForDb<string>(key, OnceHelper.onceHelper, () =>
            {
                string bussins = HttpHelper.HttpGet(con.MerchantDataUrl, "none", true, null, null);
                return bussins;
            });
            var jobj = json.DeserializeObject<dynamic>();
            // When total is zero, the content array is never read and an empty dictionary is
            // returned.
            if (jobj["total"] != 0)
            {
                var list = jobj["content"];
                foreach (dynamic item in list)
                {
                    // The $id is parsed to an int and turned back into a string, so a "07" is
                    // stored under "7". That matches the busid.ToString() lookups in
                    // QueryBussinsName. A repeated id keeps its first name instead of throwing.
                    var id = Convert.ToInt32(item["$id"].ToString());
                    var Name = item["busname"].ToString();
                    if (!dic.ContainsKey(id.ToString()))
                    {
                        dic.Add(id.ToString(), Name);
                    }
                }
            }
            return dic;
        }
        /// <summary>
        /// Looks up the decimal string of the int id and returns an empty string for ids not in the
        /// map, so callers never get a missing-key exception.
        /// </summary>
        private string QueryBussinsName(Dictionary<string, string> dic, int busid)
        {
            string name = "";
            if (dic.ContainsKey(busid.ToString()))
            {
                name = dic[busid.ToString()];
            }
            return name;
        }

        /// <summary>
        /// Maps an app id to its configured secret account type and returns 0 for app ids not in
        /// the map. A null appId makes ContainsKey throw.
        /// </summary>
        private int GetSecretAccountType(string appId)
        {
            Dictionary<string, int> map = Common.Config.GetSecretAccountTypeMap();
            if (map.ContainsKey(appId))
            {
                return map[appId];
            }
            return 0;
        }

        /// <summary>
        /// Works in one of two modes, chosen by the QueryMerchantFirstPageInfo flag in the config.
        /// With the flag on, it returns a JSON summary of the caller's pending referral rewards,
        /// integral balance, app page URLs and promotion stats. With the flag off, it passes
        /// request.MC and request.S to the recommendation lookup and makes sure a share QR code URL
        /// is recorded for the business center that comes back.
        /// </summary>
        [HttpPost]
        [CustomAction]
        public Response QueryMerchantFirstPageInfo([FromBody] Request request)
        {
            Response response = new Models.Response();
            response.Code = 400;
            try
            {
                var con = RedisConfig.GetConfig();
                if (Go.Wallet.Common.Common.J_bool(con["QueryMerchantFirstPageInfo"]))
                {
                    MWalletOperation operationModel = null;
                    // Without Encry the operation stays null, and the request is rejected by the
                    // next check.
                    if (!string.IsNullOrEmpty(request.Encry))
                        operationModel = GetOperationNoCashierKey(request.Encry);
                    if (operationModel == null || string.IsNullOrWhiteSpace(operationModel.WalletId))
                    {
                        response.Mesg = "请求异常";
                        return response;
                    }
                    // Rewards are limited to rows that are not deleted, have no order number and
                    // are not in progress, and whose ReceiverTel matches the caller's phone.
                    var reward_list = com.gbicc.database.udao.AddressDBUtil.GetClient().getInfoList(typeof(MerchantReward), $"where  IsDelete=0 and OrderNo is NULL and InDoing=0 and ReceiverTel='{operationModel.Phone?.Replace("'", "''")}' ");// 我推荐的未支付的门店订单 
                    // Promotion positions are fetched for the caller's wallet. Only their count is
                    // used below.
                    var pop_position = com.gbicc.database.udao.AddressDBUtil.GetClient().getInfoList(typeof(PopularizePosition), $"where  IsDelete=0 and WalletId='{operationModel.WalletId.Replace("'", "''")}'");

                    // The reward business-line names come from a map read under this key, not the
                    // key the exports use.
                    Dictionary<string, string> dic = GetBussins("2300000", con);
                    List<dynamic> rewards = new List<dynamic>();
                    foreach (MerchantReward item in reward_list)
                    {
                        dynamic reward = new ExpandoObject();
                        reward.RewardID = item.ID;
                        // Money fields are written with two decimals, so 15 becomes "15.00". Month
                        // keeps only the year and month of AddTime.
                        reward.UnpaidAmount = item.RewardMoney.ToString("0.00");
                        reward.SettleStatus = (int)item.SettleStatus;
                        reward.RewardNoteID = item.RewardNoteID;
                        reward.Amount = item.TotalAmount.ToString("0.00");
                        reward.Month = item.AddTime.ToString("yyyy-MM");
                        // Each reward makes its own merchant lookup. When that lookup gives
                        // nothing, the merchant name is empty and the raw RecommendMerchantID is
                        // returned in its place.
                        PResult<MApp_L_ComMerchants> ent = ManagerService.ProService.GetMerchant(item.RecommendMerchantID);
                        if (ent != null && ent.Content != null)
                        {
                            reward.Merchants = ent.Content.Name;
                            reward.MerchantsID = ent.Content.ID;
                        }
                        else
                        {
                            reward.Merchants = "";
                            reward.MerchantsID = item.RecommendMerchantID;
                        }
                        reward.BussinsID = item.BussinsID;
                        reward.BussinsName = QueryBussinsName(dic, item.BussinsID);
                        rewards.Add(reward);
                    }

                    MWorkerIntegral workerIntegral = ManagerService.WorkIntegralService.GetModel(operationModel.WalletId, operationModel.Phone);
                    // A missing integral record is created on first visit with only the wallet id
                    // and phone. The fields read below then come from that new object.
                    if (workerIntegral == null)
                    {
                        workerIntegral = new Go.Wallet.Model.MWorkerIntegral();
                        workerIntegral.WalletID = operationModel.WalletId;
                        workerIntegral.MobilePhone = operationModel.Phone;
                        ManagerService.WorkIntegralService.CreateData(workerIntegral);
                    }
                    dynamic integralInfo = new ExpandoObject();
                    integralInfo.WorkIntegralback = workerIntegral.Withdraw_Amount.ToString("0.00");
                    // AdditionIntegral is converted with ToMoney using its own origin-decimal
                    // value, then cut to a whole number by the long cast, so 12.9 becomes "12".
                    integralInfo.WorkIntegral = ((long)workerIntegral.AdditionIntegral.ToMoney(workerIntegral.AdditionIntegralOriginDecimal)).ToString();
                    integralInfo.Surplus = workerIntegral.Surplus.ToString();

                    dynamic appPages = new ExpandoObject();
                    appPages.RequestUrl = operationModel.RequestUrl;
                    appPages.ReceivedCodeUrl = operationModel.ReceivedCodeUrl;
                    appPages.SweepCodeUrl = operationModel.SweepCodeUrl;

                    dynamic promotersInfo = new System.Dynamic.ExpandoObject();
                    promotersInfo.PopCount = pop_position.Count;
                    // RewardMoney stays an empty string unless a range-merchant record exists for
                    // this wallet and phone.
                    promotersInfo.RewardMoney = "";

                    MRangeMerchant mRangeMerchant = UserManagerService.RangeMerchantService.GetModel(operationModel.WalletId, operationModel.Phone);
                    if (mRangeMerchant != null)
                    {
                        promotersInfo.RewardMoney = mRangeMerchant.RewardMoney.ToString("0.00");
                    }
                    response.Code = 200;
                    // Data carries the summary as an already serialized JSON string, not as an
                    // object.
                    response.Data = JsonConvert.SerializeObject(new
                    {
                        RewardList = rewards,
                        WorkIntegralModel = integralInfo,
                        OperationModel = appPages,
                        PromotersInfo = promotersInfo
                    });
                    response.Mesg = "请求成功";
                }
                else
                {
                    // In this mode the response code and message come straight from the
                    // recommendation lookup, so success means whatever ret that service returns.
                    Result<object> recommendResult = DB_InfoManageService.GetModelByMyRecommendationCodeV3(request.MC, request.S);
                    response.Code = recommendResult.ret;
                    response.Mesg = recommendResult.msg;
                    if (recommendResult.data != null)
                    {
                        var businessCenter = (MerchantBusinessCenter)recommendResult.data;
                        // The QR image URL is cached per LogoImg. A new code is generated and
                        // uploaded only when the cached value is blank.
                        string qrCodeUrl = CacheHelper.Get(CacheConfig.WechatScanLogo + businessCenter.LogoImg) as string;
                        if (string.IsNullOrWhiteSpace(qrCodeUrl))
                        {
                            qrCodeUrl = "";
                            //photo 用户二维码分享
                            string shareUrl = $"{HttpHelper.NetAddress}/MerchantBC/#/pages/merchantEntering/transactionLeft?data={request.Encry}";

                            MemoryStream ms = null;
                            // The generator hands its image back through ms. When ms is null,
                            // nothing is uploaded or cached, and an empty URL is still recorded
                            // below.
                            QrCodeLogoHelper.QRCodeGeneratePicWithLogoNoAnti(shareUrl, out ms);

                            if (ms != null)
                            {
                                try
                                {
                                    UploadImageResponse res = ALiYunOSSHelp.UploadFileByClient(ms, MyUploadDir.allimg);

                                    // Only an upload result code of 1 sets the URL. Any other
                                    // code, or an upload exception, leaves the URL empty.
                                    if (res.code == 1)
                                    {
                                        qrCodeUrl = res.imgurl;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteLog(ex, "上传二维码异常");
                                }

                                // The URL is cached even when it is empty. Because the blank check
                                // above treats an empty cached value as a miss, the next request
                                // tries generation again.
                                CacheHelper.Set(CacheConfig.WechatScanLogo + businessCenter.LogoImg, qrCodeUrl, 10080);
                            }
                        }
                        // Runs on every call that gets business-center data back, and records
                        // whatever URL was found, which may be empty.
                        ManagerService.MerchantBCService.AddMerchantsReportQrCode(businessCenter.ID, qrCodeUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                // The log line includes request.MC, request.S and Data so the failing call can be
                // traced.
                LogService.WriteLog(ex, "QueryMerchantFirstPageInfo异常,参数：MC=" + request.MC + ",S=" + request.S + ",Data" + request.Data);
            }

            return response;
        }

        #region 钱包，收单


        /// <summary>
        /// 查询支付账户列表
        /// </summary>
        [HttpPost]
        [CustomAction]
        public Response QueryPaymentAccountList([FromBody] Request request)
        {
            // Delegates entirely to NewQueryPaymentAccountListImpl with the unchanged request.
            return NewQueryPaymentAccountListImpl(request);
        }

        /// <summary>
        /// 设置钱包支付密码
        /// </summary>
        [HttpPost]
        public Response SetWalletPaymentPassword([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                // Accounts whose UserType equals UserType.square are refused before any field of
                // Data is read.
                var operation = GetOperationV3(request.Encry);
                if (!string.IsNullOrWhiteSpace(operation.UserType)
                    && operation.UserType == ((int)UserType.square).ToString())//个人助手账户不能请求此接口
                {
                    response.Mesg = "设置钱包支付密码失败";
                    return response;
                }
                // Data is read as a loose dictionary. OldPaymentPassword and TimeStamp are
                // optional. PaymentPassword and PaymentPasswordAgain are indexed directly below,
                // so leaving either out throws and the exception text becomes the response
                // message.
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();
                string oldpwd = i.ContainsKey("OldPaymentPassword") ? i["OldPaymentPassword"] : "";
                string timestamp = i.ContainsKey("TimeStamp") ? i["TimeStamp"] : "";
                // An encrypted TimeStamp, when sent, must decrypt to Unix seconds no more than 10
                // behind the server clock. Sent at 1000 and received at 1011 gives a gap of 11,
                // which is rejected. A value that is not a number makes long.Parse throw.
                if (!string.IsNullOrWhiteSpace(timestamp))
                {
                    timestamp = AESService.Decrypt(timestamp);
                    if (string.IsNullOrWhiteSpace(timestamp))
                    {
                        response.Mesg = "设置支付密码失败";
                        return response;
                    }
                    long nowSeconds = Utility.MathHelper.GetTimeStampSeconds();
                    if (nowSeconds - long.Parse(timestamp) > 10) //超过10s算请求逻辑超时，判断为接口攻击 
                    {
                        response.Mesg = "操作超时，请检查网络是否正常";
                        return response;
                    }
                }

                // An old password, when given, is decrypted and checked against the wallet before
                // anything changes.
                if (oldpwd != "")
                {
                    oldpwd = AESService.Decrypt(oldpwd);
                    if (string.IsNullOrWhiteSpace(oldpwd))
                    {
                        response.Mesg = "钱包密码异常，请稍后重试!";
                        return response;
                    }
                    //验证密码是否正常
                    MWalletResult verify_pwd = WalletManageHelper.VerifyWalletPaymentPassword(oldpwd, operation);
                    // A null verification result and a failed one both stop the request. Each
                    // gives its own fixed message.
                    if (verify_pwd == null)
                    {
                        response.Mesg = "原支付密码测试失败";
                        return response;
                    }
                    else if (verify_pwd.IsSuccessed == false)
                    {
                        response.Mesg = "测试原支付密码异常！";
                        return response;
                    }

                }
                string pwd = i["PaymentPassword"];
                string pwdcf = i["PaymentPasswordAgain"];
                // The two entries are compared while still encrypted, so the client must encrypt
                // both the same way for matching passwords to be accepted.
                if (pwd != pwdcf)
                {
                    response.Mesg = "两次支付密码不一致";
                    return response;
                }
                // An empty or whitespace result from decryption counts as an invalid password.
                pwd = AESService.Decrypt(pwd);
                if (string.IsNullOrWhiteSpace(pwd))
                {
                    response.Mesg = "密码不合法";
                    return response;
                }

                //校验是否要先验证手机验证码
                if (i.ContainsKey("SmsCode"))
                {
                    var code_v = ValidateSmsCodeForInterface(i);
                    if (code_v.ret != 200)
                    {
                        response.Mesg = code_v.msg;
                        return response;
                    }

                }
                // The decrypted password is set for the operation's wallet. Success maps to 200
                // and failure to 900, and the service message is passed through either way.
                Result wallet_backs = WalletManageHelper.SetWalletPayPassword(operation.WalletId, pwd);

                response.Mesg = wallet_backs.Message;
                response.Code = wallet_backs.IsSucceed == true ? 200 : 900;

            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "SetWalletPaymentPassword异常");
            }
            return response;
        }

        /// <summary>
        /// 通过验证码校验手机号
        /// </summary>
        [HttpPost]
        public Response QueryCellphone([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                // Returns the wallet phone only after the Code field passes ValidateSmsCodeLogic.
                // A null validation result still returns 400, with an empty message.
                var oper = GetOperationNoCashierKey(request.Encry);
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();
                string code = i.ContainsKey("Code") ? i["Code"] : null;
                if (string.IsNullOrWhiteSpace(code))
                {
                    response.Mesg = "未填写验证码";
                    return response;
                }
                //校验验证码
                Result result_validate = ValidateSmsCodeLogic(code, oper);
                if (result_validate == null || result_validate.ret != 200) //验证码不成功
                {
                    response.Mesg = result_validate?.msg;
                    return response;
                }
                response.Data = oper.Phone;
                response.Code = 200;
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "QueryCellphone异常");
            }
            return response;
        }

        /// <summary>
        /// 查钱包手机号
        /// </summary>
        [HttpPost]
        public Response QueryCellphoneV2([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                // Unlike QueryCellphone, this returns the operation's phone without any SMS check.
                var operation = GetOperationNoCashierKey(request.Encry);
                response.Data = operation.Phone;
                response.Code = 200;
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "QueryCellphone异常");
            }
            return response;
        }


        /// <summary>
        /// 查钱包手机号
        /// </summary>
        [HttpPost]
        public Response QueryCellphoneByWalletKey([FromBody] Request request)
        {
            Response response = new Response();
            // Starts at 200, so an exception also answers 200, with the exception text in Mesg.
            response.Code = 200;
            try
            {
                var operation = GetOperationV4(request.Encry);
                // The phone is read from the user service by wallet id, not from the operation. A
                // null user model throws at the next line and is caught.
                var userModel = SoltaLin.User.Service.WcfHelper.UserManagerService.UserService.GetModelByWalletId(operation.WalletId);
                response.Data = userModel.CellPhone;
                response.Code = 200;
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "QueryCellphoneByWalletId异常");
            }
            return response;
        }

        /// <summary>
        /// 设置收款账户 (只用于设置钱包的收款账户，目前不用关联门店信息)
        /// </summary>
        [HttpPost]
        public Response SetPaymentAccount([FromBody] Request request)
        {
            // The deserialized model goes straight to SetPaymentAccountWorker, which resolves the
            // wallet from account.Phone and needs the payment password in the model.
            MPaymentAccount account = request.Data.DeserializeObject<MPaymentAccount>();
            return SetPaymentAccountWorker(account);
        }

        /// <summary>
        /// 绑定收款账户 (只用于设置钱包的收款账户，也要关联门店和商户信息)
        /// </summary>
        [HttpPost]
        public Response BindPaymentAccount([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                MPaymentAccount account = request.Data.DeserializeObject<MPaymentAccount>();
                // SignStatus is set to UnderReview and then overwritten with Available, so
                // accounts bound here are sent as Available.
                account.SignStatus = SignStatus.UnderReview;
                // The operation is resolved with an empty string rather than request.Encry.
                var oper = GetOperationV3("");
                account.WalletID = oper.WalletId;
                account.SignStatus = SignStatus.Available;
                if (string.IsNullOrWhiteSpace(oper.WalletId))
                {
                    response.Mesg = string.IsNullOrWhiteSpace(oper.WalletId) ? "获取钱包账户失败" : "获取钱包ID失败";
                    return response;
                }
                // Binding goes through NewBindPaymentAccount with the operation. A null result
                // becomes a 400 query error.
                MWalletResult<string> result = WalletManageHelper.NewBindPaymentAccount(account, oper);

                if (result == null)
                {
                    response.Code = 400;
                    response.Mesg = "查询异常";
                }
                else
                {
                    response.Code = result.IsSuccessed ? 200 : 400;
                    response.Mesg = result?.Message;
                }
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                Go.Log.Core.Log.LogManager.Exception(ex, "添加钱包账户信息异常");
            }
            return response;
        }

        /// <summary>
        /// 设置收款账户解码接口
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        [Go.Log.Core.AOP.Execution(LogLevel.Trace)]
        private Response SetPaymentAccountWorker(MPaymentAccount account)
        {
            // The payment password in the model is checked against the wallet before
            // SetPaymentAccount is called. A null check result and a failed one both keep 400, and
            // only the failed one passes its message through.
            Response response = new Response();
            response.Code = 400;
            try
            {
                var operation = GetOperation(account.Phone);
                account.WalletID = operation.WalletId;
                MWalletResult verify_result = WalletManageHelper.VerifyWalletPaymentPassword(account.PaymentPassword, operation);
                if (verify_result == null)
                {
                    response.Mesg = "查询失败";
                }
                else if (verify_result.IsSuccessed == false)//校验支付失败
                {
                    response.Mesg = verify_result.Message;
                }
                else
                {
                    MWalletResult<string> result = WalletManageHelper.SetPaymentAccount(account, operation);

                    if (result == null)
                    {
                        response.Code = 400;
                        response.Mesg = "查询异常";
                    }
                    else
                    {
                        response.Code = result.IsSuccessed ? 200 : 400;
                        response.Mesg = result?.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                Go.Log.Core.Log.LogManager.Exception(ex, "添加钱包账户信息异常");
            }
            return response;
        }

        /// <summary>
        /// 钱包绑卡/换卡  发送短信验证码 (绑定实名认证)
        /// </summary>
        [HttpPost]
        public Response SendBindCardSmsCode([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                var oper = GetOperationV3(request.Encry);
                // The wallet must have a bound phone. If it does not, the lookup's own code and
                // message are returned unchanged.
                var r = GetPhone(oper.WalletId);
                if (r.ret != 200)
                {
                    response.Code = r.ret;
                    response.Mesg = r.msg;
                    return response;
                }
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();
                var smsType = SmsType.Unknown;
                // ActivityType must name a SmsType member, or give its number. Anything else makes
                // Enum.Parse throw, and the exception text is returned. Without ActivityType,
                // WalletYiBao is used.
                if (i.ContainsKey("ActivityType"))
                    smsType = (SmsType)Enum.Parse(typeof(SmsType), i["ActivityType"]?.ToString());
                else
                    smsType = SmsType.WalletYiBao;
                // A Phone in Data overrides the bound phone. Only a missing or null Phone falls
                // back to the bound one.
                string mobile = i.ContainsKey("Phone") ? i["Phone"]?.ToString() : null;
                Result<string> result = HttpHelper.SendSmsCode(mobile ?? r.data, oper.WalletId, smsType);
                response.Mesg = result.msg;
                response.Code = result.ret;
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "SendSmsCode异常");
            }
            return response;
        }


        /// <summary>
        /// 钱包绑卡/换卡  发送短信验证码 (绑定实名认证)
        /// </summary>
        [HttpPost]
        public Response SendSmsCodeV3([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                var oper = GetOperationNoCashierKey(request.Encry);
                var r = GetPhone(oper.WalletId);
                if (r.ret != 200)
                {
                    response.Code = r.ret;
                    response.Mesg = r.msg;
                    return response;
                }
                //验证安全数据
                SoltaLin.UserWcf.Agent.Common.MUserModel userModel = SoltaLin.UserWcf.Agent.Common.UserService.GetModelByWalletId(oper.WalletId);
                if (userModel == null)
                    return new Response(900, "数据错误");
                var safeIP = HttpHelper.GetIP();
                // Data must deserialize into MRequestSafeData and pass verifySafeData, together
                // with request.MC, request.S and the caller's IP. Either failure answers 401.
                var safedata = request.Data.DeserializeObject<MRequestSafeData>();
                if (safedata == null)
                    return new Response(401, "非法访问");
                var isverifysafedata = verifySafeData(userModel.AppId, request.Data, request.MC, request.S, safeIP);
                if (isverifysafedata == false)
                {
                    return new Response(401, "非法访问");
                }
                // Only the inner data object of the safe data is passed to SendSecurityCheckSMS.
                // Success maps to 200 and anything else to 400.
                var result = WalletManageHelper.SendSecurityCheckSMS(safedata.data, oper);
                response.Mesg = result.Message;
                response.Code = result.IsSuccessed ? 200 : 400;
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "SendSmsCode异常");
            }
            return response;
        }

        /// <summary>
        /// 收银台专用
        /// </summary>
        /// <returns></returns>
        private Result<WalletIdAndPhone> GetWalletIdAndPhone()
        {
            // Uses Operator.WalletId from the controller, not a request value. It wraps
            // GetPhoneByWalletId's success flag, message and phone into one result.
            var walletId = Operator.WalletId;
            var phone = GetPhoneByWalletId(walletId);
            return new Result<WalletIdAndPhone>(phone.IsSucceed, phone.Message, new WalletIdAndPhone { walletId = walletId, Phone = phone.Data });
        }
        /// <summary>
        /// A thin wrapper over GetPhoneByWalletId. Callers treat any ret other than 200 as a
        /// failure and return its code and message.
        /// </summary>
        private Result<string> GetPhone(string walletId)
        {
            return GetPhoneByWalletId(walletId);
        }
        /// <summary>
        /// 收银台发验证码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Response SendSmsCodeForCashier([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                // The phone always comes from the wallet here. Nothing in the request body can
                // change the target number.
                Result<WalletIdAndPhone> result_query = GetWalletIdAndPhone();
                if (result_query == null || result_query.ret != 200)
                {
                    response.Code = result_query?.ret ?? 400;
                    response.Mesg = result_query?.msg;
                }
                else
                {
                    WalletIdAndPhone userModel = result_query.data;
                    MWalletOperation @operator = new MWalletOperation()
                    {
                        Phone = userModel.Phone,
                        WalletId = userModel.walletId
                    };

                    // CanSendSmsCode is asked first, and only a 200 from it leads to a WalletYiBao
                    // code being sent. Otherwise its code and message are returned.
                    Result result_validate = SoltaLin.NetFrameWork.Common.Hash.SafeValidateLogic.CanSendSmsCode(userModel.Phone, SmsType.WalletYiBao, @operator.WalletId);
                    if (result_validate != null && result_validate.ret == 200)
                    {
                        Result<string> result = HttpHelper.SendSmsCode(userModel.Phone, @operator.WalletId, SmsType.WalletYiBao);
                        response.Mesg = result.msg;
                        response.Code = result.ret;
                    }
                    else
                    {
                        response.Mesg = result_validate.msg;
                        response.Code = result_validate.ret;
                    }
                }
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "SendSmsCodeForCashier异常");
            }
            return response;
        } 
        #endregion

        /// <summary>
        /// 验证短信验证码
        /// </summary>
        [HttpPost]
        public Response ValidateBindCardSmsCode([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                var oper = GetOperationV3(request.Encry);
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();
                var r = GetPhone(oper.WalletId);
                if (r.ret != 200)
                {
                    response.Code = r.ret;
                    response.Mesg = r.msg;
                    return response;
                }
                // A Phone in Data replaces the bound phone on the operation, and that is the
                // number ValidateSmsCodeLogic checks.
                string mobile = i.ContainsKey("Phone") ? i["Phone"]?.ToString() : r.data;
                oper.Phone = mobile;
                string code = i.ContainsKey("Code") ? i["Code"]?.ToString() : null;
                if (string.IsNullOrWhiteSpace(code))
                {
                    response.Mesg = "未填写验证码";
                    return response;
                }
                //校验验证码 返回结果 (验证码验证成功)
                Result result_validate = ValidateSmsCodeLogic(code, "", oper);
                if (result_validate != null && result_validate.ret == 200)
                {
                    response.Code = 200;
                    response.Mesg = result_validate.msg;
                }
                else
                    response.Mesg = result_validate.msg;
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "ValidateSmsCode异常");
            }
            return response;
        }
        /// <summary>
        /// 验证空密码短信
        /// </summary>
        [HttpPost]
        public Response ValidateNullPwdSmsCode([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                var oper = GetOperationV3(request.Encry);
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();

                var r = GetPhone(oper.WalletId);
                if (r.ret != 200)
                {
                    response.Code = r.ret;
                    response.Mesg = r.msg;
                    return response;
                }
                string mobile = i.ContainsKey("Phone") ? i["Phone"]?.ToString() : r.data;
                oper.Phone = mobile;
                string code = i.ContainsKey("Code") ? i["Code"]?.ToString() : null;
                // ActivityType selects the SMS type, parsed as in SendBindCardSmsCode. Otherwise
                // NullPwdBindCardCode is used.
                var smsType = SmsType.Unknown;
                if (i.ContainsKey("ActivityType"))
                {
                    smsType = (SmsType)Enum.Parse(typeof(SmsType), i["ActivityType"]?.ToString());
                }
                else
                    smsType = SmsType.NullPwdBindCardCode;
                if (string.IsNullOrWhiteSpace(code))
                {
                    response.Mesg = "未填写验证码";
                    return response;
                }
                //校验验证码 返回结果 (验证码验证成功)
                Result result_validate = ValidateSmsCodeLogic(code, "", oper, smsType);
                if (result_validate != null && result_validate.ret == 200)
                {
                    response.Code = 200;
                    response.Mesg = result_validate.msg;
                }

                else
                {
                    // A ret of 300 from validation is passed through as the response code. All
                    // other failures keep 400.
                    if (result_validate.ret == 300)
                        response.Code = 300;
                    response.Mesg = result_validate.msg;
                }

            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "ValidateNullPwdSmsCode异常");
            }
            return response;
        }
        /// <summary>
        /// 验证空密码短信
        /// </summary>
        [HttpPost]
        public Response ValidateNullPwdSmsCodeApplyV3([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                var oper = GetOperationNoCashierKey(request.Encry);
                var appId = oper.AppId;
                // oper.userModel must be filled in for this endpoint, since its ID goes into the
                // cached result.
                var userId = oper.userModel.ID;
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();

                var r = GetPhone(oper.WalletId);
                if (r.ret != 200)
                {
                    response.Code = r.ret;
                    response.Mesg = r.msg;
                    return response;
                }
                string mobile = i.ContainsKey("Phone") ? i["Phone"]?.ToString() : r.data;
                oper.Phone = mobile;
                string code = i.ContainsKey("Code") ? i["Code"]?.ToString() : null;
                var smsType = SmsType.Unknown;
                if (i.ContainsKey("ActivityType"))
                {
                    smsType = (SmsType)Enum.Parse(typeof(SmsType), i["ActivityType"]?.ToString());
                }
                else
                    smsType = SmsType.NullPwdBindCardCode;
                if (string.IsNullOrWhiteSpace(code))
                {
                    response.Mesg = "未填写验证码";
                    return response;
                }
                //校验验证码 返回结果 (验证码验证成功)
                Result result_validate = ValidateSmsCodeLogic(code, "", oper, smsType);
                if (result_validate != null && result_validate.ret == 200)
                {

                    response.Code = 200;
                    // On success a new apply number is created and signed. ValidateCode is the
                    // MD5Encypt16 hash of applySN, "&", the timestamp and smsCodeActivitySalt, so
                    // it can be worked out again from the cached ApplyNo and Timestamp plus the
                    // salt.
                    string applySN = CommonHelp.GetSortingNumberV2();
                    var timestamp = SoltaLin.Common.OOP.TimeHelper.GetTimestampSeconds();
                    response.Mesg = result_validate.msg;
                    SmsValidateResult result = new SmsValidateResult
                    {
                        Phone = mobile,
                        AppId = appId,
                        UserId = userId,
                        ApplyNo = applySN,
                        ServiceType = smsType.ToString(),
                        ValidateTime = DateTime.Now,
                        ValidateCode = SoltaLin.Common.BCode.BCodeUtilityTool.MD5Encypt16((applySN + "&" + timestamp + smsCodeActivitySalt)),
                        Timestamp = timestamp
                    };
                    // If the smsValidateResult namespace entry already exists, the result is
                    // cached under that key plus the wallet id with an expiry of 5. Otherwise it
                    // is stored with a namespace dependency on smsValidateResult. Either way there
                    // is one entry per wallet, and a new success replaces the one before it.
                    if (_CacheHelper.IsExist(CacheConfig.smsValidateResult))
                    {
                        _CacheHelper.Set(CacheConfig.smsValidateResult + oper.WalletId, result, 5);
                    }
                    else
                    {
                        _CacheHelper.Set(CacheConfig.smsValidateResult + oper.WalletId, result, new Dictionary<CacheDependencyType, object>() { { CacheDependencyType.NameSpace, CacheConfig.smsValidateResult } });
                    }
                    // The reply returns the apply number together with the operation's access
                    // token, app id and app secret, serialized as JSON.
                    dynamic d = new { applyNo = applySN, accessToken = oper.AccessToken, appId = appId, appSecret = oper.AppSecret };
                    response.Data = SoltaLin.Common.MyJSON.ToJSON(d);
                }
                else
                {
                    response.Mesg = result_validate.msg;
                }

            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "ValidateNullPwdSmsCode异常");
            }
            return response;
        }

        /// <summary>
        /// 设置钱包支付密码（收银台）v3
        /// </summary>
        [HttpPost]
        public Response SetWalletPayPasswordForCashier([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();
                var oper = GetOperationNoCashierKey(request.Encry);
                var r = GetPhone(oper.WalletId);
                if (r.ret != 200)
                {
                    response.Code = r.ret;
                    response.Mesg = r.msg;
                    return response;
                }
                // An empty or missing Phone falls back to the bound phone for the operation.
                var phone = i.ContainsKey("Phone") ? i["Phone"]?.ToString() : "";
                if (string.IsNullOrWhiteSpace(phone))
                    oper.Phone = r.data;
                else
                    oper.Phone = phone;

                string oldpwd = i.ContainsKey("OldPaymentPassword") ? i["OldPaymentPassword"] : "";
                string pwd = i["PaymentPassword"];
                string pwdcf = i["PaymentPasswordAgain"];
                // As in SetWalletPaymentPassword, the two new-password entries are compared in
                // their encrypted form.
                if (pwd != pwdcf)
                {
                    response.Mesg = "两次支付密码不一致";
                    return response;
                }
                pwd = AESService.Decrypt(pwd);
                // The old password is optional. When it is absent it becomes an empty string, and
                // that empty string is what the non-SMS branch verifies.
                oldpwd = !string.IsNullOrEmpty(oldpwd) ? AESService.Decrypt(oldpwd) : string.Empty;
                if (string.IsNullOrWhiteSpace(pwd))
                {
                    response.Mesg = "密码不合法";
                    return response;
                }
                //验证校验码密码是否正确

                //校验是否要先验证手机验证码
                if (i.ContainsKey("SmsCode"))
                {
                    var code_v = ValidateSmsCodeForInterface(i, oper, oldpwd);
                    if (code_v.ret != 200)
                    {
                        response.Mesg = code_v.msg;
                        return response;
                    }
                }
                else
                {
                    //验证密码是否正确
                    MWalletResult verify_pwd = WalletManageHelper.VerifyWalletPaymentPassword(oldpwd, oper);
                    if (verify_pwd == null)
                    {
                        response.Mesg = "原支付密码测试失败";
                        return response;
                    }
                    else if (verify_pwd.IsSuccessed == false)
                    {
                        response.Mesg = "原支付密码错误！";
                        return response;
                    }
                }

                MPaymentAccount paymentAccount = new MPaymentAccount();
                paymentAccount.WalletID = oper.WalletId;
                paymentAccount.Phone = oper.Phone;
                paymentAccount.PaymentPassword = pwd;
                paymentAccount.OldPaymentPassword = oldpwd;
                // Success maps to 200 and failure to 900, with the service message passed through.
                Result wallet_backs = WalletManageHelper.SetWalletPayPassword(paymentAccount.WalletID, paymentAccount.PaymentPassword);

                response.Mesg = wallet_backs.Message;
                response.Code = wallet_backs.IsSucceed == true ? 200 : 900;
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "SetWalletPayPasswordForCashier异常");
            }
            return response;
        }

        /// <summary>
        /// 删除收款账户
        /// </summary>
        [HttpPost]
        public Response DeletePaymentAccount([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                MPaymentAccount account = request.Data.DeserializeObject<MPaymentAccount>();
                // An account ID is required. The wallet comes from GetOperationV3 with an empty
                // string, not from the request body.
                if (account == null || string.IsNullOrWhiteSpace(account.ID))
                {
                    throw new CustomException("参数错误");
                }
                account.SignStatus = SignStatus.Available;
                var operation = GetOperationV3("");
                account.WalletID = operation.WalletId;
                MWalletResult result = WalletManageHelper.DeletePaymentAccount(account, operation);
                response.Code = result.IsSuccessed ? 200 : 400;
                response.Mesg = result.Message;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                // Other exceptions are logged with the serialized request and return 400 with no
                // message.
                LogService.WriteLog(ex, "设置钱包支付密码异常，信息：" + request.SerializeObject());
            }
            return response;
        }

        /// <summary>
        /// 绑卡/换卡等 发送短信验证码
        /// </summary>
        [HttpPost]
        public Response SendSmsCodeV4([FromBody] Request request)
        {
            Response response = new Response();
            response.Code = 400;
            try
            {
                var oper = GetOperationV3(request.Encry);
                var r = GetPhone(oper.WalletId);
                if (r.ret != 200)
                {
                    response.Code = r.ret;
                    response.Mesg = r.msg;
                    return response;
                }
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();
                var smsType = SmsType.Unknown;
                // ActivityType defaults to ActivityRegister here. The code is always sent to the
                // bound phone, and the operation's AppId is passed along too.
                if (i.ContainsKey("ActivityType"))
                    smsType = (SmsType)Enum.Parse(typeof(SmsType), i["ActivityType"]?.ToString());
                else
                    smsType = SmsType.ActivityRegister;
                Result<string> result = HttpHelper.SendSmsCode(r.data, oper.WalletId, smsType, null, oper.AppId);
                response.Mesg = result.msg;
                response.Code = result.ret;
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "SendSmsCodeV4异常");
            }
            return response;
        }

        /// <summary>
        /// 验证空密码短信
        /// </summary>
        [HttpPost]
        public Response ValidateActivitySmsCodeV4([FromBody] Request request)
        {
            // Follows ValidateNullPwdSmsCode, but the default SMS type is ActivityRegister, the
            // same default that SendSmsCodeV4 uses when sending.
            Response response = new Response();
            response.Code = 400;
            try
            {
                var oper = GetOperationV3(request.Encry);
                var i = request.Data.DeserializeObject<Dictionary<string, dynamic>>();

                var r = GetPhone(oper.WalletId);
                if (r.ret != 200)
                {
                    response.Code = r.ret;
                    response.Mesg = r.msg;
                    return response;
                }
                string mobile = i.ContainsKey("Phone") ? i["Phone"]?.ToString() : r.data;
                oper.Phone = mobile;
                string code = i.ContainsKey("Code") ? i["Code"]?.ToString() : null;
                var smsType = SmsType.Unknown;
                if (i.ContainsKey("ActivityType"))
                {
                    smsType = (SmsType)Enum.Parse(typeof(SmsType), i["ActivityType"]?.ToString());
                }
                else
                    smsType = SmsType.ActivityRegister;
                if (string.IsNullOrWhiteSpace(code))
                {
                    response.Mesg = "未填写验证码";
                    return response;
                }
                //校验验证码 返回结果 (验证码验证成功)
                Result result_validate = ValidateSmsCodeLogic(code, "", oper, smsType);
                if (result_validate != null && result_validate.ret == 200)
                {
                    response.Code = 200;
                    response.Mesg = result_validate.msg;
                }

                else
                {
                    // As in ValidateNullPwdSmsCode, only a ret of 300 changes the response code on
                    // failure.
                    if (result_validate.ret == 300)
                        response.Code = 300;
                    response.Mesg = result_validate.msg;
                }

            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                WriteLog(ex, "ValidateNullPwdSmsCodeV4异常");
            }
            return response;
        }
    }
}
