/*
 * Acts as an exception filter for controllers or actions: it serializes the action arguments, logs
 * the exception to two logging services, and swaps the failed response for a JSON Response with
 * Code 400.
 */
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Wallet.Api.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Filters;

namespace Go.Wallet.Api.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class ExceptionAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // Arguments are serialized once and reused as context in both log entries.
            string param = actionExecutedContext.ActionContext.ActionArguments.SerializeObject();

            //记录异常原因
            SoltaLin.NetFrameWork.Common.Write.LogService.WriteLog(actionExecutedContext.Exception, "请求异常，信息：" + param);
            Go.Log.Core.Log.LogManager.Exception(actionExecutedContext.Exception, "全局异常捕获", param,null, null);

            // HTTP status stays 200 and failure is signalled in the body Code, matching the
            // controllers' convention, so clients must check Code.
            actionExecutedContext.Response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(new Response
                {
                    Code = 400,
                    Mesg = "系统错误"
                }.SerializeObject())
            };
        }
    }
}
