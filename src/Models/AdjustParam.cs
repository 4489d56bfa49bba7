namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 账户调账参数
    /// </summary>
    public class AdjustParam
    {
        /// <summary>
        /// WalletId
        /// </summary>
        public string WalletId { get; set; }
        /// <summary>
        /// 变更金额
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// 支付密码
        /// </summary>
        public string Pwd { get; set; }
        /// <summary>
        /// 验证码
        /// </summary>
        public string SmsCode { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
}
