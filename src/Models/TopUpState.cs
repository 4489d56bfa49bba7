/*
 * A trade number with its ApplyStatus and a remark.
 */
using Go.Wallet.Model.Enums;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class TopUpState
    {
        public string TradeNo { get; set; }

        public ApplyStatus Status { get; set; }

        public string Remark { get; set; }
    }
}
