using Go.Wallet.Model.Enums;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 充值参数
    /// </summary>
    public class RechargeParam
    {
        /// <summary>
        /// 收款账户ID
        /// </summary>
        public string ReceivablesId { get; set; }

        /// <summary>
        /// 付款账户ID
        /// </summary>
        public string PaymentId { get; set; }

        /// <summary>
        /// 付款银行账号
        /// </summary>
        public string PaymentAccount { get; set; }

        /// <summary>
        /// 付款账户
        /// </summary>
        public string PaymentAccountName { get; set; }

        /// <summary>
        /// 杉德凭证
        /// </summary>
        public string VankVoucherUrl { get; set; }

        /// <summary>
        /// 充值类型
        /// </summary>
        public PaymentType PaymentType { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 公司Id
        /// </summary>
        public int CompanyId { get; set; }
        /// <summary>
        /// 来源
        /// </summary>
        public int Sour { get; set; }
    }

    /// <summary>
    /// 充值参数
    /// </summary>
    public class RechargeOnlineParamV2
    {
        /// <summary>
        /// 付款银行账号
        /// </summary>
        public string PaymentAccount { get; set; }

        /// <summary>
        /// 付款账户
        /// </summary>
        public string PaymentAccountName { get; set; }

        /// <summary>
        /// 收款账户Id
        /// </summary>
        public string PayeeAccountId { get; set; }

        /// <summary>
        /// 收款账户
        /// </summary>
        public string PayeeAccount { get; set; }

        /// <summary>
        /// 收款账户名
        /// </summary>
        public string PayeeAccountName { get; set; }

        /// <summary>
        /// 充值类型
        /// </summary>
        public int PaymentType { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// 到账金额
        /// </summary>
        public decimal ArrivalAmount { get; set; }
        /// <summary>
        /// 公司Id
        /// </summary>
        public int CompanyId { get; set; }
        /// <summary>
        /// 来源
        /// </summary>
        public int Sour { get; set; }
        /// <summary>
        /// 付款方的openId
        /// </summary>
        public string OpenId { get; set; }

        /// <summary>
        /// 应用Id 针对商家
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// 充值完成 第三方支付平台回调地址
        /// </summary>
        public string RedirectUrl { get; set; }

        /// <summary>
        /// 户主账户Id
        /// </summary>
        public string WalletId { get; set; }
    }
}
