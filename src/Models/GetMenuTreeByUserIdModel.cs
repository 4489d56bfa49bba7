/*
 * Menu tree query parameters. JsonProperty gives each property an all-lowercase JSON key: userid,
 * companyid, menutype, roleid and shopid.
 */
using Newtonsoft.Json;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class GetMenuTreeByUserIdModel
    {
        [JsonProperty(PropertyName = "userid")]
        public int userId { get; set; }
        [JsonProperty(PropertyName = "companyid")]
        public int companyId { get; set; }
        [JsonProperty(PropertyName = "menutype")]
        public string menuType { get; set; }
        [JsonProperty(PropertyName = "roleid")]
        public int roleId { get; set; }
        [JsonProperty(PropertyName = "shopid")]
        public int shopid { get; set; }
    }
}
