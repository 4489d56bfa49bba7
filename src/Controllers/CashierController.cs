using SoltaLin.Framework.Enum.Common;
using SoltaLin.WeChat.Common.SignalRByRedis;
using Go.Wallet.Api.Filters;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Request;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Go.Wallet.Model.UserGrid.SchoolPartner;
using Go.WechatBusiness.Common.WechatBusiness;
using Go.Log.Core.AOP;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using static SoltaLin.NetFrameWork.Common.SoltaLinCommon.EnumHelper.EnumerationMember;

namespace Go.Wallet.Api.Controllers
{
    [RunningLog]
    public partial class CashierController : BaseController
    {
        [HttpPost]
        public Response GetVersion([FromBody] Request request)
        {
            CCashier cashier = JsonStringSerializer.GetModelByJsonString<CCashier>(request.data);
            cashier.userId = this.UserID;
            cashier.schoolId = this.SchoolID;
            cashier.AppId = this.AppId;
            var accountType = this.AppIdToSecretAccountType(this.AppId);
            string retModel = Service.updatecashierserverversionV2(cashier);
            return this.response("200", "success", retModel);
        }
        /// <summary>
        /// 获取收银台信息
        /// </summary>
        /// <param name="request">商户流水号、token</param>
        /// <returns></returns>
        [HttpPost]
        public Response GetWalletInfo([FromBody] Request request)
        {
            CashierPayment p = JsonStringSerializer.GetModelByJsonString<CashierPayment>(request.data);
            p.UserId = this.UserID;
            p.MoblieDevice = 0;
            p.actualIp = hfunction.GetClientIP();
            p.AppId = this.AppId;
            p.AccountType = (byte)this.AppIdToSecretAccountType(this.AppId);
            p.OperatorID = this.UserID;
            var result = Service.GetWalletInfo(p);

            return this.response(result);
        }
        [HttpPost]
        public Response PaymentByCashier([FromBody] Request request)
        {
            string actualIp = hfunction.GetClientIP();
            string device = hfunction.GetRequestDevice(Request);//device=1 小程序   device=3 微信公众号
            var AccountType = this.AppIdToSecretAccountType(this.AppId);
            CashierPayment p = JsonStringSerializer.GetModelByJsonString<CashierPayment>(request.data);
            p.UserId = this.UserID;
            p.MoblieDevice = device == "1" ? (byte)1 : (byte)0;//小程序逻辑改造
            p.actualIp = actualIp;
            p.AppId = this.AppId;
            p.AccountType = (byte)this.AppIdToSecretAccountType(this.AppId);
            p.OperatorID = this.UserID;
            var ret = Service.PaymentByCashier(p);

            return this.response(ret);
        }
        /// <summary>
        /// 获取支付方式
        /// </summary>
        /// <param name="request">商户流水号、token</param>
        /// <returns></returns>
        [HttpPost]
        public Response GetPaymentTypesForB2C([FromBody] Request request)
        {
            string ordersId = Convert.ToString(request.data);
            var results = Service.GetPaymentTypesForB2C(new OrdersForB2C { OrdersId = ordersId });

            return this.response(results);
        }
        /// <summary>
        /// 获取收银台信息
        /// </summary>
        /// <param name="request">商户流水号、token</param>
        /// <returns></returns>
        [HttpPost]
        public Response GetCashierInfoForB2C([FromBody] Request request)
        {
            CashierPayment p = JsonStringSerializer.GetModelByJsonString<CashierPayment>(request.data);
            p.UserId = this.UserID;
            p.MoblieDevice = 0;
            p.actualIp = hfunction.GetClientIP();
            p.AppId = this.AppId;
            p.AccountType = (byte)this.AppIdToSecretAccountType(this.AppId);
            p.OperatorID = this.UserID;
            var result = Service.GetCashierInfoForB2C(p);

            return this.response(result);
        }
        /// <summary>
        /// B2C支付
        /// </summary>
        /// <param name="request">支付实体</param>
        /// <returns></returns>
        [HttpPost]
        public Response PaymentByCashierForB2C([FromBody] Request request)
        {
            bool _open = hfunction._open;
            if (!_open)
            {
                return this.response("405", "支付通道维护中,请耐心等待");
            }
            var ret = Service.PaymentByCashierForB2C(this.GetCashierForB2CModel(request));

            return this.response(ret);

        }

