/*
 * Covers sign-in: password login with a captcha, the SMS step for callers outside the platform's
 * trusted IP list, code-only login, menus for signed-in users and for WalletKey sessions, password
 * change and log-off. Calls go to the Unauthorized routes through the Api helper, which can send a
 * request as if it came from a given source address. WithWhiteList puts the trusted-IP setting in
 * place for a test and removes its effects afterwards, and SendLoginCode performs the first step
 * of the untrusted sign-in, which later assertions build on. Tests that change shared users
 * restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    [Collection("clerk")] // the password test changes clerk's password for a while
    public class LoginTests
    {
        // The untrusted-IP tests trust only 127.0.0.1 and come from another loopback address, so the
        // other tests, signing in from 127.0.0.1, stay trusted meanwhile.
        const string OtherIp = "127.0.0.2";

        /// <summary>
        /// Every call fetches a fresh captcha key, so the default answer is accepted; a reused key
        /// fails, as the captcha test shows.
        /// </summary>
        static JObject Login(string user, string password, string captcha = "abcde", Dictionary<string, string> headers = null, string from = null)
        {
            return Api.Post("Unauthorized/Login", new { username = user, password, validatecode = captcha, validatecodekey = Api.Captcha() }, headers, from);
        }

        /// <summary>
        /// Unlike the Credit tests' helper, this expects the data string to hold a JSON object.
        /// </summary>
        static JObject Data(JObject response) => JObject.Parse((string)response["data"]);

        static JObject Post(string action, object data, string token, string from = null)
        {
            // A null token sends no auth headers, and from sets the request's source address.
            return Api.Post("Unauthorized/" + action, data, token == null ? null : Api.Auth(token), from);
        }

        /// <summary>Runs body with the system parameter PlatformWhiteIPList set to loopback only, then restores it.</summary>
        static void WithWhiteList(Action body)
        {
            // Redis database 1 holds system parameters; the old value is kept so it can be put
            // back afterwards.
            var parameters = Api.Redis(1);
            var old = parameters.StringGet("PlatformWhiteIPList");
            parameters.StringSet("PlatformWhiteIPList", "127.0.0.1");
            try { body(); }
            finally
            {
                // A setting that did not exist before is deleted rather than written back as an
                // empty value.
                if (old.IsNull) parameters.KeyDelete("PlatformWhiteIPList"); else parameters.StringSet("PlatformWhiteIPList", old);
                // Database 2 keeps which user is trusted at which address; deleting partner's
                // entry for OtherIp means the next test again starts untrusted.
                Api.Redis(2).KeyDelete("partner" + OtherIp);
            }
        }

        /// <summary>Signs partner in from the untrusted address and has the login code sent; returns the temporary token.</summary>
        static string SendLoginCode()
        {
            var login = Login("partner", "Partner@123", from: OtherIp);
            // Code 202 means the password was right but the address is untrusted, so a second step
            // is needed; the token returned is only temporary.
            Assert.Equal(202, (int)login["code"]);
            var temporary = (string)Data(login)["Token"];
            // The phone must be the one on partner's account; a different number is refused with
            // its own message.
            Assert.Equal(200, (int)Post("SendLoginSMSCode", new { phone = "13800000002" }, temporary, OtherIp)["code"]);
            return temporary;
        }

        [Fact]
        public void PasswordLoginGivesATokenTheSessionRoutesAccept()
        {
            var login = Login("admin", "Admin@123");
            Assert.Equal(200, (int)login["code"]);
            var token = (string)Data(login)["Token"];
            // BackUp4 holds the token in bearer form: "Bearer " followed by 32 lowercase hex
            // characters.
            Assert.Matches("^Bearer [0-9a-f]{32}$", (string)Data(login)["Model"]["BackUp4"]);

            Assert.Equal(200, (int)Post("CheckToken", "", token)["code"]);
            // Both info routes must accept the same token and report the same user and merchant.
            foreach (var action in new[] { "GetLoginInfo", "GetLoginInfo_Backup" })
            {
                var info = Post(action, "", token);
                Assert.Equal(200, (int)info["code"]);
                Assert.Equal("admin", (string)Data(info)["Model"]["LoginID"]);
                Assert.Equal(1, (int)Data(info)["supplier"]["MerchantID"]);
            }
        }

        [Fact]
        public void LoginRefusesWrongCaptchaWrongPasswordAndMerchantStaff()
        {
            var key = Api.Captcha();
            var wrong = Api.Post("Unauthorized/Login", new { username = "admin", password = "Admin@123", validatecode = "xxxxx", validatecodekey = key });
            Assert.Equal(400, (int)wrong["code"]);
            Assert.Equal("验证码错误，请重新输入", (string)wrong["mesg"]);
            // The captcha works once: it is gone after the failed try.
            wrong = Api.Post("Unauthorized/Login", new { username = "admin", password = "Admin@123", validatecode = "abcde", validatecodekey = key });
            Assert.Equal("验证码错误，请重新输入", (string)wrong["mesg"]);
            // A captcha key naming a session removes no session.
            var session = Api.Login("admin", "Admin@123");
            Api.Post("Unauthorized/Login", new { username = "admin", password = "Admin@123", validatecode = "abcde", validatecodekey = session });
            Assert.Equal(200, (int)Post("CheckToken", "", session)["code"]);

            wrong = Login("admin", "Wrong@123");
            Assert.Equal(400, (int)wrong["code"]);
            // A failed sign-in still returns a data object, but its Token is null.
            Assert.Null((string)Data(wrong)["Token"]);
            wrong = Login("staff", "Staff@123");
            Assert.Equal(400, (int)wrong["code"]);
            Assert.Equal("商户员工暂时不可登录!", (string)wrong["mesg"]);

            // An unknown token yields code 0, not 400; the temporary-token and log-off checks rely
            // on the same value.
            Assert.Equal(0, (int)Post("CheckToken", "", Guid.NewGuid().ToString("N"))["code"]);
            Assert.Equal("获取登陆信息失败", (string)Post("GetLoginInfo_Backup", "", null)["mesg"]);
        }

        [Fact]
        public void UntrustedIpSignsInWithTheSmsCodeSentToTheUsersPhone() => WithWhiteList(() =>
        {
            // A forwarded header naming the trusted address does not make the caller trusted.
            Assert.Equal(202, (int)Login("partner", "Partner@123", headers: new Dictionary<string, string> { { "X-Forwarded-For", "127.0.0.1" } }, from: OtherIp)["code"]);
            var temporary = SendLoginCode();
            // The temporary token from the first step is not a session token.
            Assert.Equal(0, (int)Post("CheckToken", "", temporary)["code"]);
            Assert.Equal("手机号验证不一致", (string)Post("SendLoginSMSCode", new { phone = "13800000001" }, temporary)["mesg"]);

            // Reads back the code sent with the login template, so a code sent for another purpose
            // is not picked up.
            var code = Api.SentCode("13800000002", "登陆验证码");
            // Sent from OtherIp, like the first step.
            var wrong = Post("ValidateLoginSmsCode", new { username = "partner", phone = "13800000002", smscode = "000000" }, temporary, OtherIp);
            Assert.Equal("短信验证码错误", (string)wrong["mesg"]);
            var valid = Post("ValidateLoginSmsCode", new { username = "partner", phone = "13800000002", smscode = code }, temporary, OtherIp);
            Assert.Equal(200, (int)valid["code"]);
            // On success data holds the session token itself as a plain string, not an object.
            Assert.Equal(200, (int)Post("CheckToken", "", (string)valid["data"])["code"]);

            // The user is now trusted at that address.
            Assert.Equal(200, (int)Login("partner", "Partner@123", from: OtherIp)["code"]);
        });

        [Fact]
        public void LoginWithValidateCodeSignsInWithTheLoginCode() => WithWhiteList(() =>
        {
            // An unknown phone number is refused before the code is even checked.
            Assert.Equal("该账号不存在，请先注册", (string)Post("LoginWithValidateCode", new { username = "13900000000", validatecode = "1" }, null)["mesg"]);
            // Sends partner a login code, which this route then accepts without any token.
            SendLoginCode();
            Assert.Equal(400, (int)Post("LoginWithValidateCode", new { username = "13800000002", validatecode = "000000" }, null)["code"]);

            // Here the phone number serves as the user name.
            var login = Post("LoginWithValidateCode", new { username = "13800000002", validatecode = Api.SentCode("13800000002", "登陆验证码") }, null);
            Assert.Equal(200, (int)login["code"]);
            Assert.Equal(200, (int)Post("CheckToken", "", (string)Data(login)["Token"])["code"]);
        });

        [Fact]
        public void MenusForSignedInUsersAndForWalletKeys()
        {
            var token = Api.Login("admin", "Admin@123");
            foreach (var action in new[] { "querymenulist", "querymenulistBk" })
            {
                // userid 0 is refused with a parameter error, while 1001 gets a menu list.
                var menus = Post(action, new { userid = 1001, companyid = 1 }, token);
                Assert.Equal(200, (int)menus["code"]);
                var names = JArray.Parse((string)menus["data"]).Select(m => (string)m["MenuName"]).ToList();
                Assert.Contains("充值审核", names);
                Assert.DoesNotContain("小程序菜单", names);
                Assert.Equal("参数错误", (string)Post(action, new { userid = 0, companyid = 1 }, token)["mesg"]);
            }

            // Database 3 holds WalletKey sessions as hashes of wallet id, company id and type.
            var wallets = Api.Redis(3);
            foreach (var type in new[] { 1, 0 })
            {
                var key = Guid.NewGuid().ToString("N");
                wallets.HashSet(key, new[] { new StackExchange.Redis.HashEntry("WalletId", "100000000000000042"), new StackExchange.Redis.HashEntry("CompanyID", 42), new StackExchange.Redis.HashEntry("Type", type) });
                try
                {
                    var headers = new Dictionary<string, string> { { "WalletKey", key } };
                    var names = JArray.Parse((string)Api.Post("Unauthorized/querymenulist", "", headers)["data"]).Select(m => (string)m["MenuName"]).ToList();
                    // Type 1 is an admin session with four menus, account settings among them;
                    // type 0 gets three menus without it.
                    Assert.Equal(type == 1 ? 4 : 3, names.Count);
                    Assert.Equal(type == 1, names.Contains("账户设置"));
                    var info = Data(Api.Post("Unauthorized/GetLoginInfo", "", headers))["Model"];
                    Assert.Equal(type == 1, (bool)info["IsAdmin"]);
                    // Both session types report the same phone, taken from the wallet's company.
                    Assert.Equal("13800000003", (string)info["UserTel"]);
                }
                finally { wallets.KeyDelete(key); }
            }
        }

        [Fact]
        public void WhetherNotifyAnswersForTheSignedInCompany()
        {
            // The answer is the text True or False; only the merchant's company answers True, and
            // anonymous callers get False.
            Assert.Equal("True", (string)Post("WhetherNotify", "", Api.Login("merchant", "Merchant@123"))["data"]);
            Assert.Equal("False", (string)Post("WhetherNotify", "", Api.Login("admin", "Admin@123"))["data"]);
            Assert.Equal("False", (string)Post("WhetherNotify", "", null)["data"]);
        }

        [Fact]
        public void UpdateLoginPasswordChecksTheOldOneAndTheNewOneSignsIn()
        {
            var token = Api.Login("clerk", "Clerk@123");
            Assert.Equal("原密码错误", (string)Post("UpdateLoginPassword", new { OldPassword = "Wrong@123", NewPassword = "New@123" }, token)["mesg"]);
            // Clerk's password is changed for real, hence the collection attribute and the finally
            // that changes it back.
            Assert.Equal(200, (int)Post("UpdateLoginPassword", new { OldPassword = "Clerk@123", NewPassword = "New@123" }, token)["code"]);
            try
            {
                // After the change the old password is refused and the new one signs in.
                Assert.Equal(400, (int)Login("clerk", "Clerk@123")["code"]);
                Assert.Equal(200, (int)Login("clerk", "New@123")["code"]);
            }
            finally { Post("UpdateLoginPassword", new { OldPassword = "New@123", NewPassword = "Clerk@123" }, token); }
            // Without a token the change is refused with 400.
            Assert.Equal(400, (int)Post("UpdateLoginPassword", new { OldPassword = "a", NewPassword = "b" }, null)["code"]);
        }

        [Fact]
        public void LogoffMainEndsTheSession()
        {
            var token = Api.Login("admin", "Admin@123");
            Assert.Equal(200, (int)Post("LogoffMain", "", token)["code"]);
            // After log-off the same token no longer passes CheckToken.
            Assert.Equal(0, (int)Post("CheckToken", "", token)["code"]);
        }
    }
}
