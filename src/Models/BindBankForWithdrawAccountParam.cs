namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 买单商户绑定银行卡用于提现参数
    /// </summary>
    public class BindBankForWithdrawAccountParam
    {
        /// <summary>
        /// 账户ID
        /// </summary>
        public string WalletId { get; set; }

        /// <summary>
        /// 第三方Id
        /// </summary>
        public string ThirdAccountId { get; set; }

        /// <summary>
        /// 账号类型 10个人，20企业
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 银行卡号
        /// </summary>
        public string BankCardNo { get; set; }

        /// <summary>
        /// 户名
        /// </summary>
        public string BankAccountName { get; set; }

        /// <summary>
        /// 银行卡分行信息Id
        /// </summary>
        public int BranchBankInfoId { get; set; }
    }
}