        /// <summary>
        /// B2C支付（新）
        /// </summary>
        /// <param name="request">支付实体</param>
        /// <returns></returns>
        [HttpPost]
        public Response PaymentByCashierForB2C2([FromBody] Request request)
        {

            var ret = Service.PaymentByCashierForB2C2(this.GetCashierForB2CModel(request));

            return this.response(ret);
        }
        /// <summary>
        /// 小程序支付
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response PaymentByMiniProgramForB2C([FromBody] Request request)
        {
            var ret = Service.PaymentByMiniProgramForB2C(this.GetCashierForB2CModel(request));

            return this.response(ret);
        }
        /// <summary>   
        /// B2C 10.26支付宝调整
        /// </summary>
        /// <param name="request">支付实体</param>
        /// <returns></returns>    
        [HttpPost]
        public Response PaymentByCashierForB2CV3([FromBody] Request request)
        {
            var ret = Service.PaymentByCashierForB2CV3(this.GetCashierForB2CModel(request));

            return this.response(ret);
        }
        /// <summary>
        /// 通过appId获取商户号类型
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        private int AppIdToSecretAccountType(string appId)
        {
            int accountType = -1;
            if (appId == System.Configuration.ConfigurationManager.AppSettings["AppIdForHeYe"].ToString())//adapp支付
            {
                accountType = (int)WalletPayTypeEnum.HYS;
            }
            else if (appId == System.Configuration.ConfigurationManager.AppSettings["AppWeChatId"].ToString())//1-微信；
            {
                accountType = (int)WalletPayTypeEnum.WeChatPayment;
            }
            else if (appId == System.Configuration.ConfigurationManager.AppSettings["AppAliPay"].ToString())//2-支付宝
            {
                accountType = (int)WalletPayTypeEnum.AliPayment;
            }
            else if (appId == System.Configuration.ConfigurationManager.AppSettings["AppUnionPay"].ToString())//10-银联
            {
                accountType = (int)WalletPayTypeEnum.UnionPayment;
            }

            return accountType;
        }
        private string IPAddress
        {
            get
            {
                System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                string ip = ipEntry.AddressList[0].ToString();
                return ip;
            }
        }
        private bool IsIPAddress(string str1)
        {
            if (str1 == null || str1 == string.Empty || str1.Length < 7 || str1.Length > 15) return false;

            string regFormat = @"^(1\d{2}|2[0-4]\d|25[0-5]|[1-9]\d|[1-9])\." + @"(1\d{2}|2[0-4]\d|25[0-5]|[1-9]\d|\d)\." + @"(1\d{2}|2[0-4]\d|25[0-5]|[1-9]\d|\d)\." + @"(1\d{2}|2[0-4]\d|25[0-5]|[1-9]\d|\d)$";

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(regFormat);
            return regex.IsMatch(str1);
        }
        /// <summary>
        /// 沃享卡查询当前账户流水信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response QueryBaseTradeInfo([FromBody] Request request)
        {
            CQueryPayRecord record = JsonStringSerializer.GetModelByJsonString<CQueryPayRecord>(request.data);

            if (record.userId != this.UserID)
            {
                return this.response("-1", "参数有误");
            }
            var retModel = Service.QueryBaseTradeInfo(record);
            return this.response(retModel);
        }
        /// <summary>
        /// 获取Wallet前端使用的Key
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetWalletKey([FromBody] Request request)
        {
            if (request.Valid == null)
            {
                return this.response(Service.GetWalletKey());
            }
            else
            {
                return this.response(Service.GetWalletKey(request.Valid.source));
            }
        }
        /// <summary>
        /// 沃享卡查询当前账单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response QuerySchoolPayRecord([FromBody] Request request)
        {
            CQueryPayRecord record = JsonStringSerializer.GetModelByJsonString<CQueryPayRecord>(request.data);

            if (record.userId != this.UserID)
            {
                return this.response("-1", "参数有误");
            }
            var retModel = Service.QuerySchoolPayRecord(record);
            return this.response(retModel);
        }
        /// <summary>
        /// 沃享卡获取联盟商家列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response GetSchoolPartner([FromBody] Request request)
        {
            SchoolInfo record = JsonStringSerializer.GetModelByJsonString<SchoolInfo>(request.data);
            record.SchoolGuid = this.SchoolID;
            record.SignMethod = 4;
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
            var retModel = GetFileStream();

            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            MemoryStream ms = new MemoryStream();
            try
            {
                ms = retModel as MemoryStream;
                byte[] bp = ms.ToArray();
                result.Content = new StreamContent(ms);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "账单明信息.xls"
                };
                result.Content.Headers.ContentLength = bp.Length;
                result.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                ;
            }

