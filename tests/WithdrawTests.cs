/*
 * Drives the withdrawal endpoints as the seeded school admin. It covers captcha images, binding
 * Alipay, bank and WeChat withdrawal accounts, the pay password, SMS codes, withdrawals with
 * freeze and audit, listing and export. A single token is obtained for the class. Post sends it as
 * auth, and Encrypt uses the same token as the AES key for the pay password. Withdraw always
 * resets the pay password first so the encrypted password matches what is stored, then posts the
 * withdrawal. Audit approves or rejects it, and Accounts reads balances and bound accounts.
 * Balances are compared before and after each action because the wallet is shared across tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    /// <summary>WithdrawDeposit: captcha, withdraw accounts, pay password, SMS, withdraw, look-up, export, audit.
    /// Money moves only in the wallet of the seeded school (company 60, S60), whose admin sees every withdrawal.</summary>
    public class WithdrawTests
    {
        /// <summary>
        /// Pwd is the pay password the tests store and then send encrypted. Phone is where SMS
        /// codes go.
        /// </summary>
        const string WalletId = "100000000000000060", Phone = "13800000060", Pwd = "123456";
        /// <summary>
        /// Signed in once for the class; every helper and test reuses this token.
        /// </summary>
        static readonly string token = Api.Login("school", "School@123");

        static JObject Post(string action, object data) => Api.Post("WithdrawDeposit/" + action, data, Api.Auth(token));

        static JObject Data(JObject response) => JObject.Parse((string)response["data"]);

        /// <summary>
        /// Raw GET for the image, spreadsheet and sign-in endpoints. The optional header is added
        /// without validation, so a full URL in the custom url header is sent as given.
        /// </summary>
        static HttpResponseMessage Get(string pathAndQuery, string header = null, string value = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/WithdrawDeposit/" + pathAndQuery);
            if (header != null) request.Headers.TryAddWithoutValidation(header, value);
            return Api.Send(request);
        }

        /// <summary>The pay password as the page sends it: AES (ECB, PKCS7) keyed by the token's first 32 characters.</summary>
        static string Encrypt(string text) => Api.Aes(text, token);

        /// <summary>
        /// Besides the Accounts list, the answer carries AvailableBalance and FreezeBalance, which
        /// the withdrawal tests compare.
        /// </summary>
        static JObject Accounts() => Data(Post("QueryWithdrawAccounts", new { CompanyId = 60 }));

        static JObject Withdraw(decimal amount, int payType = 1, string pwd = Pwd)
        {
            // Sets the password with WalletId as the bare company ID 60, so the password Withdraw
            // encrypts is the one stored.
            Assert.Equal(200, (int)Post("SetWalletPayPassword", new { WalletId = "60", PayPassword = Pwd })["code"]);
            // pwd defaults to the stored password; passing another value exercises the
            // wrong-password rule.
            return Post("WithdrawCash", new { WalletId, PayeeAccount = "pay@school.example", PayeeAccountName = "学校", PayType = payType, Amount = amount, PaymentPassword = Encrypt(pwd) });
        }

        /// <summary>
        /// Status 1 approves and pays out; status 2 rejects and returns the frozen amount to
        /// available.
        /// </summary>
        static JObject Audit(string tradeNo, int status) => Post("examinerecord", new { TradeNo = tradeNo, Status = status, AuditRemark = "审核" });

        /// <summary>
        /// A trade-number filter must match exactly one record; Single throws otherwise.
        /// </summary>
        static JToken Record(string tradeNo) => Data(Post("QueryWithdrawCashRecordList", new { pageNo = 1, pageSize = 10, @params = new { TradeNo = tradeNo } }))["rows"].Single();

        static string Captcha()
        {
            var key = "wd-captcha-" + Guid.NewGuid().ToString("N");
            var response = Get($"GetValidateCode?key={key}&width=&height=");
            var image = response.Content.ReadAsByteArrayAsync().Result;
            Assert.Equal("image/jpg", response.Content.Headers.ContentType.MediaType);
            // 0xFF 0xD8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Take(2));
            return key;
        }

        [Fact]
        public void CaptchaIsAJpegWhoseCodeIsStoredUnderTheKey()
        {
            var key = Captcha();
            // The answer is stored in Redis db 2 under ValidateCode_ plus the key, and is five
            // characters long.
            Assert.Equal(5, ((string)Api.Redis(2).StringGet("ValidateCode_" + key)).Length);
        }

        [Fact]
        public void AlipayAndBankAccountsAreBoundChangedAndListed()
        {
            // Binding without ThirdAccountId adds an Alipay account, which becomes the withdraw
            // account.
            Assert.Equal(200, (int)Post("BindWithdrawAccountForAliPay", new { WalletId, Account = "a@school.example", AccountName = "学校" })["code"]);
            var alipay = Accounts()["Accounts"].Single(a => (string)a["Account"] == "a@school.example");
            Assert.True((bool)alipay["IsWithdrawAccount"]);
            // Passing the bound account's Id as ThirdAccountId changes that account in place
            // instead of adding one.
            Assert.Equal(200, (int)Post("BindWithdrawAccountForAliPay", new { WalletId, ThirdAccountId = (string)alipay["Id"], Account = "b@school.example", AccountName = "学校" })["code"]);
            Assert.Equal("b@school.example", (string)Accounts()["Accounts"].Single(a => (string)a["Id"] == (string)alipay["Id"])["Account"]);

            // The bank name shown in the listing below is derived from branch 11.
            Assert.Equal(200, (int)Post("BindWithdrawAccountForBank", new { WalletId, BankCardNo = "6222000011112222", BankAccountName = "学校", BranchBankInfoId = 11 })["code"]);
            // No account is bound to another's wallet.
            Assert.Equal("无权操作该钱包", (string)Post("BindWithdrawAccountForAliPay", new { WalletId = "100000000000000042", Account = "a@school.example", AccountName = "学校" })["mesg"]);
            Assert.Equal("中国工商银行", (string)Accounts()["Accounts"].Single(a => (string)a["Account"] == "6222000011112222")["BankName"]);

            // With a wallet session instead of a login, S60 is returned as the out account.
            Assert.Equal("S60", (string)Data(Api.Post("WithdrawDeposit/QueryWithdrawAccounts", "", Api.WalletSession(WalletId)))["OutAccount"]);

            // A missing AccountName, missing bank fields and company 0 are all refused as missing
            // parameters.
            Assert.Equal("缺少参数", (string)Post("BindWithdrawAccountForAliPay", new { WalletId, Account = "c@school.example" })["mesg"]);
            Assert.Equal("缺少参数", (string)Post("BindWithdrawAccountForBank", new { WalletId, BankCardNo = "6222" })["mesg"]);
            Assert.Equal("缺少参数", (string)Post("QueryWithdrawAccounts", new { CompanyId = 0 })["mesg"]);
        }

        [Fact]
        public void WechatAccountIsBoundThroughTheQrCode()
        {
            // Requesting the QR code stores a key in Redis db 2 that the phone page later
            // presents.
            var qr = Get($"GetBindWechatQrCode?walletId={WalletId}&thirdAccountId=");
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, qr.Content.ReadAsByteArrayAsync().Result.Take(2));
            string qrKey;
            // The key is BindWechat followed by the lowercase hex MD5 of "BindWechat" plus the
            // wallet ID, so the test can compute it.
            using (var md5 = MD5.Create())
                qrKey = "BindWechat" + string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("BindWechat" + WalletId)).Select(b => b.ToString("x2")));
            Assert.True(Api.Redis(2).KeyExists(qrKey));

            // The phone page: not signed in to WeChat yet, it is sent to sign in and comes back with a code.
            var page = "http://127.0.0.1:8080/wap/html/applyAutoLogin.html?qrKey=" + qrKey;
            // The first answer has code 1 and sends the page off to sign in; its data is the URL
            // to follow.
            var first = JObject.Parse(Get("IsAuthorized", "url", page).Content.ReadAsStringAsync().Result);
            Assert.Equal(1, (int)first["code"]);
            // Following that URL answers code 0, with the openid info in mesg.
            var second = JObject.Parse(Get("IsAuthorized", "url", (string)first["data"]).Content.ReadAsStringAsync().Result);
            Assert.Equal(0, (int)second["code"]);
            var openIdInfo = (string)second["mesg"];

            // Binding presents the QR key together with the openid info and the real name.
            Assert.Equal(200, (int)Post("BindWithdrawAccountForWechat", new { Key = qrKey, OpenidInfo = openIdInfo, RealName = "王老师" })["code"]);
            // The openid is the first comma-separated part of the info.
            Assert.Equal(openIdInfo.Split(',')[0], (string)Data(Post("GetBoundWithdrawAccoutInfo", new { WalletId }))["OpenId"]);
            // The whole info string is stored as the account.
            Assert.Equal("王老师", (string)Accounts()["Accounts"].Single(a => (string)a["Account"] == openIdInfo)["AccountName"]);

            // A key that was never issued is answered as an expired QR code.
            Assert.Equal("二维码已过期，请重新获取二维码!", (string)Post("BindWithdrawAccountForWechat", new { Key = "BindWechat-expired", OpenidInfo = openIdInfo, RealName = "王老师" })["mesg"]);
            Assert.Equal("url参数不能为空", (string)JObject.Parse(Get("IsAuthorized").Content.ReadAsStringAsync().Result)["mesg"]);
        }

        [Fact]
        public void PayPasswordIsSetByBareCompanyIdAndCheckedWhenSendingTheSmsCode()
        {
            // WalletId here is the bare company ID. 60 is the school's own; 42 belongs to another
            // company and is refused.
            Assert.Equal(200, (int)Post("SetWalletPayPassword", new { WalletId = "60", PayPassword = Pwd })["code"]);
            Assert.Equal("无权操作该钱包", (string)Post("SetWalletPayPassword", new { WalletId = "42", PayPassword = Pwd })["mesg"]);

            var key = Captcha();
            // The captcha answer is read straight from Redis so the test can supply it.
            string code = Api.Redis(2).StringGet("ValidateCode_" + key);
            // Builds a send request in which only the password and captcha vary.
            object Send(string pwd, string captcha) => new { WalletId, PayPassword = Encrypt(pwd), GraphicCodeKey = key, GraphicCode = captcha, Phone };
            // A wrong password with the right captcha gets the password error, so the password is
            // checked.
            Assert.Equal("支付密码错误", (string)Post("SendSmsCode", Send("654321", code))["mesg"]);
            Assert.Equal("图形验证码输入错误", (string)Post("SendSmsCode", Send(Pwd, "WRONG"))["mesg"]);
            Assert.Equal("缺少参数", (string)Post("SendSmsCode", new { Phone })["mesg"]);
        }

        [Fact]
        public void SmsCodeIsSentToTheOutboxAndCheckedOnce()
        {
            Assert.Equal(200, (int)Post("SetWalletPayPassword", new { WalletId = "60", PayPassword = Pwd })["code"]);
            var key = Captcha();
            string captcha = Api.Redis(2).StringGet("ValidateCode_" + key);
            // The captcha is sent lowercased and still accepted, so the comparison ignores case.
            Assert.Equal(200, (int)Post("SendSmsCode", new { WalletId, PayPassword = Encrypt(Pwd), GraphicCodeKey = key, GraphicCode = captcha.ToLower(), Phone })["code"]);
            // Api.SentCode reads the code sent to this phone for the Withdraw purpose.
            var check = new { Phone, SmsCode = Api.SentCode(Phone, "Withdraw") };
            // A code passes once; presenting the same code again is refused.
            Assert.Equal(200, (int)Post("ValidateSmsCode", check)["code"]);
            Assert.Equal("短信验证码错误", (string)Post("ValidateSmsCode", check)["mesg"]);
        }

        [Fact]
        public void WithdrawFreezesTheAmountAndAuditPaysOutOrUnfreezes()
        {
            var before = Accounts();
            var applied = Withdraw(100);
            // A successful application answers 201, not 200. The trade number is in data's Result.
            Assert.Equal(201, (int)applied["code"]);
            Assert.Equal("申请提现成功，等待审核处理", (string)applied["mesg"]);
            var tradeNo = (string)Data(applied)["Result"];
            var frozen = Accounts();
            // The amount moves from available to frozen: available drops by 100 and frozen rises
            // by 100.
            Assert.Equal((decimal)before["AvailableBalance"] - 100, (decimal)frozen["AvailableBalance"]);
            Assert.Equal((decimal)before["FreezeBalance"] + 100, (decimal)frozen["FreezeBalance"]);

            // Approval pays out: frozen returns to its value before, and available stays 100
            // lower.
            Assert.Equal(200, (int)Audit(tradeNo, 1)["code"]);
            var paid = Accounts();
            Assert.Equal((decimal)before["AvailableBalance"] - 100, (decimal)paid["AvailableBalance"]);
            Assert.Equal((decimal)before["FreezeBalance"], (decimal)paid["FreezeBalance"]);
            Assert.Equal(1, (int)Record(tradeNo)["Status"]);
            // A handled withdrawal cannot be audited again.
            Assert.Equal("该提现申请已处理", (string)Audit(tradeNo, 2)["mesg"]);

            var rejected = (string)Data(Withdraw(50))["Result"];
            // Rejecting the 50 returns it to available, so available equals its value after the
            // paid withdrawal.
            Assert.Equal(200, (int)Audit(rejected, 2)["code"]);
            Assert.Equal((decimal)paid["AvailableBalance"], (decimal)Accounts()["AvailableBalance"]);

            Assert.Equal("请求成功", (string)Post("withdrawcashremark", new { tradeNo = rejected, remark = "已退回" })["mesg"]);
            Assert.Equal("已退回", (string)Record(rejected)["Remark"]);
        }

        [Fact]
        public void WithdrawalsAreListedByLoginAccountAndWalletKeyAndExported()
        {
            // The pending 10 is rejected in finally, unfreezing it even when an assertion fails.
            var tradeNo = (string)Data(Withdraw(10))["Result"];
            try
            {
                // Filtering by the login account school returns only S60 withdrawals; an unknown
                // account returns none.
                var rows = Data(Post("QueryWithdrawCashRecordList", new { pageNo = 1, pageSize = 50, @params = new { Account = "school" } }))["rows"];
                Assert.Contains(rows, r => (string)r["TradeNo"] == tradeNo);
                Assert.All(rows, r => Assert.Equal("S60", (string)r["OutAccount"]));
                Assert.Empty(Data(Post("QueryWithdrawCashRecordList", new { pageNo = 1, pageSize = 50, @params = new { Account = "nobody-such" } }))["rows"]);

                // The same record is found through a wallet session instead of the login.
                var byKey = Api.Post("WithdrawDeposit/QuerySchoolWithdrawCashRecordList", new { pageNo = 1, pageSize = 50, @params = new { } }, Api.WalletSession(WalletId));
                Assert.Contains(Data(byKey)["rows"], r => (string)r["TradeNo"] == tradeNo);

                // The JSON filter is written by hand to match only this trade number, so sheet row
                // 1 is this withdrawal.
                var val = Uri.EscapeDataString("{\"pageNo\":1,\"pageSize\":10,\"params\":{\"TradeNo\":\"" + tradeNo + "\"}}");
                var sheet = Get($"DownLoadWithdrawList?val={val}&token={token}");
                Assert.Equal("application/vnd.ms-excel", sheet.Content.Headers.ContentType.MediaType);
                var row = new NPOI.HSSF.UserModel.HSSFWorkbook(sheet.Content.ReadAsStreamAsync().Result).GetSheetAt(0).GetRow(1);
                // Column 2 holds the trade number and column 5 the channel, Alipay for PayType 1.
                Assert.Equal(new[] { tradeNo, "支付宝" }, new[] { row.GetCell(2).StringCellValue, row.GetCell(5).StringCellValue });
            }
            finally { Audit(tradeNo, 2); }
        }

        [Fact]
        public void WithdrawRulesRefuseLimitsChannelPasswordAndBalance()
        {
            var before = Accounts();
            // Each call breaks a single rule. 50001 is over the Alipay single limit and 20001 over
            // the WeChat daily limit, PayType 4 is unsupported, 000000 is a wrong password, and
            // the last asks for one more than the available balance.
            Assert.Equal("支付宝单笔可提现金额上限为50000元", (string)Withdraw(50001, 1)["mesg"]);
            Assert.Equal("微信每日可提现金额上限为20000元", (string)Withdraw(20001, 2)["mesg"]);
            Assert.Equal("暂不支持该渠道提现", (string)Withdraw(10, 4)["mesg"]);
            Assert.Equal("支付密码错误", (string)Withdraw(10, 3, "000000")["mesg"]);
            Assert.Equal("可用余额不足", (string)Withdraw((decimal)before["AvailableBalance"] + 1, 3)["mesg"]);
            Assert.Equal("缺少参数", (string)Post("WithdrawCash", new { WalletId, PayType = 1, Amount = 10 })["mesg"]);
            // None of the refused calls changed the available balance.
            Assert.Equal((decimal)before["AvailableBalance"], (decimal)Accounts()["AvailableBalance"]);
        }
    }
}
