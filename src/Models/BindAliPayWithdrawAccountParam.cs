namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 绑定支付宝提现参数
    /// </summary>
    public class BindAliPayWithdrawAccountParam
    {
        /// <summary>
        /// 账户ID
        /// </summary>
        public string WalletId { get; set; }

        /// <summary>
        /// 应用Id
        /// </summary>
        public string ThirdAccountId { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 账号名
        /// </summary>
        public string AccountName { get; set; }
    }


}
