// The store's lists for withdrawals (the payment accounts are in Store.Recharge.cs): withdraw orders and their fees, pay passwords
// (salted hashes, never the plain text) and the WeChat-shop members that withdraw accounts bind.
using System.Collections.Generic;
using Go.Wallet.Model.View;
using Go.WeiXinShop.UserService.Model.Model;

namespace Stubs
{
    internal partial class StoreData
    {
        public List<WithdrawCashListView> Withdraws { get; set; } = new List<WithdrawCashListView>();
        /// <summary>The fee frozen with each withdrawal, by its trade number.</summary>
        public Dictionary<string, decimal> WithdrawFees { get; set; } = new Dictionary<string, decimal>();
        public Dictionary<string, string> PayPasswords { get; set; } = new Dictionary<string, string>();
        public List<VipUser> VipUsers { get; set; } = new List<VipUser>();
        /// <summary>OpenIds the WeChat sign-in stand-in has handed out, each "openid,officialAccountsId".</summary>
        public HashSet<string> WechatOpenIds { get; set; } = new HashSet<string>();
    }
}
