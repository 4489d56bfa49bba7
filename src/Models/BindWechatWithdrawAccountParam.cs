namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 绑定微信提现参数
    /// </summary>
    public class BindWechatWithdrawAccountParam
    {
        /// <summary>
        /// 用户微信对象序列化的json字符串的接口加解密特征码
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 用户微信对象序列化的json字符串
        /// </summary>
        public string OpenidInfo { get; set; }
        /// <summary>
        /// 持卡人姓名（可不传， 给个空字符串）
        /// </summary>
        public string RealName { get; set; }
    }
}
