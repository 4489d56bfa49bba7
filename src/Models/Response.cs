/*
 * JSON reply envelopes with lowercase keys code, mesg and data. CustomActionAttribute serializes a
 * Response as the body of a rejected request.
 */
using Newtonsoft.Json;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class Response
    {
        /// <summary>
        /// The parameterless constructor lets object initializers and JSON deserialization create
        /// an instance, as CustomActionAttribute does with Code 401.
        /// </summary>
        public Response() { }

        /// <summary>
        /// Shorthand for an error reply; Data is left null.
        /// </summary>
        public Response(int code, string mesg) { Code = code; Mesg = mesg; }

        ///<summary>
        ///错误代码
        ///</summary>
        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }

        ///<summary>
        ///错误信息
        ///</summary>
        [JsonProperty(PropertyName = "mesg")]
        public string Mesg { get; set; }

        ///<summary>
        ///数据拉取结果
        ///</summary>
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }
    }

    /// <summary>
    /// Has the same three keys as Response plus openidinfo. It has no base class, so changes to
    /// Response are not carried over here.
    /// </summary>
    public class ResponseWap
    {
        /// <summary>
        ///错误代码
        ///</summary>
        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }

        /// <summary>
        ///错误信息
        ///</summary>
        [JsonProperty(PropertyName = "mesg")]
        public string Mesg { get; set; }

        /// <summary>
        ///数据拉取结果
        ///</summary>
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }
        /// <summary>
        /// OpenIDInfo
        /// </summary>
        [JsonProperty(PropertyName = "openidinfo")]
        public string OpenIdInfo { get; set; }
    }
}
