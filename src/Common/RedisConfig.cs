namespace Go.Wallet.Api.Common
{
    /// <summary>
    /// redis 客户端适配 
    /// </summary>
    public enum RedisConfig
    {
        /// <summary>
        /// redis客户端
        /// </summary>
        redisStringConfiguration = 1,
        /// <summary>
        /// redis服务器redis_client_wallet
        /// </summary>
        redisUserConfiguration = 2,
        /// <summary>
        ///valuefarm 是fieldvalue 服务器帅选以里的fieldvalee 序列化的id不一样
        /// </summary>
        redisWalletConfiguration = 3,

        /// <summary>
        /// - dictionServer 地址
        /// </summary>
        redisDictionConfiguration = 25
    }
}
