/*
 * Checks behaviour shared by all endpoints rather than any one feature: dictionary look-up by
 * name, an unhandled exception returned as a 400 with a generic system-error message, and the CORS
 * preflight. Each test sends a single request with no sign-in.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Go.Wallet.Api.Tests
{
    public class StartTests
    {
        [Fact]
        public void DictionaryIsReadFromRedis()
        {
            // The dictionary name is the bare body. Data is the dictionary as JSON text, in which
            // key 2 is the recharge entry.
            var response = Api.Post("BaseBuses/GetDicsInfo", "钱包_wallet_busins");
            Assert.Equal(200, (int)response["code"]);
            Assert.Contains("\"2\":\"充值\"", (string)response["data"]);

            // An empty name is refused.
            response = Api.Post("BaseBuses/GetDicsInfo", "");
            Assert.Equal(400, (int)response["code"]);
            Assert.Equal("参数错误", (string)response["mesg"]);
        }

        [Fact]
        public void AnExceptionBecomesSystemError()
        {
            // An empty body to User/IsVip must come back as a 400 with the system-error message,
            // not as a failed request.
            var response = Api.Post("User/IsVip", "");
            Assert.Equal(400, (int)response["code"]);
            Assert.Equal("系统错误", (string)response["mesg"]);
        }

        [Fact]
        public void PreflightIsAnsweredWithCorsHeaders()
        {
            // OPTIONS with Origin and Access-Control-Request-Method is a CORS preflight and must
            // be answered with 200.
            var request = new HttpRequestMessage(HttpMethod.Options, "/api/BaseBuses/GetDicsInfo");
            request.Headers.Add("Origin", "http://shop.example");
            request.Headers.Add("Access-Control-Request-Method", "POST");
            var response = Api.Send(request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Any origin may call, but without credentials: the caller's origin is not echoed back as trusted.
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.False(response.Headers.Contains("Access-Control-Allow-Credentials"));
        }
    }
}
