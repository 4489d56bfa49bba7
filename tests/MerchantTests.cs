/*
 * Tests the cashier routes under WalletKey sessions: the promoter's home page and its other
 * branch, a merchant's report QR code saved as an upload, the signed security-check SMS, and the
 * school's alliance merchants. Each request posts a raw envelope of data, encry, mc and s. Effects
 * outside the response are checked through files in the app's data and upload folders. A Redis
 * flag switches the home page between its two branches and is set back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    /// <summary>The cashier's merchant routes: the promoter's home page (or a merchant's report QR code), the signed security-check SMS, the school's alliance merchants.</summary>
    public class MerchantTests
    {
        const string Promoter = "200000000000005001", PromoterPhone = "13800000050", School = "100000000000000060";

        /// <summary>
        /// Walks up four levels from the test output folder to reach the API project's App_Data.
        /// </summary>
        static string AppData(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/App_Data", file);

        /// <summary>POST api/Cashier/{action} with the whole envelope (data, encry, mc, s) under the WalletKey session.</summary>
        static JObject Post(string action, string key, object envelope)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, "/api/Cashier/" + action) { Content = new StringContent(JsonConvert.SerializeObject(envelope), Encoding.UTF8, "application/json") };
            if (key != null) message.Headers.Add("WalletKey", key);
            return JObject.Parse(Api.Send(message).Content.ReadAsStringAsync().Result);
        }

        static JToken Data(JObject r) => JToken.Parse((string)r["data"]);

        static string Md5Of16(string text)
        {
            // Uppercase hex MD5 of the UTF-8 text, keeping the middle 16 characters: of the 32 hex
            // digits, those at 8 to 23.
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2"))).Substring(8, 16);
        }

        /// <summary>The QR code pictures stored as uploads.</summary>
        static string[] Uploads() => Directory.Exists(AppData("../upload/allimg")) ? Directory.GetFiles(AppData("../upload/allimg")) : new string[0];

        [Fact]
        public void MerchantHomePageShowsThePromotersDataOrSavesTheMerchantsQrCode()
        {
            var key = Api.WalletKey(Promoter);
            // encry must carry the session key; without it the route answers with a request error.
            var page = Post("QueryMerchantFirstPageInfo", key, new { data = "", encry = key });
            Assert.Equal(200, (int)page["code"]);
            var home = Data(page);
            // Unpaid rewards of the promoter's phone only: not paid (OrderNo), not in progress, not deleted.
            Assert.Equal(new[] { 1, 2, 7 }, home["RewardList"].Select(r => (int)r["RewardID"]));
            var first = home["RewardList"][0];
            Assert.Equal(new[] { "12.50", "250.00", "2026-11", "示例商户", "餐饮" }, new[] { "UnpaidAmount", "Amount", "Month", "Merchants", "BussinsName" }.Select(f => (string)first[f]));
            // Reward 7 has no merchant, so both of its name fields come back empty.
            Assert.Equal(new[] { "", "" }, new[] { "Merchants", "BussinsName" }.Select(f => (string)home["RewardList"][2][f]));
            Assert.Equal(new[] { "30.00", "1234", "800" }, new[] { "WorkIntegralback", "WorkIntegral", "Surplus" }.Select(f => (string)home["WorkIntegralModel"][f]));
            Assert.EndsWith("receive?account=V5001", (string)home["OperationModel"]["ReceivedCodeUrl"]);
            Assert.Equal(2, (int)home["PromotersInfo"]["PopCount"]);
            Assert.Equal("88.50", (string)home["PromotersInfo"]["RewardMoney"]);
            Assert.Equal("请求异常", (string)Post("QueryMerchantFirstPageInfo", key, new { data = "" })["mesg"]);

            // The other branch (Redis flag off): the merchant of the recommendation code gets its report QR code.
            Api.Redis(1).StringSet("QueryMerchantFirstPageInfo", "0");
            try
            {
                var before = Uploads();
                // A bad s for the code is refused, and no picture is stored.
                Assert.Equal("推荐码无效", (string)Post("QueryMerchantFirstPageInfo", key, new { data = "", encry = key, mc = "RC-43", s = "WRONG" })["mesg"]);
                Assert.Equal(before, Uploads());
                Assert.Equal(200, (int)Post("QueryMerchantFirstPageInfo", key, new { data = "", encry = key, mc = "RC-43", s = "C43Y" })["code"]);
                // Exactly one new file must appear, and it is then served from the upload path.
                var stored = Path.GetFileName(Uploads().Except(before).Single());
                var image = Api.Send(new HttpRequestMessage(HttpMethod.Get, "/upload/allimg/" + stored)).Content.ReadAsByteArrayAsync().Result;
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4));
            }
            finally
            {
                Api.Redis(1).StringSet("QueryMerchantFirstPageInfo", "1");
            }
        }

        [Fact]
        public void SecurityCheckSmsGoesToTheWalletsPhoneOnlyForASignedRequest()
        {
            var key = Api.WalletKey(Promoter);
            // The signed data is this exact JSON text, and the signature is computed over the same
            // string.
            var data = JsonConvert.SerializeObject(new { data = "SecurityCheck" });
            // The app key used in the signature comes from the system parameters in Redis database
            // 1.
            var appKey = (string)Api.Redis(1).StringGet("Wallet_SafeDataKey_4");
            // Counts outbox lines for the promoter's phone with the SecurityCheck template.
            int Sent() => File.Exists(AppData("sms-outbox.txt")) ? File.ReadAllLines(AppData("sms-outbox.txt")).Count(l => l.Contains(PromoterPhone + "\tSecurityCheck\t")) : 0;
            var before = Sent();

            // The signature covers data, "&", a nonce and the app key; here it is built for n-2
            // while mc says n-1, so the check fails and nothing is sent.
            var wrong = Post("SendSmsCodeV3", key, new { data, encry = key, mc = "n-1", s = Md5Of16(data + "&n-2" + appKey) });
            Assert.Equal(401, (int)wrong["code"]);
            Assert.Equal("非法访问", (string)wrong["mesg"]);
            Assert.Equal(before, Sent());

            // Signed with the same nonce as mc, so the code is sent to the wallet's phone and the
            // outbox gains one line.
            var signed = Post("SendSmsCodeV3", key, new { data, encry = key, mc = "n-1", s = Md5Of16(data + "&n-1" + appKey) });
            Assert.Equal(200, (int)signed["code"]);
            Assert.Equal("验证码已发送", (string)signed["mesg"]);
            Assert.Equal(before + 1, Sent());
        }

        [Fact]
        public void SchoolPartnersAreTheAllianceMerchantsOfTheCallersSchool()
        {
            var partners = Data(Post("GetSchoolPartner", Api.WalletKey(School), new { data = "{}" }));
            // Partners are listed by name in this order.
            Assert.Equal(new[] { "示例商户", "校园书店" }, partners["Data"].Select(p => (string)p["Name"]));
            // Without a WalletKey there is no caller school, and the route says so.
            Assert.Equal("学校不存在", (string)Post("GetSchoolPartner", null, new { data = "{}" })["mesg"]);
        }
    }
}
