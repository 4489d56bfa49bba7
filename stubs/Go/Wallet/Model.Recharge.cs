// Stand-in for the maker's wallet model library (Go.Wallet.Model, not available here): the recharge
// orders, their queries and the payment (collection) accounts, with the members the code reads and writes.
using System;
using System.Collections.Generic;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;

namespace Go.Wallet.Model.Enums
{
    /// <summary>
    /// These are data holders for recharge orders, their audit state (lock holder and decision),
    /// recharge queries and payment accounts, along with the RechargeType and InOrOut enums. Every
    /// member is an auto-property without checks, and the nullable filter fields of the query types
    /// start as null.
    /// </summary>
    public enum RechargeType { OffLine = 0, OnLine = 1 }

    public enum InOrOut { In = 0, Out = 1 }
}

namespace Go.Wallet.Model
{
    public class MRechargeInfo
    {
        public decimal Amount { get; set; }
        public decimal ArrivalAmount { get; set; }
        public int BusinessCode { get; set; }
        public int SubBusinessCode { get; set; }
        public string BusinessDescription { get; set; }
        public MWalletOperation Operation { get; set; }
        public string PaymentAccountName { get; set; }
        public string PaymentAccount { get; set; }
        public string PaymentType { get; set; }
        public DateTime PaymentDate { get; set; }
        public string PayeeAccountId { get; set; }
        public string PayeeAccountName { get; set; }
        public string PaymentTradeNo { get; set; }
        public RechargeType RechargeType { get; set; }
        public string Remark { get; set; }
        public string WalletId { get; set; }
        public string VankVoucherUrl { get; set; }
        public string RedirectUrl { get; set; }
    }

    /// <summary>An offline recharge being audited: the order, the lock holder and the decision.</summary>
    public class MRecharge
    {
        public string TradeNo { get; set; }
        public int LockUserId { get; set; }
        public string LockUserName { get; set; }
        public ApplyStatus Status { get; set; }
        public string AuditRemark { get; set; }
    }
}

namespace Go.Wallet.Model.Query
{
    public class QueryRechargeCondition
    {
        public MWalletOperation Operation { get; set; }
        public bool IsPlatform { get; set; }
        public string WalletID { get; set; }
        public Response.Paging Paging { get; set; }
        public string TradeNo { get; set; }
        public ApplyStatus? Status { get; set; }
        public RechargeType? RechargeType { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}

namespace Go.Wallet.Model.Response.ListPage
{
    public class GetRechargeCondition
    {
        public MWalletOperation Operation { get; set; }
        public Paging Paging { get; set; }
        public string TradeNo { get; set; }
        public ApplyStatus? Status { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}

namespace Go.Wallet.Model.View
{
    public class RechargeListView
    {
        public string TradeNo { get; set; }
        public string OuterTradeNo { get; set; }
        public DateTime ApplyDateTime { get; set; }
        public string WalletID { get; set; }
        public string OutAccount { get; set; }
        public decimal Amount { get; set; }
        public decimal ArrivalAmount { get; set; }
        public RechargeType RechargeType { get; set; }
        public string PaymentType { get; set; }
        public string PaymentAccount { get; set; }
        public string PaymentAccountName { get; set; }
        public string PayeeAccountId { get; set; }
        public PaymentType GatheringType { get; set; }
        public string GatheringPaymentName { get; set; }
        public string GatheringPaymentAccount { get; set; }
        public string VankVoucherUrl { get; set; }
        public string Remark { get; set; }
        public int BusinessCode { get; set; }
        public int SubBusinessCode { get; set; }
        public string RechargeSystem { get; set; }
        public string UserName { get; set; }
        public string UserID { get; set; }
        public ApplyStatus Status { get; set; }
        public int LockUserId { get; set; }
        public string LockUserName { get; set; }
        public string AuditRemark { get; set; }
        public string OperatorName { get; set; }
        public DateTime? AuditDateTime { get; set; }
    }

    /// <summary>A payment account of a wallet: In accounts collect money (the platform's), Out accounts receive withdrawals.</summary>
    public partial class MPaymentAccountView
    {
        public string Id { get; set; }
        public string WalletId { get; set; }
        public PaymentType PaymentType { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string BankName { get; set; }
        public int BranchBankInfoId { get; set; }
        public InOrOut InOrOut { get; set; }
    }
}