            return result;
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
            CQueryPayRecord record = JsonStringSerializer.GetModelByJsonString<CQueryPayRecord>(request.data);
            record.userId = this.UserID;
            record.SignMethod = 4;

            #region 校验
            if (record.PayBeginTime == null || record.PayEndTime == null)
            {
                return this.response("422", "必填数据不能为空");
            }

            if (Convert.ToDateTime(record.PayBeginTime).CompareTo(Convert.ToDateTime(record.PayEndTime)) > 0)
            {
                return this.response("422", "支付起始时间不正确，请校验");
            }
            #endregion

            System.Data.DataTable dt = new System.Data.DataTable();

            List<IFileFormat> file = new List<IFileFormat>();
            file.Add(new IFileFormat { name = "缴费时间", width = 20 });
            file.Add(new IFileFormat { name = "缴费项目", width = 20 });
            file.Add(new IFileFormat { name = "缴费方式", width = 20 });
            file.Add(new IFileFormat { name = "缴费途径", width = 20 });
            file.Add(new IFileFormat { name = "流水号", width = 20 });
            file.Add(new IFileFormat { name = "状态", width = 20 });
            file.Add(new IFileFormat { name = "金额（元）", width = 10 });

            var retModel = Service.QueryPayRecord(record);
            if (retModel != null)
            {
                dt = ToPayRecordTable(retModel);
            }
            else
            {
                dt = null;
            }
            string name = "账单明细";
            this.SetFileName(dt, file, name);

            return this.response("200", "获取流水数据成功", this.GetEnumDescription(AccountCallbackProcModeCodeEnum.WalletSettlementType));
        }

