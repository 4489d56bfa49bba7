/*
 * User id, login id, name and company id, together with the wallet id for that user.
 */
using System.Web;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 企业户Id
    /// </summary>
    public class UserIdsInfoWallet
    {

        public int UserID { get; set; }

        public string LoginID { get; set; }

        public string UserName { get; set; }

        public int CompanyID { get; set; }
        /// <summary>
        /// 钱包Id
        /// </summary>
        public string WalletId { get; set; }
    }
}
