/*
 * Serves wallet adjustment records from WalletManageHelper.QueAdjusts in two ways: QueAdusts
 * returns one page as a JSON Response, and DownLoadAdustsRept fetches a large single page and
 * streams it as an Excel attachment. Both endpoints deserialize the same
 * PagingCondition<QueAdustsParam> shape and must set Params.PageInfo before the query, because
 * paging travels inside the parameters. The export path turns records into a string-only DataTable
 * through ToAdjustDataTable, then DownReportHelper.BuildToExcel turns it into a stream.
 */
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.Write;
using Go.Log.Core.AOP;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace Go.Wallet.Api.Controllers
{
    [RunningLog]
    public class AdjustController : BaseController
    {
        [HttpPost]
        public Response QueAdusts([FromBody] Request request)
        {
            // Code starts at 400, so only a successful GetResponse call replaces it; any exception
            // leaves a failure response whose Mesg is the exception text.
            var response = new Response() { Code = 400 };
            PagingCondition<QueAdustsParam> model = null;
            try
            {
                model = request.Data.DeserializeObject<PagingCondition<QueAdustsParam>>();
                // The outer PageNo and PageSize are copied into PageInfo with GetRowsCount true so
                // a total is requested. A Data that deserializes to null makes this line throw,
                // which the catch reports.
                model.Params.PageInfo = new Go.Wallet.Model.Response.Paging() { GetRowsCount = true, PageSize = model.PageSize, PageIndex = model.PageNo, PageCount = 0, RowsCount = 0 };
                var result = Go.Wallet.WcfHelper.WalletManageHelper.QueAdjusts(model.Params);
                response = this.GetResponse<QueAdustsMod>(result);
            }
            catch (Exception ex)
            {
                response.Mesg = ex.Message;
                Go.Log.Core.Log.LogManager.Exception(ex, "QueAdusts-e", request?.Data, response);
            }
            finally
            {
                // Runs after the catch, so every call is logged with its final response, failed
                // calls included.
                Go.Log.Core.Log.LogManager.Info("QueAdusts-i", request?.Data, response);
            }


            return response;
        }


        [HttpGet]
        public HttpResponseMessage DownLoadAdustsRept(string val, string token)
        {
            DataTable dtInfo = null;
            try
            {
                var condition = val.DeserializeObject<PagingCondition<QueAdustsParam>>();
                var queryAdusts = condition.Params;

                // The export asks for page 0 with up to 60000 rows and skips the row count, so at
                // most 60000 records reach the file.
                queryAdusts.PageInfo = new Go.Wallet.Model.Response.Paging() { GetRowsCount = false, PageSize = 60000, PageIndex = 0, PageCount = 0, RowsCount = 0 };

                var result = Go.Wallet.WcfHelper.WalletManageHelper.QueAdjusts(condition.Params);
                // A null result, a failed result or zero records all yield a one-column
                // placeholder table, so the client still receives a file.
                if (result == null || !result.IsSuccessed || result.Data.Count() == 0)
                {
                    dtInfo = new DataTable("dataTable");
                    dtInfo.Columns.Add("查询无数据导出", typeof(string));

                }
                else
                {
                    dtInfo = ToAdjustDataTable(result.Data);
                }

            }
            catch (Exception ex)
            {
                //记录异常原因
                SoltaLin.NetFrameWork.Common.Write.LogService.WriteLog(ex, "下载调账列表异常，信息:" + val);
                // Errors also fall back to the placeholder table, so this endpoint answers 200
                // with a file even when the query fails.
                dtInfo = new DataTable("dataTable");
                dtInfo.Columns.Add("查询无数据导出", typeof(string));

            }
            MemoryStream mem = DownReportHelper.BuildToExcel(dtInfo);
            // BuildToExcel leaves the position at the end; rewinding lets StreamContent send the
            // whole workbook.
            mem.Seek(0, SeekOrigin.Begin);
            string fileName = "调账记录" + DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".xls";
            var responseMessage = new HttpResponseMessage(HttpStatusCode.OK);
            responseMessage.Content = new StreamContent(mem);
            responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            // The attachment disposition makes the browser save the content under the timestamped
            // name.
            responseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return responseMessage;
        }

        /// <summary>
        /// 填充调账数据
        /// </summary>
        private DataTable ToAdjustDataTable(List<QueAdustsMod> data)
        {

            // Every column is typed string, so dates and amounts are formatted here rather than by
            // the Excel builder.
            DataTable dtInfo = new DataTable("dataTable");
            dtInfo.Columns.Add("调账时间", typeof(string));
            dtInfo.Columns.Add("钱包订单号", typeof(string));
            dtInfo.Columns.Add("钱包账号", typeof(string));
            dtInfo.Columns.Add("用户账号", typeof(string));
            dtInfo.Columns.Add("用户名称", typeof(string));
            dtInfo.Columns.Add("调账金额", typeof(string));
            dtInfo.Columns.Add("备注", typeof(string));

            //填充数据
            foreach (var record in data)
            {
                DataRow dr = dtInfo.NewRow();
                dr["调账时间"] = record.TradeDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                dr["钱包订单号"] = record.TradeNo;
                dr["钱包账号"] = record.WalletID;
                dr["用户账号"] = record.OutAccountName;
                dr["用户名称"] = record.LinkMan;
                // Positive amounts get an explicit sign: 12.5 becomes "+12.5", while -3 stays "-3"
                // and 0 stays "0".
                dr["调账金额"] = record.Amount > 0 ? string.Format("+{0}", record.Amount) : record.Amount.ToString();
                dr["备注"] = record.Remark;
                dtInfo.Rows.Add(dr);
            }

            return dtInfo;

        }


    }
}
