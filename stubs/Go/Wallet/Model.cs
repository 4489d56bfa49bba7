// Stand-in for the maker's wallet model library (Go.Wallet.Model, not available here): the wallet,
// bank, bill and result types with the members the code reads and writes.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Go.Wallet.Model.Enums;

namespace Go.Wallet.Model.Enums
{
    public enum WalletStatus { Normal = 0, Forbidden = 1 }

    public enum ApplyStatus { Waiting = 0, Approved = 1, DisApproved = 2, Revoke = 3, Lock = 4 }

    public enum PaymentType { BankCard = 0, Alipay = 1, Weixin = 2, UnionPay = 3, Alipay_H5 = 4, yeepay = 5, WEICHARTPAYMENT = 6, WECHARTPAYMENTV2 = 7, PREWITHDRAWLCREDIT = 8, ChannelAlipayUser = 9, WeiXinWithdraw = 10, MerchantHeadOfficeBankCard = 11 }
}

namespace Go.Wallet.Model
{
    public partial class MWallet
    {
        public string ID { get; set; }
        public string OutAccount { get; set; }
        public string Name { get; set; }
        public int CompanyID { get; set; }
        public int UserID { get; set; }
        public WalletStatus Status { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal AmountAvailable { get; set; }
        public decimal FreezeBalance { get; set; }
        public string Cellphone { get; set; }
        public string LinkMan { get; set; }
    }

    public class BankInfo
    {
        public int BankId { get; set; }
        public int BankType { get; set; }
        public string BankName { get; set; }
    }

    public class BranchBankInfo
    {
        public int BranchId { get; set; }
        public int BankId { get; set; }
        public string BranchName { get; set; }
    }
}

namespace Go.Wallet.Model.Assist
{
    public partial class MWalletOperation
    {
        public string Content { get; set; }
        public string OperatorCompanyId { get; set; }
        public string OperatorCompanyName { get; set; }
        public string OperatorLoginId { get; set; }
        public string OperatorName { get; set; }
        public string WalletId { get; set; }
    }
}

namespace Go.Wallet.Model.Response
{
    public class Paging
    {
        public bool GetRowsCount { get; set; }
        public int PageCount { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int RowsCount { get; set; }
    }

    public class MWalletResult
    {
        public bool IsSuccessed { get; set; }
        public string Message { get; set; }
    }

    public class MWalletResult<T> : MWalletResult
    {
        public T Result { get; set; }
    }

    public class MWalletPagedResult<T> : MWalletResult
    {
        public Paging Paging { get; set; }
        public List<T> Data { get; set; }
        public View.MBillDetailTotalView TotalView { get; set; }
    }
}

namespace Go.Wallet.Model.Query
{
    [DataContract]
    public class BillDetailCondition
    {
        [DataMember] public Response.Paging Paging { get; set; }
        [DataMember] public string WalletId { get; set; }
        [DataMember] public DateTime? StartTime { get; set; }
        [DataMember] public DateTime? EndTime { get; set; }
        [DataMember] public int? BusinessCode { get; set; }
        [DataMember] public string TradeNo { get; set; }
    }

    [DataContract]
    public class BillDetailCondition2 : BillDetailCondition
    {
    }
}

namespace Go.Wallet.Model.View
{
    public class MBillSummaryView
    {
        public DateTime Date { get; set; }
        public decimal InCome { get; set; }
        public decimal Expenditure { get; set; }
    }

    public class MBillDetailTotalView
    {
        public decimal InCome { get; set; }
        public decimal Expenditure { get; set; }
        public int Count { get; set; }
    }

    public class MBillDetailView
    {
        public int BusinessCode { get; set; }
        public DateTime TradeTime { get; set; }
        public string TradeType { get; set; }
        public string OutOrderNo { get; set; }
        public string InterfaceOrderNo { get; set; }
        public string TradeNo { get; set; }
        public decimal TradeAmount { get; set; }
        public decimal PayWalletBalance { get; set; }
        public decimal CreditBalance { get; set; }
        public string PayChannel { get; set; }
        public string BusinessDescription { get; set; }
        public string Remark { get; set; }
        public string Sign { get; set; }
    }

    public partial class MBillDetailView2 : MBillDetailView { }

    public class InsertUpdateWalletExtendParam
    {
        public string WalletId { get; set; }
        public string Phone { get; set; }
        public bool RechargeNotice { get; set; }
        public bool WithdrawNotice { get; set; }
        public bool PaymentNotice { get; set; }
    }

    public class MRefundApplyingParam
    {
        public string WalletId { get; set; }
        public string TradeNo { get; set; }
        public decimal Amount { get; set; }
        public string Reason { get; set; }
    }

    public class MProfitRefundApplyParam : MRefundApplyingParam { }
}
