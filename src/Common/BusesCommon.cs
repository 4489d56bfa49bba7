/*
 * Calls a gateway's SMS service with a bearer token obtained from the gateway's identity token
 * endpoint, and looks up names by id in a Redis hash. MicroLogin builds the login form from a
 * '^'-separated secret read from Redis and caches the token per account for 30 minutes.
 * SendSmsCode and SMSApiV2 fetch that token, post JSON with it, and on an unauthorized reply force
 * one fresh login and retry once. Each public method reports through a Result whose Message holds
 * the token or reply on success, or error text on failure.
 */
using Go.Log.Core;
using Go.Wallet.Api.Models;
using System;
using System.Collections.Generic;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Redis;
using Go.WechatBusiness.Common;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common;

namespace Go.Wallet.Api.Common
{
    using Log = Go.Log.Core.Log;

    public class BusesCommon
    {
        /// <summary>
        /// Returns every field and value of the Redis hash at key, read through the given
        /// connection config.
        /// </summary>
        public static Dictionary<string, string> GetBussins(string key, RedisConfig con)
        {
            return new RedisHelper().GetAllHash(key, con);
        }

        /// <summary>
        /// Falls back to the id's own text when the dictionary has no entry, so busid 7 with no key
        /// "7" yields "7"; dic must not be null.
        /// </summary>
        public static string QueryBussinsName(Dictionary<string, string> dic, int busid)
        {
            if (dic.ContainsKey(busid.ToString()))
            {

                return dic[busid.ToString()];
            }
            else
            {
                return busid.ToString();
            }
        }

        /// <summary>
        /// type 1 logs in with the account field alone; any other type sends fields 2 and 3 as
        /// account and password. force skips the cache read, but the new token is still cached.
        /// </summary>
        public static Result MicroLogin(int type , bool force = false)
        {
            string account = null;
            string formBody = null;
            string jwtKey = null;
            Result ret = new Result();
            string cachekey = "Token";
            Dictionary<string,object> data = null;
            try
            {
                var secretofJwt = Go.WechatBusiness.Common.Redis.GetRedis<string>("Micro_Wallet_TokenUser", "redisStringConfiguration");
                Log.LogManager.Debug("Back4-2", string.IsNullOrEmpty(secretofJwt));
                if (type == 1)
                {
                    // The secret needs at least two '^' fields here and four in the other branch;
                    // fewer makes the index throw, which the catch turns into a failed Result.
                    account = secretofJwt.Split('^')[0];
                    jwtKey = secretofJwt.Split('^')[1];
                    formBody = string.Format("Client_Secret=CLIENT_SECRET_PLACEHOLDER&client_id=go_account_client&Grant_Type=go_account&account={0}&shopid=0", Uri.EscapeDataString(account));

                }
                else
                {
                    account = secretofJwt.Split('^')[2];
                    jwtKey = secretofJwt.Split('^')[3];
                    formBody = string.Format("Client_Secret=CLIENT_SECRET_PLACEHOLDER&client_id=go_account_pwd_client&Grant_Type=go_account_pwd&account={0}&pwd={1}&shopid=0", Uri.EscapeDataString(account), Uri.EscapeDataString(jwtKey));
                }

                
                
              
                if (!force)
                {
                    
                    // The cache key is "Token" plus the account, so each account keeps its own
                    // token; a hit returns it as Message without any network call.
                    var cacheValue = CacheHelper.GetCache(string.Format( "{0}{1}", cachekey , account))?.ToString();
                    Log.LogManager.Debug("Back4-3", new { cachekey, account }, !cacheValue.IsNullOrEmpty());
                    if (!cacheValue.IsNullOrEmpty())
                    {
                        ret.Message = cacheValue;
                        ret.IsSucceed = true;
                        return ret;
                    }
                }
                string url = string.Format("{0}/IdentityServer/connect/token", Config.WdGatewayUrl);

                data  = HttpHelp.PostForm<Dictionary<string, object>>(url, formBody);

                Log.LogManager.Debug("Back4-5", new { url }, data?.ContainsKey("access_token"));

                // Without access_token the whole response is serialized into Message and IsSucceed
                // stays false.
                if (!data.ContainsKey("access_token"))
                {
                    ret.Message = data.SerializeObject();
                    return ret;
                }
                
                ret.Message = data["access_token"] as string;
                // Cached for 30 minutes, so later non-forced calls reuse this token until it
                // expires.
                CacheHelper.SetCache(string.Format("{0}{1}", cachekey, account), ret.Message, new TimeSpan(0, 30, 0));
            }
            catch (Exception ex)
            {
                Log.LogManager.Exception(ex, "MicroLogin-e", data?.Keys, ret.IsSucceed);
                ret.Message = ex.Message;
                return ret;
            }
            finally
            {
                Log.LogManager.Debug("MicroLogin-d", data?.Keys, ret.IsSucceed);
                
            }
            // Reached only after a fresh token was fetched and cached; the cache-hit and failure
            // paths have already returned.
            ret.IsSucceed = true;
            return ret;
        }

