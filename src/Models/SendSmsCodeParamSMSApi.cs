/*
 * A phone number plus three fields with fixed defaults (merchant "110", SMS type 10, business type
 * 4), which apply unless the caller sends its own values.
 */
namespace Go.Wallet.Api.Models
{
    public class SendSmsCodeParamSMSApi
    {
        /// <summary>
        /// 手机号码
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// 商户Id
        /// </summary>
        public string MerchantId { get; set; } = "110";
        /// <summary>
        /// 内容类型
        /// </summary>
        public int SmsType { get; set; } = 10;
        /// <summary>
        /// 业务类型
        /// </summary>
        public int BusType { get; set; } = 4;
    }
}
