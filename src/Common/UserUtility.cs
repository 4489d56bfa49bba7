/*
 * Resolves the caller's client IP, runs image-code login, and keeps each login session in a Redis
 * hash keyed by its token, with "user", "menu", "supplierManager" and "httpRequest" fields. Logon
 * checks the one-time code, signs in through UserHelper, runs the IP allow-list check in
 * IpCheckPls, then writes the session through SetRedisHash. GetEmployee and GetSupplierManager
 * read that hash first and go to UserHelper only on a miss. Every cache hit slides the hash expiry
 * forward through DelayToken. FilterMenu and GetMenusByType prune the cached menu tree down to one
 * menu type.
 */
using ArxOne.MrAdvice.Annotation;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Enum;
using SoltaLin.User.Service.Model.Model;
using SoltaLin.User.Service.Model.View;
using SoltaLin.User.Service.WcfHelper;
using Go.Log.Core.AOP;
using Go.Wallet.Api.Models;
using Go.WechatBusiness.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web;

namespace Go.Wallet.Api.Common
{
    /// <summary>
    /// Every member is static and reads HttpContext.Current, so these methods only work while an
    /// ASP.NET request is running.
    /// </summary>
    [RunningLog]
    public class UserUtility
    {
        [ExecutionPoint]
        public static string IPAddress
        {
            // Each fallback step runs only when the step before left result null or empty. The
            // order is: forwarded header, then REMOTE_ADDR, then UserHostAddress.
            get
            {
                //获得用户的真实IP
                string result = string.Empty;
                //只有受信代理（TrustedProxyIPs）转来的请求才读转发头，其它来源的转发头可以伪造
                if ((ConfigurationManager.AppSettings["TrustedProxyIPs"] ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Contains(System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"]))
                    result = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                // An IPv6 or other dot-free header value is discarded here, and the connection
                // address is used instead.
                if (result != null && result != string.Empty)
                {
                    //可能有代理
                    if (result.IndexOf(".") == -1)    //没有"."肯定是非IPv4格式
                        result = null;
                    else
                    {
                        if (result.IndexOf(",") != -1)
                        {
                            //有","，估计多个代理。取第一个不是内网的IP。
                            result = result.Replace(" ", "").Replace("'", "");
                            string[] ips = result.Split(",;".ToCharArray());
                            for (int i = 0; i < ips.Length; i++)
                            {
                                // IsIPAddress is checked first and requires at least 7 characters.
                                // The short-circuit therefore makes Substring(0, 7) safe for the
                                // later prefix tests.
                                if (IsIPAddress(ips[i])
                                    && ips[i].Substring(0, 3) != "10."
                                    && ips[i].Substring(0, 7) != "192.168"
                                    && ips[i].Substring(0, 7) != "172.16.")
                                {
                                    return ips[i];    //找到不是内网的地址
                                }
                            }
                            // Every forwarded entry was private or malformed, so the connection
                            // address is used.
                            result = null;    //没有可用的外网地址，取连接的IP
                        }
                        else if (IsIPAddress(result)) //代理即是IP格式
                            return result;
                        else
                            result = null;    //代理中的内容 非IP，取IP
                    }
                }

                if (result == null || result == string.Empty)
                    result = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];

                if (result == null || result == string.Empty)
                    result = System.Web.HttpContext.Current.Request.UserHostAddress;
                return result;
            }
        }

        [ExecutionPoint]
        private static bool IsIPAddress(string ip)
        {
            if (ip == null || ip == string.Empty || ip.Length < 7 || ip.Length > 15) return false;

            string regformat = @"^\d{1,3}[\.]\d{1,3}[\.]\d{1,3}[\.]\d{1,3}$";

            Regex regex = new Regex(regformat, RegexOptions.IgnoreCase);
            return regex.IsMatch(ip);
        }

        /// <summary>
        /// 获取登录用户信息
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [ExecutionPoint]
        public static Employee GetEmployee(string token)
        {
            // This default is what callers get when the cached user exists: a succeeded result
            // with an empty menu, unless a cached menu replaces it.
            Employee model = new Employee()
            {
                IsSucceed = true,
                Token = token,
                UserMenu_NoEnum = new UserAuthorMenu_NoEnum() { IsSucceed = true, UserMenuList = new List<MenuManage_NoEnum>() }
            };

            // A hit requires only the "user" field. A missing "menu" field leaves the empty
            // default menu in place.
            var userJson = Redis.GetHashValue(token, "user", Config.RedisUserConfiguration);

            if (!string.IsNullOrEmpty(userJson))
            {
                model.Model = JsonConvert.DeserializeObject<EmployeeAndVipInfo>(userJson);

                var redisMenu_NoEnum = Redis.GetHashValue(token, "menu", Config.RedisUserConfiguration);
                if (!string.IsNullOrEmpty(redisMenu_NoEnum))
                {
                    model.UserMenu_NoEnum = JsonConvert.DeserializeObject<UserAuthorMenu_NoEnum>(redisMenu_NoEnum);
                }

                // Reading the session pushes its expiry 24 hours ahead, so an active token keeps
                // living.
                DelayToken(token);
            }
            else
            {
                var ipAddress = HttpContext.Current.Request.UserHostAddress;
                var userAgent = HttpContext.Current.Request.UserAgent;
                var httpHost = HttpContext.Current.Request.UserHostName;
                // On a cache miss, the session is rebuilt from the user service. Whatever it
                // returns is passed back unchanged, including null or a failed result, and nothing
                // is cached in that case.
                model = UserHelper.GetUserInfoByToken(token, ipAddress, userAgent, httpHost);
                if (model != null && model.IsSucceed)
                {
                    model.UserMenu_NoEnum = new UserAuthorMenu_NoEnum() { IsSucceed = true, UserMenuList = new List<MenuManage_NoEnum>() };
                    // The rebuilt session is cached with an empty menu. The menu fills in only
                    // when UpdateMenu runs.
                    SetRedisHash(model);
                }
            }
            return model;
        }

        /// <summary>
        /// 根据token更新菜单
        /// </summary>
        /// <param name="token"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        [ExecutionPoint]
        public static void UpdateMenu(string token, int companyId)
        {
            // GetEmployee may itself rebuild and cache the session. The writes below then
            // overwrite its "user" and "menu" fields.
            var model = GetEmployee(token);
            if (model != null && model.IsSucceed)
            {
                if (model.UserMenu_NoEnum == null || model.UserMenu_NoEnum.UserMenuList == null || !model.UserMenu_NoEnum.UserMenuList.Any())
                    model.UserMenu_NoEnum = new UserAuthorMenu_NoEnum() { IsSucceed = true, UserMenuList = new List<MenuManage_NoEnum>() };
                model.Model.CompanyID = companyId;
                // The new company ID is written into the user object and also used to load that
                // company's menus. Both fields are saved, so later GetEmployee calls see the
                // switched company.
                model.UserMenu_NoEnum.UserMenuList = UserHelper.GetMenusList(model.Model.UserID, companyId, ((int)MenuType.WebUser).ToString()).ToList();
                Redis.SetRedisHash(token, "menu", SerializeObject(model.UserMenu_NoEnum), Config.RedisUserConfiguration);
                Redis.SetRedisHash(token, "user", SerializeObject(model.Model), Config.RedisUserConfiguration); //只有user对象内有公司信息存储
            }
        }

        /// <summary>
        /// 获取商家信息
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [ExecutionPoint]
        public static SupplierManager GetSupplierManager(string token)
        {
            // On a cache hit this slides the token expiry. On a miss it queries by the session's
            // company without writing the result back to Redis, and returns null when the session
            // lookup fails.
            SupplierManager supplierManager;
            var redisSupplier = Redis.GetHashValue(token, "supplierManager", Config.RedisUserConfiguration);
            if (!string.IsNullOrEmpty(redisSupplier))
            {
                supplierManager = JsonConvert.DeserializeObject<SupplierManager>(redisSupplier);
                DelayToken(token);
            }
            else
            {
                var model = GetEmployee(token);
                supplierManager = model != null && model.IsSucceed ? UserHelper.QuerySupplierAppModel(model.Model.CompanyID) : null;
            }
            return supplierManager;
        }

        [ExecutionPoint]
        public static void DelayToken(string token)
        {
            // Expiry is reset relative to now on every call, not added to the remaining time.
            Redis.SetHashExpire(token, DateTime.Now.AddHours(24), Config.RedisUserConfiguration);
        }

        //图形验证码的键只在这个前缀下，客户端给的键碰不到用户库里的其它键（如登录令牌）
        const string ValidateCodeKeyPrefix = "ValidateCode_";

        /// <summary>
        /// Code keys live under this prefix both when written and when read, so the prefix must
        /// stay identical in all three methods.
        /// </summary>
        [ExecutionPoint]
        public static Employee Logon(LoginRequest model)
        {
            Employee result = new Employee();
            // The password check runs only after the image code matches. A wrong code returns a
            // failed Employee and never reaches the user service.
            if (ValidateValidateCode(model.ValidateCodeKey, model.ValidateCode))
            {
                result = Logon(model.UserName, model.PassWord);
            }
            else
            {
                result.IsSucceed = false;
                result.Message = "验证码错误，请重新输入";
            }
            // The code is deleted whether the login succeeded or failed, so each image code can be
            // tried only once.
            Redis.RemoveKey(ValidateCodeKeyPrefix + model.ValidateCodeKey, Config.RedisUserConfiguration);
            return result;
        }

        [ExecutionPoint]
        public static bool ValidateValidateCode(string key, string code)
        {
            var redisCode = Redis.GetRedis<string>(ValidateCodeKeyPrefix + key, Config.RedisUserConfiguration);
            // A missing or expired code never matches. Otherwise the comparison ignores case, so
            // "aB3xZ" matches "AB3XZ".
            return (redisCode != null && string.Equals(redisCode, code, StringComparison.InvariantCultureIgnoreCase));
        }

        [ExecutionPoint]
        public static byte[] GenerateValidateCode(string key, int? width, int? height)
        {
            // Width and height default to 115 by 40 when not supplied. The text is stored for 20
            // minutes before the image is rendered, so a code shown to the user can always be
            // validated until it expires.
            ValidateCode code = new ValidateCode(5);
            code.ImageWidth = width.HasValue ? width.Value : 115;
            code.ImageHeight = height.HasValue ? height.Value : 40;
            var text = code.CreateValidateCode();
            Redis.SetRedis(ValidateCodeKeyPrefix + key, text, DateTime.Now.AddMinutes(20), Config.RedisUserConfiguration);
            return code.CreateValidateGraphic(text);
        }

        [ExecutionPoint]
        public static Employee Logon(string userName, string password)
        {
            // The forwarding-aware IPAddress is used for the login and the IP check. SetRedisHash
            // later stores UserHostAddress instead.
            var ipAddress = IPAddress;
            var userAgent = HttpContext.Current.Request.UserAgent;
            var httpHost = HttpContext.Current.Request.UserHostName;
            //  PlatformType  平台类型  WebUser=1, PC=2,WeChatMall=3,WeChatOpenData=4,
            Employee model = UserHelper.Login(userName, password, ipAddress, userAgent, httpHost, (int)PlatformType.WeChatOpenData);
            // From here on, only users of company 1 or admin users get a session.
            if (!model.IsSucceed) return model;
            if (model != null && model.Model.CompanyID != 1 && !model.Model.IsAdmin)
            {
                model.Token = "商户员工暂时不可登录!";
                model.ErrorCode = 400;
                model.IsSucceed = false;
                model.Message = "商户员工暂时不可登录!";
                return model;
            }

            //核查IP
            var ipCheckResult = IpCheckPls(ipAddress, userName);
            // When the IP is not allowed, a temporary token is created. Its hash maps "TrueToken"
            // to the real session token and lives for 20 minutes.
            string ipCheckToken = null;
            if (!ipCheckResult.IsSucceed)
            {
                //0开头标识为 非信任IP
                var tokenBytes = new byte[16];
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(tokenBytes);
                }
                // The 16 random bytes become 32 lowercase hex characters, for example bytes AB 01
                // become "ab01". The leading "0" makes a 33-character token.
                ipCheckToken = "0" + BitConverter.ToString(tokenBytes).Replace("-", "").ToLowerInvariant();
                var saveSuccess = Redis.SetRedisHash(ipCheckToken, "TrueToken", model?.Token, Config.RedisUserConfiguration);
                Redis.SetHashExpire(ipCheckToken, DateTime.Now.AddMinutes(20), Config.RedisUserConfiguration);
                model.ErrorCode = saveSuccess ? 202 : 400; //自定义IP审核码
            }

            // The IP check does not change IsSucceed, so the real session is cached either way.
            // Only the token handed back differs.
            if (model.IsSucceed)
            {
                model.UserMenu_NoEnum = new UserAuthorMenu_NoEnum() { IsSucceed = true, UserMenuList = new List<MenuManage_NoEnum>() };
                model.UserMenu = new UserAuthorMenu() { IsSucceed = true, UserMenuList = new List<MenuManage>() };
                // The returned success flag and message echo the employee's own values, so caching
                // does not change them.
                var result = SetRedisHash(model);
                model.IsSucceed = result.IsSucceed;
                model.Message = result.Message;
            }

            // On code 202 the caller receives only the temporary token and never sees the real one
            // directly. On 400 the real token is kept.
            if (model.ErrorCode == 202)
            {
                model.Token = ipCheckToken;
            }
            return model;
        }

        [ExecutionPoint]
        public static SoltaLin.NetFrameWork.Common.Code.Result SetRedisHash(Employee employee)
        {
            // The token is the hash key, so every field below lands in one Redis hash per session.
            var token = employee.Token;
            string jsEmployee = SerializerExtension.SerializeObject(employee.Model);
            string jsUserMenu_NoEnum = SerializerExtension.SerializeObject(employee.UserMenu_NoEnum);
            // The supplier record is stored only when it has a positive MerchantID.
            // GetSupplierManager otherwise falls back to a live query.
            var supplierManager = UserHelper.QuerySupplierAppModel(employee.Model.CompanyID); //只考虑供应商，不考虑品牌+
            Redis.SetRedisHash(token, "user", jsEmployee, Config.RedisUserConfiguration);
            Redis.SetRedisHash(token, "menu", jsUserMenu_NoEnum, Config.RedisUserConfiguration);

            if (supplierManager != null && supplierManager.MerchantID > 0)
            {
                var supplierManagerString = SerializerExtension.SerializeObject(supplierManager);
                Redis.SetRedisHash(token, "supplierManager", supplierManagerString, Config.RedisUserConfiguration);
            }
            var ipAddress = HttpContext.Current.Request.UserHostAddress;
            var userAgent = HttpContext.Current.Request.UserAgent;
            var httpHost = HttpContext.Current.Request.UserHostName;
            // A snapshot of the client request is stored next to the session data.
            Redis.SetRedisHash(token, "httpRequest", SerializerExtension.SerializeObject(new
            {
                ipAddress = ipAddress,
                userAgent = userAgent,
                httpHost = httpHost
            }), Config.RedisUserConfiguration);
            // Expiry is set last, after every field has been written. It uses the login-time
            // TokenExpiration rather than DelayToken's 24 hours.
            Redis.SetHashExpire(token, employee.TokenExpiration, Config.RedisUserConfiguration);

            var result = new SoltaLin.NetFrameWork.Common.Code.Result();
            result.IsSucceed = employee.IsSucceed;
            result.Message = employee.Message;
            return result;
        }

        [ExecutionPoint]
        public static string SerializeObject(object obj)
        {
            JsonSerializerSettings setting = new JsonSerializerSettings();
            // Dates are written as "yyyy-MM-dd HH:mm:ss" with no time zone or fraction. UpdateMenu
            // uses this method, while SetRedisHash uses SerializerExtension for the same fields.
            setting.DateFormatString = "yyyy-MM-dd HH:mm:ss";
            return JsonConvert.SerializeObject(obj, setting);
        }

        [ExecutionPoint]
        public static Employee FilterMenu(Employee employee)
        {
            // Only the enum-free menu is kept. It is pruned to type 14 in place, so the passed-in
            // employee is changed and returned.
            employee.UserMenu = null;
            if (employee.UserMenu_NoEnum != null)
            {
                employee.UserMenu_NoEnum.UserMenuList = GetMenusByType(employee.UserMenu_NoEnum.UserMenuList, 14);
            }
            return employee;
        }

        [ExecutionPoint]
        public static List<MenuManage_NoEnum> GetMenusByType(List<MenuManage_NoEnum> menus, int menuType)
        {
            List<MenuManage_NoEnum> newMenus = new List<MenuManage_NoEnum>();
            // A top-level item whose type differs is dropped along with its entire subtree, even
            // when some descendants match. menus and every SubMenu must be non-null.
            foreach (var item in menus)
            {
                if (item.MenuType == menuType)
                {
                    newMenus.Add(item);
                    var subMenu = GetMenus(item.SubMenu, menuType);
                    // The surviving item's SubMenu is replaced in place, so the caller's original
                    // objects are pruned too.
                    item.SubMenu = subMenu;
                }
            }
            return newMenus;
        }

        [ExecutionPoint]
        private static List<MenuManage_NoEnum> GetMenus(List<MenuManage_NoEnum> submenus, int menuType)
        {
            // Applies the same filter rule as GetMenusByType, recursively, to each level below the
            // top.
            List<MenuManage_NoEnum> newSubMenus = new List<MenuManage_NoEnum>();
            foreach (var item in submenus)
            {
                if (item.MenuType == menuType)
                {
                    newSubMenus.Add(item);
                    var subMenu = GetMenus(item.SubMenu, menuType);
                    item.SubMenu = subMenu;
                }
            }
            return newSubMenus;
        }

        [ExecutionPoint]
        private static Result IpCheckPls(string ipAddress, string userName)
        {
            var result = new Result();
            //总管理开关调试中
            var masterSwitch = Redis.GetRedis<int>("Wallet_BackSys_SecdChk", Config.RedisSysParamConfiguration);
            var skipCheck = masterSwitch == 1;
            if (skipCheck)
            {
                result.IsSucceed = true;
                result.ErrorCode = 100; //自定义返回码
                return result;
            }

            string redisKey = userName + ipAddress;
            //用户对应IP白名单调试中
            var userIpWhitelisted = Redis.GetRedis<int>(redisKey, Config.RedisUserConfiguration);
            if (userIpWhitelisted == 1)
            {
                result.IsSucceed = true;
                return result;
            }

            //业务IP白名单调试中
            string whiteIpList = Redis.GetRedis<string>("PlatformWhiteIPList", Config.RedisSysParamConfiguration);
            // A missing or empty platform list lets every IP through. Otherwise, entries split on
            // '|' must equal the IP exactly.
            var isAllowed = whiteIpList.IsNullOrEmpty();
            if (!whiteIpList.IsNullOrEmpty())
            {
                List<string> newList = whiteIpList.Split('|')?.ToList();
                if (newList?.Count > 0)
                {
                    isAllowed = newList.Any(p => p == ipAddress);
                }
                else isAllowed = true;
            }
            result.IsSucceed = isAllowed;
            return result;
        }

        [ExecutionPoint]
        public static SoltaLin.NetFrameWork.Common.Code.Result ValidateSupplierManager(Employee employee, SupplierManager supplierManager)
        {
            SoltaLin.NetFrameWork.Common.Code.Result result = new SoltaLin.NetFrameWork.Common.Code.Result();
            #region 验证商家
            // A merchant account with a real supplier record (MerchantID > 0) is rejected while
            // that record is failed, forbidden or awaiting review. The first matching status
            // decides the message.
            if (employee.Model.CompanyType == CompanyType.Merchant && supplierManager != null && supplierManager.MerchantID > 0)
            {
                if (supplierManager.MerchantStatus == SupplierStatus.AuditFail)
                {
                    result.IsSucceed = false;
                    result.Message = "商家帐号审核不通过";
                    return result;
                }
                if (supplierManager.MerchantStatus == SupplierStatus.Forbit)
                {
                    result.IsSucceed = false;
                    result.Message = "商家帐号已被禁用";
                    return result;
                }
                if (supplierManager.MerchantStatus == SupplierStatus.WaitAudit)
                {
                    result.IsSucceed = false;
                    result.Message = "商家帐号待审核";
                    return result;
                }
            }

            // A non-merchant account outside company 1 is rejected only when a supplier record
            // exists and neither its CompanyType nor HeadType is Merchant. A null record passes.
            if (employee.Model.CompanyType != CompanyType.Merchant && employee.Model.CompanyID != 1)
            {
                if (supplierManager != null && supplierManager.CompanyType != CompanyType.Merchant && supplierManager.HeadType != CompanyType.Merchant)
                {
                    result.IsSucceed = false;
                    result.Message = "非商家帐号不允许登录";
                    return result;
                }
            }

            result.IsSucceed = true;
            #endregion
            return result;
        }
    }
}
