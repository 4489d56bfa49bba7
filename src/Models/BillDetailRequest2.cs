using Go.Wallet.Model.Query;
using System;
using System.Runtime.Serialization;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 获取账户账单明细条件
    /// </summary>
    [Serializable]
    [DataContract]
    public class BillDetailRequest2 : BillDetailCondition2
    {
        /// <summary>
        /// 收款账号0 普通转账  1 无卡入账 2 无卡出账
        /// </summary>
        [DataMember]
        public int BizType { get; set; }
    }
}
