using Newtonsoft.Json;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 修改密码参数
    /// </summary>
    public class PasswordUpdateView : CompanyInfo
    {
        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string PassWord { get; set; }

        /// <summary>
        /// 旧密码
        /// </summary>
        [JsonProperty(PropertyName = "oldpassword")]
        public string OldPassWord { get; set; }

        /// <summary>
        /// 新密码
        /// </summary>
        [JsonProperty(PropertyName = "newpassword")]
        public string NewPassWord { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        [JsonProperty(PropertyName = "phone")]
        public string Phone { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        [JsonProperty(PropertyName = "validateCode")]
        public string ValidateCode { get; set; }
    }
}
