/*
 * Internal pair of a wallet id and a phone, not visible outside this assembly.
 */
namespace Go.Wallet.Api.Models
{
    internal class SetPhoneMod
    {
        public string WalletId { get; set; }
        public string Phone { get; set; }
    }
}
