/*
 * Serves credit bill queries and an Excel export of credit bill details over Web API. Each action
 * reads a paging condition from JSON and checks the caller through GetEmployee; CreditBillList
 * also checks IsWalletKeyOperator. Unless the caller is a non-用户 employee of CompanyType.写长, each
 * action narrows the query to the caller's wallet, then passes it to WalletManageHelper. The two
 * list actions wrap the helper's paging figures and rows in a PagingResult, which is serialized
 * into Response.Data. DownLoadBillDetailByRept runs the CreditBillList2 query with one large page,
 * turns the rows into a DataTable through ToBillDetailDataTable, and streams that table as an .xls
 * attachment.
 */
using Go.Log.Core.AOP;
using Go.Log.Core.Log;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Go.Wallet.WcfHelper;
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.User.Service.Model.View;
using System.Collections.Generic;
using SoltaLin.NetFrameWork.Enum;
using System.Linq;

namespace Go.Wallet.Api.Controllers
{
    [RunningLog]
    public class CreditBillController : BaseController
    {
        /// <summary>
        /// 查询授信账单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Go.Wallet.Api.Models.Response CreditBillList2([FromBody] Go.Wallet.Api.Models.Request request)
        {
            // Code starts at 400, so every early return and the catch path report failure. Only
            // the helper's success flag turns it into 200.
            Go.Wallet.Api.Models.Response response = new Go.Wallet.Api.Models.Response { Code = 400 };
            try
            {
                if (request == null || string.IsNullOrWhiteSpace(request.Data))
                {
                    response.Mesg = $"参数错误{request.SerializeObject()}";
                    return response;
                }
                // Data is itself a JSON string holding PageNo, PageSize and a Params object of
                // type CreditBillQueParam.
                var queryParam = request.Data.DeserializeObject<PagingCondition<CreditBillQueParam>>();
               
                if(queryParam == null || queryParam.Params == null)
                {
                    response.Mesg = $"入参转化异常,参数错误{queryParam.SerializeObject()}";
                    return response;
                }
                // GetEmployee is given null here, whereas the download action passes the token it
                // receives in the query string.
                var employee = GetEmployee(null);
                if (employee?.Model == null)
                {
                    response.Mesg = "用户信息获取失败";
                    return response;
                }

                var queryParamInner = queryParam.Params;
                // A missing PageInfo is created first so the next two assignments don't hit null.
                // The outer PageNo and PageSize then replace whatever paging Params carried, so
                // PageNo 2 and PageSize 20 become PageIndex 2 and PageSize 20.
                queryParamInner.PageInfo = queryParamInner.PageInfo ?? new Paging();
                queryParamInner.PageInfo.PageSize = queryParam.PageSize;
                queryParamInner.PageInfo.PageIndex = queryParam.PageNo;

                // Everyone except a non-用户 employee of CompanyType.写长 is bound to the wallet from
                // GetOperation, which overwrites any WalletId the client sent. That one kind of
                // employee keeps the client's WalletId.
                if (employee.Model.CompanyType != CompanyType.写长 || employee.Model.UserType == UserType.用户)
                {
                    var operation = GetOperation("");
                    queryParamInner.WalletId = operation.WalletId;
                }

                // This helper takes the inner parameters serialized as a string, and its paging
                // figures come back in result.Paging.
                var result = WalletManageHelper.CreditBillList2(queryParamInner.SerializeObject());
                response.Code = result.IsSuccessed ? 200 : 400;
                // The helper's message is passed through on success as well as on failure.
                response.Mesg = result.Message;
                PagingResult pageResult = new PagingResult
                {
                    PageSize = result.Paging.PageSize,
                    Total = result.Paging.RowsCount,
                    PageIndex = result.Paging.PageIndex,
                    Rows = result.Data
                };
                // The PagingResult is serialized again, so Response.Data is a JSON string, just as
                // the request's Data was.
                response.Data = pageResult.SerializeObject();
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex, "CreditBillList2-e", request.Data, response);
                response.Code = 400;
                response.Mesg = "获取异常";
            }
            finally
            {
                // The finally block logs the input and the final response on every path, including
                // the early returns. It reads request?.Data because request can be null at that
                // point.
                LogManager.Info("CreditBillList2-i", request?.Data, response);
            }
            return response;
        }
        /// <summary>
        /// 查询授信账单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Go.Wallet.Api.Models.Response CreditBillList([FromBody] Go.Wallet.Api.Models.Request request)
        {
            Go.Wallet.Api.Models.Response response = new Go.Wallet.Api.Models.Response {Code = 400 };
            try
            {
                if (request == null||string.IsNullOrWhiteSpace(request.Data))
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                var isWalletKeyOperator = IsWalletKeyOperator();
                var employee = GetEmployee(null);
                // An operator is let through without an employee record, so employee may be null
                // below; the isWalletKeyOperator branch must stay ahead of any employee.Model
                // access.
                if (employee?.Model == null && !isWalletKeyOperator)
                {
                    response.Mesg = "用户信息获取失败";
                    return response;
                }

                // Unlike CreditBillList2, Params is copied field by field into a
                // PageCreditBillView, so only the listed filters reach the helper.
                PagingCondition<CreditBillView> filter = request.Data.DeserializeObject<PagingCondition<CreditBillView>>();
                PageCreditBillView reqObj = new PageCreditBillView
                {
                    PageInfo = new Paging { PageIndex = filter.PageNo, PageSize = filter.PageSize },
                    CreateTimeBegin =filter.Params.CreateTimeBegin,
                    CreateTimeEnd = filter.Params.CreateTimeEnd,
                    BillStatus = filter.Params.BillStatus,
                    UserName = filter.Params.UserName,
                    LoginID = filter.Params.LoginID,
                    WalletId = filter.Params.WalletId
                };
                // An operator is pinned to Wallet.ID, which overwrites the WalletId taken from the
                // client.
                if (isWalletKeyOperator)
                {
                    reqObj.WalletId = Wallet.ID;
                }
                else
                {
                    // A non-用户 employee of CompanyType.写长 keeps the client's WalletId and also
                    // sends CompanyType on the request. Everyone else is bound to the wallet from
                    // GetOperation.
                    if (employee.Model.CompanyType == CompanyType.写长 && employee.Model.UserType != UserType.用户)
                    {
                        reqObj.CompanyType = (int)CompanyType.写长;
                    }
                    else
                    {
                        var operation = GetOperation("");
                        reqObj.WalletId = operation.WalletId;
                    }
                }

                // This helper takes the typed object and returns its paging under Result.PageInfo
                // rather than under Paging.
                var result = WalletManageHelper.CreditBillList(reqObj);
                response.Code = result.IsSuccessed ? 200 : 400;
                response.Mesg = result.Message;
                PagingResult pageResult = new PagingResult
                {
                    PageSize = result.Result.PageInfo.PageSize,
                    Total = result.Result.PageInfo.RowsCount,
                    PageIndex = result.Result.PageInfo.PageIndex,
                    Rows = result.Result.Data
                };
                response.Data = pageResult.SerializeObject();
            }
            catch (Exception ex)
            {
                // This action has no finally block, so only exceptions are logged.
                LogManager.Exception(ex, "获取授信账单异常", request.Data, response);
                response.Code = 400;
                response.Mesg = "获取异常";
            }
            return response;
        }

