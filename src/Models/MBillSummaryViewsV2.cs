/*
 * Wraps a list of bill summary views with two decimal totals, InAll and OutAll. DataContract with
 * DataMember makes all three visible to DataContractSerializer.
 */
using Go.Wallet.Model.View;
using System;
using System.Runtime.Serialization;

namespace Go.Wallet.Api.Models
{
    [Serializable]
    [DataContract]
    public class MBillSummaryViewsV2
    {
        [DataMember]
        public System.Collections.Generic.List<MBillSummaryView> MBillSummaryViews { get; set; }

        [DataMember]
        public decimal InAll { get; set; }

        [DataMember]
        public decimal OutAll { get; set; }
    }
}
