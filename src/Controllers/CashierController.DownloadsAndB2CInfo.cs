/*
 * Builds the cashier's file downloads and answers several B2C cashier lookups. The bill and
 * payment exports parse a paging condition from the string argument, resolve the target wallet and
 * fetch one large page of rows. They turn the rows into a DataTable, pass it to
 * DownReportHelper.BuildToExcel and return the workbook as an .xls attachment. A failure or an
 * empty result still produces a downloadable file with a single placeholder column.
 * ExportMyTransactionRecord instead streams a file built by WalletManageHelper, and the public
 * actions wrap WalletHelper, WalletManageHelper or cache reads in a Response or Result.
 */
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.B2CDealing;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Go.Wallet.WcfHelper;
using Go.WechatBusiness.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Web.Http;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using SoltaLin.NetFrameWork.Common.Write;
using Paging = Go.Wallet.Model.Response.Paging;
namespace Go.Wallet.Api.Controllers
{
    public partial class CashierController : BaseController
    {

        /// <summary>
        /// Exports bill details for a company wallet. val is the serialized paging condition, and
        /// token is passed on to the company-to-out-account mapping. The reply is always 200 with a
        /// file, even when the query fails.
        /// </summary>
        private HttpResponseMessage DownloadBillDetail(string val, string token)
        {
            DataTable exportTable = null;

            try
            {
                PagingCondition<BillDetailRequest> pageCond = val.DeserializeObject<PagingCondition<BillDetailRequest>>();
                BillDetailRequest queryParams = pageCond.Params;
                // A single page from index 0 with up to 60000 rows fetches the whole export at
                // once, and row counting is off. With the header row added by BuildToExcel, this
                // stays within the 65536-row sheet limit of the .xls format.
                queryParams.Paging = new Paging() { GetRowsCount = false, PageSize = 60000, PageIndex = 0, PageCount = 0, RowsCount = 0 };

                //账户的OutAccountIds改为WalletIds,所以此处需要转换(H5页面代码没改)
                var  outAccountId=GetWalletOutAccountByCompanyId(Convert.ToInt32( queryParams.WalletId), queryParams.BizType,token);
                // The mapped out-account must belong to an existing wallet. Otherwise the
                // exception thrown below leads to the placeholder file.
                var result=  WalletManageHelper.QueryWalletBaseInfoByOutAccountId(outAccountId, new MWalletOperation());
                if (!result.IsSuccessed)
                {
                    throw new CustomException("钱包账号不存在");
                }
                queryParams.WalletId = result.Result.ID;
                // The round-trip copies the properties with matching names, including the resolved
                // WalletId and the Paging, into the condition type.
                var queryCondition = queryParams.SerializeObject().DeserializeObject<BillDetailCondition>();
                MWalletPagedResult<MBillDetailView> resultView = WalletManageHelper.QueryBillDetail(queryCondition);

                // A null, unsuccessful or empty result produces the same one-column placeholder
                // table, so the downloaded file does not distinguish them.
                if (resultView == null || !resultView.IsSuccessed || !resultView.Data.Any())
                {
                    exportTable = new DataTable("dataTable");
                    exportTable.Columns.Add("查询无数据导出", typeof(string));
                }
                else
                {
                    exportTable = ToBillDetailDataTable(resultView.Data);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged with the raw val and then turned into the placeholder table
                // instead of an error response.
                LogService.WriteLog(ex, "下载账单明细异常，信息:" + val);

                exportTable = new DataTable("dataTable");
                exportTable.Columns.Add("查询无数据导出", typeof(string));
            }

            Stream stream = DownReportHelper.BuildToExcel(exportTable);

            // The Seek makes sure StreamContent reads the workbook from its first byte.
            stream.Seek(0, SeekOrigin.Begin);
            string fileName = $"账单明细报表{DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}.xls";//获取下载文件名


            var responseMessage = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            responseMessage.Content = new StreamContent(stream);
            responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            // An attachment disposition makes the browser save the file under fileName instead of
            // showing it inline.
            responseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };

            return responseMessage;
        }

