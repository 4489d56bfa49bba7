/*
 * Phone and code for a code check; SmsType defaults to 10 when a caller leaves it out.
 */
namespace Go.Wallet.Api.Models
{
    public class CheckPhoneCodeParam
    {
        /// <summary>
        /// 手机号码
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 内容类型
        /// </summary>
        public int SmsType { get; set; } = 10;
    }
}
