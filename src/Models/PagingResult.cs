using Newtonsoft.Json;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// 分页结果
    /// </summary>
    public class PagingResult
    {
        /// <summary>
        /// 总条数
        /// </summary>
        [JsonProperty(PropertyName = "total")]
        public int Total { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        [JsonProperty(PropertyName = "pageSize")]
        public int PageSize { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        [JsonProperty(PropertyName = "pageIndex")]
        public int PageIndex { get; set; }

        /// <summary>
        /// 数据行
        /// </summary>
        [JsonProperty(PropertyName = "rows")]
        public object Rows { get; set; }
    }
}
