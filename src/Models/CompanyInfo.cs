/*
 * A company or shop id with its business type. PasswordUpdateView inherits these two fields.
 */
using System;
using System.Web;

namespace Go.Wallet.Api.Models
{
    [Serializable]
    public class CompanyInfo
    {
        /// <summary>
        /// 公司或者微商城的ID
        /// </summary>
        public int CompanyId { get; set; }

        /// <summary>
        /// 公司或者微商城的业务类型
        /// </summary>
        public int BizType { get; set; }
    }
}
