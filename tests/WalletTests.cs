/*
 * Exercises the smaller wallet endpoints against seeded data. The areas covered are bank and
 * branch look-up with paging, the contact phone and who may set it, the contact person, notice
 * settings, the holiday check, refunds against a seeded trade, wallet-key sessions and base
 * actions that every controller shares. Tests that change stored values put them back so reruns
 * start from the same data: the phone in a finally block, the contact person by a second update.
 * Get returns the raw body text of an anonymous GET, and Data parses the JSON object that the
 * service returns as text in data.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    /// <summary>The small wallet jobs: banks, contact phone and person, SMS-notice settings, holidays, refunds, wallet-key sessions.</summary>
    [Collection("clerk")] // signs clerk in, whose password LoginTests changes for a while
    public class WalletTests
    {
        /// <summary>
        /// Merchant is wallet S42 of company 42. Auditor is the wallet whose phone and contact
        /// person the tests change and restore.
        /// </summary>
        const string Auditor = "200000000000001002", Merchant = "100000000000000042";

        /// <summary>
        /// Anonymous GET that blocks on Result and returns the body text as it is.
        /// </summary>
        static string Get(string path) => Api.Send(new HttpRequestMessage(HttpMethod.Get, "/api/" + path)).Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Parses to a JObject, so it suits only payloads that are JSON objects.
        /// </summary>
        static JObject Data(JObject response) => JObject.Parse((string)response["data"]);

        [Fact]
        public void BanksAndBranchesAreFilteredAndPaged()
        {
            // The BankType 1 filter with this name matches 3 banks. pageSize 2 returns page 1 with
            // the two banks asserted below, in that order.
            var banks = Data(Api.Post("BankInfo/GetBankInfo", new { pageNo = 1, pageSize = 2, @params = new { BankType = 1, BankName = "中国" } }));
            Assert.Equal(3, (int)banks["total"]);
            Assert.Equal(1, (int)banks["pageIndex"]);
            Assert.Equal(new[] { "中国工商银行", "中国建设银行" }, banks["rows"].Select(r => (string)r["BankName"]));

            // BankId 1 with this branch name matches exactly one branch; Single throws on none or
            // several.
            var branches = Data(Api.Post("BankInfo/GetBranchbankInfo", new { pageNo = 1, pageSize = 10, @params = new { BankId = 1, BranchName = "北京" } }));
            Assert.Equal("中国工商银行北京西单支行", (string)branches["rows"].Single()["BranchName"]);

            // A null or an empty body is refused as a parameter error.
            Assert.Equal("参数异常", (string)Api.Post("BankInfo/GetBankInfo", null)["mesg"]);
            Assert.Equal("参数异常", (string)Api.Post("BankInfo/GetBranchbankInfo", "")["mesg"]);
        }

        [Fact]
        public void ContactPhoneIsReadBySignedInUsersAndSetByPlatformOperatorsOnly()
        {
            var admin = Api.Auth(Api.Login("admin", "Admin@123"));
            // The wallet ID is sent as a JSON string literal, quotes included.
            var query = "\"" + Auditor + "\"";
            // The current phone is kept so that finally can restore it.
            var old = Api.Post("WalletParameter/QueryCellphoneV4", query, admin);
            Assert.Equal(200, (int)old["code"]);
            try
            {
                var set = Api.Post("WalletParameter/SetCellphoneV4", new { WalletId = Auditor, Phone = "13912345678" }, admin);
                Assert.Equal(200, (int)set["code"]);
                Assert.Equal("13912345678", (string)Api.Post("WalletParameter/QueryCellphoneV4", query, admin)["data"]);
                // A platform clerk with no wallet of their own may set it too.
                Assert.Equal(200, (int)Api.Post("WalletParameter/SetCellphoneV4", new { WalletId = Auditor, Phone = "13912345679" }, Api.Auth(Api.Login("clerk", "Clerk@123")))["code"]);

                var merchant = Api.Auth(Api.Login("merchant", "Merchant@123"));
                // A signed-in merchant is still refused, since only platform operators may set the
                // phone.
                Assert.Equal("操作人信息异常！", (string)Api.Post("WalletParameter/SetCellphoneV4", new { WalletId = Auditor, Phone = "13900000000" }, merchant)["mesg"]);
                Assert.Equal("入参为空！", (string)Api.Post("WalletParameter/SetCellphoneV4", new { WalletId = Auditor, Phone = "" }, admin)["mesg"]);
                // An empty string literal is refused for the missing wallet ID.
                Assert.Equal("入参walletId为空！", (string)Api.Post("WalletParameter/QueryCellphoneV4", "\"\"", admin)["mesg"]);
                // Both reading and setting need a sign-in.
                Assert.Equal(401, (int)Api.Post("WalletParameter/QueryCellphoneV4", query)["code"]);
                Assert.Equal(401, (int)Api.Post("WalletParameter/SetCellphoneV4", new { WalletId = Auditor, Phone = "13900000000" })["code"]);
            }
            finally
            {
                // Restores the original phone even when an assertion above fails. The check after
                // finally confirms the restore took.
                Api.Post("WalletParameter/SetCellphoneV4", new { WalletId = Auditor, Phone = (string)old["data"] }, admin);
            }
            Assert.Equal((string)old["data"], (string)Api.Post("WalletParameter/QueryCellphoneV4", query, admin)["data"]);
        }

        [Fact]
        public void LinkManIsUpdated()
        {
            // OldLinkMan names the value being replaced. The auditor wallet's contact person is
            // changed here and restored by the next call.
            var set = Api.Post("User/UpdateLinkman", new { ID = Auditor, LinkMan = "新联系人", OldLinkMan = "平台审核员" });
            Assert.Equal(200, (int)set["code"]);
            // Putting it back names the new one as the old: the change was stored.
            Assert.Equal(200, (int)Api.Post("User/UpdateLinkman", new { ID = Auditor, LinkMan = "平台审核员", OldLinkMan = "新联系人" })["code"]);

            // An empty ID or a blank name gets the same message, a null body gets a parameter
            // error, and an unknown ID gets 400.
            Assert.Equal("更新信息异常", (string)Api.Post("User/UpdateLinkman", new { ID = "", LinkMan = "x" })["mesg"]);
            Assert.Equal("更新信息异常", (string)Api.Post("User/UpdateLinkman", new { ID = Auditor, LinkMan = " " })["mesg"]);
            Assert.Equal("参数异常", (string)Api.Post("User/UpdateLinkman", null)["mesg"]);
            Assert.Equal(400, (int)Api.Post("User/UpdateLinkman", new { ID = "999", LinkMan = "x" })["code"]);
        }

        [Fact]
        public void NoticeSettingsAreSavedThenUpdated()
        {
            // The first call stores the settings; the second overwrites them, turning
            // RechargeNotice off and WithdrawNotice on, and both are read back.
            Assert.Equal(200, (int)Api.Post("WalletExtend/InsertOrUpdate", new { WalletId = Auditor, Phone = "13800000004", RechargeNotice = true })["code"]);
            // QueWalletExtend takes the wallet ID as the bare body.
            Assert.True((bool)Data(Api.Post("WalletExtend/QueWalletExtend", Auditor))["RechargeNotice"]);

            Assert.Equal(200, (int)Api.Post("WalletExtend/InsertOrUpdate", new { WalletId = Auditor, Phone = "13800000004", RechargeNotice = false, WithdrawNotice = true })["code"]);
            var saved = Data(Api.Post("WalletExtend/QueWalletExtend", Auditor));
            Assert.False((bool)saved["RechargeNotice"]);
            Assert.True((bool)saved["WithdrawNotice"]);

            Assert.Equal("参数错误", (string)Api.Post("WalletExtend/InsertOrUpdate", null)["mesg"]);
            Assert.Equal(400, (int)Api.Post("WalletExtend/InsertOrUpdate", new { WalletId = "" })["code"]);
            Assert.Equal(400, (int)Api.Post("WalletExtend/QueWalletExtend", "")["code"]);
        }

        [Fact]
        public void JudgeVacationAnswersWhetherTodayIsAHoliday()
        {
            // The answer depends on the day the test runs, so only its form is checked: the text
            // True or False.
            var response = Api.Post("Vacation/JudgeVacation", null);
            Assert.Equal(200, (int)response["code"]);
            Assert.Contains((string)response["data"], new[] { "True", "False" });
        }

        [Fact]
        public void RefundsAreRecordedUpToWhatIsLeft()
        {
            // The seeded trade T202612010001: 120.00 from V3002 to S42.
            object Apply(decimal amount, string trade = "T202612010001") => new { WalletId = Merchant, TradeNo = trade, Amount = amount, Reason = "测试" };
            // Refunds 100 of the 120, leaving 20.
            Assert.Equal(200, (int)Api.Post("Refund/RefundApplying", Apply(100))["code"]);
            // 30 exceeds the 20 left and is refused, so profit refunds draw on the same remainder
            // as ordinary ones.
            Assert.Equal(400, (int)Api.Post("Refund/ProfitRefundApplying", Apply(30))["code"]);
            // Exactly the 20 left is accepted. Nothing remains afterwards, so even 0.01 is
            // refused.
            Assert.Equal(200, (int)Api.Post("Refund/ProfitRefundApplying", Apply(20))["code"]);
            Assert.Equal(400, (int)Api.Post("Refund/RefundApplying", Apply(0.01m))["code"]);

            // A trade number with no seeded trade is refused.
            Assert.Equal(400, (int)Api.Post("Refund/RefundApplying", Apply(1, "T-UNKNOWN"))["code"]);
            Assert.Equal("参数错误", (string)Api.Post("Refund/RefundApplying", null)["mesg"]);
            Assert.Equal("参数错误", (string)Api.Post("Refund/ProfitRefundApplying", "")["mesg"]);
        }

        [Fact]
        public void AWalletKeyIsASession()
        {
            // A fresh key each run, deleted in finally, so no session outlives the test.
            var key = "test-walletkey-" + Guid.NewGuid().ToString("N");
            // This Redis db 3 hash is the whole session. GetLoginInfo reports its WalletId,
            // CompanyID and Type fields back.
            Api.Redis(3).HashSet(key, new[] { new StackExchange.Redis.HashEntry("WalletId", Merchant), new StackExchange.Redis.HashEntry("CompanyID", 42), new StackExchange.Redis.HashEntry("Type", 1) });
            try
            {
                // The WalletKey header alone signs the caller in, with no login token.
                var headers = new System.Collections.Generic.Dictionary<string, string> { { "WalletKey", key } };
                var login = Api.Post("Unauthorized/GetLoginInfo", null, headers);
                Assert.Equal(200, (int)login["code"]);
                var model = Data(login)["Model"];
                var phone = (string)Api.Post("WalletParameter/QueryCellphoneV4", "\"" + Merchant + "\"", headers)["data"];
                Assert.Equal(Merchant, (string)model["LoginID"]);
                Assert.Equal(42, (int)model["CompanyID"]);
                // A session stored with Type 1 is reported as an admin.
                Assert.True((bool)model["IsAdmin"]);
                // UserTel is the wallet's contact phone, read above through the same session.
                Assert.Equal(phone, (string)model["UserTel"]);
                Assert.False(string.IsNullOrEmpty(phone));

                // A key with no hash behind it is refused with 401.
                Assert.Equal(401, (int)Api.Post("WalletParameter/QueryCellphoneV4", "\"" + Merchant + "\"", new System.Collections.Generic.Dictionary<string, string> { { "WalletKey", key + "x" } })["code"]);
                Assert.Equal("WalletKey为空", (string)Api.Post("Unauthorized/GetLoginInfo", null)["mesg"]);
            }
            finally
            {
                Api.Redis(3).KeyDelete(key);
            }
        }

        [Fact]
        public void BaseActionsAreInheritedByEveryController()
        {
            // GetBankIcon and GetWalletOutAccountByCompanyId are reached under two different
            // controllers, so they come from a shared base.
            Assert.Contains(JArray.Parse(Get("BankInfo/GetBankIcon")), icon => (string)icon["BankName"] == "中国工商银行");
            // The out account comes back as a JSON string, quotes included: company 1 gives Z1 and
            // company 42 gives S42.
            Assert.Equal("\"Z1\"", Get("BankInfo/GetWalletOutAccountByCompanyId?companyId=1"));
            Assert.Equal("\"S42\"", Get("Refund/GetWalletOutAccountByCompanyId?companyId=42"));
        }
    }
}
