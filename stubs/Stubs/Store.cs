// The one in-memory store behind the back-end stand-ins (user centre, wallet service, WeChat-shop user
// service), seeded at first use from seed.json (embedded) and changed only through the helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Go.Wallet.Model;
using Go.Wallet.Model.View;
using Newtonsoft.Json;
using SoltaLin.NetFrameWork.Enum;
using SoltaLin.User.Service.Model.View;

namespace Stubs
{
    internal partial class CompanyRow
    {
        public int CompanyID { get; set; }
        public string Name { get; set; }
        public CompanyType CompanyType { get; set; }
        public int IsPartner { get; set; }
        public SupplierStatus MerchantStatus { get; set; }
    }

    internal partial class UserRow
    {
        public int UserID { get; set; }
        public string LoginID { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public string Phone { get; set; }
        public int CompanyID { get; set; }
        public UserType UserType { get; set; }
        public bool IsAdmin { get; set; }
    }

    internal partial class SessionRow
    {
        public string Token { get; set; }
        public int UserID { get; set; }
        public DateTime Expiration { get; set; }
    }

    internal partial class MenuRow : MenuManage_NoEnum
    {
        public int CompanyID { get; set; }
    }

    internal partial class TradeRow
    {
        public string TradeNo { get; set; }
        public DateTime TradeTime { get; set; }
        public string PayWalletId { get; set; }
        public string PayeeWalletId { get; set; }
        public decimal Amount { get; set; }
        public int BusinessCode { get; set; }
        public string Remark { get; set; }
        public decimal Refunded { get; set; }
    }

    internal partial class RefundRow
    {
        public string RefundNo { get; set; }
        public string TradeNo { get; set; }
        public decimal Amount { get; set; }
        public string Reason { get; set; }
        public bool Profit { get; set; }
        public int Status { get; set; }
        public DateTime ApplyTime { get; set; }
    }

    internal partial class StoreData
    {
        public List<CompanyRow> Companies { get; set; } = new List<CompanyRow>();
        public List<UserRow> Users { get; set; } = new List<UserRow>();
        public List<MenuRow> Menus { get; set; } = new List<MenuRow>();
        public List<MWallet> Wallets { get; set; } = new List<MWallet>();
        public List<BankInfo> Banks { get; set; } = new List<BankInfo>();
        public List<BranchBankInfo> Branches { get; set; } = new List<BranchBankInfo>();
        public List<DateTime> Holidays { get; set; } = new List<DateTime>();
        public List<DateTime> Workdays { get; set; } = new List<DateTime>();
        public List<TradeRow> Trades { get; set; } = new List<TradeRow>();
        public List<SessionRow> Sessions { get; set; } = new List<SessionRow>();
        public List<RefundRow> Refunds { get; set; } = new List<RefundRow>();
        public List<InsertUpdateWalletExtendParam> WalletExtends { get; set; } = new List<InsertUpdateWalletExtendParam>();
    }

    internal static class Store
    {
        /// <summary>Take this lock around every read-modify-write of the store.</summary>
        public static readonly object Lock = new object();

        static readonly Lazy<StoreData> data = new Lazy<StoreData>(() =>
        {
            using (var stream = typeof(Store).Assembly.GetManifestResourceStream("Stubs.seed.json"))
            using (var reader = new StreamReader(stream))
                return JsonConvert.DeserializeObject<StoreData>(reader.ReadToEnd());
        });

        public static StoreData Data => data.Value;

        public static MWallet Wallet(string walletId) => Data.Wallets.FirstOrDefault(w => w.ID == walletId);

        public static UserRow User(int userId) => Data.Users.FirstOrDefault(u => u.UserID == userId);

        public static CompanyRow Company(int companyId) => Data.Companies.FirstOrDefault(c => c.CompanyID == companyId);

        /// <summary>
        /// Moves money between two wallets of the store (a null side is money from or to outside the wallets)
        /// and writes the trade row that bills, records and reports read. Business codes follow the
        /// dictionary 钱包_wallet_busins (1 商品消费, 2 充值, 3 提现, 4 退款, 5 调账, 6 转账).
        /// Returns null, moving nothing, when a wallet is unknown or the payer's available balance is short.
        /// Call it inside lock (Store.Lock).
        /// </summary>
        public static TradeRow Move(string payWalletId, string payeeWalletId, decimal amount, int businessCode, string remark, string tradeNo = null)
        {
            var payer = payWalletId == null ? null : Wallet(payWalletId);
            var payee = payeeWalletId == null ? null : Wallet(payeeWalletId);
            if ((payWalletId != null && payer == null) || (payeeWalletId != null && payee == null) || amount <= 0) return null;
            if (payer != null && payer.AvailableBalance < amount) return null;
            if (payer != null) payer.AvailableBalance -= amount;
            if (payee != null) payee.AvailableBalance += amount;
            var trade = new TradeRow { TradeNo = tradeNo ?? NewNumber("T"), TradeTime = DateTime.Now, PayWalletId = payWalletId, PayeeWalletId = payeeWalletId, Amount = amount, BusinessCode = businessCode, Remark = remark };
            Data.Trades.Add(trade);
            return trade;
        }

        /// <summary>A new number of the given prefix, time-ordered and unique in this process.</summary>
        public static string NewNumber(string prefix) => prefix + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();

        /// <summary>One page of a list (pageNo from 1), with the paging numbers filled in.</summary>
        public static List<T> Page<T>(IEnumerable<T> rows, int pageNo, int pageSize, out int total)
        {
            var all = rows.ToList();
            total = all.Count;
            if (pageSize <= 0) return all;
            return all.Skip(Math.Max(0, pageNo - 1) * pageSize).Take(pageSize).ToList();
        }
    }
}
