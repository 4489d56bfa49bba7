// Stand-in for the maker's wallet model library (Go.Wallet.Model, not available here): the cashier's
// orders and payments, payment accounts, pay-record and assets views, with the members the code reads
// and writes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;

namespace Go.Wallet.Model.Enums
{
    /// <summary>
    /// These are plain data holders: enums for sign status, business lines and trade direction, a
    /// constant for phone-only SMS checks, and property-only classes for payment accounts, cashier
    /// payment parameters, B2C cashier results, pay-record queries and asset views; nothing here
    /// validates or computes.
    /// </summary>
    public enum SignStatus { UnderReview = 0, Available = 1, Sign = 2, Success = 3 }

    /// <summary>The business lines of the dictionary 钱包_wallet_busins.</summary>
    public enum BusinessChinaCode { 商品消费 = 1, 充值 = 2, 提现 = 3, 退款 = 4, 调账 = 5, 转账 = 6 }

    /// <summary>A trade seen from the queried wallet.</summary>
    public enum TradeType { [Description("收入")] 收入 = 0, [Description("支出")] 支出 = 1 }

    /// <summary>What a no-password SMS check covers: 3 only the phone (no pay password is set).</summary>
    public static class ValidateTypeEnum
    {
        public const int phone = 3;
    }
}

namespace Go.Wallet.Model
{
    /// <summary>A payment (bank or receiving) account of a wallet, as the API binds, lists, changes and deletes it.</summary>
    public class MPaymentAccount
    {
        public string ID { get; set; }
        public string WalletID { get; set; }
        public string PaymentAccount { get; set; }
        public string AccountName { get; set; }
        public string BankName { get; set; }
        public int CardType { get; set; }
        public InOrOut InOrOut { get; set; }
        public SignStatus SignStatus { get; set; }
        public bool IsWithdrawAccount { get; set; }
        public string Phone { get; set; }
        public string PaymentPassword { get; set; }
        public string OldPaymentPassword { get; set; }
    }

    /// <summary>A cashier payment of a pre-created order from the payer's wallet balance.</summary>
    public class MPaymentByCashierInfo
    {
        public string Key { get; set; }
        public string WalletId { get; set; }
        public string PayPassword { get; set; }
        public MWalletOperation Operation { get; set; }
    }

    public class MUrlParam
    {
        public int AppId { get; set; }
        public int IsPartner { get; set; }
        public string WalletId { get; set; }
        public string Sign { get; set; }
    }

    public class PaymentParam
    {
        public string Key { get; set; }
        public int PayType { get; set; }
        public string Ip { get; set; }
        public string InputPsd { get; set; }
    }

    public class PaymentByCashierForB2CParam
    {
        public string Key { get; set; }
        public string OpenId { get; set; }
        public string ThirdAppId { get; set; }
        public string Ip { get; set; }
    }

    public class PayByMiniProgramParam
    {
        public int AccountType { get; set; }
        public int AppId { get; set; }
        public string Ip { get; set; }
        public string Key { get; set; }
        public string OpenId { get; set; }
        public string Sign { get; set; }
        public string ThirdExtParam { get; set; }
    }

    public class MWalletUrl
    {
        public string Url { get; set; }
    }

    public class SmsValidateResult
    {
        public string Phone { get; set; }
        public string AppId { get; set; }
        public int UserId { get; set; }
        public string ApplyNo { get; set; }
        public string ServiceType { get; set; }
        public DateTime ValidateTime { get; set; }
        public string ValidateCode { get; set; }
        public long Timestamp { get; set; }
    }
}

namespace Go.Wallet.Model.Assist
{
    public partial class MWalletOperation
    {
        public string Phone { get; set; }
        public string UserType { get; set; }
        public string AppId { get; set; }
        public string AccessToken { get; set; }
        public string AppSecret { get; set; }
        public SoltaLin.User.Service.Model.MUserModel userModel { get; set; }
        public string RequestUrl { get; set; }
        public string ReceivedCodeUrl { get; set; }
        public string SweepCodeUrl { get; set; }
    }
}

namespace Go.Wallet.Model.B2CDealing
{
    public class GetB2CCashierParam
    {
        public string CurrUrl { get; set; }
        public string DeviceId { get; set; }
        public int IsWxBrowser { get; set; }
        public string Key { get; set; }
    }

    public class B2CCashierResult
    {
        public string OrderNo { get; set; }
        public string Subject { get; set; }
        public decimal Amount { get; set; }
        public string MerchantName { get; set; }
        public List<int> PayTypes { get; set; }
        public decimal Balance { get; set; }
        public DateTime ExpireTime { get; set; }
        public int TimeRemaining { get; set; }
    }
}

namespace Go.Wallet.Model.Query
{
    public class MainOfficePayRecordCondition
    {
        public Response.Paging Paging { get; set; }
        public MWalletOperation Operation { get; set; }
        public string PaymentOwnWalletId { get; set; }
        public bool IsPlatform { get; set; }
        public string Account { get; set; }
        public string PayeeOutAccount { get; set; }
        public List<string> PayeeOutAccountList { get; set; }
        public DateTime? PayBeginTime { get; set; }
        public DateTime? PayEndTime { get; set; }
    }
}

namespace Go.Wallet.Model.View
{
    public class AssetsView
    {
        public string WalletID { get; set; }
        public string Phone { get; set; }
        public WalletStatus Status { get; set; }
        public decimal AvailableBalance { get; set; }
        public decimal FreezeBalance { get; set; }
    }

    public class MainOfficePayRecordView
    {
        public DateTime TradeTime { get; set; }
        public int BusinessCode { get; set; }
        public string TradeNo { get; set; }
        public string InterfaceOrderNo { get; set; }
        public string OutOrderNo { get; set; }
        public string PayWalletId { get; set; }
        public string PayeeWalletId { get; set; }
        public string PayeeOtherAccountName { get; set; }
        public string PayeeOtherOutAccount { get; set; }
        public string OutLoginId { get; set; }
        public decimal TradeAmount { get; set; }
        public string PayChannel { get; set; }
        public TradeType TradeType { get; set; }
        public string TradeStatus { get; set; }
        public string Remark { get; set; }
    }
}
