namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 获取绑定提现账户参数
    /// </summary>
    public class GetBoundWithdrawAccoutParam
    {
        /// <summary>
        /// 账户ID
        /// </summary>
        public string WalletId { get; set; }
        /// <summary>
        /// 兑换店铺Id
        /// </summary>
        public int ShopId { get; set; }
    }
}