        /// <summary>
        /// Works like DownloadBillDetail, including the company-id mapping through token and the
        /// placeholder file on failure, but reads its rows through QueryBillDetailByRept.
        /// </summary>
        private HttpResponseMessage DownloadBillDetailByRept(string val, string token)
        {
            DataTable exportTable = null;

            try
            {
                PagingCondition<BillDetailRequest> pageCond = val.DeserializeObject<PagingCondition<BillDetailRequest>>();
                BillDetailRequest queryParams = pageCond.Params;
                queryParams.Paging = new Paging() { GetRowsCount = false, PageSize = 60000, PageIndex = 0, PageCount = 0, RowsCount = 0 };
                var outAccountId = GetWalletOutAccountByCompanyId(Convert.ToInt32(queryParams.WalletId), queryParams.BizType,token);
                var result = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(outAccountId, new MWalletOperation());
                if(!result.IsSuccessed)
                {
                    throw new CustomException("钱包账号不存在");
                }
                queryParams.WalletId =result.Result.ID;
                var queryCondition = queryParams.SerializeObject().DeserializeObject<BillDetailCondition>();
                // This is the only call that differs from DownloadBillDetail.
                MWalletPagedResult<MBillDetailView> resultView = WalletManageHelper.QueryBillDetailByRept(queryCondition);

                if (resultView == null || !resultView.IsSuccessed || !resultView.Data.Any())
                {
                    exportTable = new DataTable("dataTable");
                    exportTable.Columns.Add("查询无数据导出", typeof(string));
                }
                else
                {
                    exportTable = ToBillDetailDataTable(resultView.Data);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "下载账单明细异常，信息:" + val);

                exportTable = new DataTable("dataTable");
                exportTable.Columns.Add("查询无数据导出", typeof(string));
            }

            Stream stream = DownReportHelper.BuildToExcel(exportTable);

            stream.Seek(0, SeekOrigin.Begin);
            string fileName = $"账单明细报表{DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}.xls";//获取下载文件名

            var responseMessage = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            responseMessage.Content = new StreamContent(stream);
            responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            responseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };

            return responseMessage;
        }

        /// <summary>
        /// Exports bill details through QueryBillDetailByRept without company mapping and without a
        /// token, so WalletId in val must already be a wallet ID.
        /// </summary>
        private HttpResponseMessage DownloadBillDetailForAccount(string val)
        {
            DataTable exportTable = null;

            try
            {
                PagingCondition<BillDetailRequest> pageCond = val.DeserializeObject<PagingCondition<BillDetailRequest>>();
                BillDetailRequest queryParams = pageCond.Params;
                queryParams.Paging = new Paging() { GetRowsCount = false, PageSize = 60000, PageIndex = 0, PageCount = 0, RowsCount = 0 };
                queryParams.WalletId = queryParams.WalletId;//账户ID未改导致的问题
                var queryCondition = queryParams.SerializeObject().DeserializeObject<BillDetailCondition>();
                MWalletPagedResult<MBillDetailView> result = WalletManageHelper.QueryBillDetailByRept(queryCondition);

                if (result == null || !result.IsSuccessed || !result.Data.Any())
                {
                    exportTable = new DataTable("dataTable");
                    exportTable.Columns.Add("查询无数据导出", typeof(string));
                }
                else
                {
                    exportTable = ToBillDetailDataTable(result.Data);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteLog(ex, "下载账单明细异常，信息:" + val);

                exportTable = new DataTable("dataTable");
                exportTable.Columns.Add("查询无数据导出", typeof(string));
            }

            Stream stream = DownReportHelper.BuildToExcel(exportTable);

            stream.Seek(0, SeekOrigin.Begin);
            string fileName = $"账单明细报表{DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}.xls";//获取下载文件名


            var responseMessage = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            responseMessage.Content = new StreamContent(stream);
            responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            responseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };

            return responseMessage;
        }

