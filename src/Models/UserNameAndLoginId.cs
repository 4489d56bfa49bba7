/*
 * A user name and login id pair.
 */
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class UserNameAndLoginId
    {

        public string UserName { get; set; }
        public string LoginID { get; set; }
    }
}
