// Stand-in for the maker's SoltaLin.NetFrameWork.Common.Extension library (not available here): the string
// and copy extensions the credit and report controllers call.
using System;
using Newtonsoft.Json;

namespace SoltaLin.NetFrameWork.Common.Extension
{
    public static class ModelExtension
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        /// <summary>A new TTarget holding the same-named properties of the source; null when the copy fails.</summary>
        public static TTarget CopyToModel<TSource, TTarget>(this TSource source) where TTarget : class
        {
            try
            {
                return source == null ? null : JsonConvert.DeserializeObject<TTarget>(JsonConvert.SerializeObject(source));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
