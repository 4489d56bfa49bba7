namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 银行图标结构
    /// </summary>
    public class BankIcon
    {
        /// <summary>
        /// 银行Id
        /// </summary>
        public int BankId { get; set; }

        /// <summary>
        /// 银行名称
        /// </summary>
        public string BankName { get; set; }

        /// <summary>
        /// 银行图标
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// 银行类型
        /// </summary>
        public int Type { get; set; }
    }
}
