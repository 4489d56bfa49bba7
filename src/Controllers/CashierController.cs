/*
 * Exposes the cashier, B2C payment, wallet and campus bill features as Web API actions. POST
 * actions take a Request body and GET actions return file downloads as HttpResponseMessage. Almost
 * every action hands its arguments unchanged to a method of this partial class and returns that
 * method's result. Only GetSchoolPartner and QueryPayRecord do work here: the first fills in
 * fields before calling Service, and the second checks the payment date range before forwarding.
 * Private helpers turn view lists into DataTable, map an appId to an account type, read the host's
 * first IP address and test strings against a dotted IPv4 pattern.
 */
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Go.Wallet.Model.UserGrid.SchoolPartner;
using Go.WechatBusiness.Common.WechatBusiness;
using Go.Wallet.Model.Query;
using SoltaLin.NetFrameWork.Common.Extension;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace Go.Wallet.Api.Controllers
{
    public partial class CashierController : BaseController
    {
        /// <summary>
        /// Passes the whole request to GetLastWalletUIVersion and returns its response as is, so
        /// any checks happen in that method.
        /// </summary>
        [HttpPost]
        public Response GetVersion([FromBody] Request request)
        {
            return GetLastWalletUIVersion(request);
        }
        /// <summary>
        /// 获取收银台信息
        /// </summary>
        /// <param name="request">商户流水号、token</param>
        /// <returns></returns>
        [HttpPost]
        public Response GetWalletInfo([FromBody] Request request)
        {
            return QueryPreCreateOrder(request);
        }
        [HttpPost]
        public Response PaymentByCashier([FromBody] Request request)
        {
            return Payment(request);
        }
        /// <summary>
        /// 获取支付方式
        /// </summary>
        /// <param name="request">商户流水号、token</param>
        /// <returns></returns>
        [HttpPost]
        public Response GetPaymentTypesForB2C([FromBody] Request request)
        {
            return GetPayTypesForB2C(request);
        }
        /// <summary>
        /// 获取收银台信息
        /// </summary>
        /// <param name="request">商户流水号、token</param>
        /// <returns></returns>
        [HttpPost]
        public Response GetCashierInfoForB2C([FromBody] Request request)
        {
            return GetB2CCashierInfo(request);
        }
        /// <summary>
        /// B2C支付
        /// </summary>
        /// <param name="request">支付实体</param>
        /// <returns></returns>
        [HttpPost]
        public Response PaymentByCashierForB2C([FromBody] Request request)
        {
            // The action name and the target method differ only in letter case (B2C against B2c),
            // so they are two separate methods and the public name is the one the route uses.
            return PaymentByCashierForB2c(request);
        }

        /// <summary>
        /// B2C支付（新）
        /// </summary>
        /// <param name="request">支付实体</param>
        /// <returns></returns>
        [HttpPost]
        public Response PaymentByCashierForB2C2([FromBody] Request request)
        {
            return PaymentByCashierForB2c2(request);
        }
        /// <summary>
        /// 小程序支付
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response PaymentByMiniProgramForB2C([FromBody] Request request)
        {
            return PaymentByMiniProgramForB2c(request);
        }
        /// <summary>   
        /// B2C 10.26支付宝调整
        /// </summary>
        /// <param name="request">支付实体</param>
        /// <returns></returns>    
        [HttpPost]
        public Response PaymentByCashierForB2CV3([FromBody] Request request)
        {
            return PaymentByCashierForB2cV3(request);
        }
        /// <summary>
        /// 通过appId获取商户号类型
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        private int AppIdToSecretAccountType(string appId)
        {
            // The int comes straight from GetSecretAccountType, and this wrapper adds no checks on
            // appId.
            return GetSecretAccountType(appId);
        }
        /// <summary>
        /// Resolves the local host name through DNS on every read and returns the first AddressList
        /// entry, which can be IPv4 or IPv6 depending on the host's resolver order.
        /// </summary>
        private string ServerIPAddress
        {
            get
            {
                System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                return ipEntry.AddressList[0].ToString();
            }
        }
        private bool IsIPAddress(string ip)
        {
            if (ip == null || ip == string.Empty || ip.Length < 7 || ip.Length > 15) return false;

            string regFormat = @"^(1\d{2}|2[0-4]\d|25[0-5]|[1-9]\d|[1-9])\." + @"(1\d{2}|2[0-4]\d|25[0-5]|[1-9]\d|\d)\." + @"(1\d{2}|2[0-4]\d|25[0-5]|[1-9]\d|\d)\." + @"(1\d{2}|2[0-4]\d|25[0-5]|[1-9]\d|\d)$";

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(regFormat);
            return regex.IsMatch(ip);
        }
        /// <summary>
        /// 沃享卡查询当前账户流水信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response QueryBaseTradeInfo([FromBody] Request request)
        {
            return QueryBaseTrade(request);
        }
        /// <summary>
        /// 获取Wallet前端使用的Key
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetWalletKey([FromBody] Request request)
        {
            return GetWalletUrl(request);
        }
        /// <summary>
        /// 沃享卡查询当前账单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response QuerySchoolPayRecord([FromBody] Request request)
        {
            return QueryCampusTransactionListImpl(request);
        }
        /// <summary>
        /// 沃享卡获取联盟商家列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetSchoolPartner([FromBody] Request request)
        {
            // Any school id sent in Data is replaced by the controller's SchoolID. SignMethod is
            // always set to 4, so the client cannot choose either value.
            SchoolInfo record = JsonStringSerializer.GetModelByJsonString<SchoolInfo>(request.Data);
            record.SchoolGuid = this.SchoolID;
            record.SignMethod = 4;
            // The service result is wrapped by this.response without further checks.
            var retModel = Service.GetSchoolPartner(record);
            return this.response(retModel);
        }
        /// <summary>
        /// 沃享卡账单导出excel
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage ExportReportPayRecord(string data, string token)
        {
            return ExportMyTransactionRecord(data, token);
        }

        /// <summary>
        /// 沃享卡查询账单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [CustomAction]
        public Response QueryPayRecord([FromBody] Request request)
        {
            // Only Params from the paging wrapper are kept. A null wrapper or null Params becomes
            // an empty condition, so the checks below run on an object instead of a null
            // reference.
            MainOfficePayRecordCondition record = request.Data.DeserializeObject<PagingCondition<MainOfficePayRecordCondition>>()?.Params ?? new MainOfficePayRecordCondition();

            #region 校验
            // Both ends of the payment time range are required. If either is missing, the action
            // returns code 422 with a required-field message.
            if (record.PayBeginTime == null || record.PayEndTime == null)
            {
                return this.response("422", "必填数据不能为空");
            }

            // Both values are converted with Convert.ToDateTime before comparing. Only a start
            // later than the end is refused; equal start and end pass.
            if (Convert.ToDateTime(record.PayBeginTime).CompareTo(Convert.ToDateTime(record.PayEndTime)) > 0)
            {
                return this.response("422", "支付起始时间不正确，请校验");
            }
            #endregion

            // The original request is forwarded, not the parsed record, so the record here serves
            // only for validation.
            return QueryCallbackRideImpl(request);
        }

        [HttpGet]
        public HttpResponseMessage DownLoadPayRecord(string val, string token)
        {
            return DownloadPayRecord(val, token);
        }

        /// <summary>
        /// Builds the table through the Export overload that takes a MainOfficePayRecordView list.
        /// </summary>
        private System.Data.DataTable ToPayRecordTable(List<MainOfficePayRecordView> data)
        {
            return Export(data);
        }
        /// <summary>
        /// 返回枚举项的描述信息。
        /// </summary>
        /// <param name="enumValue">要获取描述信息的枚举项。</param>
        /// <returns>枚举想的描述信息。</returns>
        public string GetEnumDescription(System.Enum enumValue)
        {
            string value = enumValue.ToString();
            // The enum's name from ToString is used to find its field by reflection.
            System.Reflection.FieldInfo field = enumValue.GetType().GetField(value);
            // With inherit set to false, only attributes declared on the field itself count. If
            // several DescriptionAttribute entries exist, the next lines use the first one.
            object[] objs = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);    //获取描述属性
            if (objs.Length == 0)    //当描述属性没有时，直接返回名称
                return value;
            System.ComponentModel.DescriptionAttribute descriptionAttribute = (System.ComponentModel.DescriptionAttribute)objs[0];
            return descriptionAttribute.Description;
        }
        /// <summary>
        /// Takes the same input type as ToPayRecordTable but builds the table through
        /// CreateNewTable instead of Export.
        /// </summary>
        private System.Data.DataTable ToDisPayRecordTable(List<MainOfficePayRecordView> data)
        {
            return CreateNewTable(data);
        }
        /// <summary>
        /// 沃享卡查询账单（汇总版）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [CustomAction]
        public Response QueryBillSummary([FromBody] Request request)
        {
            // The summary, V2, detail and batch bill queries all carry [CustomAction] and forward
            // the full request unchanged.
            return QueryBillSummaryImpl(request);
        }
        /// <summary>
        /// 沃享卡查询账单（汇总版(包含接受，支出金额)）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [CustomAction]
        public Response QueryBillSummaryV2([FromBody] Request request)
        {
            return QueryBillSummaryV2Impl(request);
        }
        /// <summary>
        /// 沃享卡查询账单（明细版）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [CustomAction]
        public Response QueryBillDetail([FromBody] Request request)
        {
            return QueryBillDetailNTotal(request);
        }
        /// <summary>
        /// 沃享卡查询账单（汇总版）按批次号
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [CustomAction]
        public Response QueryBillDetailByRept([FromBody] Request request)
        {
            return QueryBillDetailByReptImpl(request);
        }
        /// <summary>
        /// 沃享卡查询账单（汇总版）按批次号
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response QueryBillDetailByReptV2([FromBody] Request request)
        {
            // Unlike QueryBillDetailByRept, this action has no [CustomAction] attribute, and it
            // forwards to QueryBillDetailByMobile.
            return QueryBillDetailByMobile(request);
        }
        /// <summary>
        /// Declared as POST but binds no body, so the result depends only on what Business builds.
        /// </summary>
        [HttpPost]
        public Response WalletBusinsEnumStr()
        {
            return Business();
        }
        /// <summary>
        /// Bill downloads are GET actions taking val and token from the query string. They return
        /// HttpResponseMessage rather than the Response wrapper used by the POST actions.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DownLoadBillDetail(string val, string token)
        {
            return DownloadBillDetail(val, token);
        }
        [HttpGet]
        public HttpResponseMessage DownLoadBillDetailByRept(string val, string token)
        {
            return DownloadBillDetailByRept(val, token);
        }
        /// <summary>
        /// Unlike the other download actions, this one takes no token, only val.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DownLoadBillDetailByReptV2(string val)
        {
            return DownloadBillDetailForAccount(val);
        }


        /// <summary>
        /// Uses the Export overload for MBillDetailView lists, which is a different overload from
        /// the one ToPayRecordTable uses.
        /// </summary>
        private System.Data.DataTable ToBillDetailDataTable(List<MBillDetailView> data)
        {
            return Export(data);
        }
    }
}
