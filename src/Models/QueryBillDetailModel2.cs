/*
 * A second bill detail view extended with a BusinessStr string marked DataMember.
 */
using Go.Wallet.Model.View;
using System.Runtime.Serialization;

namespace Go.Wallet.Api.Models
{
    public class QueryBillDetailModel2: MBillDetailView2
    {
        [DataMember]
        public string BusinessStr { get; set; }
    }
}
