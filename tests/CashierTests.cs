/*
 * Exercises the Cashier API end to end through Api: each test posts to an action under Cashier/
 * and reads the JSON reply's code, mesg and data fields, where data is itself JSON text that Data
 * parses a second time. Sessions come either from Api.WalletSession, whose WalletKey entry also
 * serves as the AES key and as a token, or from Api.Auth over an Api.Login token. SMS codes are
 * read back with Api.SentCode by phone and purpose. All tests share one seeded store, so balances
 * are compared before and after rather than against fixed amounts, and each order key is paid
 * successfully in one test only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    /// <summary>The cashier. Bills and records read the seeded trade T202612010001 (120.00 from V3002 to S42 on 2026-12-01).</summary>
    public class CashierTests
    {
        /// <summary>
        /// Staff is the wallet that StaffKey and most SMS tests use, and StaffPhone is the phone
        /// its codes go to. Merchant is the wallet the balance payment credits, and GetMoney
        /// returns its id for the merchant login. Seeded is the trade id that the bill, record and
        /// download tests search for.
        /// </summary>
        const string Staff = "200000000000003002", StaffPhone = "13800000005", Merchant = "100000000000000042", Seeded = "T202612010001";
        /// <summary>
        /// Shared page-1 record query whose end time is today's date, so the range still covers the
        /// seeded trade whenever the tests run; QueryPayRecord refuses it without both times or
        /// with the end before the begin.
        /// </summary>
        static readonly object Records = new { pageNo = 1, pageSize = 20, @params = new { PayBeginTime = "2026-10-01", PayEndTime = DateTime.Today.ToString("yyyy-MM-dd") } };

        /// <summary>
        /// Returns the reply unchecked, for tests that expect a refusal and assert on mesg or code.
        /// </summary>
        static JObject Post(string action, object data, Dictionary<string, string> headers = null) => Api.Post("Cashier/" + action, data, headers);

        /// <summary>
        /// Fails with the action name and the whole reply when code is not 200, so a refused call
        /// shows its mesg in the test output.
        /// </summary>
        static JObject Ok(string action, object data, Dictionary<string, string> headers = null)
        {
            var r = Post(action, data, headers);
            Assert.True((int)r["code"] == 200, action + ": " + r);
            return r;
        }

        /// <summary>
        /// Use only where data carries JSON text; plain values such as a phone number are read
        /// directly as (string)r["data"].
        /// </summary>
        static JToken Data(JObject r) => JToken.Parse((string)r["data"]);

        static Dictionary<string, string> WalletKey(string walletId) => Api.WalletSession(walletId);

        /// <summary>
        /// Raw login token: Api.Auth turns it into headers, while the download actions take it
        /// unchanged in the query string.
        /// </summary>
        static string MerchantToken() => Api.Login("merchant", "Merchant@123");

        /// <summary>The staff wallet's session, its pay password set to the given one.</summary>
        static Dictionary<string, string> StaffKey(string payPassword = "123456")
        {
            var key = WalletKey(Staff);
            Ok("SetWalletPayPassword", new { WalletId = Staff, PayPassword = payPassword }, key);
            return key;
        }

        /// <summary>
        /// GetMoney is sent with an empty body, so the wallet comes from the session headers alone.
        /// </summary>
        static decimal Balance(Dictionary<string, string> key) => (decimal)Data(Ok("GetMoney", "", key))["AvailableBalance"];

        /// <summary>
        /// Plain GET for download and export actions, whose bodies are files rather than the JSON
        /// envelope; the status is not checked, so a failed call shows up as a missing text in
        /// Holds.
        /// </summary>
        static byte[] Get(string path) => Api.Send(new HttpRequestMessage(HttpMethod.Get, "/api/Cashier/" + path)).Content.ReadAsByteArrayAsync().Result;

        /// <summary>
        /// Decodes the bytes as ASCII, which is enough for the ASCII trade ids it is given;
        /// non-ASCII text is replaced on decoding and would not be found.
        /// </summary>
        static bool Holds(byte[] file, string text) => Encoding.ASCII.GetString(file).Contains(text);

        /// <summary>
        /// JSON of the query, escaped for the val or data parameter that the download actions read.
        /// </summary>
        static string Val(object value) => Uri.EscapeDataString(JObject.FromObject(value).ToString());

        [Fact]
        public void PreCreatedOrderIsShownWithItsPayTypes()
        {
            // The same pre-created key resolves to one order number through three lookups;
            // GetB2CCashierInfo and GetPaymentTypesForB2C take the key as a bare string body
            // instead of an object.
            Assert.Equal("SO202612010007", (string)Data(Ok("GetWalletInfo", new { Key = "PO-1007" }))["OrderNo"]);
            Assert.True((int)Data(Ok("GetCashierInfoForB2C", new { Key = "PO-1007" }))["TimeRemaining"] > 0);
            Assert.Equal("SO202612010007", (string)Data(Ok("GetB2CCashierInfo", "PO-1007"))["OrderNo"]);
            // data is compared as raw text, so the pay-type list must serialize exactly in this
            // order.
            Assert.Equal("[1,2,3]", (string)Ok("GetPaymentTypesForB2C", "PO-1007")["data"]);
        }

        [Fact]
        public void BalancePaymentMovesTheAmountToThePayeeOnce()
        {
            // StaffKey comes first so that the pay password below matches whatever earlier tests
            // left.
            var staff = StaffKey();
            var merchant = WalletKey(Merchant);
            var before = Balance(staff);
            var merchantBefore = Balance(merchant);
            // Posted without session headers, so the order key alone decides payer and payee; both
            // wallets are checked, 10 debited and 10 credited.
            Ok("PaymentByCashier", new { Key = "PO-1001", PayPassword = "123456" });
            Assert.Equal(before - 10, Balance(staff));
            Assert.Equal(merchantBefore + 10, Balance(merchant));
            Assert.Contains("已支付", (string)Ok("QueryBaseTradeInfo", "PO-1001")["data"]);
            // Paying the same key again must fail with the already-paid message instead of
            // debiting a second time.
            Assert.Equal("订单已支付，请勿重复支付", (string)Post("PaymentByCashier", new { Key = "PO-1001", PayPassword = "123456" })["mesg"]);
        }

        [Fact]
        public void B2CPaymentWithThePayPasswordPaysFromTheBalance()
        {
            var staff = StaffKey();
            var before = Balance(staff);
            // PayType 1 with InputPsd pays the order from the balance, the same 10 as the cashier
            // payment.
            Ok("PaymentByCashierForB2C2", new { Key = "PO-1003", PayType = 1, InputPsd = "123456" });
            Assert.Equal(before - 10, Balance(staff));
        }

        [Fact]
        public void ChannelPaymentsWaitUnpaid()
        {
            var staff = StaffKey();
            var before = Balance(staff);
            // PayType 2 only creates a pending trade, so the status is the unpaid text; the V3 and
            // mini-program calls likewise leave their orders unpaid, which keeps the balance
            // unchanged.
            Assert.Equal("待支付", (string)Data(Ok("PaymentByCashierForB2C", new { Key = "PO-1002", PayType = 2 }))["Status"]);
            Ok("PaymentByCashierForB2CV3", new { Key = "PO-1004", OpenId = "o-1", ThirdAppId = "wx-1" });
            Ok("PaymentByMiniProgramForB2C", new { Key = "PO-1005", AppId = "wx-wechat", OpenId = "o-1" });
            Assert.Contains("待支付", (string)Ok("QueryBaseTradeInfo", "PO-1005")["data"]);
            Assert.Equal(before, Balance(staff));
        }

        [Fact]
        public void OrderRulesRefuseMissingExpiredAndWronglyPaidOrders()
        {
            // A known staff password makes 000000 below surely wrong.
            StaffKey();
            // The body is the text {} with no Key, which gives the missing-parameter message.
            Assert.Equal("缺少参数", (string)Post("GetWalletInfo", "{}")["mesg"]);
            // Only the code 410 is asserted for this key, not a message.
            Assert.Equal(410, (int)Post("GetB2CCashierInfo", new { Key = "PO-0999" })["code"]);
            Assert.Equal("参数错误", (string)Post("GetPayTypesForB2C", "")["mesg"]);
            // PO-1002 without PayType is a parameter error.
            Assert.Equal("参数错误", (string)Post("PaymentByCashierForB2C", new { Key = "PO-1002" })["mesg"]);
            // PO-1007 stays unpaid here because InputPsd is wrong;
            // PreCreatedOrderIsShownWithItsPayTypes reads the same order, so this case must remain
            // a refusal.
            Assert.Equal("支付密码错误", (string)Post("PaymentByCashierForB2C2", new { Key = "PO-1007", PayType = 1, InputPsd = "000000" })["mesg"]);
        }

        [Fact]
        public void WalletKeyOpensASessionOfTheWallet()
        {
            // data is the JSON string "0", hence the escaped quotes in the expected value.
            Assert.Equal("\"0\"", (string)Ok("GetPartnerIdentity", "", WalletKey(Staff))["data"]);
            // An unknown pre-key gives the wallet-id error rather than a session.
            Assert.Equal("获取钱包id异常", (string)Post("GetWalletKey", new { Key = "no-such-pre-key" })["mesg"]);
        }

        [Fact]
        public void VersionsAreRead()
        {
            // GetVersion answers in mesg, not in data.
            Assert.Equal("1.0.0", (string)Post("GetVersion", "")["mesg"]);
            // A GET carrying a JSON body; the reply is only searched as raw text for the version.
            var version = new HttpRequestMessage(HttpMethod.Get, "/api/Cashier/GetLastWalletUIVersion") { Content = new StringContent("{}", Encoding.UTF8, "application/json") };
            Assert.Contains("1.0.0", Api.Send(version).Content.ReadAsStringAsync().Result);
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/Cashier/GetUIVersionAndPushPhone");
            // Only the WalletKey entry of the session is sent as a header, and the reply must
            // contain the staff phone.
            request.Headers.Add("WalletKey", WalletKey(Staff)["WalletKey"]);
            Assert.Contains(StaffPhone, Api.Send(request).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void BillSummaryAddsUpTheTradesOfEachDay()
        {
            var merchant = Api.Auth(MerchantToken());
            // At least 120 rather than exactly 120, which leaves room for other trades of that day
            // besides the seeded one; QueryBillSummary gives a list of days, V2 a single total in
            // InAll.
            Assert.Contains(Data(Ok("QueryBillSummary", new { OutAccount = "42", Time = "2026-12-01", SummaryType = 0 }, merchant)), d => (decimal)d["InCome"] >= 120);
            Assert.True((decimal)Data(Ok("QueryBillSummaryV2", new { OutAccount = "42", Time = "2026-12-01", EndTime = "2026-12-01", SummaryType = 1 }, merchant))["InAll"] >= 120);
        }

        [Fact]
        public void BillDetailListsTheTradesOfTheRange()
        {
            // The same one-day page goes to the merchant login and the staff wallet session; V2 is
            // queried by the merchant wallet id with no session at all.
            var oneDay = new { pageNo = 1, pageSize = 50, @params = new { WalletId = "42", StartTime = "2026-12-01", EndTime = "2026-12-01" } };
            Assert.Contains(Seeded, (string)Ok("QueryBillDetail", oneDay, Api.Auth(MerchantToken()))["data"]);
            Assert.Contains("商品消费", (string)Ok("QueryBillDetailByRept", oneDay, WalletKey(Staff))["data"]);
            Assert.Contains(Seeded, (string)Ok("QueryBillDetailByReptV2", new { pageNo = 1, pageSize = 50, @params = new { WalletId = Merchant } })["data"]);
        }

        [Fact]
        public void BillDownloadsHoldTheTrades()
        {
            // The bill downloads read the query from val with an empty token; V2 is given no token
            // parameter.
            var val = Val(new { pageNo = 1, pageSize = 50, @params = new { WalletId = "42" } });
            Assert.True(Holds(Get("DownLoadBillDetail?token=&val=" + val), Seeded));
            Assert.True(Holds(Get("DownLoadBillDetailByRept?token=&val=" + val), Seeded));
            // With pageSize 9 the seeded trade must still fall within the first nine rows.
            Assert.True(Holds(Get("DownLoadBillDetailByReptV2?val=" + Val(new { pageNo = 1, pageSize = 9, @params = new { WalletId = Merchant } })), Seeded));
        }

        [Fact]
        public void BusinessNamesAreTheDictionaryForAWalletSession()
        {
            // With a wallet session data holds the business names; with no headers the call
            // answers code 401.
            Assert.Contains("转账", (string)Ok("Business", "", WalletKey(Staff))["data"]);
            Assert.Equal(401, (int)Post("Business", "")["code"]);
        }

        [Fact]
        public void PayRecordsListTheCallersTradesAndThePlatformSeesAll()
        {
            // The records are asked for by the merchant's wallet session, the merchant login and
            // the platform login.
            Assert.Contains(Seeded, (string)Ok("QuerySchoolPayRecord", Records, WalletKey(Merchant))["data"]);
            Assert.Contains(Seeded, (string)Ok("QueryPayRecord", Records, Api.Auth(MerchantToken()))["data"]);
            // T202610150001 is the partner's (Z7): only the platform view shows it.
            Assert.Contains("T202610150001", (string)Ok("QueryCallbackRide", Records, Api.Auth(Api.Login("platform", "Platform@123")))["data"]);
            // The merchant's view of the same action must leave the partner's trade out.
            Assert.DoesNotContain("T202610150001", (string)Ok("QueryCallbackRide", Records, Api.Auth(MerchantToken()))["data"]);
        }

        [Fact]
        public void RecordAndSummaryRulesNeedTheirTimesInOrder()
        {
            var merchant = Api.Auth(MerchantToken());
            // A begin time without an end gives the required-field message.
            Assert.Equal("必填数据不能为空", (string)Post("QueryPayRecord", new { pageNo = 1, pageSize = 20, @params = new { PayBeginTime = "2026-12-01" } }, merchant)["mesg"]);
            // An end before the begin gives code 422 with the begin-time message.
            var late = Post("QueryPayRecord", new { pageNo = 1, pageSize = 20, @params = new { PayBeginTime = "2026-12-01", PayEndTime = "2026-11-30" } }, merchant);
            Assert.Equal(422, (int)late["code"]);
            Assert.Equal("支付起始时间不正确，请校验", (string)late["mesg"]);
            Assert.Equal("结束时间不能小于开始时间", (string)Post("QueryBillSummaryV2", new { OutAccount = "42", Time = "2026-12-01", EndTime = "2026-11-30" }, merchant)["mesg"]);
            // A range of about eleven months exceeds the 180-day limit; StartsWith allows further
            // text after the limit in the message.
            Assert.StartsWith("时间跨度超过180天", (string)Post("QueryBillSummaryV2", new { OutAccount = "42", Time = "2026-01-01", EndTime = "2026-12-01" }, merchant)["mesg"]);
        }

        [Fact]
        public void PayRecordExportsAreWorkbooksOfTheTrades()
        {
            // The export takes the query in data and the wallet key as token; its first four bytes
            // are the compound-file signature of a legacy .xls workbook.
            var report = Get("ExportReportPayRecord?data=" + Val(Records) + "&token=" + WalletKey(Merchant)["WalletKey"]);
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, report.Take(4));
            Assert.True(Holds(report, Seeded));
            // DownLoadPayRecord takes the merchant login token raw and is checked only for the
            // trade id.
            Assert.True(Holds(Get("DownLoadPayRecord?val=" + Val(Records) + "&token=" + MerchantToken()), Seeded));
        }

        [Fact]
        public void PhonesAreThoseOfTheCallersWallet()
        {
            var staff = WalletKey(Staff);
            // Each lookup returns the phone of the caller's own wallet: another wallet's session,
            // the merchant login, the staff session through three actions, and GetPhoneByWalletId
            // by the id in the URL.
            Assert.Equal("13800000050", (string)Ok("QueryCellphoneV2", "", WalletKey("200000000000005001"))["data"]);
            Assert.Equal("13800000003", (string)Ok("GetPhone", "", Api.Auth(MerchantToken()))["data"]);
            Assert.Equal(StaffPhone, (string)Ok("QueryCellphoneByWalletKey", "", staff)["data"]);
            Assert.Equal(StaffPhone, (string)Data(Ok("GetPhoneByAssets", "", staff))["Phone"]);
            Assert.Contains(StaffPhone, Encoding.UTF8.GetString(Get("GetPhoneByWalletId?walletId=" + Staff)));
        }

        [Fact]
        public void PhoneIsShownAfterTheSmsCheck()
        {
            var staff = WalletKey(Staff);
            // The bind-card code is stored under the WalletYiBao purpose, which SentCode reads
            // back after a wrong code is refused.
            Ok("SendBindCardSmsCode", "{}", staff);
            Assert.Equal("短信验证码错误", (string)Post("QueryCellphone", new { Code = "000000" }, staff)["mesg"]);
            Assert.Equal(StaffPhone, (string)Ok("QueryCellphone", new { Code = Api.SentCode(StaffPhone, "WalletYiBao") }, staff)["data"]);
        }

        [Fact]
        public void MoneyIsTheCompanyWallet()
        {
            // With a merchant login and CompanyId, GetMoney returns the company's wallet, whose ID
            // is the merchant wallet id.
            Assert.Equal(Merchant, (string)Data(Ok("GetMoney", new { CompanyId = 42 }, Api.Auth(MerchantToken())))["ID"]);
        }

        [Fact]
        public void PaymentAccountIsBoundChangedAndDeleted()
        {
            var merchant = Api.Auth(MerchantToken());
            // The merchant pay password is set first because SetPaymentAccount below is checked
            // against it.
            Ok("SetWalletPayPassword", new { WalletId = Merchant, PayPassword = "654321" }, merchant);
            Ok("BindPaymentAccount", new { PaymentAccount = "6222000011112222", AccountName = "商户", CardType = 0 }, merchant);
            // Single fails if the number were listed twice; binding the same number again is
            // refused further down.
            var account = Data(Ok("QueryPaymentAccountList", "{}", merchant)).Single(a => (string)a["PaymentAccount"] == "6222000011112222");
            Ok("SetPaymentAccount", new { ID = (string)account["ID"], AccountName = "新名", PaymentPassword = "654321" }, merchant);
            Assert.Equal("新名", (string)Data(Ok("QueryPaymentAccountList", "{}", merchant)).Single(a => (string)a["ID"] == (string)account["ID"])["AccountName"]);
            Assert.Equal("该账号已绑定", (string)Post("BindPaymentAccount", new { PaymentAccount = "6222000011112222", CardType = 0 }, merchant)["mesg"]);
            Assert.Equal("支付密码错误", (string)Post("SetPaymentAccount", new { ID = (string)account["ID"], AccountName = "x", PaymentPassword = "000000" }, merchant)["mesg"]);
            Ok("DeletePaymentAccount", new { ID = (string)account["ID"] }, merchant);
            // Posted unchecked, and a null data falls back to an empty string after the delete.
            Assert.DoesNotContain("6222000011112222", (string)Post("QueryPaymentAccountList", "{}", merchant)["data"] ?? "");
            Assert.Equal("参数错误", (string)Post("DeletePaymentAccount", "{}", merchant)["mesg"]);
        }

        [Fact]
        public void RegisterCodesReachANewPhone()
        {
            var random = new Random();
            // A fresh random number on each call, so the phone is most likely not yet registered.
            string NewPhone() => "139" + random.Next(10000000, 99999999);
            var phone = NewPhone();
            // Each attempt takes a new captcha key; the test expects abcde to pass for it and
            // xxxxx to fail.
            Assert.Equal("图形验证码输入错误", (string)Post("SendSmsCode", new { Phone = phone, GraphicCodeKey = Api.Captcha(), GraphicCode = "xxxxx" })["mesg"]);
            Ok("SendSmsCode", new { Phone = phone, GraphicCodeKey = Api.Captcha(), GraphicCode = "abcde" });
            Assert.NotNull(Api.SentCode(phone, "Register"));
            phone = NewPhone();
            // The phone goes as a bare string body and gets the same Register code.
            Ok("SendSmsCodeWithoutPayPassword", phone);
            Assert.NotNull(Api.SentCode(phone, "Register"));
        }

        [Fact]
        public void ActivityCodeIsSentAndChecked()
        {
            var staff = WalletKey(Staff);
            // The activity code is sent to the staff phone under the ActivityRegister purpose.
            Ok("SendSmsCodeV4", "{}", staff);
            Assert.Equal("短信验证码错误", (string)Post("ValidateActivitySmsCodeV4", new { Code = "000000" }, staff)["mesg"]);
            Ok("ValidateActivitySmsCodeV4", new { Code = Api.SentCode(StaffPhone, "ActivityRegister") }, staff);
        }

        [Fact]
        public void CashierCodeIsSentAndChecked()
        {
            var staff = WalletKey(Staff);
            // The cashier code uses the same WalletYiBao purpose that ValidateBindCardSmsCode
            // checks.
            Ok("SendSmsCodeForCashier", "{}", staff);
            Ok("ValidateBindCardSmsCode", new { Code = Api.SentCode(StaffPhone, "WalletYiBao") }, staff);
        }

        [Fact]
        public void NoPasswordCodesAreCheckedAndTheApplyGivesTheCallersToken()
        {
            var staff = StaffKey();
            // ActivityType picks the purpose the code is stored under, and each validate action
            // checks codes of its own purpose; a new code is sent before each check.
            Ok("SendBindCardSmsCode", new { ActivityType = "NullPwdBindCardCode" }, staff);
            Ok("ValidateNullPwdSmsCode", new { Code = Api.SentCode(StaffPhone, "NullPwdBindCardCode") }, staff);
            Ok("SendBindCardSmsCode", new { ActivityType = "NullPwdSmsCode" }, staff);
            Ok("ValidateV2SmsUploadCode", new { Phone = StaffPhone, SmsCode = Api.SentCode(StaffPhone, "NullPwdSmsCode") }, staff);
            Ok("SendBindCardSmsCode", new { ActivityType = "NullPwdSmsCode" }, staff);
            // PayPassword is AES-encrypted with the wallet key; a wrong password is refused even
            // with a right code.
            Assert.Equal("支付密码错误", (string)Post("ValidateNullPwdSmsCodeV2", new { WalletId = Staff, PayPassword = Api.Aes("000000", staff["WalletKey"]), Phone = StaffPhone, SmsCode = Api.SentCode(StaffPhone, "NullPwdSmsCode") }, staff)["mesg"]);

            Ok("SendBindCardSmsCode", new { ActivityType = "NullPwdBindCardCode" }, staff);
            // The apply returns the caller's own WalletKey as accessToken, an appId of 4 and a
            // non-empty appSecret.
            var apply = Data(Ok("ValidateNullPwdSmsCodeApplyV3", new { Code = Api.SentCode(StaffPhone, "NullPwdBindCardCode") }, staff));
            Assert.Equal(staff["WalletKey"], (string)apply["accessToken"]);
            Assert.Equal("4", (string)apply["appId"]);
            Assert.False(string.IsNullOrEmpty((string)apply["appSecret"]));
        }

        [Fact]
        public void PayPasswordIsSetBySmsThenChangedWithTheOldOne()
        {
            var staff = WalletKey(Staff);
            var key = staff["WalletKey"];
            Ok("SendBindCardSmsCode", new { ActivityType = "SetPayPassword" }, staff);
            // ValidateSmsCode is posted without session headers and with the password unencrypted.
            Assert.Equal("短信验证码错误", (string)Post("ValidateSmsCode", new { WalletId = Staff, PayPassword = "111111", Phone = StaffPhone, SmsCode = "000000" })["mesg"]);
            Ok("ValidateSmsCode", new { WalletId = Staff, PayPassword = "111111", Phone = StaffPhone, SmsCode = Api.SentCode(StaffPhone, "SetPayPassword") });
            // change carries a wrong old password; reusing its new passwords with the right old
            // one moves the password from 111111 to 222222, and the cashier action then moves it
            // from 222222 to 444444.
            var change = new { OldPaymentPassword = Api.Aes("999999", key), PaymentPassword = Api.Aes("222222", key), PaymentPasswordAgain = Api.Aes("222222", key) };
            Assert.Equal("测试原支付密码异常！", (string)Post("SetWalletPaymentPassword", change, staff)["mesg"]);
            Ok("SetWalletPaymentPassword", new { OldPaymentPassword = Api.Aes("111111", key), change.PaymentPassword, change.PaymentPasswordAgain }, staff);
            // The stale 111111 gets a different old-password message from the one
            // SetWalletPaymentPassword gives.
            Assert.Equal("原支付密码错误！", (string)Post("SetWalletPayPasswordForCashier", new { OldPaymentPassword = Api.Aes("111111", key), PaymentPassword = Api.Aes("444444", key), PaymentPasswordAgain = Api.Aes("444444", key) }, staff)["mesg"]);
            Ok("SetWalletPayPasswordForCashier", new { OldPaymentPassword = Api.Aes("222222", key), PaymentPassword = Api.Aes("444444", key), PaymentPasswordAgain = Api.Aes("444444", key) }, staff);
        }

        [Fact]
        public void GatewayCodesSetThePayPasswordAfterTheWithdrawalCheck()
        {
            var staff = StaffKey("444444");
            var key = staff["WalletKey"];
            // The log length is noted so that only log lines written during this test are searched
            // for the new password.
            var log = Api.LogLength();
            // Another wallet's pay password is neither set nor checked by SMS from this session.
            Assert.Equal("无权操作该钱包", (string)Post("SetWalletPayPassword", new { WalletId = Merchant, PayPassword = "999999" }, staff)["mesg"]);
            // A session may not ask for the withdrawal key of another wallet either.
            Assert.Equal("无权操作该钱包", (string)Post("GetNotarizeWithdrawalKey", new { WalletId = Merchant }, staff)["mesg"]);
            Ok("GetNotarizeWithdrawalKey", new { WalletId = Staff, PayPassword = Api.Aes("444444", key) }, staff);
            // With a wrong code the message starts with the SMS error; StartsWith allows text
            // after it.
            Assert.StartsWith("短信验证码错误", (string)Post("ValidateNullPwdSmsCodeV4", new { WalletId = Staff, SmsCode = "000000", PayPassword = "555555", ValidateType = 1 }, staff)["mesg"]);
            // A password the wallet refuses after a right code is a failure.
            Assert.Equal("支付密码须为4-6位", (string)Post("ValidateNullPwdSmsCodeV4", new { WalletId = Staff, SmsCode = Api.SentCode(StaffPhone, "SmsType10"), PayPassword = "5555555", ValidateType = 1 }, staff)["mesg"]);
            // The key is asked for again before the right SmsType10 code sets 555555, which then
            // pays PO-1006 from the balance.
            Ok("GetNotarizeWithdrawalKey", new { WalletId = Staff }, staff);
            Ok("ValidateNullPwdSmsCodeV4", new { WalletId = Staff, SmsCode = Api.SentCode(StaffPhone, "SmsType10"), PayPassword = "555555", ValidateType = 1 }, staff);
            Ok("PaymentByCashierForB2C2", new { Key = "PO-1006", PayType = 1, InputPsd = "555555" });
            // The new password must not appear in plain text in the log lines written since
            // LogLength.
            Assert.DoesNotContain("555555", Api.LogAfter(log));
            // The withdrawal code needs the current password, now 555555 AES-encrypted with the
            // wallet key, plus a right captcha.
            Assert.Equal("支付密码错误", (string)Post("SendWithdrawSmsCode", new { GraphicCodeKey = Api.Captcha(), GraphicCode = "abcde", PayPassword = Api.Aes("444444", key) }, staff)["mesg"]);
            Ok("SendWithdrawSmsCode", new { GraphicCodeKey = Api.Captcha(), GraphicCode = "abcde", PayPassword = Api.Aes("555555", key) }, staff);
            Ok("ValidateNullPwdSmsCodeV3", new { SmsCode = Api.SentCode(StaffPhone, "SmsType10"), ValidateType = 3 }, staff);
        }

        [Fact]
        public void CompanyPayPasswordIsResetBySmsAndPays()
        {
            // The admin login sends a SetPayPassword code to the company phone, and
            // SetPaymentPassword takes it in validateCode under the lower-case field names shown.
            var admin = Api.Auth(Api.Login("admin", "Admin@123"));
            Ok("SendBindCardSmsCode", new { ActivityType = "SetPayPassword" }, admin);
            Assert.Equal("短信验证码错误", (string)Post("SetPaymentPassword", new { CompanyId = 1, phone = "13800000001", newpassword = "777777", validateCode = "000000" }, admin)["mesg"]);
            Ok("SetPaymentPassword", new { CompanyId = 1, phone = "13800000001", newpassword = "777777", validateCode = Api.SentCode("13800000001", "SetPayPassword") }, admin);
            // PO-1008 names the company wallet through WalletId and pays with the new 777777.
            Ok("PaymentByCashier", new { Key = "PO-1008", WalletId = "100000000000000001", PayPassword = "777777" });
        }
    }
}