        public static Result SendSmsCode(SendSmsCodeParamSMSApi paramIn)
        {
            Result ret = new Result();
            Dictionary<string, string> headerDic = null;
            string gateway = null;
            bool loginflag = false;
            try
            {
                 // On success MicroLogin's Message is the token itself, which the loop below puts
                 // in the Bearer header.
                 ret = MicroLogin(1);
                if (!ret.IsSucceed)
                {
                    return ret;
                }

                gateway = Config.WdGatewayUrl;

                // Runs at most twice: the first post, and one retry after a forced login when the
                // reply is a failure with ErrorCode 500 and Message "Unauthorized Unauthorized".
                while (true)
                {
                    headerDic = new Dictionary<string, string>() { { "Authorization", string.Format("Bearer {0}", ret.Message) } };
                    ret = HttpHelp.PostJsonWithHeader<Result>(string.Format("{0}/SMSAPI/PhoneSms/SendSmsCode", gateway), paramIn.SerializeObject(), headerDic, "SendSmsCode");

                    var loginTest = ret != null && !ret.IsSucceed && ret.ErrorCode == 500 && ret.Message == "Unauthorized Unauthorized";
                    if (loginflag || !loginTest)
                    {
                        break;
                    }
                    loginflag = true;
                    ret = MicroLogin(1, true);
                }
            }
            catch (Exception ex)
            {
                // ret holds whatever the last step assigned, so the logged value may be the login
                // Result rather than an SMS reply.
                Log.LogManager.Exception(ex, "SendSmsCode-e",paramIn,ret);
                ret.Message = ex.Message;
                ret.IsSucceed = false;
            }
            finally
            {
                Log.LogManager.Debug("SendSmsCode-debug-1",paramIn,ret,new Dictionary<string, Object>() { 
                { "gateway", gateway}
                });

            }
            return ret;

        }

        public static Result CheckPhoneCode(CheckPhoneCodeParam param)
        {
            // Posts to the gateway path /SMSAPI/PhoneSms/CheckPhoneCode through the shared
            // token-and-retry flow.
            return SMSApiV2<CheckPhoneCodeParam>("PhoneSms/CheckPhoneCode", param);
        }

        /// <summary>
        /// url is relative to the gateway's /SMSAPI/ segment, and paramIn is sent as its JSON
        /// serialization. Token handling and the single retry match SendSmsCode.
        /// </summary>
        public static Result SMSApiV2<T>(string url, T paramIn)
        {
            Result ret = new Result();
            Dictionary<string, string> headerDic = null;
            string gateway = null;
            bool loginflag = false;
            try
            {
                ret = MicroLogin(1);
                if (!ret.IsSucceed)
                {
                    return ret;
                }

                gateway = Config.WdGatewayUrl;

                while (true)
                {
                    headerDic = new Dictionary<string, string>() { { "Authorization", string.Format("Bearer {0}", ret.Message) } };
                    ret = HttpHelp.PostJsonWithHeader<Result>(string.Format("{0}/SMSAPI/{1}", gateway, url), paramIn.SerializeObject(), headerDic, "SMSApiV2");

                    var loginTest = ret != null && !ret.IsSucceed && ret.ErrorCode == 500 && ret.Message == "Unauthorized Unauthorized";
                    if (loginflag || !loginTest)
                    {
                        break;
                    }
                    loginflag = true;
                    ret = MicroLogin(1, true);
                }
            }
            catch (Exception ex)
            {
                Log.LogManager.Exception(ex, "SMSApiV2-e", paramIn, ret);
                ret.Message = ex.Message;
                ret.IsSucceed = false;
            }
            finally
            {
                Log.LogManager.Debug("SMSApiV2-debug-1", paramIn, ret, new Dictionary<string, Object>() {
                { "gateway", gateway}
                });

            }
            return ret;

        }

       
    }
}
