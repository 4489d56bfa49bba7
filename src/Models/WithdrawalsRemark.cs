/*
 * Trade number and remark. The property Rremark serializes as "remark", so renaming it in code
 * leaves the JSON unchanged.
 */
using Newtonsoft.Json;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class WithdrawalsRemark
    {
        /// <summary>
        /// 交易编号
        /// </summary>
        [JsonProperty(PropertyName = "tradeNo")]
        public string TradeNo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty(PropertyName = "remark")]
        public string Rremark { get; set; }
    }
}