        /// <summary>
        /// 下载授信账单
        /// </summary>
        /// <param name="val"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage DownLoadBillDetailByRept(string val,string token)
        {
            DataTable dt = null;
            try
            {
                var employee = GetEmployee(token);
                // A failed user lookup or an empty val still produces a file with status 200. The
                // file has one column whose header carries the message and val.
                if (employee?.Model == null || string.IsNullOrWhiteSpace(val))
                {
                    dt = new DataTable("dataTable");
                    dt.Columns.Add($"employee.Model为空或者val为空{val}", typeof(string));
                }
                else
                {
                    // val has the same JSON shape that CreditBillList2 reads from Data, but it
                    // arrives in the query string.
                    var queryParam = val.DeserializeObject<PagingCondition<CreditBillQueParam>>();

                    var queryParamInner = queryParam.Params;
                    queryParamInner.PageInfo = queryParamInner.PageInfo ?? new Paging();
                    // PageSize 60000 and PageIndex 0 replace whatever paging the client asked for,
                    // so the export is fetched in a single call.
                    queryParamInner.PageInfo.PageSize = 60000;
                    queryParamInner.PageInfo.PageIndex = 0;

                    if (employee.Model.CompanyType != CompanyType.写长 || employee.Model.UserType == UserType.用户)
                    {
                        var operation = GetOperation("");
                        queryParamInner.WalletId = operation.WalletId;
                    }

                    var result = WalletManageHelper.CreditBillList2(queryParamInner.SerializeObject());
                    // A null result, a failed call and an empty row list all produce the same
                    // one-column placeholder table, so the caller still receives a spreadsheet.
                    if (result == null || !result.IsSuccessed || !result.Data.Any())
                    {
                        dt = new DataTable("dataTable");
                        dt.Columns.Add("查询无数据导出", typeof(string));
                    }
                    else
                    {
                        dt = ToBillDetailDataTable(result.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including malformed JSON in val, is logged with val and ends in
                // the same placeholder file.
                LogManager.Exception(ex, "下载授信账单明细异常，信息:"+val);
                dt = new DataTable("dataTable");
                dt.Columns.Add("查询无数据导出", typeof(string));
            }

            // 2.转换成Excel的stream  
            var stream = DownReportHelper.BuildToExcel(dt);
            // The stream is rewound so StreamContent sends it from the first byte rather than from
            // wherever writing left the position.
            stream.Seek(0, SeekOrigin.Begin);
            // "HH" is the 24-hour clock, followed by minutes and seconds, so 14:05:30 gives
            // "140530", e.g. 授信账单明细2024-01-02-140530.xls.
            var fileName = "授信账单明细"+ DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".xls";  // 文件名称  
            // The status is OK for every outcome, placeholder files included, so callers have to
            // read the sheet to tell an error apart from data.
            var responseMessage = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(stream)

            };
            // The content type marks the legacy Excel format, and the attachment disposition with
            // the file name makes browsers save the file instead of showing it.
            responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            responseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return responseMessage;
        }

        /// <summary>
        /// DataTable 账单导出
        /// </summary>
        /// <returns></returns>
        DataTable ToBillDetailDataTable  (List<CreditBillQueMod> data)
        {
            // Every column is typed string, so amounts, dates and day counts are stored as text
            // when each row is filled.
            DataTable dt = new DataTable("dataTable");

            dt.Columns.Add("账单编号", typeof(string));
            dt.Columns.Add("钱包账号", typeof(string));
            dt.Columns.Add("用户名称", typeof(string));
            dt.Columns.Add("用户账号", typeof(string));
            dt.Columns.Add("账单日期", typeof(string));
            dt.Columns.Add("账单周期", typeof(string));
            dt.Columns.Add("账期", typeof(string));
            dt.Columns.Add("最晚还款日期", typeof(string));
            dt.Columns.Add("消费总额", typeof(string));
            dt.Columns.Add("违约金", typeof(string));
            dt.Columns.Add("应还金额", typeof(string));
            dt.Columns.Add("已还款金额", typeof(string));
            dt.Columns.Add("状态", typeof(string));
            dt.Columns.Add("上期现金账户余额", typeof(string));
            dt.Columns.Add("超期天数", typeof(string));
            foreach (var item in data)
            {
                var row = dt.NewRow();
                row["账单编号"] = item.BillNo;
                row["钱包账号"] = item.WalletId;
                row["用户名称"] = item.UserName;
                row["用户账号"] = item.UserID;
                row["账单日期"] = item.BillCreateTime;
                // The period is BillBegin and BillEnd joined by 至, each in its default string
                // form.
                row["账单周期"] = $"{item.BillBegin}至{item.BillEnd}";
                // CreateBillType 1 gives 日结, 2 gives 月结, and any other value gives 其他.
                row["账期"] = item.CreateBillType == 1? "日结" : item.CreateBillType == 2 ? "月结" : "其他";
                // LastRepaymentDate is formatted explicitly, whereas BillCreateTime is left to the
                // column's default conversion.
                row["最晚还款日期"] = item.LastRepaymentDate.ToString("yyyy-MM-dd HH:mm:ss");
                row["消费总额"] = item.BillAmount;
                row["违约金"] = item.RemainLateFee;
                row["应还金额"] = item.BillLeftAmount;
                row["已还款金额"] = item.RepaymentAmount;
                row["状态"] = item.BillStatusTx;
                row["上期现金账户余额"] = item.PreviousWalletBalance;
                row["超期天数"] = item.OverdueDay;
                dt.Rows.Add(row);
            }
            return dt;
        }

    }
}
