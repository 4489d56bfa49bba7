using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    public class CashierTests
    {
        const string Staff = "200000000000003002", StaffPhone = "13800000005", Merchant = "100000000000000042", Platform = "100000000000000001";

        static JObject Post(string action, object data, Dictionary<string, string> headers = null) => Api.Post("Cashier/" + action, data, headers);

        static JObject Ok(string action, object data, Dictionary<string, string> headers = null)
        {
            var r = Post(action, data, headers);
            Assert.True((int)r["code"] == 200, action + ": " + r);
            return r;
        }

        static JToken Data(JObject r) => JToken.Parse((string)r["data"]);

        /// <summary>A wallet session for the wallet, from a pre-key as the shop side writes it.</summary>
        static Dictionary<string, string> WalletKey(string walletId) => new Dictionary<string, string> { { "WalletKey", Api.WalletKey(walletId) } };

        static string Captcha()
        {
            var key = "test-captcha-" + Guid.NewGuid().ToString("N");
            Api.Redis(2).StringSet(key, "ABCDE", TimeSpan.FromMinutes(5));
            return key;
        }

        static decimal Balance(Dictionary<string, string> key) => (decimal)Data(Ok("GetMoney", "", key))["AvailableBalance"];

        static byte[] Get(string path) => Api.Send(new HttpRequestMessage(HttpMethod.Get, path)).Content.ReadAsByteArrayAsync().Result;

        static bool Holds(byte[] file, string text) => Encoding.ASCII.GetString(file).Contains(text);

        [Fact]
        public void OrdersArePaidOnceThroughEachRoute()
        {
            var staff = WalletKey(Staff);
            var merchant = WalletKey(Merchant);
            Ok("SetWalletPayPassword", new { WalletId = Staff, PayPassword = "123456" });
            var before = Balance(staff);
            var merchantBefore = Balance(merchant);

            Assert.Equal("SO202612010001", (string)Data(Ok("GetWalletInfo", new { Key = "PO-1001" }))["OrderNo"]);
            Assert.Equal("缺少参数", (string)Post("GetWalletInfo", "{}")["mesg"]);
            Assert.True((int)Data(Ok("GetCashierInfoForB2C", new { Key = "PO-1001" }))["TimeRemaining"] > 0);
            Assert.Equal(410, (int)Post("GetB2CCashierInfo", new { Key = "PO-0999" })["code"]);
            Assert.Equal("[1,2,3]", (string)Ok("GetPaymentTypesForB2C", "PO-1001")["data"]);
            Assert.Equal("参数错误", (string)Post("GetPayTypesForB2C", "")["mesg"]);

            Ok("PaymentByCashier", new { Key = "PO-1001", PayPassword = "123456" });
            Assert.Equal("订单已支付，请勿重复支付", (string)Post("PaymentByCashier", new { Key = "PO-1001", PayPassword = "123456" })["mesg"]);
            Assert.Equal(before - 10, Balance(staff));
            Assert.Equal(merchantBefore + 10, Balance(merchant));
            Assert.Contains("已支付", (string)Ok("QueryBaseTradeInfo", "PO-1001")["data"]);

            Assert.Equal("参数错误", (string)Post("PaymentByCashierForB2C", new { Key = "PO-1002" })["mesg"]);
            Assert.Equal("待支付", (string)Data(Ok("PaymentByCashierForB2C", new { Key = "PO-1002", PayType = 2 }))["Status"]);
            Assert.Equal("支付密码错误", (string)Post("PaymentByCashierForB2C2", new { Key = "PO-1003", PayType = 1, InputPsd = "000000" })["mesg"]);
            Ok("PaymentByCashierForB2C2", new { Key = "PO-1003", PayType = 1, InputPsd = "123456" });
            Ok("PaymentByCashierForB2CV3", new { Key = "PO-1004", OpenId = "o-1", ThirdAppId = "wx-1" });
            Ok("PaymentByMiniProgramForB2C", new { Key = "PO-1005", AppId = "wx-wechat", OpenId = "o-1" });
            Assert.Contains("待支付", (string)Ok("QueryBaseTradeInfo", "PO-1005")["data"]);
            Assert.Equal(before - 20, Balance(staff));
            Assert.Equal(merchantBefore + 20, Balance(merchant));
        }

        [Fact]
        public void WalletKeyOpensASessionAndVersionsAreRead()
        {
            var key = WalletKey(Staff)["WalletKey"];
            var session = Api.Redis(3).HashGetAll(key).ToDictionary(e => (string)e.Name, e => (string)e.Value);
            Assert.Equal(Staff, session["WalletId"]);
            Assert.Equal("42", session["CompanyID"]);
            Assert.True(session.ContainsKey("Type") && session.ContainsKey("IsPartner") && session.ContainsKey("Source"));
            Assert.True(Api.Redis(3).KeyTimeToLive(key) > TimeSpan.Zero);
            Assert.Equal("获取钱包id异常", (string)Post("GetWalletKey", new { Key = "no-such-pre-key" })["mesg"]);
            var headers = new Dictionary<string, string> { { "WalletKey", key } };
            Assert.Equal("\"0\"", (string)Ok("GetPartnerIdentity", "", headers)["data"]);

            Assert.Equal("1.0.0", (string)Post("GetVersion", "")["mesg"]);
            var version = new HttpRequestMessage(HttpMethod.Get, "/api/Cashier/GetLastWalletUIVersion") { Content = new StringContent("{}", Encoding.UTF8, "application/json") };
            Assert.Contains("1.0.0", Api.Send(version).Content.ReadAsStringAsync().Result);
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/Cashier/GetUIVersionAndPushPhone");
            request.Headers.Add("WalletKey", key);
            Assert.Contains(StaffPhone, Api.Send(request).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void BillsAndRecordsReadTheTrades()
        {
            var staff = WalletKey(Staff);
            Ok("SetWalletPayPassword", new { WalletId = Staff, PayPassword = "123456" });
            Ok("PaymentByCashier", new { Key = "PO-1007", PayPassword = "123456" });
            var tradeNo = (string)JObject.Parse((string)Ok("QueryBaseTradeInfo", "PO-1007")["data"])["Result"]["TradeNo"];
            var merchantToken = Api.Login("merchant", "Merchant@123");
            var merchant = Api.Auth(merchantToken);
            var today = DateTime.Today.ToString("yyyy-MM-dd");

            Assert.True((decimal)Data(Ok("QueryBillSummary", new { OutAccount = "42", Time = today, SummaryType = 0 }, merchant)).Last()["InCome"] >= 10);
            Assert.True((decimal)Data(Ok("QueryBillSummaryV2", new { OutAccount = "42", Time = today, EndTime = today, SummaryType = 1 }, merchant))["InAll"] >= 10);
            Assert.Equal("结束时间不能小于开始时间", (string)Post("QueryBillSummaryV2", new { OutAccount = "42", Time = today, EndTime = DateTime.Today.AddDays(-1) }, merchant)["mesg"]);
            Assert.StartsWith("时间跨度超过180天", (string)Post("QueryBillSummaryV2", new { OutAccount = "42", Time = DateTime.Today.AddDays(-181), EndTime = today }, merchant)["mesg"]);

            var page = new { pageNo = 1, pageSize = 50, @params = new { WalletId = "42" } };
            Assert.Contains(tradeNo, (string)Ok("QueryBillDetail", page, merchant)["data"]);
            Assert.Contains("商品消费", (string)Ok("QueryBillDetailByRept", page, staff)["data"]);
            Assert.Contains(tradeNo, (string)Ok("QueryBillDetailByReptV2", new { pageNo = 1, pageSize = 50, @params = new { WalletId = Merchant } })["data"]);
            Assert.Contains("充值", (string)Ok("WalletBusinsEnumStr", "")["data"]);
            Assert.Contains("转账", (string)Ok("Business", "", staff)["data"]);
            Assert.Equal(401, (int)Post("Business", "")["code"]);

            var val = Uri.EscapeDataString(JObject.FromObject(page).ToString());
            Assert.True(Holds(Get("/api/Cashier/DownLoadBillDetail?token=&val=" + val), tradeNo));
            Assert.True(Holds(Get("/api/Cashier/DownLoadBillDetailByRept?token=&val=" + val), tradeNo));
            Assert.True(Holds(Get("/api/Cashier/DownLoadBillDetailByReptV2?val=" + Uri.EscapeDataString("{\"pageNo\":1,\"pageSize\":9,\"params\":{\"WalletId\":\"" + Merchant + "\"}}")), tradeNo));

            var records = new { pageNo = 1, pageSize = 20, @params = new { PayBeginTime = today, PayEndTime = today } };
            Assert.Contains(tradeNo, (string)Ok("QuerySchoolPayRecord", records, WalletKey(Merchant))["data"]);
            Assert.Contains(tradeNo, (string)Ok("QueryPayRecord", records, merchant)["data"]);
            Assert.Equal("必填数据不能为空", (string)Post("QueryPayRecord", new { pageNo = 1, pageSize = 20, @params = new { PayBeginTime = today } }, merchant)["mesg"]);
            var late = Post("QueryPayRecord", new { pageNo = 1, pageSize = 20, @params = new { PayBeginTime = today, PayEndTime = DateTime.Today.AddDays(-1) } }, merchant);
            Assert.Equal(422, (int)late["code"]);
            Assert.Equal("支付起始时间不正确，请校验", (string)late["mesg"]);
            var recordVal = Uri.EscapeDataString(JObject.FromObject(records).ToString());
            Assert.True(Holds(Get("/api/Cashier/ExportReportPayRecord?data=" + recordVal + "&token=" + WalletKey(Merchant)["WalletKey"]), tradeNo));
            Assert.True(Holds(Get("/api/Cashier/DownLoadPayRecord?val=" + recordVal + "&token=" + merchantToken), tradeNo));
        }

        [Fact]
        public void PhonesMoneyAndPaymentAccounts()
        {
            var staff = WalletKey(Staff);
            var merchant = Api.Auth(Api.Login("merchant", "Merchant@123"));
            Assert.Equal("13800000003", (string)Ok("QueryCellphoneV2", "", merchant)["data"]);
            Assert.Equal("13800000003", (string)Ok("GetPhone", "", merchant)["data"]);
            Assert.Equal(StaffPhone, (string)Ok("QueryCellphoneByWalletKey", "", staff)["data"]);
            Assert.Equal(StaffPhone, (string)Data(Ok("GetPhoneByAssets", "", staff))["Phone"]);
            Assert.Equal(Merchant, (string)Data(Ok("GetMoney", new { CompanyId = 42 }, merchant))["ID"]);
            Ok("SendBindCardSmsCode", "{}", staff);
            Assert.Equal("短信验证码错误", (string)Post("QueryCellphone", new { Code = "000000" }, staff)["mesg"]);
            Assert.Equal(StaffPhone, (string)Ok("QueryCellphone", new { Code = Api.SentCode(StaffPhone, "WalletYiBao") }, staff)["data"]);

            Ok("SetWalletPayPassword", new { WalletId = Merchant, PayPassword = "654321" });
            Ok("BindPaymentAccount", new { PaymentAccount = "6222000011112222", AccountName = "商户", CardType = 0 }, merchant);
            Assert.Equal("该账号已绑定", (string)Post("BindPaymentAccount", new { PaymentAccount = "6222000011112222", CardType = 0 }, merchant)["mesg"]);
            var account = Data(Ok("QueryPaymentAccountList", "{}", merchant)).Single(a => (string)a["PaymentAccount"] == "6222000011112222");
            Assert.Equal("支付密码错误", (string)Post("SetPaymentAccount", new { ID = (string)account["ID"], AccountName = "新名", PaymentPassword = "000000" }, merchant)["mesg"]);
            Ok("SetPaymentAccount", new { ID = (string)account["ID"], AccountName = "新名", PaymentPassword = "654321" }, merchant);
            Assert.Equal("新名", (string)Data(Ok("NewQueryPaymentAccountList", "{}", merchant)).Single(a => (string)a["ID"] == (string)account["ID"])["AccountName"]);
            Ok("DeletePaymentAccount", new { ID = (string)account["ID"] }, merchant);
            Assert.DoesNotContain("6222000011112222", (string)Post("QueryPaymentAccountList", "{}", merchant)["data"] ?? "");
            Assert.Equal("参数错误", (string)Post("DeletePaymentAccount", "{}", merchant)["mesg"]);
        }

        [Fact]
        public void SmsCodesAndPayPasswords()
        {
            var staff = WalletKey(Staff);
            var key = staff["WalletKey"];
            Ok("SetWalletPayPassword", new { WalletId = Staff, PayPassword = "123456" });

            Assert.Equal("图形验证码输入错误", (string)Post("SendSmsCode", new { Phone = StaffPhone, GraphicCodeKey = Captcha(), GraphicCode = "xxxxx" })["mesg"]);
            Ok("SendSmsCode", new { Phone = StaffPhone, GraphicCodeKey = Captcha(), GraphicCode = "abcde" });
            Ok("SendSmsCodeWithoutPayPassword", StaffPhone);
            Assert.NotNull(Api.SentCode(StaffPhone, "Register"));
            Ok("SendSmsCodeV4", "{}", staff);
            Assert.Equal("短信验证码错误", (string)Post("ValidateActivitySmsCodeV4", new { Code = "000000" }, staff)["mesg"]);
            Ok("ValidateActivitySmsCodeV4", new { Code = Api.SentCode(StaffPhone, "ActivityRegister") }, staff);
            Ok("SendSmsCodeForCashier", "{}", staff);
            Assert.NotEqual(200, (int)Post("SendSmsCodeForCashier", "{}", staff)["code"]);
            Ok("ValidateBindCardSmsCode", new { Code = Api.SentCode(StaffPhone, "WalletYiBao") }, staff);
            Ok("SendBindCardSmsCode", new { ActivityType = "NullPwdBindCardCode" }, staff);
            Ok("ValidateNullPwdSmsCode", new { Code = Api.SentCode(StaffPhone, "NullPwdBindCardCode") }, staff);
            Ok("SendBindCardSmsCode", new { ActivityType = "NullPwdSmsCode" }, staff);
            Ok("ValidateV2SmsUploadCode", new { Phone = StaffPhone, SmsCode = Api.SentCode(StaffPhone, "NullPwdSmsCode") }, staff);
            Ok("SendBindCardSmsCode", new { ActivityType = "NullPwdSmsCode" }, staff);
            Assert.Equal("支付密码错误", (string)Post("ValidateNullPwdSmsCodeV2", new { WalletId = Staff, PayPassword = Api.Aes("000000", key), Phone = StaffPhone, SmsCode = Api.SentCode(StaffPhone, "NullPwdSmsCode") }, staff)["mesg"]);

            // Set by SMS (.8), then change with the old password (.2), then with the cashier's form.
            Ok("SendBindCardSmsCode", new { ActivityType = "SetPayPassword" }, staff);
            Assert.Equal("短信验证码错误", (string)Post("ValidateSmsCode", new { WalletId = Staff, PayPassword = "111111", Phone = StaffPhone, SmsCode = "000000" })["mesg"]);
            Ok("ValidateSmsCode", new { WalletId = Staff, PayPassword = "111111", Phone = StaffPhone, SmsCode = Api.SentCode(StaffPhone, "SetPayPassword") });
            var change = new { OldPaymentPassword = Api.Aes("999999", key), PaymentPassword = Api.Aes("222222", key), PaymentPasswordAgain = Api.Aes("222222", key) };
            Assert.Equal("测试原支付密码异常！", (string)Post("SetWalletPaymentPassword", change, staff)["mesg"]);
            Ok("SetWalletPaymentPassword", new { OldPaymentPassword = Api.Aes("111111", key), change.PaymentPassword, change.PaymentPasswordAgain }, staff);
            Assert.Equal("原支付密码错误！", (string)Post("SetWalletPayPasswordForCashier", new { OldPaymentPassword = Api.Aes("111111", key), PaymentPassword = Api.Aes("444444", key), PaymentPasswordAgain = Api.Aes("444444", key) }, staff)["mesg"]);
            Ok("SetWalletPayPasswordForCashier", new { OldPaymentPassword = Api.Aes("222222", key), PaymentPassword = Api.Aes("444444", key), PaymentPasswordAgain = Api.Aes("444444", key) }, staff);

            // The gateway's codes: sent by wallet id or after the withdrawal check, checked by V3/V4.
            Ok("GetNotarizeWithdrawalKey", new { WalletId = Staff, PayPassword = Api.Aes("444444", key) }, staff);
            Assert.StartsWith("短信验证码错误", (string)Post("ValidateNullPwdSmsCodeV4", new { WalletId = Staff, SmsCode = "000000", PayPassword = "555555", ValidateType = 1 }, staff)["mesg"]);
            Ok("ValidateNullPwdSmsCodeV4", new { WalletId = Staff, SmsCode = Api.SentCode(StaffPhone, "SmsType10"), PayPassword = "555555", ValidateType = 1 }, staff);
            Assert.Equal("支付密码错误", (string)Post("PaymentByCashierForB2C2", new { Key = "PO-1006", PayType = 1, InputPsd = "444444" })["mesg"]);
            Ok("PaymentByCashierForB2C2", new { Key = "PO-1006", PayType = 1, InputPsd = "555555" });
            Assert.Equal("支付密码错误", (string)Post("SendWithdrawSmsCode", new { GraphicCodeKey = Captcha(), GraphicCode = "abcde", PayPassword = Api.Aes("444444", key) }, staff)["mesg"]);
            Ok("SendWithdrawSmsCode", new { GraphicCodeKey = Captcha(), GraphicCode = "abcde", PayPassword = Api.Aes("555555", key) }, staff);
            Ok("ValidateNullPwdSmsCodeV3", new { SmsCode = Api.SentCode(StaffPhone, "SmsType10"), ValidateType = 3 }, staff);

            // Reset by SMS for a company wallet (.8 SetPaymentPassword), which the next payment of that wallet checks.
            var admin = Api.Auth(Api.Login("admin", "Admin@123"));
            Ok("SendBindCardSmsCode", new { ActivityType = "SetPayPassword" }, admin);
            Assert.Equal("短信验证码错误", (string)Post("SetPaymentPassword", new { CompanyId = 1, phone = "13800000001", newpassword = "777777", validateCode = "000000" }, admin)["mesg"]);
            Ok("SetPaymentPassword", new { CompanyId = 1, phone = "13800000001", newpassword = "777777", validateCode = Api.SentCode("13800000001", "SetPayPassword") }, admin);
            Ok("PaymentByCashier", new { Key = "PO-1008", WalletId = Platform, PayPassword = "777777" });
        }
    }
}