        /// <summary>
        /// Exports payment records for the employee behind token. The table layout depends on
        /// whether that employee's company is the platform.
        /// </summary>
        private HttpResponseMessage DownloadPayRecord(string val, string token)
        {
            DataTable exportTable = null;
            try
            {
                PagingCondition<MainOfficePayRecordCondition> pageCond = val.DeserializeObject<PagingCondition<MainOfficePayRecordCondition>>();
                MainOfficePayRecordCondition queryParams = pageCond.Params;
                // A single page from index 0 with up to 200000 rows, and row counting is off.
                queryParams.Paging = new Paging() { PageSize = 200000, PageIndex = 0, GetRowsCount = false, PageCount = 0, RowsCount = 0 };
                var employee = UserUtility.GetEmployee(token);
                pageCond.Params.Operation = new MWalletOperation();
                // The employee found from token supplies the paying wallet ID and the platform
                // flag. The caller's Account doubles as the payee out-account.
                pageCond.Params.PaymentOwnWalletId = GetWallet(employee.Model).ID;
                pageCond.Params.IsPlatform = employee.Model.CompanyType == SoltaLin.NetFrameWork.Enum.CompanyType.Platform;
                pageCond.Params.PayeeOutAccount = pageCond.Params.Account;

                // Maps each payee out-account to its user record. When out-accounts repeat, the
                // first user seen is kept.
                var phoneSource = new Dictionary<string, SoltaLin.User.Service.Model.Model.EmployeeAndVipInfo>();
                if (!string.IsNullOrWhiteSpace(pageCond.Params.Account))
                {

                    // When Account is given, every user found for that login id adds a computed
                    // out-account, so the query can match any of them. The list itself may repeat
                    // entries, because only the dictionary checks for duplicates.
                    var EmployeeOrVipInfoList = SoltaLin.User.Service.WcfHelper.UserHelper.QueryUserListByLoginId(pageCond.Params.Account);
                    pageCond.Params.PayeeOutAccountList = new List<string>();
                    foreach (var item in EmployeeOrVipInfoList)
                    {
                        var outAccountId = CalWalletOutAccount(item);
                        if (!phoneSource.ContainsKey(outAccountId))
                        {
                            phoneSource.Add(outAccountId, item);
                        }
                        pageCond.Params.PayeeOutAccountList.Add(outAccountId);
                    }
                }
                MWalletPagedResult<MainOfficePayRecordView> result = WalletManageHelper.QueryMainOfficePayRecordByCondition(pageCond.Params);

                // The null-conditional sends a null result and null Data into the placeholder
                // branch, just like an empty list.
                if (result?.Data == null || !result.Data.Any())
                {
                    exportTable = new DataTable("dataTable");
                    exportTable.Columns.Add("查询无数据导出", typeof(string));
                }
                else
                {
                    // Platform employees get the ToDisPayRecordTable layout, and everyone else
                    // gets ToPayRecordTable.
                    exportTable = pageCond.Params.IsPlatform ? ToDisPayRecordTable(result.Data) : ToPayRecordTable(result.Data);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the raw val and still produce the placeholder file
                // with status 200.
                Go.Log.Core.Log.LogManager.Exception(ex, "下载交易记录异常，信息:" + val);
                exportTable = new DataTable("dataTable");
                exportTable.Columns.Add("查询无数据导出", typeof(string));
            }

            Stream stream = DownReportHelper.BuildToExcel(exportTable);

            stream.Seek(0, SeekOrigin.Begin);
            string fileName = $"交易记录报表{DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}.xls";//获取下载文件名


            var responseMessage = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            responseMessage.Content = new StreamContent(stream);
            responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            responseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };

            return responseMessage;
        }


