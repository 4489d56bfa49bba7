using System.Web;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 授信账户Id对象
    /// </summary>
    public class CreditIdViewModel
    {
        /// <summary>
        /// 授信明细Id
        /// </summary>
        public string WalletId { get; set; }

        /// <summary>
        /// 授信账户Id
        /// </summary>
        public string CreditAccountId { get; set; }
    }
}
