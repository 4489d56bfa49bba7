/*
 * Wallet id and amount for an adjustment SMS code; these match the first two fields of
 * AdjustParam.
 */
namespace Go.Wallet.Api.Models
{
    public class SendSmsCodeForAdjustParam
    {
        /// <summary>
        /// WalletId
        /// </summary>
        public string WalletId { get; set; }
        /// <summary>
        /// 变更金额
        /// </summary>
        public decimal Amount { get; set; }
    }
}
