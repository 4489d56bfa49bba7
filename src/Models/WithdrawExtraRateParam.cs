using System.Web;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 设置账户提现税点参数
    /// </summary>
    public class WithdrawExtraRateParam
    {
        /// <summary>
        /// 账户ID
        /// </summary>
        public string WalletId { get; set; }
        /// <summary>
        /// 提现税点(0.01代表1%)
        /// </summary>
        public decimal Rate { get; set; }
    }
}
