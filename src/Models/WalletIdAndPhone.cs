namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 收银台: the caller's wallet and its phone
    /// </summary>
    public class WalletIdAndPhone
    {
        public string walletId { get; set; }

        public string Phone { get; set; }
    }
}
