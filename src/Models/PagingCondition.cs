using Newtonsoft.Json;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 分页查询条件
    /// </summary>
    public class PagingCondition<T>
    {
        /// <summary>
        /// 页码
        /// </summary>
        [JsonProperty(PropertyName = "pageNo")]
        public int PageNo { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        [JsonProperty(PropertyName = "pageSize")]
        public int PageSize { get; set; }

        /// <summary>
        /// 查询参数
        /// </summary>
        [JsonProperty(PropertyName = "params")]
        public T Params { get; set; }
    }
}
