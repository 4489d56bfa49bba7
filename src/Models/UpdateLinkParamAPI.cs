/*
 * Carries a record ID, the new and old link man, and an MWalletOperation value.
 */
using Go.Wallet.Model.Assist;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class UpdateLinkParamAPI
    {
        public string ID { get; set; }
        public string LinkMan { get; set; }
        public string OldLinkMan { get; set; }
        public MWalletOperation Operation { get; set; }
    }
}
