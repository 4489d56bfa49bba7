/*
 * Serves wallet bill-detail reports in two forms: a paged JSON query and an Excel download. Both
 * deserialize the same PagingCondition<BillDetailRequest2> JSON and set a Paging block on its
 * Params. Both send the params to WalletManageHelper.QueryUserBillDetail. Both turn business codes
 * into names with a business dictionary read once per request. The query maps each row into
 * QueryBillDetailModel2 and returns the service totals with it. The download builds a DataTable
 * through ToBillDetailDataTable and streams it as an .xls attachment. Its failure paths still
 * produce a file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.Write;
using Go.Log.Core.AOP;
using Go.Log.Core.Log;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;
using Go.Wallet.Model.View;
using Go.Wallet.WcfHelper;

namespace Go.Wallet.Api.Controllers
{
    /// <summary>
    /// 报表查询接口
    /// </summary>
    [RunningLog]
    public class ReportController : BaseController
    {
        
        /// <summary>
        /// 查询账单明细
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public Response QueryBillDetailByRept([FromBody] Request request)
        {
            // The failure code stays in place unless the whole query succeeds. Malformed JSON, a
            // null condition or a null service result all throw and end in the catch with this 400
            // response.
            Response response = new Response()
            {
                Code = 400
            };
            PagingCondition<BillDetailRequest2> condition = null;
            try
            {
                condition = request.Data.DeserializeObject<PagingCondition<BillDetailRequest2>>();
                var queryParams = condition.Params;
                // The client's PageNo becomes the service's PageIndex. GetRowsCount is true so the
                // service can fill the total row and page counts used for paging.
                queryParams.Paging = new Go.Wallet.Model.Response.Paging() { GetRowsCount = true, PageSize = condition.PageSize, PageIndex = condition.PageNo, PageCount = 0, RowsCount = 0 };
                Go.Wallet.Model.Response.MWalletPagedResult<MBillDetailView2> billResult = WalletManageHelper.QueryUserBillDetail(queryParams.SerializeObject());
                // The paging values are copied from the service result, not from the request, so
                // the client sees the counts the service computed.
                var result = new QueryResult<QueryBillDetailModel2>(new SoltaLin.NetFrameWork.Common.Code.Paging()
                {
                    GetRowsCount = billResult.Paging.GetRowsCount,
                    PageCount = billResult.Paging.PageCount,
                    PageIndex = billResult.Paging.PageIndex,
                    PageSize = billResult.Paging.PageSize,
                    RowsCount = billResult.Paging.RowsCount
                }, new List<QueryBillDetailModel2>());
                // The dictionary is fetched once here and reused for every row instead of once per
                // item.
                var redisBuses = BusesCommon.GetBussins("钱包_wallet_busins", RedisConfig.redisDictionConfiguration);
                if (null != billResult.Data && billResult.Data.Any())
                {
                    foreach (var item in billResult.Data)
                    {
                        // Rows that fail to copy are skipped. Data can then hold fewer items than
                        // the page, while the paging counts still describe the service's rows.
                        var model = item.CopyToModel<MBillDetailView2, QueryBillDetailModel2>();
                        if (null == model) continue;
                        model.BusinessStr = BusesCommon.QueryBussinsName(redisBuses, model.BusinessCode);
                        result.Data.Add(model);
                    }
                }
                // The totals come straight from the service's TotalView, so they cover the whole
                // query, not just the mapped rows on this page.
                response = GetResponseV2<QueryBillDetailModel2>(result, new DetailTotalView2()
                {
                    MBillDetailListView = result.Data,
                    TotalView = billResult.TotalView,
                });
            }
            catch (Exception e)
            {
                LogManager.Exception(e, "查询用户账单明细异常", request.SerializeObject());
            }
            return response;
        }

        /// <summary>
        /// 下载用户账单报表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage DownLoadBillDetailByRept(string val, string token)
        {
            DataTable dt = null;
            try
            {
                // val holds the same condition JSON that QueryBillDetailByRept receives in
                // request.Data, passed here in the query string.
                var condition = val.DeserializeObject<PagingCondition<BillDetailRequest2>>();
                var queryParams = condition.Params;
                // Only one page of up to 60000 rows is requested, starting at index 0, and no
                // count is asked for. With 75000 matches, for example, the first 60000 are
                // exported.
                queryParams.Paging = new Go.Wallet.Model.Response.Paging() { GetRowsCount = false, PageSize = 60000, PageIndex = 0, PageCount = 0, RowsCount = 0 };
                var billResult = WalletManageHelper.QueryUserBillDetail(queryParams.SerializeObject());
                // A failed, null or empty result gives a one-column placeholder table, so the
                // download still returns a workbook.
                if (billResult == null || !billResult.IsSuccessed || !billResult.Data.Any())
                {
                    dt = new DataTable("dataTable");
                    dt.Columns.Add("查询无数据导出", typeof(string));
                }
                else
                {
                    dt = ToBillDetailDataTable(billResult.Data);
                }
            }
            catch (Exception e)
            {
                // Any exception gives the same placeholder table. The endpoint therefore always
                // answers 200 with a file.
                LogService.WriteLog(e, "下载用户账单明细异常，信息:" + val);
                dt = new DataTable("dataTable");
                dt.Columns.Add("查询无数据导出", typeof(string));
            }
            var stream = DownReportHelper.BuildToExcel(dt);
            // Rewinding makes StreamContent read the workbook from its first byte.
            stream.Seek(0, SeekOrigin.Begin);
            // The name carries a server-local timestamp to the second, so repeated downloads get
            // distinct file names.
            string fileName = "用户账单明细报表" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".xls";
            var response = new HttpResponseMessage(System.Net.HttpStatusCode.OK)
            {
                Content = new StreamContent(stream)
            };
            // This content type matches the .xls extension in the file name.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            // The attachment disposition makes browsers save the content as a file under fileName
            // instead of showing it.
            response.Content.Headers.ContentDisposition =
                new ContentDispositionHeaderValue("attachment")
                {
                    FileName = fileName
                };
            return response;
        }

        /// <summary>
        /// 账单明细报表转为Datatable
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DataTable ToBillDetailDataTable(List<MBillDetailView2> data)
        {
            // The column order set by these Add calls is the order in the sheet. Every column is a
            // string, so all formatting happens when the rows are filled.
            DataTable dt = new DataTable("dataTable");
            dt.Columns.Add("交易时间", typeof(string));
            dt.Columns.Add("钱包账号", typeof(string));
            dt.Columns.Add("用户账号", typeof(string));
            dt.Columns.Add("用户名称", typeof(string));
            dt.Columns.Add("业务线", typeof(string));
            dt.Columns.Add("交易类型", typeof(string));
            dt.Columns.Add("订单号", typeof(string));
            dt.Columns.Add("三方交易号", typeof(string));
            dt.Columns.Add("钱包订单号", typeof(string));
            dt.Columns.Add("支付方式", typeof(string));
            dt.Columns.Add("金额", typeof(string));
            dt.Columns.Add("现金余额", typeof(string));
            dt.Columns.Add("授信余额", typeof(string));
            dt.Columns.Add("业务描述", typeof(string));
            dt.Columns.Add("备注", typeof(string));
            // The business dictionary is loaded once and shared by all rows.
            var redisBuses = BusesCommon.GetBussins("钱包_wallet_busins", RedisConfig.redisDictionConfiguration);
            foreach (var item in data)
            {
                var dr = dt.NewRow();
                // The HH pattern gives 24-hour time with seconds.
                dr["交易时间"] = item.TradeTime.ToString("yyyy-MM-dd HH:mm:ss");
                dr["钱包账号"] = item.PayWalletId;
                dr["用户账号"] = item.UserId;
                dr["用户名称"] = item.UserName;
                dr["业务线"] = BusesCommon.QueryBussinsName(redisBuses, item.BusinessCode);
                dr["交易类型"] = item.TradeType;
                dr["订单号"] = item.OutOrderNo;
                dr["三方交易号"] = item.InterfaceOrderNo;
                dr["钱包订单号"] = item.TradeNo;
                // Money values are written with two decimals, so 12.5 becomes "12.50" and 3
                // becomes "3.00".
                dr["金额"] = item.TradeAmount.ToString("0.00");
                dr["现金余额"] = item.PayWalletBalance.ToString("0.00");
                dr["授信余额"] = item.CreditBalance.ToString("0.00");
                // This is assigned after the amounts but lands in the 支付方式 column, which comes
                // before 金额, because cells are placed by column name.
                dr["支付方式"] = item.PayChannel;
                dr["业务描述"] = item.BusinessDescription;
                dr["备注"] = item.Remark;
                dt.Rows.Add(dr);
            }
            return dt;
        }

    }
}
