/*
 * Request envelope with an access token, a replacement token, a send time and a data payload, plus
 * three more string fields, each under a lowercase JSON key. Data is a plain string, so a
 * structured payload has to be serialized before it is placed here and parsed again after it is
 * read.
 */
using Newtonsoft.Json;
using System;
using System.Web;

namespace Go.Wallet.Api.Models
{
    public class Request
    {
        /// <summary>
        /// access token
        /// </summary>
        [JsonProperty(PropertyName = "accesstoken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// access token
        /// </summary>
        [JsonProperty(PropertyName = "newaccesstoken")]
        public string NewAccessToken { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        [JsonProperty(PropertyName = "timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }

        [JsonProperty(PropertyName = "encry")]
        public string Encry { get; set; }

        [JsonProperty(PropertyName = "mc")]
        public string MC { get; set; }

        [JsonProperty(PropertyName = "s")]
        public string S { get; set; }
    }
}
