/*
 * Handles the wallet API's sign-in endpoints: password and SMS-code login, menu lookup, token
 * checks, fetching login info, sending and checking SMS login codes, changing the password and
 * logging out. Most actions deserialize the request envelope's Data string into a typed parameter
 * object, call user-service helpers and wrap the outcome in a Response whose Code is 200 on
 * success and 400 otherwise. The caller is identified either by the Authorization header, read
 * through BaseController.GetEmployee or, for the SMS pair, a two-step Redis lookup, or by a
 * WalletKey header read through GetWalletIdV2. The SMS flow runs in order: SendLoginSMSCode first,
 * then ValidateLoginSmsCode, which hands back the token mapped from the header value.
 */
using Go.Wallet.Api.Common;
using SoltaLin.NetFrameWork.Common;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.Write;
using SoltaLin.NetFrameWork.Enum;
using Go.Wallet.Api.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using SoltaLin.User.Service.UserHelper;
using SoltaLin.User.Service.WcfHelper;
using SoltaLin.User.Service.Model.Model;
using SoltaLin.User.Service.Model.View;
using Go.WechatBusiness.Common;
using Go.Wallet.Model.Assist;
using Go.Wallet.WcfHelper;
using Go.Wallet.Model.Response;
using Go.Log.Core.Log;
using Go.Log.Core.AOP;
using Newtonsoft.Json;


namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// The RunningLog attribute from the log library's AOP namespace is applied to the whole
    /// controller, so it covers every action below; GetEmployee, GetWalletIdV2 and GetResponse come
    /// from BaseController.
    /// </summary>
    [RunningLog]
    public class UnauthorizedController : BaseController
    {
        /// <summary>
        /// 登陆
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost, HttpGet]
        public Response Login([FromBody]Request request)
        {
            // This initial Response is always replaced before returning. Login has no try/catch,
            // so an exception from deserialization, Logon or the supplier lookups reaches the
            // framework instead of becoming a 400 response.
            Response response = new Response();
            LoginRequest loginInfo;
            Employee employee;
            LoginModel model;

            // request.Data is a JSON string with the credentials; nothing guards a null request or
            // body before this call.
            loginInfo = request.Data.DeserializeObject<LoginRequest>();
            // Logon's Employee result drives everything below through IsSucceed, ErrorCode,
            // Message, Token and Model; Model is read without a null check.
            employee = UserUtility.Logon(loginInfo);
            // Supplier and Partner start as empty objects, so the serialized payload always
            // contains both members, even when login fails or the user has no supplier record.
            model = new LoginModel
            {
                Model = employee.Model,
                Token = employee.Token,
                TokenExpiration = employee.TokenExpiration,
                Supplier = new SoltaLin.User.Service.Model.View.SupplerListView(),
                Partner = new SoltaLin.User.Service.Model.Model.Partner()
            };

            // Only a non-blank token, meaning the login produced a session, triggers the supplier
            // lookups and the BackUp4 value.
            if (!string.IsNullOrWhiteSpace(employee.Token))
            {

                var supplierView = UserHelperV2.QuerySupplierInfoByUserIdWithShop(model.Model.UserID);
                model.Supplier = supplierView;
                // Partner details are fetched only when the supplier record has IsPartner equal to
                // 1; otherwise the empty Partner set above is kept.
                if (supplierView != null && supplierView.IsPartner == 1)
                {
                    model.Partner = UserHelperV2.GetPartnerModelByCompanyId(supplierView.MerchantID);
                }
                // 用于解决小程序在前端登陆页使用错误的companyid和Back4参数传参 后端自动获取真实companyid和Back4
                var loginType = 2;
                var IsPartner = true;
                if (employee.Model.CompanyID == 1)
                {
                    loginType = 1;
                    IsPartner = false;
                }
                // Logged before the call so the arguments chosen for MicroLogin can be traced
                // alongside the result logged next.
                LogManager.Debug("Back4--7",  new { WalletX = loginType, IsPartner = IsPartner }, null, null);
                // The Message returned by MicroLogin is prefixed with the HTTP "Bearer " scheme
                // and stored in employee.Model.BackUp4.
                employee.Model.BackUp4 = "Bearer " + BusesCommon.MicroLogin(loginType, IsPartner).Message;
            }

            // The null-conditional applies only to this log call; the Response built next still
            // reads employee directly.
            LogManager.Debug("Back4--6", employee?.Model);
            // The Code is a nested conditional. A successful login whose ErrorCode is 202 returns
            // 202, any other success returns 200, and a failure returns 400. For example,
            // IsSucceed true with ErrorCode 0 gives 200, and IsSucceed false with ErrorCode 202
            // gives 400.
            response = new Response
            {
                Code = employee.IsSucceed ? employee.ErrorCode == 202 ? 202 : 200 : 400,
                Mesg = employee.Message,
                Data = model.SerializeObject()
            };


            return response;
        }
        /// <summary>
        /// Builds the fixed menu served to WalletKey callers. Everyone gets three entries with Sort
        /// values 1 to 3, and an account-settings entry with Sort 4 is added only when isAdmin is
        /// true. MenuUrl and MenuDescribe hold the same page path.
        /// </summary>
        private IList<MenuManage_NoEnum> CreateMenu(bool isAdmin)
        {
            List<MenuManage_NoEnum> menulist = new List<MenuManage_NoEnum>();
            menulist.Add(new MenuManage_NoEnum { MenuName = "首页", MenuIco = "1", Sort = 1, MenuUrl = "html/wallet/walletIndex.html", MenuDescribe = "html/wallet/walletIndex.html" });
            menulist.Add(new MenuManage_NoEnum { MenuName = "记录报表", MenuIco = "2", Sort = 2, MenuUrl = "html/wallet/userWithdrawRecord.html", MenuDescribe = "html/wallet/userWithdrawRecord.html" });
            menulist.Add(new MenuManage_NoEnum { MenuName = "对账单", MenuIco = "3", Sort = 3, MenuUrl = "html/wallet/propertyCheckBill.html", MenuDescribe = "html/wallet/propertyCheckBill.html" });
            if (isAdmin)
            {
                menulist.Add(new MenuManage_NoEnum { MenuName = "账户设置", MenuIco = "4", Sort = 4, MenuUrl = "html/wallet/accountSettings.html", MenuDescribe = "html/wallet/accountSettings.html" });
            }
            return menulist;
        }
        /// <summary>
        /// 会员可查看菜单集合
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("querymenulist")]
        public Response QueryMenuList([FromBody]Request request)
        {
            // Starts as a 400 system-error response, so any exception caught below returns this
            // default unchanged.
            Response response = new Response()
            {
                Code = 400,
                Mesg = "系统异常",
            };
            try
            {
                var header = HttpContext.Current.Request.Headers;
                // menuParam may be null here; a null or incomplete body is accepted only in the
                // pure wallet-key case checked next.
                var menuParam = request.Data.DeserializeObject<GetMenuTreeByUserIdModel>();

                string walletkey = header["WalletKey"];

                // Rejects the call with a parameter error when the body lacks a userId or
                // companyId and the caller is not in the wallet-key case, meaning WalletKey is set
                // and Authorization is absent. Example: userId 0 with a WalletKey and no
                // Authorization passes on to the wallet-key branch, while the same body with an
                // Authorization header is rejected.
                if ((menuParam == null || menuParam.userId == 0 || menuParam.companyId == 0) && (walletkey.IsNullOrEmpty() || !header["Authorization"].IsNullOrEmpty()))
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                var token = header["Authorization"];

                // Wallet-key branch, taken only when no Authorization token is sent; the menu then
                // comes from CreateMenu and not from the user service.
                if (token.IsNullOrEmpty() && !walletkey.IsNullOrEmpty())
                {
                    var walletInfo = GetWalletIdV2();
                    // Bit 0 of the wallet Type marks an admin: Type 3 gives true, Type 2 gives
                    // false.
                    bool isAdmin = (walletInfo.Type & 1) == 1;

                    return GetResponse(CreateMenu(isAdmin));
                }
                else
                {
                    // The token branch forces menuType to "6" whatever the client sent, then calls
                    // UpdateMenu with the token before reading the user's menus.
                    menuParam.menuType = "6";
                    UserUtility.UpdateMenu(token, menuParam.companyId);
                    response = GetResponse(UserHelper.GetMenusList(menuParam.userId, menuParam.companyId, menuParam.menuType));
                }


            }
            catch (Exception e)
            {
                // Logs the request data and the serialized default response; the method then
                // returns that 400 response.
                LogManager.Exception(e, "获取菜单集合异常", request.Data, response.SerializeObject());
            }

            return response;
        }

        /// <summary>
        /// 会员可查看菜单集合备份
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [ActionName("querymenulistBk")]
        public Response QueryMenuList_BackUp([FromBody]Request request)
        {
            Response response = new Response()
            {
                Code = 400,
                Mesg = "系统异常",
            };
            try
            {


                var menuParam = request.Data.DeserializeObject<GetMenuTreeByUserIdModel>();

                // Unlike QueryMenuList, this variant has no wallet-key path: userId and companyId
                // must both be non-zero.
                if (menuParam == null || menuParam.userId == 0 || menuParam.companyId == 0)
                {
                    response.Mesg = "参数错误";
                    return response;
                }

                // The same forced menu type and UpdateMenu-then-GetMenusList order as the token
                // branch of QueryMenuList.
                menuParam.menuType = "6";
                var requestHeaders = HttpContext.Current.Request.Headers;
                var token = requestHeaders["Authorization"];
                UserUtility.UpdateMenu(token, menuParam.companyId);
                response = GetResponse(UserHelper.GetMenusList(menuParam.userId, menuParam.companyId, menuParam.menuType));
            }
            catch (Exception e)
            {
                LogManager.Exception(e, "获取菜单集合异常", request.Data, response.SerializeObject());
            }
            return response;
        }
        [HttpPost]
        public Response CheckToken([FromBody]Request request)
        {
            // The Code is left at its default unless a logged-in user with a positive UserID is
            // found, so callers can treat any code other than 200 as an invalid token.
            Response response = new Response();
            try
            {
                var loginInfo = BaseController.GetEmployee();
                // A missing employee, a missing Model or UserID 0 all fail this test, because a
                // lifted comparison with a null operand is false.
                if (loginInfo != null && loginInfo?.Model?.UserID > 0)
                {
                    response.Code = 200;
                }

            }
            catch (Exception e)
            {
                // A message is set only on an exception; an invalid token that throws nothing
                // returns with an empty message.
                response.Mesg = "token检查失败";
                LogManager.Exception(e, "检查token异常", request.SerializeObject());
            }
            return response;
        }
        /// <summary>
        /// 是否通知
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response WhetherNotify([FromBody]Request request)
        {
            // Defaults to 200; only an exception turns the code into 400, so a caller with no
            // login still gets 200 with Data "False".
            var response = new Response()
            {
                Code = 200,
            };
            var notifyCompanyIds = new System.Collections.Generic.List<string>();
            try
            {
                var loginInfo = BaseController.GetEmployee();
                //贴牌商公司编号Parm_Value
                notifyCompanyIds = new RedisHelper().GetParmRedis("钱包_WhetherNotify_CompanyId", Common.RedisConfig.redisDictionConfiguration);
                // Either a missing list or a missing login yields "False".
                if (notifyCompanyIds == null || loginInfo == null)
                {
                    response.Data = false.ToString();
                }
                else
                {
                    // Compares strings, so CompanyID 12 matches only the entry "12". Data is
                    // bool.ToString(), which is "True" or "False".
                    response.Data = notifyCompanyIds.Exists(p => p == loginInfo.Model.CompanyID.ToString()).ToString();
                }
            }
            catch (Exception e)
            {
                response.Code = 400;
                response.Mesg = $"获取是否通知失败";
                LogManager.Exception(e, "是否通知获取成功", request.SerializeObject());
            }

            return response;


        }






        /// <summary>
        /// 获取登录后信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetLoginInfo([FromBody]Request request)
        {
            // This response is returned only from the catch block, carrying the failure message.
            Response response = new Response();
            Employee employee;
            LoginModel model;
            Response responseResult;

            try
            {
                // A null result means no login was found for the Authorization header, and the
                // caller is then treated as a wallet-key user.
                employee = BaseController.GetEmployee();

                if (employee == null)
                {
                    // Hands off the whole response; the supplier and partner lookups below are
                    // skipped for wallet-key callers.
                    return GetLoginInfoByWalletKey();
                }
                model = new LoginModel
                {
                    Model = employee.Model,
                    Token = employee.Token,
                    TokenExpiration = employee.TokenExpiration,
                    Supplier = new SoltaLin.User.Service.Model.View.SupplerListView(),
                    Partner = new SoltaLin.User.Service.Model.Model.Partner()
                };

                // Same supplier and partner enrichment as Login, but no MicroLogin call is made
                // and BackUp4 is not set.
                if (!string.IsNullOrWhiteSpace(employee.Token))
                {

                    var supplierView = UserHelperV2.QuerySupplierInfoByUserIdWithShop(model.Model.UserID);
                    model.Supplier = supplierView;
                    if (supplierView != null && supplierView.IsPartner == 1)
                    {
                        model.Partner = UserHelperV2.GetPartnerModelByCompanyId(supplierView.MerchantID);
                    }
                }

                // The Code here is only 200 or 400; the 202 case from Login does not occur.
                responseResult = new Response
                {
                    Code = employee.IsSucceed ? 200 : 400,
                    Mesg = employee.Message,
                    Data = model.SerializeObject()
                };


            }
            catch (Exception e)
            {
                response.Mesg = "获取登陆信息失败";
                LogManager.Exception(e, "获取登陆信息异常", request.SerializeObject());
                return response;
            }

            // responseResult is assigned on every path that reaches here, because the catch block
            // returns early.
            return responseResult;

        }

        /// <summary>
        /// Builds login info for callers identified only by WalletKey. It returns 400 when no
        /// wallet id is found. Otherwise it creates an EmployeeAndVipInfo that uses the wallet id
        /// as both UserName and LoginID, takes CompanyID from the key, sets admin from bit 0 of
        /// Type and fills the phone number from the wallet service. Token, Supplier and Partner are
        /// never set, so they keep their defaults in the serialized LoginModel.
        /// </summary>
        private Response GetLoginInfoByWalletKey()
        {
            Response response = new Response();
            var key = BaseController.GetWalletIdV2();
            if (key == null || string.IsNullOrWhiteSpace(key.WalletId))
            {
                response.Code = 400;
                response.Mesg = $"WalletKey为空";
                return response;
            }


            // Phone lookup through the wallet management service, passing a new, empty
            // MWalletOperation as the operation argument.
            MWalletResult<string> walletUserTelV2Result = WalletManageHelper.QueryCellphone(key.WalletId, new MWalletOperation());

            // The phone number starts empty. When the lookup object is null, the ?. below makes
            // userTelV2 null rather than empty.
            string userTelV2 = string.Empty;
            if (walletUserTelV2Result == null || !walletUserTelV2Result.Result.IsNullOrEmpty())
            {
                userTelV2 = walletUserTelV2Result?.Result;
            }
            // IsAdmin uses the same bit-0 test as QueryMenuList, so the menu and this flag always
            // agree for a given Type.
            EmployeeAndVipInfo employeeAndVipInfo = new EmployeeAndVipInfo()
            {
                UserName = key.WalletId,
                UserType = SoltaLin.NetFrameWork.Enum.UserType.普通用户,
                CompanyID = key.CompanyID,
                LoginID = key.WalletId,
                IsAdmin = (key.Type & 1) == 1,
                Telephone = userTelV2,
                UserTel = userTelV2
            };
            LoginModel model = new LoginModel
            {
                Model = employeeAndVipInfo,
            };

            // Always 200 once a wallet id exists, even when the phone lookup returned nothing.
            response.Code = 200;
            response.Data = model.SerializeObject();
            return response;

        }


        /// <summary>
        /// 获取登录后信息备份
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetLoginInfo_Backup([FromBody]Request request)
        {
            // Same as GetLoginInfo without the wallet-key fallback. A null employee throws when
            // employee.Model is read, and the catch then returns the failure message.
            Response response = new Response();
            Employee employee;
            LoginModel model;
            Response responseResult;
            try
            {
                employee = BaseController.GetEmployee();
                model = new LoginModel
                {
                    Model = employee.Model,
                    Token = employee.Token,
                    TokenExpiration = employee.TokenExpiration,
                    Supplier = new SoltaLin.User.Service.Model.View.SupplerListView(),
                    Partner = new SoltaLin.User.Service.Model.Model.Partner()
                };

                if (!string.IsNullOrWhiteSpace(employee.Token))
                {

                    var supplierView = UserHelperV2.QuerySupplierInfoByUserIdWithShop(model.Model.UserID);
                    model.Supplier = supplierView;
                    if (supplierView != null && supplierView.IsPartner == 1)
                    {
                        model.Partner = UserHelperV2.GetPartnerModelByCompanyId(supplierView.MerchantID);
                    }
                }

                responseResult = new Response
                {
                    Code = employee.IsSucceed ? 200 : 400,
                    Mesg = employee.Message,
                    Data = model.SerializeObject()
                };


            }
            catch (Exception e)
            {
                response.Mesg = "获取登陆信息失败";
                LogManager.Exception(e, "获取登陆信息异常", request.SerializeObject());
                return response;
            }

            return responseResult;

        }


        /// <summary>
        /// 获取错误TKen 的用户
        /// </summary>
        /// <returns></returns>
        private Employee GetEmployeeForFalseToken(out string trueToken)
        {
            // Resolves the caller in two Redis hash lookups: the Authorization header value is a
            // key whose "TrueToken" field gives the real token, and that token's "user" field
            // holds the user record as JSON. Every missing step returns an Employee with ErrorCode
            // 400 and IsSucceed left false, and callers copy ErrorCode and Message into their
            // response. trueToken is emptied first, so every early return leaves it non-null.
            trueToken = string.Empty;

            Employee employee = new Employee();
            var header = HttpContext.Current.Request.Headers;
            var falseToken = header["Authorization"];

            if (falseToken.IsNullOrEmpty())
            {
                employee.ErrorCode = 400;
                employee.Message = "Authorization 未取到token";
                return employee;
            }

            // Both lookups use the user Redis configuration.
            trueToken = Redis.GetHashValue(falseToken, "TrueToken", Common.Config.RedisUserConfiguration);
            if (string.IsNullOrEmpty(trueToken))
            {
                employee.ErrorCode = 400;
                employee.Message = "未取到ttoken";
                return employee;
            }

            string loginInfo = Redis.GetHashValue(trueToken, "user", Common.Config.RedisUserConfiguration);

            if (string.IsNullOrEmpty(loginInfo))
            {
                employee.ErrorCode = 400;
                employee.Message = "未取到token";
                return employee;
            }

            // Json.NET returns null for the JSON literal null, so Model is checked even after the
            // string was found to be non-empty.
            employee.Model = JsonConvert.DeserializeObject<EmployeeAndVipInfo>(loginInfo);
            if (employee.Model == null)
            {
                employee.ErrorCode = 400;
                employee.Message = "未取到用户数据";
                return employee;
            }

            // IsSucceed is set only after all four checks pass; trueToken then holds the value
            // that ValidateLoginSmsCode returns.
            employee.IsSucceed = true;

            return employee;
        }

        /// <summary>
        /// 发送登陆验证码V2
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response SendLoginSMSCode([FromBody]Request request)
        {
            // sendRes stays null after an early return or an exception, and the code after the
            // finally block decides the outcome from it.
            Result sendRes = null;
            Response response = new Response();
            SendSmsCodeParamV2 reqParm = null;
            try
            {
                reqParm = request.Data.DeserializeObject<SendSmsCodeParamV2>();
                // Early returns still run the finally block, so the debug log is written for them
                // too.
                if (reqParm == null || reqParm.Phone.IsNullOrEmpty())
                {
                    response.Code = 400;
                    response.Mesg = $"入参反序列化失败或phone为空";
                    return response;
                }

                string trueToken = null;
                // A header token that cannot be resolved ends the call with the lookup's 400 code
                // and message.
                var employee = GetEmployeeForFalseToken(out trueToken);
                if (!employee.IsSucceed)
                {
                    response.Code = employee.ErrorCode;
                    response.Mesg = employee.Message;
                    return response;
                }

                EmployeeAndVipInfo employeeAndVipInfo = employee.Model;
                // The requested phone must equal the UserTel stored for the session named by the
                // header token, so a code is sent only to that account's own number.
                if (employeeAndVipInfo.UserTel != reqParm.Phone)
                {
                    response.Code = 400;
                    response.Mesg = $"手机号验证不一致";
                    return response;
                }

                // Uses the login-code SMS type, the same type that ValidateLoginSmsCode checks
                // against.
                sendRes = UserHelper.SendValidateCode(reqParm.Phone, SoltaLin.NetFrameWork.Enum.SmsType.登陆验证码);
            }
            catch (Exception e)
            {
                // After a caught exception, execution continues below with sendRes possibly null,
                // which gives a 400 code.
                LogManager.Exception(e, "SendLoginSMSCode-e", request, response, new Dictionary<string, object>() { { "sendRes", sendRes } });
            }
            finally
            {
                LogManager.Debug("SendLoginSMSCode-debug", request, response, new Dictionary<string, object>() { { "sendRes", sendRes } });
            }
            // Reached only when no early return happened; the code and message depend only on
            // sendRes.
            response.Code = sendRes != null && sendRes.IsSucceed ? 200 : 400;
            response.Mesg = sendRes?.Message;
            response.Data = sendRes.SerializeObject();
            return response;
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Response UpdateLoginPassword([FromBody]Request request)
        {
            // With ?. a null request short-circuits the whole chain and leaves updateInfo null
            // instead of throwing.
            UpdateLoginPasswordInfo updateInfo = request?.Data.DeserializeObject<UpdateLoginPasswordInfo>();
            Employee employee = BaseController.GetEmployee();
            // A missing login wins when choosing the message: a null Model gives the login-failure
            // text, otherwise the text reports a parameter error.
            if (updateInfo == null || employee?.Model == null) return GetResponse(new Result(false, employee?.Model == null ? "获取登陆信息失败" : "参数错误"));
            // Any UserId in the body is replaced with the session's UserID before the update is
            // sent.
            updateInfo.UserId = employee.Model.UserID;
            // The Operational record names the acting login and name and stamps local time.
            Result result = UserHelper.UpdateLoginPassword(updateInfo, new Operational
            {
                Operator = employee.Model.LoginID,
                OperationDateTime = DateTime.Now,
                OperationContent = "修改密码",
                OperatorName = employee.Model.UserName,
            });
            return GetResponse(result);
        }



        /// <summary>
        /// 验证登陆验证码V2
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response ValidateLoginSmsCode([FromBody]Request request)
        {
            Response response = new Response();
            ValidateSmsCodeParamV2 reqParm = null;
            string trueToken = null;
            // codeValidated separates failures before the SMS code is accepted from failures after
            // it; an exception after acceptance, such as in the Redis step, still ends in the
            // success response below.
            bool codeValidated = false;
            try
            {
                reqParm = request.Data.DeserializeObject<ValidateSmsCodeParamV2>();
                // Requires a phone and a non-blank code. UserName is not checked; if it is null,
                // the key built below is just the IP string.
                if (reqParm == null || reqParm.Phone.IsNullOrEmpty() || string.IsNullOrWhiteSpace(reqParm.SmsCode))
                {
                    response.Code = 400;
                    response.Mesg = $"入参反序列化失败或入参为空";
                    return response;
                }

                // Resolves the session from the header token the same way SendLoginSMSCode does,
                // and fails with that lookup's code and message.
                var employee = GetEmployeeForFalseToken(out trueToken);
                if (!employee.IsSucceed)
                {
                    response.Code = employee.ErrorCode;
                    response.Mesg = employee.Message;
                    return response;
                }

                EmployeeAndVipInfo employeeAndVipInfo = employee.Model;
                if (employeeAndVipInfo.UserTel != reqParm.Phone)
                {
                    response.Code = 400;
                    response.Mesg = $"手机号验证不一致";
                    return response;
                }

                // Checked against the same SMS type that SendLoginSMSCode sends.
                bool result = UserHelper.IsValidateCodeCorrect(reqParm.Phone, reqParm.SmsCode, SoltaLin.NetFrameWork.Enum.SmsType.登陆验证码);

                if (!result)
                {
                    response.Code = 400;
                    response.Mesg = "短信验证码错误";
                    return response;
                }
                codeValidated = true;

                // The key is the user name followed directly by the client IP string, for example
                // "u1" followed by the IP text with no separator.
                string ipKey = reqParm.UserName + UserUtility.IPAddress;
                // The silent period in minutes is read from the system-parameter Redis store and
                // used as the expiry; a value of 0 would make the entry expire at the current
                // time.
                var loginSilentTime = Redis.GetRedis<int>("Wallet_BackSys_LoginSilentTime", Common.Config.RedisSysParamConfiguration);
                //登录错误次数存储redis
                Redis.SetRedis<int>(ipKey, 1, DateTime.Now.AddMinutes(loginSilentTime), Common.Config.RedisUserConfiguration);
            }
            catch (Exception e)
            {
                LogManager.Exception(e, "ValidateLoginSmsCode-e", request, response);
                // Only exceptions before the code is validated return an error; any later
                // exception falls through to the success response.
                if (!codeValidated)
                {
                    response.Code = 400;
                    response.Mesg = "短信验证码验证异常";
                    response.Data = null;
                    return response;
                }
            }
            finally
            {
                LogManager.Debug("ValidateLoginSmsCode-debug", request, response);
            }

            // On success, Data carries the real token resolved from the header token.
            response.Code = 200;
            response.Data = trueToken;
            return response;
        }


        /// <summary>
        /// 获取验证码登录
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Response LoginWithValidateCode([FromBody]Request request)
        {
            // Starts as 400 with empty strings, so an exception still returns non-null Data and
            // Mesg.
            Response response = new Response
            {
                Code = 400,
                Data = string.Empty,
                Mesg = string.Empty
            };

            try
            {
                LoginRequest loginInfo = request.Data.DeserializeObject<LoginRequest>();

                // A null loginInfo throws here and is handled by the general catch, which returns
                // the exception message.
                var isUserExist = UserHelper.IsExistByLoginId(loginInfo.UserName);
                if (!isUserExist)
                {
                    // CustomException carries a user-facing message that its own catch returns
                    // without logging.
                    throw new CustomException("该账号不存在，请先注册");
                }


                // Request is the Web API request message: the full header collection text is sent
                // as BrowserHead, the request host as Md5Key, and the source type is fixed.
                var loginByCodeInfo = new LogInWithCodeInfo
                {
                    BrowserHead = Request.Headers.ToString(),
                    Code = loginInfo.ValidateCode,
                    Md5Key = Request.RequestUri.Host,
                    Phone = loginInfo.UserName,
                    ReferenceUserId = 0,
                    SrcIp = UserUtility.IPAddress,
                    SrcType = SrcType.电脑端,
                    Token = string.Empty
                };

                var loginByCode = UserHelper.LoginWithValidateCode(loginByCodeInfo);

                // The call and its result are logged before the success check, so failed attempts
                // are recorded too.
                LogService.SaveLog("UserHelper.LoginWithValidateCode", loginByCodeInfo, loginByCode, "CallLog");

                if (loginByCode.IsSucceed)
                {
                    // On success, the menu list is filtered and the session is stored in Redis;
                    // the store's result overrides IsSucceed and Message, so a failed save turns a
                    // valid code login into a 400.
                    loginByCode = UserUtility.FilterMenu(loginByCode);
                    var saveResult = UserUtility.SetRedisHash(loginByCode);

                    loginByCode.IsSucceed = saveResult.IsSucceed;
                    loginByCode.Message = saveResult.Message;
                }

                LoginModel model = new LoginModel
                {

                    Model = loginByCode.Model,
                    Token = loginByCode.Token,
                    TokenExpiration = loginByCode.TokenExpiration,
                    Supplier = new SoltaLin.User.Service.Model.View.SupplerListView(),
                    Partner = new Partner()
                };

                // Same token gate as Login: the supplier and partner lookups run only when a token
                // was issued.
                if (!string.IsNullOrWhiteSpace(loginByCode.Token))
                {

                    var supplierView = UserHelperV2.QuerySupplierInfoByUserIdWithShop(model.Model.UserID);
                    model.Supplier = supplierView;
                    if (supplierView != null && supplierView.IsPartner == 1)
                    {
                        model.Partner = UserHelperV2.GetPartnerModelByCompanyId(supplierView.MerchantID);
                    }
                }

                response.Code = loginByCode.IsSucceed ? 200 : 400;
                response.Mesg = loginByCode.Message;
                response.Data = model.SerializeObject();

            }
            catch (CustomException e)
            {
                // Expected failures, such as an unknown account, come back as 400 with their
                // message and no log entry.
                response.Code = 400;
                response.Mesg = e.Message;
            }
            catch (Exception e)
            {
                // Unexpected exceptions also pass their message to the client, and they are logged
                // together with the serialized request.
                response.Code = 400;
                response.Mesg = e.Message;
                LogService.WriteLog(e, $"验证码登陆异常，信息:{request.SerializeObject()}");
            }

            return response;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <returns></returns>
        public Response LogoffMain()
        {
            try
            {
                // Logoff is called with no arguments; an exception from it is only logged.
                UserData.Logoff();
            }
            catch (Exception e)
            {
                LogService.WriteLog(e, "退出站点异常");
            }


            // Always reports 200 with empty text, so the client sees the same result whether or
            // not Logoff succeeded.
            return new Response
            {
                Code = 200,
                Mesg = "",
                Data = "",

            };
        }

    }
}
