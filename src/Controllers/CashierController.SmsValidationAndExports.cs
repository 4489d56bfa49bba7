/*
 * Builds DataTable exports from two kinds of payment record lists, checks SMS codes (and in some
 * endpoints the pay password) for wallet requests, serves the business-line map, and finds the
 * client IP from proxy headers. Each validation endpoint starts with a BadRequest code and sets
 * 200 only after every check passes, so an early return or a caught exception always leaves a
 * failure code. A CustomException puts its text into Mesg for the caller. Any other exception is
 * logged and leaves Mesg empty. The second Export overload and Business both call GetBussins,
 * which is defined in the other part of this partial class and returns the business-line
 * id-to-name map.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using SoltaLin.User.Service.WcfHelper;
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Models;
using Go.Wallet.WcfHelper;
using Go.Wallet.Model;
using Go.Wallet.Api.Common;
using SoltaLin.NetFrameWork.Common.Write;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.Enums;
using SoltaLin.NetFrameWork.Common.Encrypt;
using Go.Wallet.Model.View;
using System.Data;

namespace Go.Wallet.Api.Controllers
{
  public   partial class CashierController : BaseController
    {
        /// <summary>
        /// Turns each record into one row of a ten-column table in which every cell is a string.
        /// The indexer names used in the loop must match these Add calls exactly, or setting the
        /// cell throws. An empty list gives a table with headers and no rows. A null list throws
        /// when the foreach starts.
        /// </summary>
        private DataTable Export(List<MainOfficePayRecordView> data)
        {
            DataTable dt = new DataTable("dataTable");
            dt.Columns.Add("交易日期", typeof(string));
            dt.Columns.Add("钱包订单号", typeof(string));
            dt.Columns.Add("三方订单号", typeof(string));
            dt.Columns.Add("业务订单号", typeof(string));
            dt.Columns.Add("交易类型", typeof(string));
            dt.Columns.Add("金额（元）", typeof(string));
            dt.Columns.Add("交易状态", typeof(string));
            dt.Columns.Add("业务线", typeof(string));
            dt.Columns.Add("支付方式", typeof(string));
            dt.Columns.Add("备注", typeof(string));

            foreach (var item in data)
            {
                DataRow dr = dt.NewRow();
                // Uses a fixed 24-hour layout to the second, so an afternoon trade shows its hour
                // as 13 to 23, not with an AM/PM marker.
                dr["交易日期"] = item.TradeTime.ToString("yyyy-MM-dd HH:mm:ss");
                dr["钱包订单号"] = item.TradeNo;
                dr["三方订单号"] = item.InterfaceOrderNo;
                dr["业务订单号"] = item.OutOrderNo;
                // The trade type goes through GetEnumDescription, while status and pay channel
                // below are written with plain ToString.
                dr["交易类型"] = GetEnumDescription(item.TradeType);
                // The format "0.####" drops trailing zeros and keeps at most four decimals. So
                // 12.5000 becomes "12.5", 3 becomes "3" and 1.23456 rounds to "1.2346".
                dr["金额（元）"] = item.TradeAmount.ToString("0.####");
                dr["交易状态"] = (item.TradeStatus).ToString();
                // BusinessCode is cast to BusinessChinaCode, so the cell shows the enum member
                // name. A code with no matching member prints as its plain number.
                dr["业务线"] = ((BusinessChinaCode)item.BusinessCode).ToString();
                dr["支付方式"] = (item.PayChannel).ToString();
                dr["备注"] = item.Remark;
                dt.Rows.Add(dr);
            }
            return dt;
        }




        /// <summary>
        /// 验证新账号联系人信息上传接口
        /// </summary>
        /// <returns></returns>
        [ApiAuthencation]
        [HttpPost]
        public Response ValidateV2SmsUploadCode([FromBody]Request request)
        {
            // Starts as BadRequest. Only the last line of the try block raises it to 200, so any
            // throw on the way keeps the failure code.
            Response response = new Response();
            response.Code = (int)Code.BadRequest;
            try
            {
                ValidateSmsCodeParam model = request.Data.DeserializeObject<ValidateSmsCodeParam>();
                // Phone and SmsCode are both required. Missing either one goes to the
                // CustomException handler, which returns the message with the code still
                // BadRequest.
                if (model == null || string.IsNullOrWhiteSpace(model.Phone) || string.IsNullOrWhiteSpace(model.SmsCode))
                {
                    throw new CustomException("缺少参数");
                }
                // The code is checked under the NullPwdSmsCode SMS type, the same type that
                // ValidateNullPwdSmsCodeV2 uses.
                bool isCodeCorrect = UserHelper.IsValidateCodeCorrect(model.Phone, model.SmsCode, SoltaLin.NetFrameWork.Enum.SmsType.NullPwdSmsCode);
                if (!isCodeCorrect)
                {
                    throw new CustomException("短信验证码错误");
                }
                response.Code = 200;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged with the serialized request. The caller gets
                // BadRequest with no message.
                LogService.WriteLog(ex, "查询提现账号信息异常，信息：" + request.SerializeObject());
            }
            return response;
        }

        /// <summary>
        /// 验证无密码短信
        /// </summary>
        /// <returns></returns>
        [ApiAuthencation]
        [HttpPost]
        public Response ValidateNullPwdSmsCodeV2([FromBody]Request request)
        {
            Response response = new Response();
            response.Code = (int)Code.BadRequest;
            try
            {
                ValidateSmsCodeParam model = request.Data.DeserializeObject<ValidateSmsCodeParam>();
                // Unlike the upload check, this one also needs WalletId and the encrypted
                // PayPassword. All four fields must be non-blank before any service is called.
                if (model == null || string.IsNullOrWhiteSpace(model.WalletId) || string.IsNullOrWhiteSpace(model.PayPassword) ||
                    string.IsNullOrWhiteSpace(model.Phone) || string.IsNullOrWhiteSpace(model.SmsCode))
                {
                    throw new CustomException("缺少参数");
                }
                // The SMS code is checked before the password, so a wrong code ends the request
                // without the pay password ever being decrypted.
                bool isCodeCorrect = UserHelper.IsValidateCodeCorrect(model.Phone, model.SmsCode, SoltaLin.NetFrameWork.Enum.SmsType.NullPwdSmsCode);
                if (!isCodeCorrect)
                {
                    throw new CustomException("短信验证码错误");
                }
                // The AES key for the pay password comes from the WalletKey header. When that
                // header is missing or empty, the first 32 characters of the Authorization header
                // are used instead.
                var token = HttpContext.Current.Request.Headers["WalletKey"];
                if (token.IsNullOrEmpty())
                {
                    // An Authorization header shorter than 32 characters, or missing, makes this
                    // line throw. The generic catch then returns BadRequest with no message.
                    token = HttpContext.Current.Request.Headers["Authorization"].Substring(0, 32);
                }
                // The client must encrypt PayPassword with this same header-derived key. The
                // decrypted text is what is passed to ValidatePayPassword.
                string payPassword = AES.Decrypt(model.PayPassword, token);
                var result = WalletManageHelper.ValidatePayPassword(model.WalletId, payPassword);
                // IsSucceed false means the check could not be made, and the service message is
                // returned. IsSucceed true with Data false is the plain wrong-password case.
                if (!result.IsSucceed)
                {
                    throw new CustomException(result.Message);
                }
                if (!result.Data)
                {
                    throw new CustomException("支付密码错误");
                }
                response.Code = 200;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "查询提现账号信息异常，信息：" + request.SerializeObject());
            }
            return response;
        }

        /// <summary>
        /// 验证无密码短信V3
        /// </summary>
        /// <returns></returns>
        [ApiAuthencation]
        [HttpPost]
        public Response ValidateNullPwdSmsCodeV3([FromBody]Request request)
        {
            // V3 ends early by setting Mesg and returning instead of throwing. Even so, the
            // finally block's debug log still runs on every exit, including those returns.
            Response response = new Response();
            response.Code = (int)Code.BadRequest;
            // Declared outside the try block so the catch and finally logs can report whatever had
            // been reached. Both stay null if the request fails before the wallet lookup.
            string walletId = null;
            string phone = null;
            try
            {
                ValidateSmsCodeParamV3 model = request.Data.DeserializeObject<ValidateSmsCodeParamV3>();
                if (model == null || string.IsNullOrWhiteSpace(model.SmsCode))
                {
                    response.Mesg = "缺少参数SmsCode或PayPassword";
                    return response;
                }
                // PayPassword is required only when ValidateType is not phone, which is the case
                // where the request goes on to set the pay password.
                if (model.ValidateType != ValidateTypeEnum.phone && string.IsNullOrWhiteSpace(model.PayPassword))
                {
                    response.Mesg = "缺少参数PayPassword";
                    return response;
                }
                // The wallet id comes from WalletV2, not from the request body. A null WalletV2
                // gives null here, and the request stops at the next check.
                walletId = WalletV2?.ID;
                if(walletId.IsNullOrEmpty())
                {
                    response.Mesg = "钱包id读取失败";
                    return response;
                }
                // The phone used for the SMS check is the one stored on the wallet's assets view,
                // so the request body cannot choose which number is checked.
                var assetsView = WalletManageHelper.QueryAssetsView(walletId);
                if (assetsView == null)
                {
                    response.Mesg = "查询异常";
                    return response;
                }
                // The null-conditional chain covers a null Data as well as a null Phone. Both give
                // the same phone lookup error.
                if (assetsView?.Data?.Phone == null)
                {
                    response.Mesg = "手机号查询异常";
                    return response;
                }
                phone = assetsView.Data.Phone;
                CheckPhoneCodeParam checkPhoneCodeParam = new CheckPhoneCodeParam();
                checkPhoneCodeParam.Code = model.SmsCode;
                checkPhoneCodeParam.Phone = assetsView.Data.Phone;
                // On failure, the service's own message is added after the fixed SMS-error text.
                var checkPhoneCode = BusesCommon.CheckPhoneCode(checkPhoneCodeParam);
                if (!checkPhoneCode.IsSucceed)
                {
                    response.Mesg = string.Format("短信验证码错误,{0}", checkPhoneCode.Message);
                    return response;
                }

                //设置支付密码
                if (model.ValidateType != ValidateTypeEnum.phone)
                {
                    var setPasswordResult = WalletManageHelper.SetWalletPayPassword(walletId, model.PayPassword);
                    response = GetResponse(setPasswordResult);

                }
                else
                    response.Code = 200;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                // The exception is logged with the wallet id, the current response and the phone.
                // The response goes back with whatever code it held when the throw happened.
                Go.Log.Core.Log.LogManager.Exception(ex, "ValidateNullPwdSmsCodeV3-e", walletId, response, new Dictionary<string, object>() { { "phone", phone } });
            }
            finally
            {
                // Runs for every outcome, success, early return or exception, so each call leaves
                // one debug entry.
                Go.Log.Core.Log.LogManager.Debug("ValidateNullPwdSmsCodeV3-d", walletId, response, new Dictionary<string, object>() { { "phone", phone } });
            }
            return response;
        }


        /// <summary>
        /// 验证无密码短信V4
        /// </summary>
        /// <returns></returns>
        [ApiAuthencation]
        [HttpPost]
        public Response ValidateNullPwdSmsCodeV4([FromBody]Request request)
        {
            // Follows the same flow as ValidateNullPwdSmsCodeV3, except that the wallet id is read
            // from the request body. For that reason WalletId is required next to SmsCode.
            Response response = new Response();
            response.Code = (int)Code.BadRequest;
            string walletId = null;
            string phone = null;
            try
            {
                ValidateSmsCodeParamV4 model = request.Data.DeserializeObject<ValidateSmsCodeParamV4>();
                if (model == null || string.IsNullOrWhiteSpace(model.SmsCode)|| string.IsNullOrWhiteSpace(model.WalletId))
                {
                    response.Mesg = "缺少参数SmsCode或PayPassword或walletId";
                    return response;
                }
                if (model.ValidateType != ValidateTypeEnum.phone && string.IsNullOrWhiteSpace(model.PayPassword))
                {
                    response.Mesg = "缺少参数PayPassword";
                    return response;
                }
                walletId = model.WalletId;
                if (walletId.IsNullOrEmpty())
                {
                    response.Mesg = "钱包id读取失败";
                    return response;
                }
                var assetsView = WalletManageHelper.QueryAssetsView(walletId);
                if (assetsView == null)
                {
                    response.Mesg = "查询异常";
                    return response;
                }
                // As in V3, the SMS code is checked against the phone on record for the wallet,
                // not a phone from the request.
                if (assetsView?.Data?.Phone == null)
                {
                    response.Mesg = "手机号查询异常";
                    return response;
                }
                phone = assetsView.Data.Phone;
                CheckPhoneCodeParam checkPhoneCodeParam = new CheckPhoneCodeParam();
                checkPhoneCodeParam.Code = model.SmsCode;
                checkPhoneCodeParam.Phone = assetsView.Data.Phone;
                var checkPhoneCode = BusesCommon.CheckPhoneCode(checkPhoneCodeParam);
                if (!checkPhoneCode.IsSucceed)
                {
                    response.Mesg = string.Format("短信验证码错误,{0}", checkPhoneCode.Message);
                    return response;
                }
                //设置支付密码
                if (model.ValidateType != ValidateTypeEnum.phone)
                {
                    var setPasswordResult = WalletManageHelper.SetWalletPayPassword(walletId, model.PayPassword);
                    response = GetResponse(setPasswordResult);

                }
                else
                    response.Code = 200;
            }
            catch (CustomException ex)
            {
                response.Mesg = ex.Message;
            }
            catch (Exception ex)
            {
                Go.Log.Core.Log.LogManager.Exception(ex, "ValidateNullPwdSmsCodeV3-e", walletId, response, new Dictionary<string, object>() { { "phone", phone } });
            }
            finally
            {
                Go.Log.Core.Log.LogManager.Debug("ValidateNullPwdSmsCodeV3-d", walletId, response, new Dictionary<string, object>() { { "phone", phone } });
            }
            return response;
        }


        /// <summary>
        /// 微信支付宝交易路由总表
        /// </summary>
        /// <returns></returns>
        [ApiAuthencation]
        [HttpPost]
        public Response Business()
        {
            // Returns the business-line id-to-name map that GetBussins reads under this cache key.
            // When the source reports a total of zero, the map is empty.
            Dictionary<string, string> resultList = GetBussins("钱包_wallet_busins", RedisConfig.redisDictionConfiguration);
            return GetResponse(resultList);
        }

        /// <summary>
        /// Builds a thirteen-column bill-detail table. Unlike the other overload, the business-line
        /// column is resolved by id through a map fetched once before the loop. Ids not in the map
        /// get an empty string from QueryBussinsName.
        /// </summary>
        private DataTable Export(List<MBillDetailView> data)
        {
            DataTable dt = new DataTable("dataTable");
            dt.Columns.Add("交易时间", typeof(string));
            dt.Columns.Add("业务线", typeof(string));
            dt.Columns.Add("交易类型", typeof(string));
            dt.Columns.Add("订单号", typeof(string));
            dt.Columns.Add("三方交易号", typeof(string));
            dt.Columns.Add("钱包订单号", typeof(string));
            dt.Columns.Add("金额", typeof(string));
            dt.Columns.Add("现金余额", typeof(string));
            dt.Columns.Add("授信余额", typeof(string));
            dt.Columns.Add("支付方式", typeof(string));
            dt.Columns.Add("业务描述", typeof(string));
            dt.Columns.Add("备注", typeof(string));
            dt.Columns.Add("商户号", typeof(string));
            // Fetched once, outside the loop, so a long list costs one map lookup rather than one
            // per row.
            Dictionary<string, string> bussinsList = GetBussins("钱包_wallet_busins", RedisConfig.redisDictionConfiguration);

            foreach (var item in data)
            {
                DataRow dr = dt.NewRow();
                dr["交易时间"] = item.TradeTime.ToString("yyyy-MM-dd HH:mm:ss");
                dr["业务线"] = QueryBussinsName(bussinsList, item.BusinessCode);
                // Here TradeType and PayChannel are assigned as they come, with no enum
                // description or formatting.
                dr["交易类型"] = item.TradeType;
                dr["订单号"] = item.OutOrderNo;
                dr["三方交易号"] = item.InterfaceOrderNo;
                dr["钱包订单号"] = item.TradeNo;
                // A fixed four decimals keeps amount and balance columns the same width. So 12.5
                // becomes "12.5000" and 3 becomes "3.0000".
                dr["金额"] = item.TradeAmount.ToString("0.0000");
                dr["现金余额"] = item.PayWalletBalance.ToString("0.0000");
                dr["授信余额"] = item.CreditBalance.ToString("0.0000");
                dr["支付方式"] = item.PayChannel;
                dr["业务描述"] = item.BusinessDescription;
                dr["备注"] = item.Remark;
                // The merchant-number column is filled from the record's Sign value.
                dr["商户号"] = item.Sign;
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// 获取Ip
        /// </summary>
        /// <returns></returns>
        private string GetClientIp()
        {
            //获取客户端真实IP。原理是使用.net的提供的HttpContext。

            string result = String.Empty;
            // Tries X-Forwarded-For first, then REMOTE_ADDR, then UserHostAddress, and returns the
            // first non-empty one.
            result = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (result != null && result != String.Empty)
            {
                //可能有代理
                if (result.IndexOf(".") == -1)    //没有"."肯定是非IPv4格式
                    result = null;
                else
                {
                    if (result.IndexOf(",") != -1)
                    {
                        //有",",估计多个代理。取第一个不是内网的IP。
                        result = result.Replace(" ", "").Replace("'", "");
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
                        // No usable public entry was found, so result is cleared and the
                        // connection address below is used.
                        result = null;    //没有可用的外网地址，取连接的IP
                    }
                    else if (IsIPAddress(result)) //代理即是IP格式
                        return result;
                    else
                        result = null;    //代理中的内容 非IP，取IP
                }
            }

            // An empty or cleared forwarded value falls back to the server's REMOTE_ADDR variable.
            if (null == result || result == String.Empty)
                result = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

            // Last resort, used only when REMOTE_ADDR is also empty.
            if (null == result || result == String.Empty)
                result = HttpContext.Current.Request.UserHostAddress;
            return result;
        }
    }
}
