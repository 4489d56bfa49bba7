namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 使用预授权二维利用收银台支付参数
    /// </summary>
    public class PayByCashierForB2cParam
    {
        /// <summary>
        /// 订单秘钥
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public int PayType { get; set; }

        /// <summary>
        /// 输入的支付密码 后期修改为MD5加密码密文
        /// </summary>
        public string InputPsd { get; set; }
    }
}
