/*
 * Exercises the credit routes end to end against a running API, through the shared Api helper for
 * sign-in, requests, wallet sessions, sent SMS codes and AES. A lazily signed-in admin token is
 * shared by every test in the class. Most calls go through Post, which turns a token into auth
 * headers, and Data, which parses the JSON string held in the envelope's data field. Tests that
 * touch V1002 first call V1002Row, so its credit account exists in whatever order the tests run.
 * Exports are fetched with Get and checked by AssertXls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    /// <summary>Credit accounts, wallet lists, repayment-notice groups, adjustments, credit bills, repayment records and the report.</summary>
    public class CreditTests
    {
        const string Z7 = "100000000000000007", S42 = "100000000000000042", V1002 = "200000000000001002";
        /// <summary>
        /// Static and lazy, so admin signs in once, on first use, and every test in the class then
        /// reuses that one token.
        /// </summary>
        static readonly Lazy<string> admin = new Lazy<string>(() => Api.Login("admin", "Admin@123"));

        /// <summary>
        /// A null token sends no auth headers; the tests use this to check how routes answer
        /// anonymous callers, such as 401 on GetWallteList or an error message on CreditBillList2.
        /// </summary>
        static JObject Post(string path, object data, string token = null) => Api.Post(path, data, token == null ? null : Api.Auth(token));

        /// <summary>
        /// The envelope's data field is itself a JSON string, so it needs a second parse; this
        /// yields whatever JSON token it holds, including an array or null.
        /// </summary>
        static JToken Data(JObject response) => JToken.Parse((string)response["data"]);

        /// <summary>
        /// Builds the paging envelope the list routes take: always page 1 with 20 rows, and the
        /// filter object under "params".
        /// </summary>
        static JObject Paged(object filter) => new JObject { ["pageNo"] = 1, ["pageSize"] = 20, ["params"] = JObject.FromObject(filter) };

        /// <summary>
        /// Export routes are GETs: the paged request goes as URL-escaped JSON in val and the token
        /// as a query parameter. A null token leaves token= empty, which the report download on the
        /// last test still accepts.
        /// </summary>
        static HttpResponseMessage Get(string path, object val, string token) =>
            Api.Send(new HttpRequestMessage(HttpMethod.Get, $"/api/{path}?val={Uri.EscapeDataString(JsonConvert.SerializeObject(val))}&token={token}"));

        static void AssertXls(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("application/vnd.ms-excel", response.Content.Headers.ContentType.MediaType);
            // The body's first four bytes must equal this fixed signature; the status and the
            // media type alone would not prove the body is a spreadsheet.
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, response.Content.ReadAsByteArrayAsync().Result.Take(4));
        }

        /// <summary>
        /// Makes sure V1002's credit account exists, then returns that wallet's single row from the
        /// V2 list, looked up by the user's display name.
        /// </summary>
        static JToken V1002Row()
        {
            // The result is not checked: on later runs the account already exists and this open is
            // refused, which is fine here.
            Post("Credit/Open", new { WalletId = V1002, CreditLimit = 2000, CreateBillType = 1, RepaymentDays = 3 }, admin.Value);
            return Data(Post("Credit/GetWallteListV2", Paged(new { UserName = "平台审核员" }), admin.Value))["rows"].Single();
        }

        [Fact]
        public void CreditAccountIsOpenedUpdatedFrozenAndShown()
        {
            var row = V1002Row();
            var creditId = (string)row["CreditAccountId"];
            Assert.NotNull(creditId);
            // V1002Row has already opened this wallet, so a second open must fail with code 400.
            var response = Post("Credit/Open", new { WalletId = V1002, CreditLimit = 10 }, admin.Value);
            Assert.Equal(400, (int)response["code"]);
            // An empty wallet id is rejected with its own message.
            Assert.Equal("钱包账号异常", (string)Post("Credit/Open", new { WalletId = "", CreditLimit = 10 }, admin.Value)["mesg"]);

            Assert.Equal(200, (int)Post("Credit/UpdateCreditInfo", new { WalletId = V1002, CreditAccountId = creditId, CreditLimit = 3000, CreateBillType = 2 }, admin.Value)["code"]);
            Assert.Equal(200, (int)Post("Credit/FreezeAccountCredit", new { WalletId = V1002, CreditAccountId = creditId, IsFreeze = true }, admin.Value)["code"]);
            // An unknown credit account id makes the freeze fail with 400.
            Assert.Equal(400, (int)Post("Credit/FreezeAccountCredit", new { WalletId = V1002, CreditAccountId = "nope", IsFreeze = true }, admin.Value)["code"]);

            // Sent without a token, so the detail route is shown to work anonymously.
            var detail = Data(Post("Credit/QueryCreditOpeningById", new { WalletId = V1002, CreditAccountId = creditId }));
            // The limit is 3000 from the update above, and Status 2 is what the detail reports
            // after the freeze.
            Assert.Equal(3000m, (decimal)detail["CreditLimit"]);
            Assert.Equal(2, (int)detail["Status"]);
            Assert.Equal("auditor", (string)detail["OutAccount"]);
            Assert.Equal("平台审核员", (string)detail["OutAccountName"]);

            // Each user entry carries both the sign-in id and the wallet id, so this checks that
            // V1002 is tied to the user named auditor.
            var users = Data(Post("Credit/GetUserIdsInfoList", ""));
            Assert.Contains(users, u => (string)u["LoginID"] == "auditor" && (string)u["WalletId"] == V1002);
        }

        [Fact]
        public void WalletListsFilterByUserAndExportOnlyForThePlatform()
        {
            var rows = Data(Post("Credit/GetWallteList", Paged(new { UserName = "示例商户" }), admin.Value))["rows"];
            Assert.Equal(S42, (string)rows.Single()["WalletId"]);
            Assert.Equal("merchant", (string)rows.Single()["OutAccount"]);
            Assert.Equal("示例商户", (string)rows.Single()["OutAccountName"]);
            // A filter by an unknown account gives an empty page, not an error.
            Assert.Equal(0, (int)Data(Post("Credit/GetWallteList", Paged(new { UserAccount = "nobody" }), admin.Value))["total"]);
            // Without a token the list answers 401.
            Assert.Equal(401, (int)Post("Credit/GetWallteList", Paged(new { }))["code"]);

            var v2 = Data(Post("Credit/GetWallteListV2", Paged(new { }), admin.Value))["rows"];
            var z7 = v2.Single(r => (string)r["WalletId"] == Z7);
            Assert.Equal("partner", (string)z7["OutAccount"]);
            // Z7 is expected with a 5000 limit and 500 of it in use;
            // CreditLineBizTypesAndWithdrawRate relies on the same numbers, since 5000 - 500 =
            // 4500 available.
            Assert.Equal(5000m, (decimal)z7["CreditLimit"]);
            Assert.Equal(500m, (decimal)z7["UseCreditLimit"]);

            AssertXls(Get("Credit/DownLoadWallteV2Rept", Paged(new { }), admin.Value));
            // The same export with a partner's token answers NotAcceptable, so only the platform
            // can download it.
            Assert.Equal(HttpStatusCode.NotAcceptable, Get("Credit/DownLoadWallteV2Rept", Paged(new { }), Api.Login("partner", "Partner@123")).StatusCode);
        }

        [Fact]
        public void RepaymentNoticeGroupsAreKeptAndFoundByUser()
        {
            // Run for its side effect only: the group below lists V1002, so that wallet's credit
            // account must exist.
            V1002Row();
            Assert.Equal("分组名称异常", (string)Post("Credit/CreateRepayment", new { GroupName = "" }, admin.Value)["mesg"]);
            // A random six-character suffix keeps group names unique across reruns, so the Single
            // lookup below finds only this run's group.
            var name = "组" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.Equal(200, (int)Post("Credit/CreateRepayment", new { GroupName = name, WalletIds = new[] { V1002 }, NotifyDays = 3 }, admin.Value)["code"]);
            var group = Data(Post("Credit/GetRepaymentNotifyGroupList", new { UserName = "平台审核员" })).Single(g => (string)g["GroupName"] == name);
            // A user name with no wallets gives an empty list.
            Assert.Empty(Data(Post("Credit/GetRepaymentNotifyGroupList", new { UserName = "无此用户" })));
            var id = (string)group["GroupId"];
            Assert.Equal("平台管理员", (string)group["OperatorName"]);

            // The update renames the group and changes the notice days from 3 to 5; the details
            // read below must show both.
            Assert.Equal(200, (int)Post("Credit/UpdateRepayment", new { GroupId = id, GroupName = name + "改", WalletIds = new[] { V1002 }, NotifyDays = 5 }, admin.Value)["code"]);
            // An unknown group id makes the update fail with 400.
            Assert.Equal(400, (int)Post("Credit/UpdateRepayment", new { GroupId = "nope", GroupName = "x" }, admin.Value)["code"]);
            var details = Data(Post("Credit/GetRepaymentNotifyDetails", id));
            Assert.Equal(name + "改", (string)details["GroupName"]);
            Assert.Equal(5, (int)details["NotifyDays"]);

            Assert.Equal(200, (int)Post("Credit/DeleteRepayment", id)["code"]);
            // Deleting the same group again fails, and its details then come back as JSON null.
            Assert.Equal(400, (int)Post("Credit/DeleteRepayment", id)["code"]);
            Assert.Equal(JTokenType.Null, Data(Post("Credit/GetRepaymentNotifyDetails", id)).Type);
        }

        [Fact]
        public void CreditLineBizTypesAndWithdrawRate()
        {
            // Called with a wallet session for Z7 rather than a user token; available credit is
            // 5000 - 500 = 4500.
            var response = Api.Post("Credit/GetCreditInfoByWalletId", "", Api.WalletSession(Z7));
            Assert.Equal(200, (int)response["code"]);
            Assert.Equal(4500m, (decimal)Data(response)["AvailableCredit"]);
            Assert.True((decimal)Data(response)["UnpaidAmount"] >= 500m);
            // A merchant's user sign-in is refused with 400 on this route.
            Assert.Equal(400, (int)Post("Credit/GetCreditInfoByWalletId", "", Api.Login("merchant", "Merchant@123"))["code"]);

            // Checks the biz type at index 1 of the returned list.
            Assert.Equal("商城购物", (string)Data(Post("Credit/GetBizTypes", ""))[1]["Name"]);

            Assert.Equal(200, (int)Post("Credit/SetWithdrawExtraRate", new { WalletId = Z7, Rate = 0.01 }, admin.Value)["code"]);
            // A rate of 1.5 and an unknown wallet are both refused, while 0.01 is accepted.
            Assert.Equal(400, (int)Post("Credit/SetWithdrawExtraRate", new { WalletId = Z7, Rate = 1.5 }, admin.Value)["code"]);
            Assert.Equal(400, (int)Post("Credit/SetWithdrawExtraRate", new { WalletId = "nope", Rate = 0.01 }, admin.Value)["code"]);
        }

        [Fact]
        public void AdjustmentNeedsPasswordAndCodeAndKeepsBalanceAboveZero()
        {
            var token = admin.Value;
            // The adjust password is sent AES-encrypted, keyed by the first 32 characters of the
            // caller's session token.
            var pwd = Api.Aes("Adjust@123", token.Substring(0, 32));
            Assert.Equal(" 密码错误", (string)Post("Credit/Adjust", new { WalletId = V1002, Amount = 50, Pwd = Api.Aes("wrong", token.Substring(0, 32)) }, token)["mesg"]);
            // A wrong password and a value that is not a valid ciphertext get the same message.
            Assert.Equal(" 密码错误", (string)Post("Credit/Adjust", new { WalletId = V1002, Amount = 50, Pwd = "garbage" }, token)["mesg"]);

            // Sent without a token; the code goes to the phone that SentCode reads back.
            Assert.Equal(200, (int)Post("Credit/SendAdjustSmsCode", new { WalletId = V1002, Amount = 50 })["code"]);
            var code = Api.SentCode("13800000009");
            // Picks a six-digit code that surely differs from the one sent, so this try always
            // fails with the code error.
            var wrong = Post("Credit/Adjust", new { WalletId = V1002, Amount = 50, Pwd = pwd, SmsCode = code == "000000" ? "111111" : "000000" }, token);
            Assert.Equal(400, (int)wrong["code"]);
            Assert.Equal("验证码错误", (string)wrong["mesg"]);

            // A fresh code is sent because the next adjustment needs one.
            Post("Credit/SendAdjustSmsCode", new { WalletId = V1002, Amount = 50 });
            Assert.Equal(200, (int)Post("Credit/Adjust", new { WalletId = V1002, Amount = 50, Pwd = pwd, SmsCode = Api.SentCode("13800000009"), Remark = "补款" }, token)["code"]);
            // This and the -1000 try send no SMS code, yet only the -1000 one fails, and it fails
            // for lack of balance.
            Assert.Equal(200, (int)Post("Credit/Adjust", new { WalletId = V1002, Amount = -20, Pwd = pwd }, token)["code"]);
            var shortBalance = Post("Credit/Adjust", new { WalletId = V1002, Amount = -1000, Pwd = pwd }, token);
            Assert.Equal(400, (int)shortBalance["code"]);
            Assert.Equal("余额不足", (string)shortBalance["mesg"]);

            var rows = Data(Post("Adjust/QueAdusts", Paged(new { WalletId = V1002 })))["rows"];
            // Newest first: the -20 adjustment comes before the +50 one.
            Assert.Equal(new[] { -20m, 50m }, rows.Select(r => (decimal)r["Amount"]).Take(2));
            Assert.Equal("auditor", (string)rows[0]["OutAccountName"]);
            // 30 is +50 then -20 with the refused -1000 left out; this holds only if the wallet's
            // balance started at zero.
            Assert.Equal(30m, (decimal)Data(Post("Credit/GetWallteListV2", Paged(new { UserName = "平台审核员" }), token))["rows"][0]["Balance"]);
            AssertXls(Get("Adjust/DownLoadAdustsRept", Paged(new { WalletId = V1002 }), token));
        }

        [Fact]
        public void CreditBillsAreComputedFromTheLedger()
        {
            // The bills for Z7 are computed from its ledger: October is fully repaid with nothing
            // left, and November is 500.
            var bills = Data(Post("CreditBill/CreditBillList2", Paged(new { WalletId = Z7 }), admin.Value))["rows"];
            var october = bills.Single(b => (string)b["BillNo"] == "C7-20261001");
            Assert.Equal("已还清", (string)october["BillStatusTx"]);
            Assert.Equal(0m, (decimal)october["BillLeftAmount"]);
            var november = bills.Single(b => (string)b["BillNo"] == "C7-20261101");
            Assert.Equal(500m, (decimal)november["BillAmount"]);

            // BillStatus 3 narrows the older list route to the one repaid bill.
            var paid = Data(Post("CreditBill/CreditBillList", Paged(new { WalletId = Z7, BillStatus = 3 }), admin.Value));
            Assert.Equal("C7-20261001", (string)paid["rows"].Single()["BillNo"]);
            // Without a token the route answers with a user-info error.
            Assert.Equal("用户信息获取失败", (string)Post("CreditBill/CreditBillList2", Paged(new { }))["mesg"]);
            AssertXls(Get("CreditBill/DownLoadBillDetailByRept", Paged(new { WalletId = Z7 }), admin.Value));
        }

        [Fact]
        public void RepaymentRecordsAreScopedToTheCallersWallet()
        {
            // Partner sees only the one record for its own wallet, and merchant sees none.
            var records = Data(Post("CreditRepaymentReocrd/CreditRefundRecord", Paged(new { }), Api.Login("partner", "Partner@123")))["rows"];
            Assert.Equal("R202611050001", (string)records.Single()["RecordNo"]);
            Assert.Empty(Data(Post("CreditRepaymentReocrd/CreditRefundRecord", Paged(new { }), Api.Login("merchant", "Merchant@123")))["rows"]);
            // A wallet operator's staff see every wallet's records.
            Assert.Equal("R202611050001", (string)Data(Post("CreditRepaymentReocrd/CreditRefundRecord", Paged(new { }), Api.Login("operator", "Operator@123")))["rows"].Single()["RecordNo"]);

            // The school variant is read under a wallet session for Z7; without one it answers
            // 400.
            var school = Api.Post("CreditRepaymentReocrd/CreditSchoolRefundRecord", Paged(new { }), Api.WalletSession(Z7));
            Assert.Equal(800m, (decimal)Data(school)["rows"].Single()["Amount"]);
            Assert.Equal(400, (int)Post("CreditRepaymentReocrd/CreditSchoolRefundRecord", Paged(new { }))["code"]);
        }

        [Fact]
        public void BillDetailReportNamesBusinessLinesAndTotals()
        {
            // BusinessCode 1 limits the rows to one business line, and every row shows that line's
            // name.
            var data = Data(Post("Report/QueryBillDetailByRept", Paged(new { WalletId = Z7, BusinessCode = 1 })));
            var rows = data["rows"]["MBillDetailListView"];
            Assert.All(rows, r => Assert.Equal("商品消费", (string)r["BusinessStr"]));
            // After the 500 purchase the credit balance shown is 4500, which is 5000 - 500.
            Assert.Contains(rows, r => (string)r["TradeNo"] == "T202611100001" && (decimal)r["TradeAmount"] == -500m && (decimal)r["CreditBalance"] == 4500m);
            // Totals sit under TotalView beside the row list, and total counts the matching rows.
            Assert.Equal(1300m, (decimal)data["rows"]["TotalView"]["Expenditure"]);
            Assert.Equal(2, (int)data["total"]);
            AssertXls(Get("Report/DownLoadBillDetailByRept", Paged(new { WalletId = Z7 }), null));
        }
    }
}