        [HttpGet]
        public HttpResponseMessage DownLoadPayRecord(string val, string token)
        {
            var retModel = GetFileStream();
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            MemoryStream ms = new MemoryStream();
            try
            {
                ms = retModel as MemoryStream;
                byte[] bp = ms.ToArray();
                result.Content = new StreamContent(ms);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "账单明细.xls"
                };
                result.Content.Headers.ContentLength = bp.Length;
                result.StatusCode = HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                ;
            }
            return result;
        }

        private System.Data.DataTable ToPayRecordTable(List<MainOfficePayRecordView> data)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt.Columns.Add(new System.Data.DataColumn("TransactionTime", typeof(string)));//缴费时间
                dt.Columns.Add(new System.Data.DataColumn("SchoolPayTypeDesc", typeof(string)));//缴费项目
                dt.Columns.Add(new System.Data.DataColumn("Type", typeof(string)));//缴费方式
                dt.Columns.Add(new System.Data.DataColumn("AccessMethod", typeof(string)));//缴费途径
                dt.Columns.Add(new System.Data.DataColumn("SerialNumber", typeof(string)));//流水号
                dt.Columns.Add(new System.Data.DataColumn("Status", typeof(string)));//状态
                dt.Columns.Add(new System.Data.DataColumn("OnLinePayAmount", typeof(string)));//金额（元）

                foreach (MainOfficePayRecordView view in data)
                {
                    DataRow row = dt.NewRow();
                    row[0] = view.TransactionTime;
                    row[1] = view.SchoolPayTypeDesc;
                    row[2] = view.Type;
                    row[3] = view.AccessMethod;
                    row[4] = view.SerialNumber;
                    row[5] = view.Status;
                    row[6] = view.OnLinePayAmount;
                    dt.Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                dt = null;
            }
            return dt;
        }
        /// <summary>
        /// 返回枚举项的描述信息。
        /// </summary>
        /// <param name="enumValue">要获取描述信息的枚举项。</param>
        /// <returns>枚举想的描述信息。</returns>
        public string GetEnumDescription(System.Enum enumValue)
        {
            string value = enumValue.ToString();
            System.Reflection.FieldInfo field = enumValue.GetType().GetField(value);
            object[] objs = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);    //获取描述属性
            if (objs.Length == 0)    //当描述属性没有时，直接返回名称
                return value;
            System.ComponentModel.DescriptionAttribute descriptionAttribute = (System.ComponentModel.DescriptionAttribute)objs[0];
            return descriptionAttribute.Description;
        }
        private System.Data.DataTable ToDisPayRecordTable(List<MainOfficePayRecordView> data)
        {
            System.Data.DataTable dt = new System.Data.DataTable();

            dt.Columns.Add(new System.Data.DataColumn("TransactionTime", typeof(string)));//缴费时间
            dt.Columns.Add(new System.Data.DataColumn("Type", typeof(string)));//缴费方式
            dt.Columns.Add(new System.Data.DataColumn("AccessMethod", typeof(string)));//缴费途径
            dt.Columns.Add(new System.Data.DataColumn("SerialNumber", typeof(string)));//流水号
            dt.Columns.Add(new System.Data.DataColumn("DowntownDiscountPayAmount", typeof(string)));//金额（元）

            foreach (MainOfficePayRecordView view in data)
            {
                DataRow row = dt.NewRow();
                row[0] = view.TransactionTime;
                row[1] = view.Type;
                row[2] = view.AccessMethod;
                row[3] = view.SerialNumber;
                row[4] = view.DowntownDiscountPayAmount;
                dt.Rows.Add(row);
            }
            return dt;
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
            CQueryBillInfo queryEntity = JsonStringSerializer.GetModelByJsonString<CQueryBillInfo>(request.data);
            queryEntity.SignMethod = 4;
            queryEntity.UserId = this.UserID;
            queryEntity.SchoolGuid = this.SchoolID;
            var retModel = Service.QueryBillSummary(queryEntity);
            return this.response(retModel);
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
            CQueryBillInfo queryEntity = JsonStringSerializer.GetModelByJsonString<CQueryBillInfo>(request.data);
            queryEntity.SignMethod = 4;
            queryEntity.UserId = this.UserID;
            queryEntity.SchoolGuid = this.SchoolID;
            var retModel = Service.QueryBillSummaryV2(queryEntity);
            return this.response(retModel);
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
            CQueryBillInfo queryEntity = JsonStringSerializer.GetModelByJsonString<CQueryBillInfo>(request.data);
            queryEntity.SignMethod = 4;
            queryEntity.UserId = this.UserID;
            queryEntity.SchoolGuid = this.SchoolID;
            var retModel = Service.QueryBillDetail(queryEntity);
            return this.response(retModel);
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
            CQueryBillInfo queryEntity = JsonStringSerializer.GetModelByJsonString<CQueryBillInfo>(request.data);
            queryEntity.SignMethod = 4;
            queryEntity.UserId = this.UserID;
            queryEntity.SchoolGuid = this.SchoolID;
            var retModel = Service.QueryBillDetailByRept(queryEntity);
            return this.response(retModel);
        }
        /// <summary>
        /// 沃享卡查询账单（汇总版）按批次号
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        public Response QueryBillDetailByReptV2([FromBody] Request request)
        {
            CQueryBillInfo queryEntity = JsonStringSerializer.GetModelByJsonString<CQueryBillInfo>(request.data);
            queryEntity.SignMethod = 4;
            queryEntity.UserId = this.UserID;
            queryEntity.SchoolGuid = this.SchoolID;
            var retModel = Service.QueryBillDetailByReptV2(queryEntity);
            return this.response(retModel);
        }
        [HttpPost]
        public Response WalletBusinsEnumStr()
        {
            var json = GetJsonStr();
            return this.response("200", "获取流水数据成功", json);
        }
        [HttpGet]
        public HttpResponseMessage DownLoadBillDetail(string val, string token)
        {
            System.Data.DataTable dt = new System.Data.DataTable();

            var retModel = Service.QueryBillDetailByIsDownLoad(val);
            if (retModel != null)
            {
                dt = toBillDetailDataTable(retModel);
            }
            else
            {
                dt = null;
            }
            this.SetFileName(dt, GetBillDetailFormatFile(), "账单");
            return DownLoadBillDetailFile();
        }
        [HttpGet]
        public HttpResponseMessage DownLoadBillDetailByRept(string val, string token)
        {
            System.Data.DataTable dt = new System.Data.DataTable();

            var retModel = Service.QueryBillDetailByReptIsDownLoad(val);
            if (retModel != null)
            {
                dt = toBillDetailDataTable(retModel);
            }
            else
            {
                dt = null;
            }
            this.SetFileName(dt, GetBillDetailFormatFile());
            return DownLoadBillDetailFile();
        }
        [HttpGet]
        public HttpResponseMessage DownLoadBillDetailByReptV2(string val)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            var retModel = Service.QueryBillDetailByReptIsDownLoadV2(val);
            if (retModel != null)
            {
                dt = toBillDetailDataTable(retModel);
            }
            else
            {
                dt = null;
            }
            this.SetFileName(dt, GetBillDetailFormatFile(), "账单");
            return DownLoadBillDetailFile();
        }


        private System.Data.DataTable toBillDetailDataTable(List<MBillDetailView> data)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt.Columns.Add(new System.Data.DataColumn("TransactionTime", typeof(string)));//交易时间
                dt.Columns.Add(new System.Data.DataColumn("TransactionType", typeof(string)));//交易类型
                dt.Columns.Add(new System.Data.DataColumn("Status", typeof(string)));//交易状态
                dt.Columns.Add(new System.Data.DataColumn("SerialNumber", typeof(string)));//流水号
                dt.Columns.Add(new System.Data.DataColumn("Amount", typeof(string)));//金额（元）
                dt.Columns.Add(new System.Data.DataColumn("Dic1", typeof(string)));//批次号
                dt.Columns.Add(new System.Data.DataColumn("Dic2", typeof(string)));//费用名称
                dt.Columns.Add(new System.Data.DataColumn("Dic3", typeof(string)));//主体单位
                dt.Columns.Add(new System.Data.DataColumn("Remark", typeof(string)));//备注信息
                dt.Columns.Add(new System.Data.DataColumn("ErrLog", typeof(string)));//错误信息

                foreach (MBillDetailView view in data)
                {
                    DataRow row = dt.NewRow();
                    row[0] = view.TransactionTime;
                    row[1] = view.TransactionType;
                    row[2] = view.Status;
                    row[3] = view.SerialNumber;
                    row[4] = view.Amount;
                    row[5] = view.Dic1;
                    row[6] = view.Dic2;
                    row[7] = view.Dic3;
                    row[8] = view.Remark;
                    row[9] = view.ErrLog;
                    dt.Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                dt = null;
            }
            return dt;
        }
    }
}
