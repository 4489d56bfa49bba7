/*
 * Provides cashier endpoints that send withdrawal SMS codes, set or reset the wallet payment
 * password, update the wallet payment account, and turn pay records into a DataTable. Each
 * endpoint reads request.Data into a typed parameter object and starts with a Code 400 response,
 * which becomes 200 only after every check and service call succeeds. The two SMS endpoints share
 * one sequence: find the phone, then check an optional payment password, then send the code. The
 * password is decrypted with a key taken from the request headers. A CustomException's message is
 * returned as is, while other exceptions are also logged.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Go.Wallet.Api.Models;
using Go.Wallet.WcfHelper;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Enum;
using SoltaLin.User.Service.WcfHelper;
using Go.Wallet.Model;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.View;
using Go.Wallet.Api.Common;
using Go.Log.Core;
using System.Data;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.Assist;
using System.Web.Http.Cors;
using System.Web;
using SoltaLin.NetFrameWork.Common.Encrypt;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core.AOP;
using SoltaLin.NetFrameWork.Common.Write;

namespace Go.Wallet.Api.Controllers
{
    public partial class CashierController : BaseController
    {
        /// <summary>
        /// 提现验证
        /// </summary>
        /// <param name="request"></param>
        [HttpPost]
        public Response SendWithdrawSmsCode([FromBody] Request request)
        {
            // The response is a failure until the last step, so every early return and every
            // caught exception leaves Code at 400.
            var result = new Response { Code = 400 };
            string phone = null;
            try
            {
                // A missing graphic captcha key or answer stops the request before any wallet or
                // SMS service is called.
                var param = request.Data.DeserializeObject<SendSmsCodeParamV3>();
                if (param == null || string.IsNullOrWhiteSpace(param.GraphicCodeKey) || string.IsNullOrWhiteSpace(param.GraphicCode))
                {
                    result.Mesg = "缺少参数";
                    return result;
                }
                // The graphic code is checked before the wallet lookup, so a wrong captcha never
                // reaches the SMS service.
                if (!UserUtility.ValidateValidateCode(param.GraphicCodeKey, param.GraphicCode))
                {
                    result.Mesg = "图形验证码输入错误";
                    return result;
                }
                // The wallet and phone come from the calling user, not from the request body, so
                // this endpoint can only send to the caller's own phone.
                var userResult = GetWalletIdAndPhone();
                if (!userResult.IsSucceed)
                {
                    result.Mesg = userResult.Message;
                    return result;
                }
                phone = userResult.Data.Phone;
                // The payment password check is optional here; with no PayPassword the SMS is sent
                // after only the captcha and user checks.
                if (!string.IsNullOrWhiteSpace(param.PayPassword))
                {
                    // The decryption key is the WalletKey header cut to at most 32 characters; for
                    // example, a 40-character header keeps its first 32. With no WalletKey, the
                    // first 32 characters of the Authorization header are used instead.
                    var walletKey = HttpContext.Current.Request.Headers["WalletKey"];
                    if (walletKey.IsNullOrEmpty())
                    {
                        walletKey = HttpContext.Current.Request.Headers["Authorization"].Substring(0, 32);
                    }
                    else
                    {
                        walletKey = walletKey?.Length > 32 ? walletKey?.Substring(0, 32) : walletKey;
                    }
                    // PayPassword arrives encrypted with the same header-derived key the client
                    // holds, and it is decrypted before the wallet service validates it.
                    var pass = AES.Decrypt(param.PayPassword, walletKey);
                    var validateResult = WalletManageHelper.ValidatePayPassword(userResult.Data.walletId, pass);
                    if (!validateResult.IsSucceed)
                    {
                        result.Mesg = validateResult.Message;
                        return result;
                    }
                    // IsSucceed only reports whether the validation call itself worked, while Data
                    // holds the verdict, so a successful call can still mean a wrong password.
                    if (!validateResult.Data)
                    {
                        result.Mesg = "支付密码错误";
                        return result;
                    }
                }
                var smsParam = new SendSmsCodeParamSMSApi();
                smsParam.Phone = phone;
                // The SMS is sent only after any supplied payment password has matched, so a wrong
                // password never triggers a message.
                var res = BusesCommon.SendSmsCode(smsParam);
                if (!res.IsSucceed)
                {
                    result.Mesg = res.Message;
                    return result;
                }
                result.Code = 200;
            }
            catch (CustomException ex)
            {
                // Business rule failures return only their message; no log entry is written.
                result.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged with the raw request data and the failed response,
                // and the exception message is also returned to the caller.
                result.Mesg = ex.Message;
                Go.Log.Core.Log.LogManager.Exception(ex, "SendSmsCode", request.Data, result);
            }
            return result;
        }

        /// <summary>
        /// 根据钱包ID发送提现短信验证码
        /// </summary>
        /// <param name="request"></param>
        [HttpPost]
        public Response GetNotarizeWithdrawalKey([FromBody] Request request)
        {
            // Unlike SendWithdrawSmsCode, this endpoint takes the wallet from the body and skips
            // the graphic captcha. It relies on the ownership check below instead.
            var result = new Response { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<SendSmsCodeParamV3>();
                if (param == null || string.IsNullOrWhiteSpace(param.WalletId))
                {
                    result.Mesg = "缺少参数";
                    return result;
                }
                // The ownership check runs before any wallet data is read, so another user's
                // wallet ID cannot be used to send an SMS to that wallet's phone.
                if (!IsCallersWallet(param.WalletId))
                    throw new CustomException("无权操作该钱包");
                var view = WalletManageHelper.QueryAssetsView(param.WalletId);
                // A wallet with no phone on record ends here with a message that includes the
                // wallet ID, before any password check.
                if (view == null || view?.Data?.Phone == null)
                {
                    result.Mesg = $"查询异常或手机号查询异常,钱包id:{param.WalletId}未维护手机！";
                    return result;
                }
                var phone = view.Data.Phone;
                // The same optional password gate as SendWithdrawSmsCode, but validated against
                // the wallet ID from the request body.
                if (!string.IsNullOrWhiteSpace(param.PayPassword))
                {
                    var walletKey = HttpContext.Current.Request.Headers["WalletKey"];
                    if (walletKey.IsNullOrEmpty())
                    {
                        walletKey = HttpContext.Current.Request.Headers["Authorization"].Substring(0, 32);
                    }
                    else
                    {
                        walletKey = walletKey?.Length > 32 ? walletKey?.Substring(0, 32) : walletKey;
                    }
                    var pass = AES.Decrypt(param.PayPassword, walletKey);
                    var validateResult = WalletManageHelper.ValidatePayPassword(param.WalletId, pass);
                    if (validateResult.IsSucceed == false)
                    {
                        result.Mesg = validateResult.Message;
                        return result;
                    }
                    if (validateResult.Data == false)
                    {
                        result.Mesg = "支付密码错误";
                        return result;
                    }
                }
                var smsParam = new SendSmsCodeParamSMSApi();
                smsParam.Phone = phone;
                // The code goes to the phone stored on the wallet, never to a number from the
                // request.
                var res = BusesCommon.SendSmsCode(smsParam);
                if (!res.IsSucceed)
                {
                    result.Mesg = res.Message;
                    return result;
                }
                result.Code = 200;
            }
            catch (CustomException ex)
            {
                result.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                result.Mesg = ex.Message;
                Go.Log.Core.Log.LogManager.Exception(ex, "SendSmsCode", request.Data, result);
            }
            return result;
        }

        /// <summary>
        /// 修改钱包账户
        /// </summary>
        /// <param name="request"></param>
        [HttpPost]
        public Response NewSetPaymentAccount([FromBody] Request request)
        {
            // The wallet comes from the operation context, not from the request body.
            var result = new Response { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<MPaymentAccount>();
                // The sign status is always forced to Sign, whatever the client sent.
                param.SignStatus = SignStatus.Sign;
                var walletOperation = GetOperationV3();
                if (string.IsNullOrWhiteSpace(walletOperation.WalletId))
                {
                    // This message is only reached when WalletId is blank, and in that case the
                    // condition always picks the first text.
                    result.Mesg = string.IsNullOrWhiteSpace(walletOperation.WalletId) ? "获取钱包账户失败" : "获取钱包ID失败";
                    return result;
                }
                var data = WalletManageHelper.NewSetPaymentAccount(param, walletOperation);
                if (data == null)
                {
                    result.Code = 400;
                    result.Mesg = "查询异常";
                    return result;
                }
                // The service's success flag decides the status code, and its message is passed
                // through in both cases.
                result.Code = data.IsSuccessed ? 200 : 400;
                result.Mesg = data?.Message;
            }
            catch (Exception ex)
            {
                result.Mesg = ex.Message;
                Go.Log.Core.Log.LogManager.Exception(ex, $"修改钱包账户信息异常");
            }
            return result;
        }

        /// <summary>
        /// 设置钱包支付密码
        /// </summary>
        /// <param name="request"></param>
        [HttpPost]
        public Response SetWalletPayPassword([FromBody] Request request)
        {
            // Only a CustomException sets a message; any other exception is logged and the initial
            // 400 response goes back with no message.
            var result = new Response { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<Go.Wallet.Api.Models.SetWalletPayPasswordParam>();
                if (param == null || string.IsNullOrWhiteSpace(param.WalletId) || string.IsNullOrWhiteSpace(param.PayPassword))
                {
                    throw new CustomException("参数错误");
                }
                // Ownership is checked before the password is written, so a caller can only set
                // the password on their own wallet.
                if (!IsCallersWallet(param.WalletId))
                    throw new CustomException("无权操作该钱包");
                var res = WalletManageHelper.SetWalletPayPassword(param.WalletId, param.PayPassword);
                // GetResponse replaces the whole response, so its code and message come from the
                // service result.
                result = GetResponse(res);
            }
            catch (CustomException ex)
            {
                result.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "设置钱包支付密码异常");
            }
            return result;
        }

        /// <summary>
        /// 验证短信验证码并设置钱包支付密码
        /// </summary>
        /// <param name="request"></param>
        [HttpPost]
        public Response ValidateSmsCode([FromBody] Request request)
        {
            // Sets the password only after an SMS code is verified against the wallet's stored
            // phone, with no ownership check beyond that.
            var result = new Response { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<ValidateSmsCodeParam>();
                // The phone and SMS code are not part of this check; a missing phone fails the
                // comparison below instead.
                var isError = param == null || string.IsNullOrWhiteSpace(param.WalletId) || string.IsNullOrWhiteSpace(param.PayPassword);
                if (isError)
                {
                    throw new CustomException("参数错误");
                }
                var view = WalletManageHelper.QueryAssetsView(param.WalletId);
                var walletPhone = view?.Data?.Phone;
                // The phone in the request must exactly match the one stored on the wallet
                // (case-sensitive string equality). A mismatch gives the same message as a wrong
                // code, so the caller cannot tell which check failed.
                if (string.IsNullOrWhiteSpace(walletPhone) || !string.Equals(param.Phone, walletPhone))
                {
                    throw new CustomException("短信验证码错误");
                }
                // The code is checked for the SetPayPassword SMS type, so codes issued for other
                // purposes are not accepted here.
                var isCorrect = UserHelper.IsValidateCodeCorrect(walletPhone, param.SmsCode, SoltaLin.NetFrameWork.Enum.SmsType.SetPayPassword);
                if (!isCorrect)
                {
                    throw new CustomException("短信验证码错误");
                }
                // The password is only written after both the phone match and the code check have
                // passed.
                var res = WalletManageHelper.SetWalletPayPassword(param.WalletId, param.PayPassword);
                result = GetResponse(res);
            }
            catch (CustomException ex)
            {
                result.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "设置钱包支付密码异常");
            }
            return result;
        }

        /// <summary>
        /// 忘记密码[重置交易密码]
        /// </summary>
        /// <param name="request"></param>
        [HttpPost]
        public Response SetPaymentPassword([FromBody] Request request)
        {
            var result = new Response { Code = 400 };
            try
            {
                var param = request.Data.DeserializeObject<PasswordUpdateView>();
                // CompanyId must be positive; zero or a negative value ends the request before any
                // wallet lookup.
                if (param == null || param.CompanyId <= 0)
                {
                    result.Mesg = "参数错误";
                    return result;
                }
                // The company ID and business type map to an external account ID, which is then
                // used to look up the wallet.
                var outAccountId = GetWalletOutAccountByCompanyId(param.CompanyId, param.BizType, null);
                var walletOperation = GetOperation();
                var wallet = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(outAccountId, new MWalletOperation());
                // Checks both the mapped account ID and the wallet ID, and the message says which
                // one was missing.
                if (string.IsNullOrWhiteSpace(outAccountId) || string.IsNullOrWhiteSpace(wallet.Result.ID))
                {
                    result.Mesg = string.IsNullOrWhiteSpace(outAccountId) ? "获取钱包账户失败" : "获取钱包ID失败";
                    return result;
                }
                // The phone, new password and validation code go to the wallet service together,
                // which decides whether the reset is allowed.
                var outputResult = WalletManageHelper.SetWalletPaymentPassword(wallet.Result.ID, param.Phone, param.NewPassWord, param.ValidateCode, walletOperation);
                if (outputResult == null)
                {
                    result.Code = 400;
                    result.Mesg = "修改异常";
                    return result;
                }
                // A non-null result sets the status from its success flag and passes its message
                // back.
                result.Code = outputResult.IsSuccessed ? 200 : 400;
                result.Mesg = outputResult?.Message;
            }
            catch (Exception ex)
            {
                result.Mesg = ex.Message;
                Go.Log.Core.Log.LogManager.Exception(ex, $"重置密码异常");
            }
            return result;
        }

        /// <summary>
        /// Builds a table with one string column per displayed field, so every value is formatted
        /// as text before it is added.
        /// </summary>
        private DataTable CreateNewTable(List<MainOfficePayRecordView> data)
        {
            DataTable dt = new DataTable("dataTable");

            // These column names are also the keys used in the row loop below, so renaming a
            // column means changing both places.
            dt.Columns.Add("交易日期", typeof(string));
            dt.Columns.Add("业务线", typeof(string));
            dt.Columns.Add("钱包订单号", typeof(string));
            dt.Columns.Add("三方订单号", typeof(string));
            dt.Columns.Add("业务订单号", typeof(string));
            dt.Columns.Add("用户名称", typeof(string));
            dt.Columns.Add("用户账号", typeof(string));
            dt.Columns.Add("钱包账号", typeof(string));
            dt.Columns.Add("金额(元)", typeof(string));
            dt.Columns.Add("支付方式", typeof(string));
            dt.Columns.Add("交易类型", typeof(string));
            dt.Columns.Add("交易对方", typeof(string));
            dt.Columns.Add("交易状态", typeof(string));
            dt.Columns.Add("备注", typeof(string));

            // An empty list gives a table with headers only and no rows.
            foreach (var item in data)
            {
                var row = dt.NewRow();
                // The date uses a 24-hour clock with seconds, such as 2023-01-05 14:03:09 rather
                // than 2:03 PM.
                row["交易日期"] = item.TradeTime.ToString("yyyy-MM-dd HH:mm:ss");
                // The numeric BusinessCode is cast to the BusinessChinaCode enum and written as
                // the member name. A value with no matching member prints as its number.
                row["业务线"] = ((BusinessChinaCode)item.BusinessCode).ToString();
                row["钱包订单号"] = item.TradeNo;
                row["三方订单号"] = item.InterfaceOrderNo;
                row["业务订单号"] = item.OutOrderNo;
                row["用户名称"] = item.PayeeOtherAccountName;
                row["用户账号"] = item.OutLoginId;
                row["钱包账号"] = item.PayeeOtherOutAccount;
                // Shows up to four decimal places and drops trailing zeros: 12.50 becomes "12.5",
                // 3.0000 becomes "3", and 1.23456 rounds to "1.2346".
                row["金额(元)"] = item.TradeAmount.ToString("0.####");
                row["支付方式"] = item.PayChannel.ToString();
                // The trade type is written as the text GetEnumDescription returns, while pay
                // channel and status use their enum names.
                row["交易类型"] = GetEnumDescription(item.TradeType);
                row["交易对方"] = item.PayeeWalletId;
                row["交易状态"] = item.TradeStatus.ToString();
                row["备注"] = item.Remark;
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
