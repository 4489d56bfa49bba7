// Stand-in for the maker's wallet model library (Go.Wallet.Model, not available here): the withdraw
// accounts, withdraw orders, their audit and look-up types, with the members the code reads and writes.
using System;
using System.Collections.Generic;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using SoltaLin.NetFrameWork.Enum;

namespace Go.Wallet.Model.Request
{
    public class MWithdrawCashInfo
    {
        public string WalletId { get; set; }
        public string PayeeAccount { get; set; }
        public string PayeeAccountName { get; set; }
        public string PaymentPassword { get; set; }
        public decimal Amount { get; set; }
        public int BusinessCode { get; set; }
        public int SubBusinessCode { get; set; }
        public string BusinessDescription { get; set; }
        public string Remark { get; set; }
        public string PaymentAccountId { get; set; }
        public string Images { get; set; }
        public PaymentType PaymentType { get; set; }
        public SecretAccountType WithDrawChannel { get; set; }
        public MWalletOperation Operation { get; set; }
    }

    public class MWithdrawCashAuditInfo
    {
        public string TradeNo { get; set; }
        public ApplyStatus Status { get; set; }
        public string AuditRemark { get; set; }
        public MWalletOperation Operation { get; set; }
    }
}

namespace Go.Wallet.Model.Query
{
    public class QueryWithdrawCondition
    {
        public MWalletOperation Operation { get; set; }
        public bool IsPlatform { get; set; }
        public string WalletId { get; set; }
        public string Account { get; set; }
        public List<string> UserIdList { get; set; }
        public Response.Paging Paging { get; set; }
        public string TradeNo { get; set; }
        public ApplyStatus? Status { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}

namespace Go.Wallet.Model.View
{
    public partial class MPaymentAccountView
    {
        /// <summary>The Out account that receives the wallet's withdrawals of this payment type.</summary>
        public bool IsWithdrawAccount { get; set; }
    }

    public class MWithdrawAccountsView
    {
        public string WalletId { get; set; }
        public string OutAccount { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal FreezeBalance { get; set; }
        public string Phone { get; set; }
        public List<MPaymentAccountView> Accounts { get; set; }
    }

    public class WithdrawCashListView
    {
        public string TradeNo { get; set; }
        public string OuterTradeNo { get; set; }
        public string WalletId { get; set; }
        public string OutAccount { get; set; }
        public DateTime ApplyDateTime { get; set; }
        public PaymentType PayeeType { get; set; }
        public SecretAccountType WithDrawChannel { get; set; }
        public string PayeeAccountName { get; set; }
        public string PayeeAccount { get; set; }
        public string PaymentAccountId { get; set; }
        public decimal Amount { get; set; }
        public int SubBusinessCode { get; set; }
        public string Images { get; set; }
        public ApplyStatus Status { get; set; }
        public string Remark { get; set; }
        public string AuditRemark { get; set; }
        public DateTime? AuditDateTime { get; set; }
        public string OperatorName { get; set; }
        public string ApplicantsName { get; set; }
        public string OutLoginId { get; set; }
    }
}
