// Stand-in for the merchant data service (the setting MerchantDataUrl, a remote server not available here),
// served by the gateway stand-in's HTTP server: GET /MerchantData/Bussins lists the merchants' business
// categories of the store (seed.json MerchantBussins) as {"total":n,"content":[{"$id":id,"busname":name}]}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Stubs
{
    public static class MerchantData
    {
        public static void Serve(HttpListenerContext context, string path)
        {
            object content;
            var status = 200;
            if (path.Equals("/MerchantData/Bussins", StringComparison.OrdinalIgnoreCase))
                lock (Store.Lock)
                    content = new { total = Store.Data.MerchantBussins.Count, content = Store.Data.MerchantBussins.Select(b => new Dictionary<string, object> { { "$id", b.ID }, { "busname", b.Name } }).ToList() };
            else
            {
                status = 404;
                content = new { error = "not_found" };
            }
            Gateway.Reply(context, status, content);
        }
    }
}
