namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 使用预授权二维利用微信小程序支付参数
    /// </summary>
    public class PayByMiniProgramForB2CParam
    {
        /// <summary>
        /// 订单秘钥
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 小程序AppId
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// 微信OpenId
        /// </summary>
        public string OpenId { get; set; }

        /// <summary>
        /// 微信第三方额外参数
        /// </summary>
        public string ThirdExtParam { get; set; }
    }
}
