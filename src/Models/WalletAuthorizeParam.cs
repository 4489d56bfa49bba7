/*
 * The OpenIdInfo string and a URL that together make up an authorize request.
 */
namespace Go.Wallet.Api.Models
{
    public class WalletAuthorizeParam
    {
        /// <summary>
        /// 默认支付第三方帐户加密串
        /// </summary>
        public string OpenIdInfo { get; set; }
        /// <summary>
        /// 请求地址
        /// </summary>
        public string Url { get; set; }
    }
}
