using System.Configuration;
using SoltaLin.NetFrameWork.Common.Extension;

namespace Go.Wallet.Api.Common
{
    /// <summary>
    /// Named settings of the merchant pages: an app setting of the name, else the system parameter of
    /// that name in Redis.
    /// </summary>
    public class RedisConfigMap
    {
        public static RedisConfigMap GetConfig() => new RedisConfigMap();

        public string this[string name]
        {
            get
            {
                var value = ConfigurationManager.AppSettings[name];
                return value.IsNullOrEmpty() ? Go.WechatBusiness.Common.Redis.GetRedis<string>(name, Config.RedisSysParamConfiguration) : value;
            }
        }

        public string MerchantDataUrl => this["MerchantDataUrl"];
    }
}