        /// <summary>
        /// 导出校园钱包个人的交易记录
        /// </summary>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private HttpResponseMessage ExportMyTransactionRecord(string data, string token)
        {
            try
            {
                PagingCondition<MainOfficePayRecordCondition> pageCond = data.DeserializeObject<PagingCondition<MainOfficePayRecordCondition>>();
                // A blank token or an unresolved wallet returns 404 with no body, unlike the other
                // exports, which return a placeholder file.
                if (string.IsNullOrWhiteSpace(token))
                {
                    return new HttpResponseMessage(System.Net.HttpStatusCode.NotFound);
                }
                string walletId = BaseController.GetWalletId(false, token);
                if (string.IsNullOrWhiteSpace(walletId))
                {
                    return new HttpResponseMessage(System.Net.HttpStatusCode.NotFound);
                }
                // The paging is derived by ToPaging from the incoming condition instead of being
                // fixed to one large page.
                pageCond.Params.Paging = ToPaging<MainOfficePayRecordCondition>(pageCond);
                MainOfficePayRecordCondition queryParams = pageCond.Params;
                // The operation record names the signed-in wallet and a fixed content text.
                queryParams.Operation = new MWalletOperation() { WalletId = walletId, Content = "校园全接触查询交易记录" };
                pageCond.Params.PaymentOwnWalletId = walletId;
                // IsPlatform is forced to false whatever the request sent.
                pageCond.Params.IsPlatform = false;
                pageCond.Params.PayeeOutAccount = pageCond.Params.Account;

                var phoneSource = new Dictionary<string, SoltaLin.User.Service.Model.Model.EmployeeAndVipInfo>();
                if (!string.IsNullOrWhiteSpace(pageCond.Params.Account))
                {

                    var EmployeeOrVipInfoList = SoltaLin.User.Service.WcfHelper.UserHelper.QueryUserListByLoginId(pageCond.Params.Account);
                    pageCond.Params.PayeeOutAccountList = new List<string>();
                    foreach (var item in EmployeeOrVipInfoList)
                    {
                        var outAccountId = CalWalletOutAccount(item);
                        if (!phoneSource.ContainsKey(outAccountId))
                        {
                            phoneSource.Add(outAccountId, item);
                        }
                        pageCond.Params.PayeeOutAccountList.Add(outAccountId);
                    }
                }

                // The workbook is built by the wallet service and returned as a stream, so
                // DownReportHelper plays no part and no placeholder table is made here.
                Stream stream = WalletManageHelper.ExclePayRecord(pageCond.Params);

                var response = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
                response.Content = new StreamContent(stream);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "交易记录"+DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls"
                };
                return response;
            }
            catch (Exception ex)
            {
                Go.Log.Core.Log.LogManager.Exception(ex, "导出交易记录", null, null, null);
                // Any exception, including a failed deserialization, is returned as 404.
                return new HttpResponseMessage(System.Net.HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// 取redis中缓存的数据
        /// </summary>
        /// <param name="key">缓存建键</param>
        /// <param name="con">redis配置</param>
        /// <returns></returns>
        public Dictionary<string, string> GetTable(string key, Common.RedisConfig con)
        {
            // Creates a new RedisHelper for each call and reads the hash under key with the given
            // configuration.
            return new Common.RedisHelper().GetAllHash(key, con);
        }
        /// <summary>
        /// 获取B2C收银台支付信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>

        [HttpPost]
        public Models.Response GetB2CCashierInfo([FromBody] Models.Request request)
        {
            Models.Response response = new Models.Response { Code = 400 };
            GetB2CCashierParam parm = null;
            Result<B2CCashierResult> result = null;
            try
            {

                // When deserialization yields null, the raw Data string is used as the key and the
                // other fields get defaults.
                parm = request.Data.DeserializeObject<GetB2CCashierParam>();
                if (parm == null)
                {
                    parm = new GetB2CCashierParam { CurrUrl = string.Empty, DeviceId = "", IsWxBrowser = 0, Key = request.Data };
                }
                result = WalletHelper.GetB2CCashierInfo(parm);
                // TimeRemaining is set only while the expiry is still ahead. For example, an
                // ExpireTime 90.4 seconds after now gives 90, because Convert.ToInt32 rounds to
                // the nearest whole number. For an order that has already expired, the value from
                // the service is left as it is.
                if (result?.Data != null && result.Data.ExpireTime >= DateTime.Now)
                    result.Data.TimeRemaining = Convert.ToInt32((result.Data.ExpireTime - DateTime.Now).TotalSeconds); //获取剩余支付秒数
                // A positive ErrorCode from the service is passed through as the response code.
                // Otherwise success gives 200 and failure 400, so ErrorCode 0 with IsSucceed false
                // yields 400.
                response.Code = result.ErrorCode > 0 ? result.ErrorCode : result.IsSucceed ? 200 : 400;
                response.Mesg = result.Message;
                response.Data = result.Data.SerializeObject();
            }
            catch (Exception ex)
            {
                response.Mesg = "获取支付B2C支付信息失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "b2c收银台获取支付信息异常", request.Data, response);
            }
            finally
            {
                // Logs the raw request and the resolved parameters together with the service
                // result on every exit.
                Go.Log.Core.Log.LogManager.Info("GetB2CCashierInfo-col-i", new { reqData = request.SerializeObject(), parmData = parm.SerializeObject() }, result);
            }
            return response;
        }

        /// <summary>
        /// Returns the Description attribute text declared on the enum value's field. If the field
        /// has no such attribute, it returns the value's name.
        /// </summary>
        public string En(Enum enumValue)
        {
            string value = enumValue.ToString();
            FieldInfo field = enumValue.GetType().GetField(value);
            object[] objs = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);    //获取描述属性
            if (objs == null || objs.Length == 0)    //当描述属性没有时，直接返回名称
                return value;
            System.ComponentModel.DescriptionAttribute descriptionAttribute = (System.ComponentModel.DescriptionAttribute)objs[0];

            return descriptionAttribute.Description;
        }
        /// <summary>
        /// 获取B2c 收银台支付方式列表
        /// </summary>

        [HttpPost]
        public Models.Response GetPayTypesForB2C([FromBody] Models.Request request)
        {
            Models.Response response = new Models.Response { Code = 400 };

            try
            {
                // Data is the business number itself, not a serialized object, and a blank value
                // is rejected.
                string businessNumber = request.Data;

                if (string.IsNullOrWhiteSpace(businessNumber))
                {
                    response.Mesg = "参数错误";
                    return response;
                }
                Result<List<int>> result = WalletHelper.GetPayTypesForB2C(businessNumber);
                Go.Log.Core.Log.LogManager.Info("WalletHelper.GetPayTypesForB2C", businessNumber, result);
                // The message and serialized data are returned whether or not the call succeeded.
                response.Code = result.IsSucceed ? 200 : 400;
                response.Mesg = result.Message;
                response.Data = result.Data.SerializeObject();
            }
            catch (Exception ex)
            {
                response.Mesg = "获取支付B2C支付方式失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "b2c收银台获取支付方式异常", request.Data, response);
            }

            return response;
        }

        /// <summary>
        /// 通过钱包Id获取手机号
        /// </summary>
        /// <param name="walletId"></param>
        /// <returns></returns>
        public Result<string> GetPhoneByWalletId(string walletId)
        {
            Result<string> result = new Result<string>();
            Result<AssetsView> phoneResult = WalletManageHelper.QueryAssetsView(walletId);
            // IsSucceed is set to true only on the success path below. A missing result, Data or
            // phone returns a message that names the wallet.
            if (phoneResult == null || phoneResult?.Data?.Phone == null)
            {
                result.Message = string.Format("查询异常或手机号查询异常,钱包id:{0}未维护手机！", walletId);
                return result;
            }
            result.Data = phoneResult.Data.Phone;
            result.IsSucceed = true;
            return result;
        }

        /// <summary>
        /// 校园全接触合伙人身份查询
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Models.Response GetPartnerIdentity([FromBody] Models.Request request)
        {
            Models.Response response = new Models.Response { Code = 400 };
            try
            {
                // The wallet id comes from GetWalletId with true and no token, and it goes
                // straight to GetResponse. request.Data is used only in the error log.
                string walletId = GetWalletId(true, null);
                response = GetResponse(walletId);
            }
            catch (Exception ex)
            {
                response.Mesg = "校园全接触合伙人身份查询失败，请稍后再试";
                Go.Log.Core.Log.LogManager.Exception(ex, "校园全接触合伙人身份查询异常", request.Data, response);
            }

            return response;
        }

        /// <summary>
        /// 获取版本
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpGet]
        public Models.Response GetLastWalletUIVersion([FromBody] Models.Request request)
        {
           Models.Response response=new Models.Response();
            // The version string is read from the cache under a fixed key and returned in Mesg,
            // not Data. Code keeps its default.
            response.Mesg = Go.WechatBusiness.Common.Redis.GetRedis<string>("Wallet_UI_Version", "systemParamStringConfiguration");
           return response;
        }

        /// <summary>
        /// 获取UI版本信息以及当前发布的手机号
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public Result<object> GetUIVersionAndPushPhone()
        {
            var response = new Result<object>();
            // If WalletV2 is null, the null-conditional gives a null id, and that fails the
            // emptiness check below.
            var wallet = BaseController.WalletV2?.ID;
            if (wallet.IsNullOrEmpty())
            {
                response.Message = "钱包id读取失败";
                return response;
            }
            var phoneResult = WalletManageHelper.QueryAssetsView(wallet);
            if (phoneResult == null || phoneResult?.Data?.Phone == null)
            {
                response.Message = string.Format("查询异常或手机号查询异常,钱包id:{0}未维护手机！", wallet);
                return response;
            }

            // On success, Data is an anonymous object holding the wallet id and its phone.
            response.Data = new { wallet = wallet, phone = phoneResult.Data.Phone };
            response.IsSucceed = true;
            return response;
        }
    }
}
