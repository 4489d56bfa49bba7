/*
 * Exposes two cashier endpoints that both answer with a Response that starts at code 400 and only
 * becomes 200 on a successful service call; exceptions are logged and answered with that 400. The
 * wallet-key endpoint resolves a Redis key to a wallet id, signs a URL request with the shop's RSA
 * private key, calls the wallet service and returns part of the returned URL. The payment endpoint
 * forwards deserialized cashier payment data to the wallet helper and relays its result.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using System.Text.RegularExpressions;
using SoltaLin.NetFrameWork.Common.Code;
using Go.Log.Core;
using Go.Log.Core.Log;

using SoltaLin.NetFrameWork.Common.Extension;
using Go.Wallet.Model;
using Go.Wallet.Model.View;
using Go.Wallet.Api.Models;
using Go.Wallet.Api.Common;
using Go.Wallet.WcfHelper;
using SoltaLin.NetFrameWork.Common.Encrypt;
using Go.Log.Core.AOP;
using ArxOne.MrAdvice.Annotation;


namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 收银台
    /// </summary>
    public partial class CashierController : BaseController
    {
        #region --获取钱包WalletKey--
        /// <summary>
        /// 获取钱包url
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [ExecutionPoint]
        [HttpPost]
        public Response GetWalletUrl([FromBody] Request request)
        {
            // The default message is kept as a prefix, so a failed service call answers "系统异常;"
            // followed by the service's message.
            Response response = new Response() { Code = 400 ,Mesg="系统异常;"};
            try {
                //参数验证
                var param = request.Data.DeserializeObject<dynamic>();
                if (param == null || string.IsNullOrWhiteSpace(param.Key.ToString()))
                {
                    response.Mesg = "入参异常：";
                    return response;
                }
                // The client's key is only a lookup handle; the wallet id itself comes from the
                // Redis entry stored under that key.
                var walletId = RedisHelper.GetRedis<WalletKeyParam>(param.Key.ToString(), RedisConfig.redisWalletConfiguration); //取钱包Id       
                if (walletId == null || walletId?.WalletId == null || walletId?.WalletId == string.Empty)
                {
                    response.Mesg = "获取钱包id异常";
                    return response;

                }
                // Sign is empty while the object is signed, so the signature covers the other
                // fields, and the result is written into Sign afterwards.
                MUrlParam mp = new MUrlParam
                {
                    AppId = Config.GetWxShopAppId(),
                    IsPartner = 0,
                    WalletId = walletId.WalletId,
                    Sign=""
                };
                var sign = RSA.RSASign(mp, Config.GetWxShopAppPriKey());
                mp.Sign = sign;
                //调用钱包服务
                var result = WalletManageHelper.GetWalletUrl(mp.SerializeObject());
                // On failure, Code stays 400 and Data is left unset.
                if (result.IsSucceed)
                {
                    response.Code = 200;
                    response.Mesg = result.Message ?? string.Empty;
                    // Takes the text after the first '=' in the returned URL as the key; a URL
                    // with no '=' throws IndexOutOfRange, which the catch logs and answers 400.
                    response.Data = result.Data.Url.Split('=')[1];
                }
                else
                    response.Mesg +=result.Message;

            } catch (Exception ex) {
                response.Code = 400;
                LogManager.Exception(ex, "获取walletKey异常", request.Data, response.SerializeObject());
            }
            return response;
        }
        #endregion
        #region 验证字符串是否是IP地址 -- bool _IsIpAddress(string ip)
        [ExecutionPoint]
        private bool _IsIpAddress(string ip)
        {
            if (ip == null || ip == string.Empty || ip.Length < 7 || ip.Length > 15)
            {
                return false;
            }

            string pattern = @"^\d{1,3}[\.]\d{1,3}[\.]\d{1,3}[\.]\d{1,3}$";
            Regex validate = new Regex(pattern, RegexOptions.IgnoreCase);
            return validate.IsMatch(ip);
        }
        #endregion

        /// <summary>
        /// 收银台支付
        /// </summary>
        /// <param name="request">参数</param>
        /// <returns></returns>
        [ExecutionPoint]
        [HttpPost]
        public Response Payment([FromBody] Request request)
        {
            
            Response response = new Response() { Code = 400 };
            try
            {
                var data = request.Data.DeserializeObject<MPaymentByCashierInfo>();
                if (data == null)
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                // Any Operation value sent by the client is replaced with a new empty one before
                // the payment call.
                data.Operation = new Model.Assist.MWalletOperation();
                var res = WalletHelper.PaymentByCashier(data);
                LogManager.Info("WalletHelper.PaymentByCashier", data, res);
                // Message and serialized Data are relayed in both outcomes; only the code
                // distinguishes success.
                response.Code = res.IsSucceed ? 200 : 400;
                response.Mesg = res.Message;
                response.Data = res.Data.SerializeObject();
            }
            catch (Exception e)
            {
                // Code keeps its initial 400, so every exception yields 400 with this generic
                // message.
                response.Mesg = "支付失败，请稍后再试";
                LogManager.Exception(e, "收银台支付异常", request.Data, response);
            }
            return response;
        }
    }
}
