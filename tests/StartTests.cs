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
            var response = Api.Post("BaseBuses/GetDicsInfo", "钱包_wallet_busins");
            Assert.Equal(200, (int)response["code"]);
            Assert.Contains("\"2\":\"充值\"", (string)response["data"]);

            response = Api.Post("BaseBuses/GetDicsInfo", "");
            Assert.Equal(400, (int)response["code"]);
            Assert.Equal("参数错误", (string)response["mesg"]);
        }

        [Fact]
        public void AnExceptionBecomesSystemError()
        {
            var response = Api.Post("User/IsVip", "");
            Assert.Equal(400, (int)response["code"]);
            Assert.Equal("系统错误", (string)response["mesg"]);
        }

        [Fact]
        public void PreflightIsAnsweredWithCorsHeaders()
        {
            var request = new HttpRequestMessage(HttpMethod.Options, "/api/BaseBuses/GetDicsInfo");
            request.Headers.Add("Origin", "http://shop.example");
            request.Headers.Add("Access-Control-Request-Method", "POST");
            var response = Api.Send(request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("http://shop.example", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("true", response.Headers.GetValues("Access-Control-Allow-Credentials").Single());
        }
    }
}
