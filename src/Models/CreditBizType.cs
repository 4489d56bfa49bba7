/*
 * A named integer value, marked Serializable.
 */
using System;
using System.Web;

namespace Go.Wallet.Api.Models
{
    [Serializable]
    public class CreditBizType
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
