/*
 * A send request that holds only a phone, and a validate request with a user name, code and phone.
 * Both use lowercase JSON keys.
 */
using Newtonsoft.Json;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class SendSmsCodeParamV2
    {

        /// <summary>
        /// 手机号码
        /// </summary>
        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
    }

    /// <summary>
    /// Unlike ValidateSmsCodeParam, this carries a user name and no wallet id or pay password.
    /// </summary>
    public class ValidateSmsCodeParamV2
    {
        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty(PropertyName = "username")]
        public string UserName { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        [JsonProperty(PropertyName = "smscode")]
        public string SmsCode { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }
    }
}
