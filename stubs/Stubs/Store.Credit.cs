// The credit part of the in-memory store behind the wallet back-end stand-in: credit accounts, repayment-notice
// groups and repayment records, and the credit bills, used credit and balances computed from the ledger.
using System;
using System.Collections.Generic;
using System.Linq;
using Go.Wallet.Model;
using Go.Wallet.Model.View;

namespace Stubs
{
    internal partial class TradeRow
    {
        /// <summary>The part of the amount the payer paid from its credit line (not from its cash).</summary>
        public decimal CreditAmount { get; set; }
        public int SubBusinessCode { get; set; }
        public string BusinessDescription { get; set; }
        public string Operator { get; set; }
    }

    internal partial class StoreData
    {
        public List<MCreditOpening> CreditAccounts { get; set; } = new List<MCreditOpening>();
        public List<EditorRepaymentNotify> RepaymentNotifies { get; set; } = new List<EditorRepaymentNotify>();
        public List<MCreditRepaymentRecord> CreditRepayments { get; set; } = new List<MCreditRepaymentRecord>();
    }

    internal static class CreditStore
    {
        static readonly string[] StatusText = { "", "待还款", "部分还款", "已还清", "已逾期" };

        public static UserRow CompanyAdmin(int companyId) => Store.Data.Users.FirstOrDefault(u => u.CompanyID == companyId && u.IsAdmin);

        /// <summary>The user a wallet belongs to: its own user, else its company's admin.</summary>
        public static UserRow Owner(MWallet wallet) => wallet == null ? null : wallet.UserID > 0 ? Store.User(wallet.UserID) : CompanyAdmin(wallet.CompanyID);

        public static MCreditOpening Account(string walletId) => Store.Data.CreditAccounts.FirstOrDefault(a => a.WalletId == walletId);

        /// <summary>Credit in use at a time: credit spent minus the bill principal repaid until then.</summary>
        public static decimal Used(string walletId, DateTime until) =>
            Store.Data.Trades.Where(t => t.PayWalletId == walletId && t.TradeTime <= until).Sum(t => t.CreditAmount)
            - Store.Data.CreditRepayments.Where(r => r.WalletId == walletId && r.RepaymentTime <= until).Sum(r => r.Amount);

        /// <summary>The credit a wallet had left at a time: its limit less the credit in use (0 without a credit account).</summary>
        public static decimal CreditBalance(string walletId, DateTime time)
        {
            var account = Account(walletId);
            return account == null ? 0 : account.CreditLimit - Used(walletId, time);
        }

        /// <summary>What a trade did to a wallet's cash: + received, − paid (less the part paid on credit).</summary>
        public static decimal CashChange(TradeRow trade, string walletId) =>
            (trade.PayeeWalletId == walletId ? trade.Amount : 0) - (trade.PayWalletId == walletId ? trade.Amount - trade.CreditAmount : 0);

        /// <summary>A wallet's cash balance at a time: today's balance less what the later trades changed.</summary>
        public static decimal BalanceAt(MWallet wallet, DateTime time) =>
            wallet.AvailableBalance - Store.Data.Trades.Where(t => t.TradeTime > time).Sum(t => CashChange(t, wallet.ID));

        /// <summary>One bill per ended period (day or month, by CreateBillType) in which credit was spent.</summary>
        public static List<CreditBillQueMod> Bills(MCreditOpening account)
        {
            var bills = new List<CreditBillQueMod>();
            var wallet = Store.Wallet(account.WalletId);
            var owner = Owner(wallet);
            var spends = Store.Data.Trades.Where(t => t.PayWalletId == account.WalletId && t.CreditAmount > 0).ToList();
            if (wallet == null || !spends.Any()) return bills;
            var today = DateTime.Today;
            var monthly = account.CreateBillType == 2;
            DateTime Next(DateTime d) => monthly ? d.AddMonths(1) : d.AddDays(1);
            var first = spends.Min(t => t.TradeTime).Date;
            for (var begin = monthly ? new DateTime(first.Year, first.Month, 1) : first; Next(begin) <= today; begin = Next(begin))
            {
                var end = Next(begin);
                var amount = spends.Where(t => t.TradeTime >= begin && t.TradeTime < end).Sum(t => t.CreditAmount);
                if (amount == 0) continue;
                var billNo = account.CreditAccountId + "-" + begin.ToString("yyyyMMdd");
                var repayments = Store.Data.CreditRepayments.Where(r => r.BillNo == billNo).ToList();
                var repaid = repayments.Sum(r => r.Amount);
                var due = end.AddDays(account.RepaymentDays);
                var left = Math.Max(0, amount - repaid);
                var overdue = left > 0 && today > due ? (today - due).Days : 0;
                var lateFee = Math.Max(0, Math.Round(left * account.LateFeeRate * overdue, 2) - repayments.Sum(r => r.LateFee));
                var status = left == 0 ? 3 : overdue > 0 ? 4 : repaid > 0 ? 2 : 1;
                bills.Add(new CreditBillQueMod
                {
                    BillNo = billNo, WalletId = account.WalletId, UserID = owner?.UserID ?? 0, LoginID = owner?.LoginID, UserName = wallet.Name,
                    CreateBillType = account.CreateBillType, BillBegin = begin, BillEnd = end, BillCreateTime = end, LastRepaymentDate = due,
                    BillAmount = amount, RepaymentAmount = repaid, RemainLateFee = lateFee, BillLeftAmount = left + lateFee, OverdueDay = overdue,
                    BillStatus = status, BillStatusTx = StatusText[status], PreviousWalletBalance = BalanceAt(wallet, begin)
                });
            }
            return bills;
        }
    }
}
