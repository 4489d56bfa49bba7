// The store's lists for the cashier: pre-created orders (seeded, as the shop side creates them), the
// wallets' payment accounts and pay passwords (the withdraw area's lists, in the same shape), and the
// trade fields a cashier payment adds.
using System;
using System.Collections.Generic;
using Go.Wallet.Model.View;

namespace Stubs
{
    internal partial class PreOrderRow
    {
        public string Key { get; set; }
        public string OrderNo { get; set; }
        public string Subject { get; set; }
        public decimal Amount { get; set; }
        public string PayerWalletId { get; set; }
        public string PayeeWalletId { get; set; }
        public DateTime ExpireTime { get; set; }
        /// <summary>1 wallet balance (pay password), 2 WeChat, 3 Alipay.</summary>
        public List<int> PayTypes { get; set; } = new List<int>();
        public bool Paid { get; set; }
        public string TradeNo { get; set; }
    }

    internal partial class TradeRow
    {
        public string OutOrderNo { get; set; }
        /// <summary>How the payer paid; the wallet's own balance unless a payment says otherwise.</summary>
        public string PayChannel { get; set; } = "余额";
    }

    internal partial class StoreData
    {
        public List<PreOrderRow> PreOrders { get; set; } = new List<PreOrderRow>();
    }
}
