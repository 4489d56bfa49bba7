using System.Collections.Generic;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 提现参数
    /// </summary>
    public class WithdrawCashParam
    {
        /// <summary>
        /// 钱包ID
        /// </summary>
        public string WalletId { get; set; }
        /// <summary>
        /// 提现地址（给第三方支付平台的收款账户：微信OpenId、支付宝UserId）不会存储
        /// </summary>
        public string PayeeAccount { get; set; }
        /// <summary>
        /// 提现地址（给第三方支付平台的收款账户：微信OpenId、支付宝UserId）
        /// </summary>
        public string PayeeAccountName { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public int PayType { get; set; }
        /// <summary>
        /// 提现金额
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// 支付密码
        /// </summary>
        public string PaymentPassword { get; set; }
        /// <summary>
        /// 接入到第三方支付平台的收款账户Id：服务商模式
        /// </summary>
        public string PaymentAccountId { get; set; }
        
        /// <summary>
        /// 业务类型 0付款收款交易 1账单申请退款 2还款 3无卡提现5 转账 6抵押 7提现冻结
        /// </summary>
        public int BusinessType { get; set; }
        /// <summary>
        /// 提现附件
        /// </summary>
        public List<string> Images { get; set; }


    }
}
