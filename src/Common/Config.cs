/*
 * Resolves runtime settings, each read fresh on every call. A non-empty app config value wins;
 * otherwise most getters fall back to a Redis string in the system-parameter configuration, and a
 * few end with a built-in default. Nothing is cached, so a Redis change takes effect on the next
 * read.
 */
using SoltaLin.NetFrameWork.Common.Extension;
using Go.WechatBusiness.Common;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Go.Wallet.Api.Common
{
    public class Config
    {
        public static string RedisUserConfiguration = "redisUserConfiguration";
        public static string RedisSysParamConfiguration = "redisStringConfiguration";

        /// <summary>
        /// An app id that is present but not numeric makes Convert.ToInt32 throw; only when both
        /// sources are empty does it return 4.
        /// </summary>
        public static int GetWxShopAppId()
        {
            string wxshopAppId = ConfigurationManager.AppSettings["WxShopAppId"] ?? "";

            if (wxshopAppId.IsNullOrEmpty())
            {
                wxshopAppId = Redis.GetRedis<string>("WechatBusiness_PayNotify_AppId", RedisSysParamConfiguration);
            }

            if (!wxshopAppId.IsNullOrEmpty())
            {
                return Convert.ToInt32(wxshopAppId);
            }
            return 4;
        }

        /// <summary>
        /// No Redis step here: an empty setting goes straight to the built-in key.
        /// </summary>
        public static string GetWxShopAppPriKey()
        {
            string key = ConfigurationManager.AppSettings["WxShopAppPriKey"] ?? "";

            if (!key.IsNullOrEmpty())
            {
                return key;
            }
            return "WX_SHOP_APP_PRIVATE_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Parses "key,value|key,value" into a map. Example: "a,12|b,x|c" gives {a: 12}, since
        /// "b,x" fails int parsing and "c" has no comma. A repeated key makes Add throw, and the
        /// catch then returns the built-in three-entry map instead.
        /// </summary>
        public static Dictionary<string, int> GetSecretAccountTypeMap()
        {
            Dictionary<string, int> retDic = new Dictionary<string, int>();
            try
            {
                string dataStr = ConfigurationManager.AppSettings["Wallet_SecretAccountTypeMap"] ?? "";
                if (dataStr.IsNullOrEmpty())
                {
                    dataStr = Redis.GetRedis<string>("Wallet_SecretAccountTypeMap", RedisSysParamConfiguration);
                }
                if (dataStr.IsNullOrEmpty())
                {
                    // Only reached when both sources are empty; it uses the same three pairs as
                    // the catch fallback.
                    dataStr = "WX_APPID_PLACEHOLDER_1,12" + "|"+ "WX_APPID_PLACEHOLDER_2,11" + "|" + "WX_APPID_PLACEHOLDER_3,8";
                }
                var strData = dataStr.Split('|');
                if (strData?.Length > 0)
                {
                    foreach (var strOne in strData)
                    {
                        var strOneSplit = strOne.Split(',');
                        if (strOneSplit.Length < 2)
                        {
                            continue;
                        }
                        var key = strOneSplit[0];
                        var val = strOneSplit[1];
                        var intVal = 0;
                        if (int.TryParse(val, out intVal))
                        {
                            retDic.Add(key, intVal);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return new Dictionary<string, int>() {
                    { "WX_APPID_PLACEHOLDER_1", 12 },
                    { "WX_APPID_PLACEHOLDER_2", 11 },
                    { "WX_APPID_PLACEHOLDER_3", 8 }
                };
            }

            return retDic;
        }

        /// <summary>
        /// Unlike the id getter there is no default here: whatever Redis returns is passed back as
        /// is.
        /// </summary>
        public static string GetAdminPassword()
        {
            string password = ConfigurationManager.AppSettings["AdminPassword"] ?? "";

            if (password.IsNullOrEmpty())
            {
                password = Redis.GetRedis<string>("Wallet_AdminPasswordForAdjust", RedisSysParamConfiguration);
            }
            return password;
        }

        public static string GetAdminPhone()
        {
            string password = ConfigurationManager.AppSettings["AdminPhone"] ?? "";

            if (password.IsNullOrEmpty())
            {
                password = Redis.GetRedis<string>("Wallet_AdminPhoneForAdjust", RedisSysParamConfiguration);
            }
            return password;
        }

        /// <summary>
        /// Read on every access, so MicroLogin, SendSmsCode and SMSApiV2 each resolve the gateway
        /// again per call.
        /// </summary>
        public static string WdGatewayUrl
        {
            get
            {

                string url = ConfigurationManager.AppSettings["WdGatewayUrl"] ?? string.Empty;

                if (url.IsNullOrEmpty())
                {
                    url = Redis.GetRedis<string>("Micro_Wallet_GatewayUrl", RedisSysParamConfiguration);
                }
                return url;
            }
        }

        
    }
}
