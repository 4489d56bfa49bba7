/*
 * Drives the wallet service's recharge endpoints over HTTP as several signed-in roles, covering
 * offline applications, online orders, per-caller listings, spreadsheet export, the
 * lock-then-audit flow and the queued notification. Post adds a role's auth headers to every call,
 * and Data parses the JSON text the service returns inside its "data" field. Apply, Order, Balance
 * and Audit are built on those two and chain into the common steps: apply, find the order, lock,
 * handle, then read the balance. The seeded wallets S3 and S42 are shared by every test and never
 * reset. Assertions therefore compare balances before and after an action rather than fixed
 * values. Each application uses its own amount so that Apply can pick its order out of the pending
 * list.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    /// <summary>Recharge: apply offline and online, look up, export, audit with locks, notify.</summary>
    public class RechargeTests
    {
        /// <summary>
        /// Wallet IDs of the seeded wallets for companies 3 and 42. Tests apply with those company
        /// IDs and expect these wallet IDs back on the orders.
        /// </summary>
        const string S3 = "100000000000000003", S42 = "100000000000000042";
        /// <summary>
        /// Lazy means a role signs in only when a test first reads Value. Every later test reuses
        /// that same token.
        /// </summary>
        static readonly Lazy<string> merchant = new Lazy<string>(() => Api.Login("merchant", "Merchant@123"));
        static readonly Lazy<string> auditor = new Lazy<string>(() => Api.Login("auditor", "Audit@123"));
        static readonly Lazy<string> admin = new Lazy<string>(() => Api.Login("admin", "Admin@123"));
        static readonly Lazy<string> jigou = new Lazy<string>(() => Api.Login("jigou", "Jigou@123"));

        // The message timer reads its interval at the first application: a few seconds, so a broadcast is seen soon.
        static RechargeTests() => Api.Redis(1).StringSet("Go_Wallet_RechargeMsg_NotifyInterval", "0.05");

        /// <summary>
        /// A null token sends no auth headers. Wallet info, order look-up and the log list accept
        /// such calls, while QueryRechargeList answers them with 401.
        /// </summary>
        static JObject Post(string path, object data, string token) => Api.Post(path, data, token == null ? null : Api.Auth(token));

        /// <summary>
        /// The payload arrives as JSON text inside "data", so it is parsed a second time. This only
        /// works on responses whose data holds JSON text.
        /// </summary>
        static JToken Data(JObject response) => JToken.Parse((string)response["data"]);

        /// <summary>
        /// Body of an offline application against receiving account PA0001, with PaymentType 0.
        /// Only the company and amount vary between tests.
        /// </summary>
        static object Offline(int companyId, decimal amount) =>
            new { ReceivablesId = "PA0001", PaymentAccount = "6222000011112222", PaymentAccountName = "张三", PaymentType = 0, Amount = amount, CompanyId = companyId };

        /// <summary>Applies offline for the company's wallet and returns the new order's number from the audit list.</summary>
        static string Apply(string token, int companyId, decimal amount)
        {
            var response = Post("TopUp/PaymentByCashier", Offline(companyId, amount), token);
            Assert.Equal("操作成功", (string)response["mesg"]);
            // The application's own response is checked only for its message. The new order is
            // therefore looked up in the auditor's list of status-0 (pending) orders, reading up
            // to 50 rows.
            var rows = Data(Post("Recharge/GetRechargeList", new { pageNo = 1, pageSize = 50, @params = new { Status = 0 } }, auditor.Value))["rows"];
            // Matching is by amount, so if two pending orders share an amount the first listed
            // wins. First throws if no row among the 50 has it, e.g. when 120.31 is not pending.
            return (string)rows.First(r => (decimal)r["Amount"] == amount)["TradeNo"];
        }

        /// <summary>
        /// Reads AvailableBalance anonymously by walletId. Callers compare it around an action
        /// because the shared wallets keep their balance between tests.
        /// </summary>
        static decimal Balance(string walletId) => (decimal)Data(Post("TopUp/GetWalletInfo", new { walletId }, null))["AvailableBalance"];

        /// <summary>
        /// The trade number is posted as the bare body, not wrapped in an object.
        /// </summary>
        static JToken Order(string tradeNo) => Data(Post("TopUp/GetRechargeByTradeNo", tradeNo, null));

        /// <summary>
        /// Lock, unlock, force unlock and handle all take this same body. Status stays 0 for the
        /// lock actions; for NewHandleRechargeOffline, 1 approves and 2 rejects, as the tests below
        /// show.
        /// </summary>
        static JObject Audit(string action, string token, string tradeNo, int status = 0) =>
            Post("Recharge/" + action, new { TradeNo = tradeNo, Status = status, AuditRemark = "核对到账" }, token);

        [Fact]
        public void OfflineApplicationIsRecordedForTheCompanyWallet()
        {
            // The receiving accounts offered to the merchant must include PA0001, the account
            // Offline applies against.
            var accounts = Data(Post("TopUp/MainOfficeRechargeView", "", merchant.Value))["Result"];
            Assert.Contains(accounts, a => (string)a["Id"] == "PA0001" && (string)a["Account"] == "6222020200001234567");

            var tradeNo = Apply(merchant.Value, 42, 120.31m);
            var order = Order(tradeNo);
            // Company 42 resolves to wallet S42, and the new order waits at status 0 until it is
            // audited.
            Assert.Equal(S42, (string)order["WalletID"]);
            Assert.Equal("平台公司", (string)order["GatheringPaymentName"]);
            Assert.Equal(0, (int)order["Status"]);
        }

        [Fact]
        public void ApplicationRulesGiveTheirMessages()
        {
            // An empty body is refused before any field rule is checked.
            Assert.Equal("参数错误", (string)Post("TopUp/PaymentByCashier", "", merchant.Value)["mesg"]);
            // Each body breaks exactly one rule and keeps the rest valid, so each message names
            // that rule. The six cases are a zero amount, a blank payer account (a single space
            // counts as blank), an empty payer name, an empty receiving account, company 0 and an
            // unknown receiving account.
            var cases = new[]
            {
                (new { ReceivablesId = "PA0001", PaymentAccount = "6222", PaymentAccountName = "张三", Amount = 0m, CompanyId = 42 }, "充值金额必须大于0！"),
                (new { ReceivablesId = "PA0001", PaymentAccount = " ", PaymentAccountName = "张三", Amount = 1m, CompanyId = 42 }, "付款账号不能为空！"),
                (new { ReceivablesId = "PA0001", PaymentAccount = "6222", PaymentAccountName = "", Amount = 1m, CompanyId = 42 }, "付款账号姓名不能为空！"),
                (new { ReceivablesId = "", PaymentAccount = "6222", PaymentAccountName = "张三", Amount = 1m, CompanyId = 42 }, "收款账号不能为空！"),
                (new { ReceivablesId = "PA0001", PaymentAccount = "6222", PaymentAccountName = "张三", Amount = 1m, CompanyId = 0 }, "入参CompanyId为0"),
                (new { ReceivablesId = "PA9999", PaymentAccount = "6222", PaymentAccountName = "张三", Amount = 1m, CompanyId = 42 }, "收款账号不存在"),
            };
            foreach (var (data, message) in cases)
            {
                var response = Post("TopUp/PaymentByCashier", data, merchant.Value);
                // Every rule violation answers code 400 alongside its message.
                Assert.Equal(400, (int)response["code"]);
                Assert.Equal(message, (string)response["mesg"]);
            }
        }

        [Fact]
        public void OnlineRechargeWaitsUnpaidWithItsSubBusinessCode()
        {
            // The amount is the bare string body. Below, "abc" is refused because it is not a
            // number.
            var response = Post("TopUp/RechargeByOnLine", "35", jigou.Value);
            Assert.Equal(200, (int)response["code"]);
            var order = Order((string)Data(response)["TradeNo"]);
            Assert.Equal(0, (int)order["Status"]);
            // Orders from this endpoint carry sub-business code 4 and stay unpaid.
            Assert.Equal(4, (int)order["SubBusinessCode"]);
            Assert.Equal("充值金额输入错误", (string)Post("TopUp/RechargeByOnLine", "abc", jigou.Value)["mesg"]);

            // The V2 orders below are created unpaid, so S3's balance must not move while they
            // wait.
            var before = Balance(S3);
            // Each tuple is (Sour, PaymentType, expected SubBusinessCode). For example, Sour 2
            // with PaymentType 6 gives 23, with PaymentType 1 gives 20, and Sour 5 with
            // PaymentType 1 gives 40.
            foreach (var (sour, paymentType, code) in new[] { (2, 6, 23), (2, 1, 20), (5, 1, 40) })
            {
                // ArrivalAmount 9.94 is Amount 10 less 0.006 of it, the rate QueH5RechargeRate
                // reports.
                response = Post("TopUp/RechargeByOnLineV2", new { Amount = 10m, ArrivalAmount = 9.94m, CompanyId = 3, Sour = sour, PaymentType = paymentType, OpenId = "o1", AppId = "wx1" }, jigou.Value);
                Assert.Equal(200, (int)response["code"]);
                Assert.Equal(code, (int)Order((string)Data(response)["TradeNo"])["SubBusinessCode"]);
            }
            Assert.Equal(before, Balance(S3));
            // PaymentType 8 with a payee account but no payee account name is refused for the
            // missing name.
            Assert.Equal("收款账号姓名不能为空！", (string)Post("TopUp/RechargeByOnLineV2", new { Amount = 1m, CompanyId = 3, PaymentType = 8, PaymentAccount = "a", PaymentAccountName = "b", PayeeAccountId = "c" }, jigou.Value)["mesg"]);
            // Leaving CompanyId out makes it 0, which is refused.
            Assert.Equal("入参CompanyId为0", (string)Post("TopUp/RechargeByOnLineV2", new { Amount = 1m, PaymentType = 1 }, jigou.Value)["mesg"]);
        }

        [Fact]
        public void H5RateOpenIdAndRepeatGuard()
        {
            // Read anonymously; the rate comes back as the string 0.006.
            Assert.Equal("0.006", (string)Post("TopUp/QueH5RechargeRate", null, null)["data"]);

            // A code of the simulated WeChat sign-in gives its openid; a code it never issued gives none.
            var signIn = new HttpRequestMessage(HttpMethod.Get, "/api/WithdrawDeposit/IsAuthorized");
            // The url header names the page to return to. The answer's data is that URL with a
            // code query parameter appended.
            signIn.Headers.Add("url", "http://127.0.0.1:8080/wap/recharge.html");
            // Everything after "code=" is taken as the sign-in code. Indexing [1] throws if the
            // answer carries no code.
            var code = ((string)JObject.Parse(Api.Send(signIn).Content.ReadAsStringAsync().Result)["data"]).Split(new[] { "code=" }, StringSplitOptions.None)[1];
            Assert.Equal(200, (int)Post("TopUp/GetOpenId", code, null)["code"]);
            Assert.Equal(400, (int)Post("TopUp/GetOpenId", "wxcode-anything", null)["code"]);

            // A fresh GUID key, so the first check finds it unused whatever earlier runs stored.
            var key = "recharge-" + Guid.NewGuid().ToString("N");
            // The first call for a key answers true and records it. A second call with the same
            // key answers false.
            Assert.Equal("true", (string)Post("TopUp/RepeatVerifion", key, null)["data"]);
            Assert.Equal("false", (string)Post("TopUp/RepeatVerifion", key, null)["data"]);
        }

        [Fact]
        public void ListsShowEachCallerItsOwnWalletAndPlatformAll()
        {
            // The merchant applies for company 42 and jigou for company 3, with amounts a cent
            // apart so Apply can find each order.
            var mine = Apply(merchant.Value, 42, 77.12m);
            var other = Apply(jigou.Value, 3, 77.13m);
            var query = new { pageNo = 1, pageSize = 100, @params = new { } };

            var rows = Data(Post("TopUp/QueryRechargeList", query, merchant.Value))["rows"];
            Assert.Contains(rows, r => (string)r["TradeNo"] == mine);
            // Every row the merchant sees belongs to S42.
            Assert.All(rows, r => Assert.Equal(S42, (string)r["WalletID"]));
            // jigou's list holds both orders, its own and the merchant's.
            rows = Data(Post("TopUp/QueryRechargeList", query, jigou.Value))["rows"];
            Assert.Contains(rows, r => (string)r["TradeNo"] == mine);
            Assert.Contains(rows, r => (string)r["TradeNo"] == other);
            // Without a token the list is refused with 401.
            Assert.Equal(401, (int)Post("TopUp/QueryRechargeList", query, null)["code"]);

            // The school list is keyed by a wallet session instead of a login. For S42 it shows
            // the merchant's order but not company 3's.
            var school = Api.Post("TopUp/QuerySchoolRechargeList", query, Api.WalletSession(S42));
            Assert.Contains(Data(school)["rows"], r => (string)r["TradeNo"] == mine);
            Assert.DoesNotContain(Data(school)["rows"], r => (string)r["TradeNo"] == other);
            // Without the wallet session this list answers 400, not the 401 of the login list.
            Assert.Equal(400, (int)Post("TopUp/QuerySchoolRechargeList", query, null)["code"]);
            Assert.Equal("参数错误", (string)Post("TopUp/GetRechargeByTradeNo", "", null)["mesg"]);
        }

        [Fact]
        public void ExportIsASpreadsheetOfTheCallersRecharges()
        {
            var tradeNo = Apply(merchant.Value, 42, 66.45m);
            // The query travels JSON-serialized and URL-escaped in the val parameter, with the
            // token also in the query string, because the download is a plain GET.
            var val = Uri.EscapeDataString(JsonConvert.SerializeObject(new { pageNo = 1, pageSize = 10, @params = new { } }));
            var response = Api.Send(new HttpRequestMessage(HttpMethod.Get, $"/api/TopUp/DownLoadWithdrawList?val={val}&token={merchant.Value}"));
            Assert.Equal("application/vnd.ms-excel", response.Content.Headers.ContentType.MediaType);
            // HSSFWorkbook reads the binary .xls format that the ms-excel media type announces;
            // the rows are on the first sheet.
            var sheet = new HSSFWorkbook(response.Content.ReadAsStreamAsync().Result).GetSheetAt(0);
            // Row 0 is the header row, and column 2 holds the recharge trade number.
            Assert.Equal("充值订单号", sheet.GetRow(0).GetCell(2).StringCellValue);
            // Scans rows 1 to LastRowNum for the trade number. First throws if the 10-row page
            // does not include it.
            var row = sheet.GetRow(Enumerable.Range(1, sheet.LastRowNum).First(r => sheet.GetRow(r).GetCell(2).StringCellValue == tradeNo));
            // Column 6 joins three values with slashes. They are PaymentType 0 as Offline sends
            // it, the payer account name, and S42, the out account reported for company 42.
            Assert.Equal("0/张三/S42", row.GetCell(6).StringCellValue);

            // A token that names no session gets a JSON body with code 401 instead of a file.
            var refused = Api.Send(new HttpRequestMessage(HttpMethod.Get, $"/api/TopUp/DownLoadWithdrawList?val={val}&token=nobody"));
            Assert.Equal(401, (int)JObject.Parse(refused.Content.ReadAsStringAsync().Result)["code"]);
        }

        [Fact]
        public void OnlyTheLockHolderUnlocksAndApprovalRaisesTheBalance()
        {
            var tradeNo = Apply(jigou.Value, 3, 88.8m);
            // Handling an order nobody has locked is refused; a lock must come first.
            Assert.Equal("请先锁定订单", (string)Audit("NewHandleRechargeOffline", auditor.Value, tradeNo, 1)["mesg"]);
            Assert.Equal(200, (int)Audit("LockHandleRechargeOffline", auditor.Value, tradeNo)["code"]);
            // While the auditor holds the lock, the admin can neither lock, unlock nor handle the
            // order.
            Assert.Equal("该订单已被平台审核员锁定", (string)Audit("LockHandleRechargeOffline", admin.Value, tradeNo)["mesg"]);
            Assert.Equal(400, (int)Audit("UnlockHandleRechargeOffline", admin.Value, tradeNo)["code"]);
            Assert.Equal(400, (int)Audit("NewHandleRechargeOffline", admin.Value, tradeNo, 1)["code"]);
            // Only the holder's unlock frees the order, after which the admin can take the lock.
            Assert.Equal(200, (int)Audit("UnlockHandleRechargeOffline", auditor.Value, tradeNo)["code"]);
            Assert.Equal(200, (int)Audit("LockHandleRechargeOffline", admin.Value, tradeNo)["code"]);
            // ForceUnlock lets the auditor remove the admin's lock. The auditor then locks again
            // in order to handle the order.
            Assert.Equal(200, (int)Audit("ForceUnlockHandleRechargeOffline", auditor.Value, tradeNo)["code"]);
            Assert.Equal(200, (int)Audit("LockHandleRechargeOffline", auditor.Value, tradeNo)["code"]);

            var before = Balance(S3);
            // Approval (status 1) adds exactly the order amount: the balance becomes before plus
            // 88.8.
            Assert.Equal(200, (int)Audit("NewHandleRechargeOffline", auditor.Value, tradeNo, 1)["code"]);
            Assert.Equal(before + 88.8m, Balance(S3));
            // The handler's name is recorded on the order.
            Assert.Equal("平台审核员", (string)Order(tradeNo)["OperatorName"]);
            // A second handling of the same order is refused, so the amount is credited only once.
            Assert.Equal("该充值申请已处理", (string)Audit("NewHandleRechargeOffline", auditor.Value, tradeNo, 1)["mesg"]);
        }

        [Fact]
        public void RejectionLeavesTheBalanceAndTheOlderAuditApproves()
        {
            var rejected = Apply(jigou.Value, 3, 55.5m);
            var approved = Apply(jigou.Value, 3, 44.4m);
            var before = Balance(S3);
            // The lock result is not checked here; the 200 from handling below shows that it took.
            Audit("LockHandleRechargeOffline", auditor.Value, rejected);
            // Status 2 rejects: the order records status 2 and the balance stays as it was.
            Assert.Equal(200, (int)Audit("NewHandleRechargeOffline", auditor.Value, rejected, 2)["code"]);
            Assert.Equal(2, (int)Order(rejected)["Status"]);
            Assert.Equal(before, Balance(S3));

            // The older HandleRechargeOffline approves without a lock and takes Remark rather than
            // AuditRemark.
            var response = Post("TopUp/HandleRechargeOffline", new { TradeNo = approved, Status = 1, Remark = "已到账" }, auditor.Value);
            Assert.Equal(200, (int)response["code"]);
            // Measured from the same before, since the rejection added nothing: before plus 44.4.
            Assert.Equal(before + 44.4m, Balance(S3));
        }

        [Fact]
        public void WalletInfoBankIconsAndBusinessLog()
        {
            // The wallet is chosen by walletId in the body, or by the wallet session headers when
            // the body is empty.
            Assert.Equal(S42, (string)Data(Post("TopUp/GetWalletInfo", new { walletId = S42 }, null))["ID"]);
            Assert.Equal(S3, (string)Data(Api.Post("TopUp/GetWalletInfo", "", Api.WalletSession(S3)))["ID"]);
            Assert.Equal("头信息以及入参 缺少参数 walletId", (string)Post("TopUp/GetWalletInfo", "", null)["mesg"]);
            // An unknown wallet ID answers 400.
            Assert.Equal(400, (int)Post("TopUp/GetWalletInfo", new { walletId = "nowallet" }, null)["code"]);

            Assert.Contains(Data(Post("TopUp/GetBankIconList", "", null)), i => (string)i["BankName"] == "中国工商银行");

            Apply(merchant.Value, 42, 12.5m);
            // Asks for entries with the offline-application title. The test relies on the first
            // row being the 12.5 application just made.
            var log = Data(Post("TopUp/GetLogList", new { pageNo = 1, pageSize = 2, @params = new { Title = "线下充值-i" } }, null));
            Assert.True((int)log["total"] >= 1);
            Assert.Contains("12.5", (string)log["rows"][0]["Content"]);
        }

        [Fact]
        public void ApplicationMessageIsQueuedAndBroadcast()
        {
            // Counts log entries titled getMessage. The test treats that count as the number of
            // broadcasts so far.
            Func<int> broadcasts = () => (int)Data(Post("TopUp/GetLogList", new { pageNo = 1, pageSize = 1, @params = new { Title = "getMessage" } }, null))["total"];
            var before = broadcasts();
            Apply(merchant.Value, 42, 21.21m);
            // The message may already have left the RechargeMessage list in Redis db 3 by the time
            // it is read. So either its presence there or a new broadcast passes.
            Assert.True(Api.Redis(3).ListRange("RechargeMessage").Any(m => m == "商户管理员，在钱包网站发起充值申请") || broadcasts() > before);
            // Polls once a second, for up to 60 seconds, until the count grows.
            for (var i = 0; i < 60 && broadcasts() == before; i++) Thread.Sleep(1000);
            Assert.True(broadcasts() > before);
            // The newest broadcast's content must carry the application's message text.
            var latest = Data(Post("TopUp/GetLogList", new { pageNo = 1, pageSize = 1, @params = new { Title = "getMessage" } }, null))["rows"][0];
            Assert.Contains("在钱包网站发起", (string)latest["Content"]);
        }
    }
}
