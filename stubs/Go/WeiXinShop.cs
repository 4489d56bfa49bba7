// Stand-in for the maker's WeChat-shop user service (Go.WeiXinShop.UserService, not available here).
namespace Go.WeiXinShop.UserService.Model.Model
{
    public class VipUser
    {
        public int Id { get; set; }
        public int UserCenterUserId { get; set; }
        public string OpenId { get; set; }
        public int OfficialAccountsId { get; set; }
        public int ShopId { get; set; }
        public string NickName { get; set; }
        public string HeadImgUrl { get; set; }
    }
}

namespace Go.WeiXinShop.UserService.WcfHelper
{
    public static partial class WeiXinShopUserHelper
    {
    }
}
