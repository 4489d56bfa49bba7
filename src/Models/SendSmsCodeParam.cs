/*
 * Request models for sending and validating SMS codes. Each later version adds or drops fields
 * rather than inheriting, so a field added to one class does not reach the others.
 */
namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// Send request: a wallet, a pay password, a graphic code with its key, and a phone.
    /// </summary>
    public class SendSmsCodeParam
    {
        /// <summary>
        /// 钱包ID
        /// </summary>
        public string WalletId { get; set; }
        /// <summary>
        /// 提现支付密码
        /// </summary>
        public string PayPassword { get; set; }
        /// <summary>
        /// 图片验证码Key
        /// </summary>
        public string GraphicCodeKey { get; set; }
        /// <summary>
        /// 图片验证码
        /// </summary>
        public string GraphicCode { get; set; }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string Phone { get; set; }
    }

    /// <summary>
    /// The same as SendSmsCodeParam but without Phone.
    /// </summary>
    public class SendSmsCodeParamV3
    {
        /// <summary>
        /// 钱包ID
        /// </summary>
        public string WalletId { get; set; }
        /// <summary>
        /// 提现支付密码
        /// </summary>
        public string PayPassword { get; set; }
        /// <summary>
        /// 图片验证码Key
        /// </summary>
        public string GraphicCodeKey { get; set; }
        /// <summary>
        /// 图片验证码
        /// </summary>
        public string GraphicCode { get; set; }
    }

    /// <summary>
    /// Validate request carrying the code, a phone, a pay password and a wallet id.
    /// </summary>
    public class ValidateSmsCodeParam
    {
        /// <summary>
        /// 验证码
        /// </summary>
        public string SmsCode { get; set; }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// 支付密码 
        /// </summary>
        public string PayPassword { get; set; }
        /// <summary>
        /// 钱包Id
        /// </summary>
        public string WalletId { get; set; }
    }
    /// <summary>
    /// Drops Phone and WalletId and adds ValidateType. ValidateType is a plain int, so this model
    /// does not restrict it to the values 1 and 2 described above.
    /// </summary>
    public class ValidateSmsCodeParamV3
    {
        /// <summary>
        /// 验证码
        /// </summary>
        public string SmsCode { get; set; }
        /// <summary>
        /// 支付密码 
        /// </summary>
        public string PayPassword { get; set; }
        /// <summary>
        /// 验证类型 1-所有账户  2-所有账户除了和信授信&周转通
        /// </summary>
        public int ValidateType { get; set; }
    }
    /// <summary>
    /// The V3 fields plus WalletId.
    /// </summary>
    public class ValidateSmsCodeParamV4
    {
        /// <summary>
        /// 验证码
        /// </summary>
        public string SmsCode { get; set; }
        /// <summary>
        /// 支付密码 
        /// </summary>
        public string PayPassword { get; set; }
        /// <summary>
        /// 验证类型 1-所有账户  2-所有账户除了和信授信&周转通
        /// </summary>
        public int ValidateType { get; set; }
        /// <summary>
        /// 钱包Id
        /// </summary>
        public string WalletId { get; set; }
    }
}
