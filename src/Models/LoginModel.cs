/*
 * Extends Employee with a supplier and a partner object, serialized under the keys supplier and
 * partner.
 */
using SoltaLin.User.Service.Model.Model;
using SoltaLin.User.Service.Model.View;
using Newtonsoft.Json;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class LoginModel : Employee
    {

        [JsonProperty(PropertyName = "supplier")]
        public SupplierManager Supplier { get; set; }

        [JsonProperty(PropertyName = "partner")]
        public SoltaLin.User.Service.Model.Model.Partner Partner { get; set; }
    }
}
