// Stand-in for the maker's wallet model library (Go.Wallet.Model, not available here): the credit-account,
// repayment-notice, adjustment, credit-bill, repayment-record and wallet-list types the credit, adjust and
// report controllers read and write.
using System;
using System.Collections.Generic;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Response;

namespace Go.Wallet.Model.Enums
{
    /// <summary>
    /// These are data holders for credit accounts, freezing, adjustments, wallet lists, repayment
    /// notices, credit bills and repayment records, and they add members to MWallet and
    /// MBillDetailView2. All members are auto-properties without checks, and only
    /// EditorRepaymentNotify.WalletIds starts as an empty list instead of null.
    /// </summary>
    public enum SmsType { 授信账号调账验证其手机号 = 9 }
}

namespace Go.Wallet.Model
{
    public partial class MWallet
    {
        /// <summary>Extra withdrawal fee rate (0.01 = 1%).</summary>
        public decimal WithdrawExtraRate { get; set; }
    }

    /// <summary>A credit account (one per wallet). Status: 0 not opened, 1 normal, 2 frozen, 3 disabled.</summary>
    public class MCreditOpening
    {
        public string WalletId { get; set; }
        public string CreditAccountId { get; set; }
        public decimal CreditLimit { get; set; }
        public decimal UseCreditLimit { get; set; }
        public int Status { get; set; }
        /// <summary>1 daily bills, 2 monthly bills.</summary>
        public int CreateBillType { get; set; }
        /// <summary>Days after the bill date by which it must be repaid.</summary>
        public int RepaymentDays { get; set; }
        /// <summary>Late fee per overdue day, as a share of what is left to repay.</summary>
        public decimal LateFeeRate { get; set; }
        public string BizTypes { get; set; }
        public string Remark { get; set; }
        public string Operation { get; set; }
        public string OutAccount { get; set; }
        public string OutAccountName { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    public class MFreezeStatus
    {
        public string WalletId { get; set; }
        public string CreditAccountId { get; set; }
        /// <summary>True freezes the account, false unfreezes it.</summary>
        public bool IsFreeze { get; set; }
        public string Operation { get; set; }
    }

    public class MAdjustInfo
    {
        public string WalletId { get; set; }
        public decimal Amount { get; set; }
        public int BusinessCode { get; set; }
        public int SubBusinessCode { get; set; }
        public string BusinessDescription { get; set; }
        public string OutOrderNo { get; set; }
        public string Remark { get; set; }
        public MWalletOperation Operation { get; set; }
    }
}

namespace Go.Wallet.Model.Query
{
    public class QueryWalletConditionV2
    {
        public Paging Paging { get; set; }
        public string UserName { get; set; }
        public List<string> OutAccounts { get; set; }
    }

    public class QueryWalletCondition : QueryWalletConditionV2
    {
        public string UserAccount { get; set; }
    }
}

namespace Go.Wallet.Model.View
{
    public class MWalletListView
    {
        public string WalletId { get; set; }
        public string OutAccount { get; set; }
        public string OutAccountName { get; set; }
        public string LinkMan { get; set; }
        public decimal Balance { get; set; }
        public decimal FreezeBalance { get; set; }
        public string CreditAccountId { get; set; }
        public int CreditAccountStatus { get; set; }
        public decimal CreditLimit { get; set; }
        public decimal UseCreditLimit { get; set; }
        public string Remark { get; set; }
    }

    public class MWalletListViewV2 : MWalletListView { }

    public class MCreditOutAccount
    {
        public string WalletId { get; set; }
        public string OutAccount { get; set; }
    }

    /// <summary>A repayment-notice group: the member wallets are told NotifyDays before a bill falls due.</summary>
    public class EditorRepaymentNotify
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public List<string> WalletIds { get; set; } = new List<string>();
        public int NotifyDays { get; set; }
        public string OperatorName { get; set; }
        public DateTime OperateTime { get; set; }
    }

    public class CreditAccountView
    {
        public string WalletId { get; set; }
        public string CreditAccountId { get; set; }
        public int Status { get; set; }
        public decimal CreditLimit { get; set; }
        public decimal UseCreditLimit { get; set; }
        public decimal AvailableCredit { get; set; }
        public decimal UnpaidAmount { get; set; }
        public DateTime? NextRepaymentDate { get; set; }
        public bool IsOverdue { get; set; }
    }

    public class QueAdustsParam
    {
        public Paging PageInfo { get; set; }
        public string WalletId { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }

    public class QueAdustsMod
    {
        public DateTime TradeDateTime { get; set; }
        public string TradeNo { get; set; }
        public string WalletID { get; set; }
        public string OutAccountName { get; set; }
        public string LinkMan { get; set; }
        public decimal Amount { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>Credit-bill filter. BillStatus: 1 待还款, 2 部分还款, 3 已还清, 4 已逾期.</summary>
    public class CreditBillView
    {
        public DateTime? CreateTimeBegin { get; set; }
        public DateTime? CreateTimeEnd { get; set; }
        public int? BillStatus { get; set; }
        public string UserName { get; set; }
        public string LoginID { get; set; }
        public string WalletId { get; set; }
    }

    public class CreditBillQueParam : CreditBillView
    {
        public Paging PageInfo { get; set; }
    }

    public class PageCreditBillView : CreditBillQueParam
    {
        public int CompanyType { get; set; }
        public List<CreditBillQueMod> Data { get; set; }
    }

    public class CreditBillQueMod
    {
        public string BillNo { get; set; }
        public string WalletId { get; set; }
        public int UserID { get; set; }
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public int CreateBillType { get; set; }
        public DateTime BillBegin { get; set; }
        public DateTime BillEnd { get; set; }
        public DateTime BillCreateTime { get; set; }
        public DateTime LastRepaymentDate { get; set; }
        public decimal BillAmount { get; set; }
        public decimal RepaymentAmount { get; set; }
        public decimal RemainLateFee { get; set; }
        public decimal BillLeftAmount { get; set; }
        public int OverdueDay { get; set; }
        public int BillStatus { get; set; }
        public string BillStatusTx { get; set; }
        public decimal PreviousWalletBalance { get; set; }
    }

    public class PageCreditRepaymentRecordView
    {
        public Paging PageInfo { get; set; }
        public string WalletId { get; set; }
        public string BillNo { get; set; }
        public int CompanyType { get; set; }
        public List<MCreditRepaymentRecord> Data { get; set; }
    }

    public class MCreditRepaymentRecord
    {
        public string RecordNo { get; set; }
        public string WalletId { get; set; }
        public string BillNo { get; set; }
        public decimal Amount { get; set; }
        public decimal LateFee { get; set; }
        public DateTime RepaymentTime { get; set; }
        public string PayChannel { get; set; }
        public string Remark { get; set; }
    }

    public partial class MBillDetailView2
    {
        public string PayWalletId { get; set; }
        /// <summary>The login of the wallet's owner.</summary>
        public string UserId { get; set; }
        public string UserName { get; set; }
    }
}
