/*
 * Bill summary query models: an account, a time, a day or month summary type and a bill type. The
 * V2 form inherits all of these and adds EndTime.
 */
using System;

namespace Go.Wallet.Api.Models
{
    public class BillSummaryRequest
    {
        /// <summary>
        /// 收款账号0 普通转账  1 无卡入账 2 无卡出账
        /// </summary>
        public string OutAccount { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// 账单汇总类型 0日 1月
        /// </summary>
        public int SummaryType { get; set; }

        /// <summary>
        /// 账单类型
        /// </summary>
        public int BizType { get; set; }
    }

    /// <summary>
    /// Every base field is inherited unchanged; only EndTime is new.
    /// </summary>
    public class BillSummaryRequestV2 : BillSummaryRequest
    {
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
    }
}
