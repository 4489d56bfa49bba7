// The recharge orders and payment accounts of the shared in-memory store (wallet back-end stand-in).
using System.Collections.Generic;
using Go.Wallet.Model.View;

namespace Stubs
{
    internal partial class StoreData
    {
        public List<RechargeListView> Recharges { get; set; } = new List<RechargeListView>();
        public List<MPaymentAccountView> PaymentAccounts { get; set; } = new List<MPaymentAccountView>();
        /// <summary>The fee rate of an H5 (online) recharge.</summary>
        public decimal H5RechargeRate { get; set; }
    }
}
