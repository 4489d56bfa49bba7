/*
 * Supplies the shared request context for the wallet API controllers. Each helper reads the
 * current HTTP request headers, mainly Authorization (a logged-in employee token) or WalletKey (a
 * wallet session key), and resolves them through Redis and the user and wallet services. Identity
 * flows from GetEmployee and GetWalletId into the operation builders and the Wallet properties.
 * Those properties try the WalletKey session first, then fall back to an account number computed
 * from the employee. The GetResponse family wraps service results into a Response with a 200 or
 * 400 code and JSON Data, and the paging helpers convert request paging into service paging
 * objects. Every header helper depends on HttpContext.Current, so it can only run inside a
 * request.
 */
using ArxOne.MrAdvice.Annotation;
using Go.Log.Core;
using Go.Log.Core.AOP;
using Go.Log.Service.Model.View;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Response;
using Go.Wallet.WcfHelper;
using Go.WechatBusiness.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Data;
using System.Web.Http;
using System.Security.Cryptography;
using System.Web;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Enum;
using SoltaLin.User.Service.Model;
using SoltaLin.User.Service.Model.Model;
using SoltaLin.User.Service.Model.View;
using SoltaLin.User.Service.WcfHelper;
using SoltaLin.NetFrameWork.Common;
using System.Threading;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// Base class for the wallet API controllers. Its static helpers keep no per-instance state and
    /// read everything from the current request, so derived actions may call them in any order
    /// within a request.
    /// </summary>
    [Go.Log.Core.AOP.RunningLogAttribute]
    public class BaseController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Redis hash key under which bank icons are stored, assigned in the static constructor.
        /// GetBankIcon reads every field of this hash.
        /// </summary>
        public readonly static string BankIconHashId;

        #region 属性
        /// <summary>
        /// 登录redis
        /// </summary>
        public readonly static string UserRedisConnectString;

        /// <summary>
        /// Runs once before the class is first used. It fixes the Redis connection name used by
        /// RalmevanShopId and WapHostUrl, and the bank icon hash key.
        /// </summary>
        static BaseController()
        {
            //登录redis
            UserRedisConnectString = "redisUserConfiguration";
            BankIconHashId = "Wallet_Bank_Icon";
        }

        //当前登录账号对应的公司信息
        public static SupplierManager CompanyInfo
        {
            get
            {
                // Not cached: every read of CompanyInfo queries Redis again. An expression that
                // reads both MerchantID and MerchantName therefore makes two lookups.
                return GetCompanyInfo();
            }
        }

        public static int RalmevanShopId
        {
            get
            {
                // Read from Redis on each access, through the user connection named by
                // UserRedisConnectString.
                return Go.WechatBusiness.Common.Redis.GetRedis<int>("RalmevanShopId", UserRedisConnectString);
            }
        }

        public static string WapHostUrl
        {
            get
            {
                return Go.WechatBusiness.Common.Redis.GetRedis<string>("WapHostUrl", UserRedisConnectString);
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 获取当前登录公司
        /// </summary>
        /// <returns></returns>
        public static SupplierManager GetCompanyInfo()
        {
            // Starts with an empty SupplierManager, so callers get a non-null object with default
            // fields when there is no token or no cached entry.
            SupplierManager output = new SupplierManager();

            var head = HttpContext.Current.Request.Headers;

            var authorization = head["Authorization"];

            // The Authorization header value itself is the Redis hash key, and its supplierManager
            // field holds the company as JSON. This lookup uses Config.RedisUserConfiguration
            // rather than UserRedisConnectString.
            var supplierString = Go.WechatBusiness.Common.Redis.GetHashValue(authorization, "supplierManager", Go.Wallet.Api.Common.Config.RedisUserConfiguration);

            if (!string.IsNullOrWhiteSpace(supplierString))
            {
                output = supplierString.DeserializeObject<SupplierManager>();
            }

            return output;
        }

        /// <summary>
        /// 获取当前登录的雇员
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        protected static Employee GetEmployee(string token = null)
        {
            var head = HttpContext.Current.Request.Headers;
            string headToken = head["Authorization"];
            // The header token wins over the argument, which is used only when Authorization is
            // missing or empty. Null is returned when both are empty. For example, an empty header
            // with token "abc" resolves "abc", while header "x" with token "abc" resolves "x".
            if (string.IsNullOrEmpty(headToken))
            {
                if (token.IsNullOrEmpty())
                {
                    return null;
                }
            }
            else
            {
                token = headToken;
            }

            return UserUtility.GetEmployee(token);
        }

        /// <summary>
        /// 是否钱包类操作员 （不登记用户中心登记，但可以登录系统的员工,如收银人员）
        /// </summary>
        /// <returns></returns>
        protected static bool IsWalletKeyOperator()
        {
            var head = HttpContext.Current.Request.Headers;

            // True only for WalletKey sessions. When an Authorization header is present, the
            // employee login takes priority, so having both headers returns false.
            return head["Authorization"].IsNullOrEmpty() && !head["WalletKey"].IsNullOrEmpty();
        }

        /// <summary>
        /// 是否钱包过期
        /// </summary>
        /// <returns></returns>
        protected static bool LoginExpired()
        {
            var head = HttpContext.Current.Request.Headers;

            // Counts as expired only when neither identity header is present; either one alone
            // keeps the request logged in.
            return head["Authorization"].IsNullOrEmpty() && head["WalletKey"].IsNullOrEmpty();
        }

        /// <summary>
        /// 获取钱包的VipId
        /// </summary>
        /// <returns></returns>
        protected static string GetWalletId(bool getPartner = false, string walletToken = null)
        {
            // An explicit walletToken overrides the header. The WalletKey header is matched
            // case-insensitively by GetValFromHead.
            string walletKey = walletToken ?? GetValFromHead("WalletKey");
            if (string.IsNullOrEmpty(walletKey))
            {
                // Logs and returns null, which lets Wallet and GetOperationV3 fall back to other
                // ways of finding the wallet.
                Go.Log.Core.Log.LogManager.Info("获钱包walletToken为空", new { getPartner = getPartner, walletToken = walletToken }, walletKey);
                return null;
            }
            var redis = new RedisHelper();
            //根据环境配置时间
            var time = redis.GetParmRedis<string>("WebchatBusiness_Wallet_WebUrlExpirationTime", RedisConfig.redisStringConfiguration);
            // Each call renews the WalletKey entry's expiry with the configured value before
            // reading, so an active session keeps living. Double.Parse throws if the setting is
            // missing or not numeric.
            redis.SetExpire(walletKey, Double.Parse(time), RedisConfig.redisWalletConfiguration);
            // getPartner switches the hash field from WalletId to IsPartner, so the same method
            // returns either the wallet id or the partner flag as a string.
            return redis.GetParmRedis<string>(walletKey, getPartner ? "IsPartner" : "WalletId", RedisConfig.redisWalletConfiguration);
        }
        /// <summary>
        /// 获取钱包的VipId
        /// </summary>
        /// <returns></returns>
        protected static dynamic GetWalletIdV2(int type = 2)
        {
            string walletKey = GetValFromHead("WalletKey");
            if (string.IsNullOrEmpty(walletKey))
            {
                Go.Log.Core.Log.LogManager.Info("获钱包WalletKey为空", type, walletKey);
                return null;
            }
            var redis = new RedisHelper();
            //根据环境配置时间
            var time = redis.GetParmRedis<string>("WebchatBusiness_Wallet_WebUrlExpirationTime", RedisConfig.redisStringConfiguration);
            redis.SetExpire(walletKey, Double.Parse(time), RedisConfig.redisWalletConfiguration);
            // type selects the shape of the anonymous result: 0 gives only WalletId, 1 only
            // CompanyID, and any other value (default 2) gives WalletId, CompanyID and Type.
            // Because the return type is dynamic, callers must read only the members that match
            // the type they passed.
            if (type == 0)
            {
                return new
                {
                    WalletId = redis.GetParmRedis<string>(walletKey, "WalletId", RedisConfig.redisWalletConfiguration)
                };
            }
            else if (type == 1)
            {
                return new
                {
                    CompanyID = redis.GetParmRedis<int>(walletKey, "CompanyID", RedisConfig.redisWalletConfiguration)
                };
            }
            else
            {
                return new
                {
                    WalletId = redis.GetParmRedis<string>(walletKey, "WalletId", RedisConfig.redisWalletConfiguration),
                    CompanyID = redis.GetParmRedis<int>(walletKey, "CompanyID", RedisConfig.redisWalletConfiguration),
                    Type = redis.GetParmRedis<int>(walletKey, "Type", RedisConfig.redisWalletConfiguration)
                };

            }

        }

        /// <summary>
        /// 从Header中获取指定的key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GetValFromHead(string key)
        {
            var head = HttpContext.Current.Request.Headers;
            // Scans header names case-insensitively with the current culture, and the first
            // matching name wins.
            if (head != null && head.AllKeys.Any())
            {
                foreach (var s in head.AllKeys)
                {
                    if (string.Equals(s, key, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A present header yields its value or an empty string, while an absent
                        // header yields null, so callers can tell the two apart.
                        return head[s] ?? string.Empty;
                    }
                }
            }

            return null;
        }



        /// <summary>
        /// 提现方式
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        protected string GetStatus(ApplyStatus type)
        {
            // Maps each withdrawal application status to its display text. Any status not listed
            // returns an empty string.
            switch (type)
            {
                case ApplyStatus.Waiting:
                    return "申请中";

                case ApplyStatus.Approved:
                    return "申请成功";

                case ApplyStatus.DisApproved:
                    return "申请被拒绝";
                case ApplyStatus.Revoke:
                    return "撤销申请";
                case ApplyStatus.Lock:
                    return "锁单（申请中）";
            }

            return "";
        }

        /// <summary>
        /// 支付方式
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        protected string GetGatheringTypeV2(int paymentType)
        {
            // Integer form of GetGatheringType that also maps UnionPay. Any code not matched,
            // including undefined values, falls through to the bank card text.
            switch (paymentType)
            {
                case (int)PaymentType.Alipay_H5:
                case (int)PaymentType.Alipay:
                    return "支付宝";

                case (int)PaymentType.Weixin:
                    return "微信";

                case (int)PaymentType.UnionPay:
                    return "易宝";
            }

            return "银行卡";
        }

        /// <summary>
        /// 支付方式
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        protected string GetGatheringType(PaymentType type)
        {
            // Unlike GetGatheringTypeV2, UnionPay is not mapped here, so it is shown as bank card.
            switch (type)
            {
                case PaymentType.Alipay_H5:
                case PaymentType.Alipay:
                    return "支付宝";

                case PaymentType.Weixin:
                    return "微信";
            }

            return "银行卡";
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected Go.Wallet.Api.Models.Response GetResponse(SoltaLin.NetFrameWork.Common.Code.Result result)
        {
            // Code follows IsSucceed (200 or 400), and Data carries the whole Result serialized,
            // message included, not just a payload.
            return new Go.Wallet.Api.Models.Response
            {
                Code = result.IsSucceed ? 200 : 400,
                Mesg = result.Message,
                Data = result.SerializeObject()
            };
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected Go.Wallet.Api.Models.Response GetResponse<T>(T result)
        {
            // Always reports 200 and leaves Mesg unset. An argument whose static type is exactly
            // Result uses the overload above, and the paged overloads below are chosen for
            // QueryResult and MWalletPagedResult arguments.
            return new Go.Wallet.Api.Models.Response
            {
                Code = 200,
                Data = result.SerializeObject()
            };
        }

        /// <summary>
        /// 返回分页结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected Go.Wallet.Api.Models.Response GetResponse<T>(SoltaLin.NetFrameWork.Common.Code.QueryResult<T> result)
        {
            // Requires non-null result and result.Paging; a null here throws before any response
            // is built.
            var pagingResult = new PagingResult
            {
                PageSize = result.Paging.PageSize,
                Total = result.Paging.RowsCount,
                PageIndex = result.Paging.PageIndex,
                Rows = result.Data
            };

            return new Go.Wallet.Api.Models.Response
            {
                Code = 200,
                Data = pagingResult.SerializeObject()
            };
        }

        /// <summary>
        /// 返回分页结果（带合计）
        /// </summary>
        /// <param name="result"></param>
        /// <param name="totalView"></param>
        /// <returns></returns>
        protected Go.Wallet.Api.Models.Response GetResponse<T>(SoltaLin.NetFrameWork.Common.Code.QueryResult<T> result, DetailTotalView totalView)
        {
            // Only the paging counts come from result. Rows is set to totalView, so any rows the
            // client needs must already be inside that view.
            var pagingResult = new PagingResult
            {
                PageSize = result.Paging.PageSize,
                Total = result.Paging.RowsCount,
                PageIndex = result.Paging.PageIndex,
                Rows = totalView
            };

            return new Go.Wallet.Api.Models.Response
            {
                Code = 200,
                Data = pagingResult.SerializeObject()
            };
        }

        /// <summary>
        /// 返回钱包服务的分页结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected Go.Wallet.Api.Models.Response GetResponse<T>(MWalletPagedResult<T> result)
        {
            var pagingResult = new PagingResult();

            // Unlike the QueryResult overloads, this one tolerates a null result or Paging by
            // serializing an empty PagingResult. It reports 400 when result is null or not
            // successful, with Mesg null for a null result.
            if (result != null && result.Paging != null)
            {
                pagingResult.PageSize = result.Paging.PageSize;
                pagingResult.Total = result.Paging.RowsCount;
                pagingResult.PageIndex = result.Paging.PageIndex;
                pagingResult.Rows = result.Data;
            }

            return new Go.Wallet.Api.Models.Response
            {
                Code = result != null && result.IsSuccessed ? 200 : 400,
                Data = pagingResult.SerializeObject(),
                Mesg = result?.Message
            };
        }

        /// <summary>
        /// 返回分页结果（带合计）
        /// </summary>
        /// <param name="result"></param>
        /// <param name="totalView"></param>
        /// <returns></returns>
        protected Go.Wallet.Api.Models.Response GetResponseV2<T>(SoltaLin.NetFrameWork.Common.Code.QueryResult<T> result, DetailTotalView2 totalView)
        {
            // Same shape as the DetailTotalView overload, differing only in the totals type placed
            // in Rows.
            var pagingResult = new PagingResult
            {
                PageSize = result.Paging.PageSize,
                Total = result.Paging.RowsCount,
                PageIndex = result.Paging.PageIndex,
                Rows = totalView
            };

            return new Go.Wallet.Api.Models.Response
            {
                Code = 200,
                Data = pagingResult.SerializeObject()
            };
        }

        /// <summary>
        /// 返回日志服务的分页结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected Go.Wallet.Api.Models.Response GetLogResponse<T>(Go.Log.Service.Model.View.QueryResult<T> result)
        {
            // Copies the log service's paging field by field into the framework Paging type, then
            // reuses the paged GetResponse. Log results therefore serialize in the same
            // PagingResult shape as other lists.
            var paging = new SoltaLin.NetFrameWork.Common.Code.Paging
            {
                GetRowsCount = result.Paging.GetRowsCount,
                PageCount = result.Paging.PageCount,
                PageIndex = result.Paging.PageIndex,
                PageSize = result.Paging.PageSize,
                RowsCount = result.Paging.RowsCount
            };

            var queryResult = new SoltaLin.NetFrameWork.Common.Code.QueryResult<T>(paging, result.Data);

            return GetResponse<T>(queryResult);
        }

        /// <summary>
        /// 获取日志服务的分页参数
        /// </summary>
        /// <param name="pagingCondition"></param>
        /// <returns></returns>
        protected Go.Log.Service.Model.View.Paging GetLogPaging<T>(PagingCondition<T> pagingCondition)
        {
            // PageNo maps to PageIndex unchanged, and GetRowsCount true asks for the total row
            // count. PageCount and RowsCount start at zero.
            return new Go.Log.Service.Model.View.Paging
            {
                GetRowsCount = true,
                PageIndex = pagingCondition.PageNo,
                PageSize = pagingCondition.PageSize,
                PageCount = 0,
                RowsCount = 0
            };
        }

        /// <summary>
        /// 获取钱包服务的分页参数
        /// </summary>
        /// <param name="pagingCondition"></param>
        /// <returns></returns>
        protected Go.Wallet.Model.Response.Paging GetPaging<T>(PagingCondition<T> pagingCondition)
        {
            // Same mapping as GetLogPaging, but built as the wallet service's Paging type.
            return new Go.Wallet.Model.Response.Paging
            {
                GetRowsCount = true,
                PageIndex = pagingCondition.PageNo,
                PageSize = pagingCondition.PageSize,
                PageCount = 0,
                RowsCount = 0
            };
        }

        /// <summary>
        /// Alias of GetPaging, kept as an expression-bodied member; ToLogPaging below does the same
        /// for GetLogPaging.
        /// </summary>
        protected Go.Wallet.Model.Response.Paging ToPaging<T>(PagingCondition<T> pagingCondition) => GetPaging(pagingCondition);

        protected Go.Log.Service.Model.View.Paging ToLogPaging<T>(PagingCondition<T> pagingCondition) => GetLogPaging(pagingCondition);

        /// <summary>
        ///  获取资金操作者
        /// </summary>
        /// <param name="content">操作内容</param>
        /// <returns></returns>
        public static MWalletOperation GetOperation(string content = "")
        {
            // GetEmployee returns null without a token, and the null-conditional then keeps model
            // null.
            var emp = GetEmployee();

            var model = emp?.Model;

            var walletId = string.Empty;

            if (model != null)
            {
                // GetWallet throws CustomException when the employee has no usable wallet, so this
                // method fails rather than returning an operation without a wallet. GetOperationV3
                // catches that case.
                walletId = GetWallet(model)?.ID;
            }

            if (emp != null)
            {
                // Partner and ObvoNia employees are identified by their own company id. Every
                // other type takes the merchant from the cached company info for the current
                // token.
                return new MWalletOperation
                {
                    Content = content,
                    OperatorCompanyId = emp.Model.CompanyType == CompanyType.BusinessPartner || emp.Model.CompanyType == CompanyType.ObvoNia ? emp.Model.CompanyID.ToString() : CompanyInfo.MerchantID.ToString(),
                    OperatorCompanyName = emp.Model.CompanyType == CompanyType.BusinessPartner || emp.Model.CompanyType == CompanyType.ObvoNia ? emp.Model.CompanyID.ToString() : CompanyInfo.MerchantName,
                    OperatorLoginId = emp.Model.LoginID,
                    OperatorName = emp.Model.UserName,
                    WalletId = walletId
                };
            }

            // With no logged-in employee, walletId is still empty here, so OperatorName and
            // WalletId are both empty strings.
            return new MWalletOperation
            {
                Content = content,
                OperatorName = emp?.Model?.UserName ?? walletId,
                WalletId = walletId
            };
        }

        /// <summary>
        /// 获取资金操作者，不获取 WalletId
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static MWalletOperation GetOperation2(string content = "")
        {
            // Builds the same operator fields as GetOperation but skips the wallet lookup, so it
            // does not throw for employees without a wallet. WalletId stays unset for employees
            // and empty otherwise.
            var emp = GetEmployee();

            if (emp != null)
            {
                return new MWalletOperation
                {
                    Content = content,
                    OperatorCompanyId = emp.Model.CompanyType == CompanyType.BusinessPartner || emp.Model.CompanyType == CompanyType.ObvoNia ? emp.Model.CompanyID.ToString() : CompanyInfo.MerchantID.ToString(),
                    OperatorCompanyName = emp.Model.CompanyType == CompanyType.BusinessPartner || emp.Model.CompanyType == CompanyType.ObvoNia ? emp.Model.CompanyID.ToString() : CompanyInfo.MerchantName,
                    OperatorLoginId = emp.Model.LoginID,
                    OperatorName = emp.Model.UserName,

                };
            }

            string wallet = "";
            return new MWalletOperation
            {
                Content = content,
                OperatorName = emp?.Model?.UserName ?? wallet,
                WalletId = wallet
            };
        }


        /// <summary>
        ///  获取资金操作者
        /// </summary>
        /// <param name="content">操作内容</param>
        /// <returns></returns>
        public static MWalletOperation GetOperationV3(string content = "")
        {
            var emp = GetEmployee();

            var model = emp?.Model;

            string walletId;
            try { walletId = (model == null ? "" : GetWallet(model)?.ID); } catch (CustomException) { walletId = ""; }//发布赠送奖励金操作时没有选择钱包提示,此处发布完后对奖励金赠送记录回写暂无可用钱包信息
            // An empty id from the employee lookup falls back to the WalletKey session's wallet
            // id, so WalletKey operators get a WalletId too. That fallback also renews the session
            // expiry.
            walletId = (walletId.IsNullOrEmpty() ? GetWalletId() : walletId);

            if (emp != null)
            {
                return new MWalletOperation
                {
                    Content = content,
                    OperatorCompanyId = emp.Model.CompanyType == CompanyType.BusinessPartner || emp.Model.CompanyType == CompanyType.ObvoNia ? emp.Model.CompanyID.ToString() : CompanyInfo.MerchantID.ToString(),
                    OperatorCompanyName = emp.Model.CompanyType == CompanyType.BusinessPartner || emp.Model.CompanyType == CompanyType.ObvoNia ? emp.Model.CompanyID.ToString() : CompanyInfo.MerchantName,
                    OperatorLoginId = emp.Model.LoginID,
                    OperatorName = emp.Model.UserName,
                    WalletId = walletId
                };
            }

            // For WalletKey callers there is no employee name, so OperatorName becomes the
            // session's wallet id.
            return new MWalletOperation
            {
                Content = content,
                OperatorName = emp?.Model?.UserName ?? walletId,
                WalletId = walletId
            };
        }

        /// <summary>
        /// 钱包是否属于调用者：登录员工自己的钱包（编号或钱包账号），或 WalletKey 会话的钱包
        /// </summary>
        /// <param name="walletId">钱包编号或钱包账号</param>
        public static bool IsCallersWallet(string walletId)
        {
            // Matches either the wallet id resolved by GetOperationV3 or the computed out-account
            // number, since callers may pass either form. An empty id never matches. Each call
            // repeats the employee and wallet lookups.
            return !walletId.IsNullOrEmpty() && (walletId == GetOperationV3().WalletId || walletId == WalletOutAccount());
        }


        /// <summary>
        /// 获取当前用户可用的钱包
        /// </summary>
        /// <returns></returns>
        public static MWallet Wallet
        {
            get
            {
                // Resolution order is the WalletKey session's wallet id first, then the logged-in
                // employee's computed out-account. A forbidden wallet throws on either path.
                var walletId = GetWalletId();

                MWallet wallet = null;

                if (!walletId.IsNullOrEmpty())
                {
                    wallet = WalletManageHelper.GetWalletInfoById(walletId);

                    if (wallet != null)
                    {
                        // AvailableBalance is copied into AmountAvailable only on the session
                        // path; the out-account path returns the service object as is.
                        wallet.AmountAvailable = wallet.AvailableBalance;

                        if (wallet.Status == WalletStatus.Forbidden)
                        {
                            throw new CustomException("您的钱包已被停用，请联系您的上级");
                        }

                        return wallet;
                    }
                }

                var walletOutAccount = WalletOutAccount();

                // Having neither a wallet session nor an employee is treated as an expired login.
                if (walletOutAccount.IsNullOrEmpty()) throw new CustomException("登录已过期，请重新登录！");

                var result = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(walletOutAccount, new MWalletOperation());

                // A successful query with an empty ID means no wallet is open. A failed query
                // throws the same message.
                if (result.IsSuccessed)
                {
                    if (string.IsNullOrWhiteSpace(result.Result.ID))
                    {
                        throw new CustomException("您还未开通钱包");
                    }

                    if (result.Result.Status == WalletStatus.Forbidden)
                    {
                        throw new CustomException("您的钱包已被停用，请联系您的上级");
                    }

                    return result.Result;
                }

                throw new CustomException("您还未开通钱包");
            }
        }

        /// <summary>
        /// 获取当前用户可用的钱包
        /// </summary>
        /// <returns></returns>
        public static MWallet WalletV2
        {
            get
            {
                // Same lookup as Wallet, with three differences. The fallback uses the S or Z
                // account from the employee's company id. It returns null instead of throwing when
                // there is no employee or the company id is 0. It does not set AmountAvailable.
                var walletId = GetWalletId();

                MWallet wallet = null;

                if (!walletId.IsNullOrEmpty())
                {
                    wallet = WalletManageHelper.GetWalletInfoById(walletId);

                    if (wallet != null)
                    {
                        if (wallet.Status == WalletStatus.Forbidden)
                        {
                            throw new CustomException("您的钱包已被停用，请联系您的上级");
                        }

                        return wallet;
                    }
                }

                var walletOutAccount = WalletOutAccountV2();

                if (string.IsNullOrEmpty(walletOutAccount)) return null;

                var result = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(walletOutAccount, new MWalletOperation());

                if (result.IsSuccessed)
                {
                    if (string.IsNullOrWhiteSpace(result.Result.ID))
                    {
                        throw new CustomException("您还未开通钱包");
                    }

                    if (result.Result.Status == WalletStatus.Forbidden)
                    {
                        throw new CustomException("您的钱包已被停用，请联系您的上级");
                    }

                    return result.Result;
                }

                throw new CustomException("取值异常或未开通钱包");
            }
        }

        /// <summary>
        /// 获取当前用户
        /// </summary>
        /// <returns></returns>
        public static MWallet GetWallet(EmployeeAndVipInfo model)
        {
            // Throws unless the service finds an active wallet, so callers receive either a usable
            // MWallet or a CustomException, never null.
            var result = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(CalWalletOutAccount(model), new MWalletOperation());

            if (result.IsSuccessed)
            {
                if (string.IsNullOrWhiteSpace(result.Result.ID))
                {
                    throw new CustomException("您还未开通钱包");
                }

                if (result.Result.Status == WalletStatus.Forbidden)
                {
                    throw new CustomException("您的钱包已被停用，请联系您的上级");
                }

                return result.Result;
            }

            throw new CustomException("您还未开通钱包");
        }

        /// <summary>
        /// 获取登录员工的钱包的编号
        /// </summary>
        /// <returns></returns>
        public static string WalletOutAccount()
        {
            var emp = GetEmployee();

            // Returns empty rather than null when nobody is logged in, which Wallet treats as an
            // expired login.
            if (emp == null || emp.Model == null) return string.Empty;

            // Queries the user service again by UserID to get the full employee and VIP record
            // that CalWalletOutAccount reads, rather than using emp.Model directly.
            SoltaLin.User.Service.Model.Model.EmployeeAndVipInfo employee = SoltaLin.User.Service.WcfHelper.UserHelper.QueryEmployeeAndVipInfoByUserId(emp.Model.UserID);

            return CalWalletOutAccount(employee);
        }

        /// <summary>
        /// 获取登录员工的钱包编号（V2）
        /// </summary>
        /// <returns></returns>
        public static string WalletOutAccountV2()
        {
            var emp = GetEmployee();

            // Null when there is no employee. Otherwise company 1 maps to Z1, company 0 to null,
            // and any other id to S plus the id.
            return emp == null ? null : GetWalletOutAccountByCompanyIdV2(emp.Model.CompanyID);
        }

        /// <summary>
        /// 计算 钱包编号
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string CalWalletOutAccount(EmployeeAndVipInfo model)
        {
            // Chooses a user-based or a company-based account from the user type, company type,
            // admin flag and, in one branch, the session's company.
            // ConvertBusinessAccountToWalletOutAccount produces the number format. Members always
            // use their user id.
            var result = string.Empty;
            // 会员
            if (model.UserType == UserType.MemberVip)
            {
                result = ConvertExtension.ConvertBusinessAccountToWalletOutAccount(true, false, model.UserID);
            }

            // 公司或者合作商
            else if (model.CompanyType == CompanyType.ObvoNia || model.CompanyType == CompanyType.BusinessPartner || model.CompanyType == CompanyType.TmallCity)
            {
                // GetCompanyInfo reads the current request's token, so this branch depends on the
                // caller's session and not only on model. A partner flag of 2 selects the
                // user-based account even for admins.
                if (GetCompanyInfo().IsPartner == 2)
                {
                    result = ConvertExtension.ConvertBusinessAccountToWalletOutAccount(true, false, model.UserID);
                }
                else if (model.IsAdmin)
                {
                    result = ConvertExtension.ConvertBusinessAccountToWalletOutAccount(false, true, model.CompanyID);
                }
                else
                {
                    result = ConvertExtension.ConvertBusinessAccountToWalletOutAccount(true, false, model.UserID);
                }
            }

            // 商户 ， 线下收单（易宝）
            else if (model.CompanyType != CompanyType.ObvoNia)
            {
                //线下收单（易宝）
                if (model.CompanyType == CompanyType.UmPay)
                {
                    // Returns directly with the fourth flag set, skipping the AcceptList and admin
                    // checks below.
                    return ConvertExtension.ConvertBusinessAccountToWalletOutAccount(false, false, model.CompanyID, true);
                }
                //合作商子账户不也用Z账户
                if (model.CompanyType == CompanyType.Administration)
                {
                    // AcceptList is a comma-separated list of user ids compared as exact strings.
                    // For example, "12, 34" splits into "12" and " 34", so user 34 does not match
                    // because of the space.
                    var val = ConfigurationManager.AppSettings["AcceptList"] ?? string.Empty;
                    List<string> workerList = val.Split(',').ToList();
                    //名单内的账户不用S账户
                    if (workerList.Contains(model.UserID.ToString()))
                    {
                        return ConvertExtension.ConvertBusinessAccountToWalletOutAccount(false, false, model.CompanyID);
                    }
                }
                //BELONG:729-758 原有逻辑是 非门店，使用 Z+合作商ID , 门店 使用 S+门店， 增加了零售连锁门店后，零售连锁门店 可能是管理员，如果是 管理员，使用Z+合作商ID ，否则使用门店ID ， 这样就影响非管理员员工登录使用 Z+合作商ID 获取数据。
                if (model.IsAdmin)
                {
                    result = ConvertExtension.ConvertBusinessAccountToWalletOutAccount(false, false, model.CompanyID);
                }
                else
                {
                    result = ConvertExtension.ConvertBusinessAccountToWalletOutAccount(true, false, model.UserID);
                }
            }

            return result;
        }

        /// <summary>
        /// 是否是VIP用户
        /// </summary>
        /// <returns></returns>
        public bool IsVip()
        {
            // Requires a logged-in employee. Without an Authorization token, GetEmployee returns
            // null and this line throws.
            return GetEmployee().Model.UserType == UserType.MemberVip;
        }

        /// <summary>
        /// 获取当前登录公司
        /// </summary>
        /// <returns></returns>
        protected SupplierManager GetSupplierManager()
        {
            var head = HttpContext.Current.Request.Headers;

            string token = head["Authorization"];

            // Reads the company through UserUtility, whereas GetCompanyInfo reads the Redis hash
            // directly.
            return UserUtility.GetSupplierManager(token);
        }


        public List<Go.Wallet.Api.Models.BankIcon> GetBankIcon()
        {
            // Each field of the icon hash holds one bank's icon as JSON. Field names are ignored,
            // and the list order follows the dictionary returned.
            Dictionary<string, string> iconHash = new RedisHelper().GetAllHash(BankIconHashId, RedisConfig.redisWalletConfiguration);


            return iconHash.Select(obj => obj.Value.DeserializeObject<Go.Wallet.Api.Models.BankIcon>()).ToList();
        }

        #region 获取提现钱包和管理钱包 + string GetWalletOutAccountByCompanyId(int companyId, int bizType = 0, string token = null)
        /// <summary>
        /// 获取用户的收取提现金的钱包账户
        /// </summary>
        /// <returns></returns>
        /// 
        public string GetWalletOutAccountByCompanyId(int companyId, int bizType = 0, string token = null)
        {
            //编号为1时使用Z1账户
            if (companyId == 1)
            {
                // Company 1 maps to Z1 and any other id to S plus the id; for example, 25 gives
                // S25. Unlike the V2 method, companyId 0 gives S0 here.
                return "Z1";
            }

            return "S" + companyId;
        }
        /// <summary>
        /// 计算用户的收取提现金的钱包账户  + string GetWalletOutAccountByCompanyIdV2(int companyId, int bizType = 0, string token = null)
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="bizType"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetWalletOutAccountByCompanyIdV2(int companyId, int bizType = 0, string token = null)
        {
            // An id of 0 means no company and yields null, which WalletV2 treats as having no
            // fallback wallet.
            if (companyId == 0) 
                return null;
            if (companyId == 1)
            {
                return "Z1";
            }

            return "S" + companyId;
        }
        #endregion




        /// <summary>
        /// 获取指定门店对应钱包的钱包账户，companyId 是门店 ，不是公司
        /// </summary>
        /// <returns></returns>
        public static MWallet GetWalletForCompany(int companyId)
        {
            // Always uses the S prefix, including for 1, because companyId is a store here. A
            // failed query returns null instead of throwing.
            var merchant = "S" + companyId;

            var result = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(merchant, new MWalletOperation());

            if (!result.IsSuccessed)
            {
                return null;
            }

            return result.Result;
        }
        #endregion


    }

}
