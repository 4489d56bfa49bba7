/*
 * Pairs a bill detail total with its detail rows, each a QueryBillDetailModel2 carrying
 * BusinessStr.
 */
using Go.Wallet.Model.View;
using System.Collections.Generic;


namespace Go.Wallet.Api.Models
{
    public class DetailTotalView2
    {
        public Go.Wallet.Model.View.MBillDetailTotalView TotalView { get; set; }
        public IList<QueryBillDetailModel2> MBillDetailListView { get; set; }
    }
}
