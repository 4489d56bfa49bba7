/*
 * Login body: a user name, a password, and a validate code with its key. The JSON keys are
 * lowercase (username, password, validatecode, validatecodekey), so the property names never
 * appear on the wire.
 */
using Newtonsoft.Json;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class LoginRequest
    {
        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty(PropertyName = "username")]
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string PassWord { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        [JsonProperty(PropertyName = "validatecode")]
        public string ValidateCode { get; set; }

        /// <summary>
        /// 验证码秘钥
        /// </summary>
        [JsonProperty(PropertyName = "validatecodekey")]
        public string ValidateCodeKey { get; set; }
    }
}
