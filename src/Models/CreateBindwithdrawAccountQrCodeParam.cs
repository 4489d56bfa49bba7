using Go.WeiXinShop.UserService.Model.Model;
using System;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 创建绑定提现账户二维码参数
    /// </summary>
    public class CreateBindwithdrawAccountQrCodeParam
    {
        /// <summary>
        /// 参数key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 账户ID
        /// </summary>
        public string WalletId { get; set; }

        /// <summary>
        /// 兑换店铺ID
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 应用Id
        /// </summary>
        public string ThirdAccountId { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime ExpireTime { get; set; }
        /// <summary>
        /// 微商城会员类型
        /// </summary>
        public VipUser VipUser { get; set; }
    }
}
