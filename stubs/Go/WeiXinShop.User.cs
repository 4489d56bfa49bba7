// Stand-in for the maker's WeChat-shop user service (Go.WeiXinShop.UserService, not available here):
// members by openid, adding a member (with its user-centre user), the WeChat sign-in check, and the
// share-state id. WeChat's own OAuth is simulated: a page that is not signed in is sent back to its url
// with a one-time code, which the next check turns into a new "openid,officialAccountsId".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Go.WeiXinShop.UserService.Model.Model;
using Go.WeiXinShop.UserService.Model.View;
using SoltaLin.NetFrameWork.Enum;
using Stubs;

namespace Go.WeiXinShop.UserService.Model.Model.WechatPlan
{
    public class CommissionId
    {
        readonly int[] values;

        public CommissionId(int planId, int level, int userId, int shopId, int goodsId, int activityId, int sourceId, int channelId, int extra)
        {
            values = new[] { planId, level, userId, shopId, goodsId, activityId, sourceId, channelId, extra };
        }

        /// <summary>The values as one url-safe text (base64 of the comma-joined numbers).</summary>
        public string Encrypting() => Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join(",", values))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

namespace Go.WeiXinShop.UserService.Model.View
{
    public class AuthorizeParam
    {
        public string OpenIdInfo { get; set; }
        public string Url { get; set; }
    }

    public class AuthorizeResult
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string OpenIdInfo { get; set; }
    }
}

namespace Go.WeiXinShop.UserService.WcfHelper
{
    public static partial class WeiXinShopUserHelper
    {
        /// <summary>The one official account this stand-in serves.</summary>
        const int OfficialAccountsId = 1;
        static readonly Dictionary<string, string> codes = new Dictionary<string, string>();

        public static VipUser QueryVipInfoByOpenId(string openId, int officialAccountId)
        {
            lock (Store.Lock)
                return Store.Data.VipUsers.FirstOrDefault(v => v.OpenId == openId && v.OfficialAccountsId == officialAccountId)
                    ?? new VipUser { OpenId = openId, OfficialAccountsId = officialAccountId };
        }

        public static void AddNewVip(string openId, int officialAccountsId, int parentId, int level, int source, int shopId)
        {
            lock (Store.Lock)
            {
                if (string.IsNullOrEmpty(openId) || Store.Data.VipUsers.Any(v => v.OpenId == openId && v.OfficialAccountsId == officialAccountsId)) return;
                var user = new UserRow { UserID = Store.Data.Users.Max(u => u.UserID) + 1, LoginID = openId, UserName = "微信会员", UserType = UserType.MemberVip };
                Store.Data.Users.Add(user);
                Store.Data.VipUsers.Add(new VipUser { Id = Store.Data.VipUsers.Select(v => v.Id).DefaultIfEmpty(0).Max() + 1, UserCenterUserId = user.UserID, OpenId = openId, OfficialAccountsId = officialAccountsId, ShopId = shopId });
                LogFile.Write("WEIXINSHOP", "AddNewVip", openId, officialAccountsId, shopId);
            }
        }

        public static AuthorizeResult IsAuthorize(AuthorizeParam param)
        {
            lock (Store.Lock)
            {
                if (!string.IsNullOrEmpty(param.OpenIdInfo) && Store.Data.WechatOpenIds.Contains(param.OpenIdInfo))
                    return new AuthorizeResult { Code = 0, Message = "", OpenIdInfo = param.OpenIdInfo };
                var query = param.Url.Contains("?") ? System.Web.HttpUtility.ParseQueryString(param.Url.Substring(param.Url.IndexOf('?'))) : null;
                var openIdInfo = TakeCode(query?["code"]);
                if (openIdInfo != null)
                {
                    Store.Data.WechatOpenIds.Add(openIdInfo);
                    return new AuthorizeResult { Code = 0, Message = "", OpenIdInfo = openIdInfo };
                }
                var code = Guid.NewGuid().ToString("N");
                codes[code] = "o" + Guid.NewGuid().ToString("N").Substring(0, 27) + "," + OfficialAccountsId;
                return new AuthorizeResult { Code = 1, Message = param.Url + (param.Url.Contains("?") ? "&" : "?") + "code=" + code, OpenIdInfo = "" };
            }
        }

        /// <summary>Uses up a code this sign-in issued and gives its "openid,officialAccountsId"; null for a code it never issued.</summary>
        internal static string TakeCode(string code)
        {
            lock (Store.Lock)
            {
                if (code == null || !codes.TryGetValue(code, out var openIdInfo)) return null;
                codes.Remove(code);
                return openIdInfo;
            }
        }
    }
}
