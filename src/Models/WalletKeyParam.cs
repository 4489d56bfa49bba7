namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 户主账户作参数
    /// </summary>
    public class WalletKeyParam
    {
        /// <summary>
        /// 用户钱包Id
        /// </summary>
        public string WalletId { get; set; }
    }
}
