namespace Go.Wallet.Api.Models
{
 
    /// <summary>
    /// 买单商户创建钱包（设置支付密码）参数
    /// </summary>
    public class SetWalletPayPasswordParam
    {
        /// <summary>
        /// 账户ID
        /// </summary>
        public string WalletId { get; set; }
        /// <summary>
        /// 支付密码 4-6 位
        /// </summary>
        public string PayPassword { get; set; }
    }
}
