/*
 * Handles the cashier's B2C payment-method requests and its bill queries. Each handler presets a
 * 400 Response, deserializes request.Data into a typed parameter, validates it and calls
 * WalletHelper or WalletManageHelper. It raises the code to 200 only when the remote result allows
 * it; exceptions are logged and keep the preset code. Most bill handlers use the signed-in wallet
 * when IsWalletKeyOperator is true, and otherwise map a company id to an out-account and then to a
 * wallet ID. Detail queries copy the request into a BillDetailCondition through a
 * serialize/deserialize round-trip and label each row with a business name from a cached
 * dictionary.
 */
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Extension;
using Go.Log.Core;
using Go.Wallet.Api.Common;
using Go.Wallet.Api.Models;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.View;
using Go.Wallet.WcfHelper;
using System;
using System.Collections.Generic;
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
        /// B2C支付购物时获取支付方式
        /// </summary>
        /// <returns></returns>
        private Models.Response PaymentByCashierForB2c([FromBody] Models.Request request)
        {
            // Starting every path at 400 means early returns and caught exceptions only need to
            // set Mesg.
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;

            try
            {

                // A null request yields null here, so it takes the parameter-error return instead
                // of throwing. A usable request needs a non-empty Key and a PayType greater than
                // zero.
                var reqData = request != null ? request.Data.DeserializeObject<PayByCashierForB2cParam>() : null;
                if (reqData == null || reqData.Key.IsNullOrEmpty() || reqData.PayType <= 0)
                {
                    responseModel.Mesg = "参数错误";
                    return responseModel;
                }

                // ServerIPAddress is forwarded as the ip argument. The log entry records it
                // together with the parsed input and the remote result.
                var ip = ServerIPAddress;
                var paymentInfoResult = WalletHelper.PaymentByCashierForB2C(reqData.Key, reqData.PayType, ip);
                Log.LogManager.Info("WalletHelper.PaymentByCashierForB2C", new { reqData, ip }, paymentInfoResult);

                // Message and serialized Data are copied whether or not the call succeeded, so a
                // failed call still returns the remote message and any data with code 400.
                responseModel.Code = paymentInfoResult.IsSucceed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                responseModel.Mesg = paymentInfoResult.Message;
                responseModel.Data = paymentInfoResult.Data.SerializeObject();
            }
            catch (Exception ex)
            {
                // Any exception lands here, including one thrown while deserializing request.Data.
                // The response then carries a generic message and the preset 400.
                responseModel.Mesg = "获取支付B2C支付方式失败，请稍后再试";
                Log.LogManager.Exception(ex, "b2c收银台获取支付方式异常", request?.Data, responseModel);
            }

            return responseModel;
        }

        /// <summary>
        /// B2C2支付购物时获取支付方式
        /// </summary>
        /// <returns></returns>
        private Models.Response PaymentByCashierForB2c2([FromBody] Models.Request request)
        {
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;

            // Declared outside the try so that the catch and finally blocks can log it.
            PayByCashierForB2cParam reqData = null;
            try
            {

                reqData = request != null ? request.Data.DeserializeObject<PayByCashierForB2cParam>() : null;
                if (reqData == null || reqData.Key.IsNullOrEmpty() || reqData.PayType <= 0)
                {
                    responseModel.Mesg = "参数错误";
                    return responseModel;
                }

                // The password is copied into param before it is cleared from reqData, so the
                // remote call still receives it.
                var param = new PaymentParam()
                {
                    Key = reqData.Key,
                    PayType = reqData.PayType,
                    Ip = ServerIPAddress,
                    InputPsd = reqData.InputPsd
                };
                reqData.InputPsd = null; //支付密码不写入日志


                Log.LogManager.Info("WalletHelper.PaymentByCashierForB2C20", reqData, param.Ip);
                var paymentInfoResult = WalletHelper.PaymentByCashierForB2C2(param);
                // Cleared only after the remote call returns. The service gets the password, but
                // the next log entry, which records param, does not.
                param.InputPsd = null;
                Log.LogManager.Info("WalletHelper.PaymentByCashierForB2C21", param, paymentInfoResult);

                responseModel.Code = paymentInfoResult.IsSucceed ? (int)HttpStatusCode.OK : (int)HttpStatusCode.BadRequest;
                responseModel.Mesg = paymentInfoResult.Message;
                responseModel.Data = paymentInfoResult.Data.SerializeObject();
            }
            catch (Exception ex)
            {
                responseModel.Mesg = "获取支付B2C-2支付方式失败，请稍后再试";
                Log.LogManager.Exception(ex, "b2c-2收银台获取支付方式异常", reqData, responseModel);
            }
            finally
            {
                // Runs on every exit, including the parameter-error return, so every call writes
                // this entry. reqData is null when the request was null or did not deserialize.
                Log.LogManager.Info("b2c-2收银台获取支付:", reqData, responseModel);
            }

            return responseModel;
        }

        /// <summary>
        /// 使用公众号支付时获取支付参数
        /// </summary>
        /// <returns></returns>
        private Models.Response PaymentByCashierForB2cV3([FromBody] Models.Request request)
        {
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;

            try
            {

                // This handler needs Key, OpenId and ThirdAppId. Unlike the two handlers above, it
                // does not check PayType.
                var reqData = request != null ? request.Data.DeserializeObject<PaymentByCashierForB2CParam>() : null;
                if (reqData == null || reqData.Key.IsNullOrEmpty() || reqData.OpenId.IsNullOrEmpty() || reqData.ThirdAppId.IsNullOrEmpty())
                {
                    responseModel.Mesg = "参数错误";
                    return responseModel;
                }


                // The ip is set on the deserialized object itself, so the logged reqData includes
                // it.
                reqData.Ip = ServerIPAddress;

                var paymentInfoResult = WalletHelper.PaymentByCashierForB2CV3(reqData);
                Log.LogManager.Info("PaymentByCashierForB2CV3", reqData, paymentInfoResult);

                // On failure only Mesg is set and Data stays empty. On success Mesg is left unset.
                if (paymentInfoResult.IsSucceed)
                {
                    responseModel.Code = (int)HttpStatusCode.OK;
                    responseModel.Data = paymentInfoResult.Data.SerializeObject();
                }
                else
                {
                    responseModel.Mesg = paymentInfoResult.Message;
                }
            }
            catch (Exception ex)
            {
                responseModel.Mesg = "获取小程序支付参数失败，请稍后再试";
                Log.LogManager.Exception(ex, "PaymentByCashierForB2CV3", request?.Data, responseModel);
            }

            return responseModel;
        }


        /// <summary>
        /// 小程序支付
        /// </summary>
        /// <returns></returns>
        private Models.Response PaymentByMiniProgramForB2c([FromBody] Models.Request request)
        {
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;

            try
            {

                var reqData = request != null ? request.Data.DeserializeObject<PayByMiniProgramForB2CParam>() : null;
                if (reqData == null || reqData.Key.IsNullOrEmpty() || reqData.OpenId.IsNullOrEmpty() || reqData.AppId.IsNullOrEmpty())
                {
                    responseModel.Mesg = "参数错误";
                    return responseModel;
                }

                // The client's AppId only selects the account type. The AppId that is actually
                // sent comes from configuration.
                var accountType = AppIdToSecretAccountType(reqData.AppId);
                var param = new PayByMiniProgramParam
                {
                    AccountType = accountType,
                    AppId = Common.Config.GetWxShopAppId(),
                    Ip = ServerIPAddress,
                    Key = reqData.Key,
                    OpenId = reqData.OpenId,
                    Sign = string.Empty,
                    ThirdExtParam = ""
                };

                // The signature is computed with the configured private key after every other
                // field is filled in, while Sign is still empty. Any field changed after this
                // point would no longer be covered by it.
                param.Sign = SoltaLin.NetFrameWork.Common.Encrypt.RSA.RSASign(param, Common.Config.GetWxShopAppPriKey());



                // The signed object is sent as a serialized string. The log records param
                // including its Sign.
                var paymentInfoResult = WalletHelper.PaymentByMiniProgram(param.SerializeObject());
                Log.LogManager.Info("WalletHelper.PaymentByMiniProgram", param, paymentInfoResult);

                if (paymentInfoResult.IsSucceed)
                {
                    responseModel.Code = (int)HttpStatusCode.OK;
                    responseModel.Data = paymentInfoResult.Data.SerializeObject();
                }
                else
                {
                    responseModel.Mesg = paymentInfoResult.Message;
                }
            }
            catch (Exception ex)
            {
                responseModel.Mesg = "获取小程序支付参数失败，请稍后再试";
                Log.LogManager.Exception(ex, "b2c收银台获取小程序支付参数异常", request?.Data, responseModel);
            }

            return responseModel;
        }

        /// <summary>
        /// 查询B2C交易
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Models.Response QueryBaseTrade([FromBody]Models.Request request)
        {
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;
            try
            {
                // request.Data is passed through as raw text, not deserialized, and an empty
                // string is rejected.
                if (request == null || request.Data == null || request.Data.IsNullOrEmpty())
                {
                    responseModel.Mesg = "参数为空或错误!";
                    return responseModel;
                }
                var res = WalletManageHelper.QueryBaseTradeInfo(request.Data, new MWalletOperation());
                // Any result that comes back is reported as 200 whatever it contains. Only an
                // exception keeps the 400.
                responseModel.Code = 200;
                responseModel.Data = res.SerializeObject();
            }
            catch (Exception ex)
            {
                // No Mesg is set in this branch, so a failure returns 400 with an empty message.
                Log.LogManager.Exception(ex, "查询钱包交易状态异常", request?.Data, responseModel);
            }
            return responseModel;
        }
        #region 交易订单/账单/对账
        /// <summary>
        /// 根据入参查询账单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Models.Response QueryBillSummaryImpl([FromBody] Models.Request request)
        {
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;
            // Both variables are declared outside the try so the finally block can log the parsed
            // input and the summary list.
            List<MBillSummaryView> getResult = null;
            BillSummaryRequest queryParam = null;
            try
            {
                queryParam = request != null ? request.Data.DeserializeObject<BillSummaryRequest>() : null;
                if (queryParam == null)
                {
                    responseModel.Mesg = "参数错误";
                    return responseModel;
                }
                if (IsWalletKeyOperator())//如果是钱包，则用钱包对应的公司类型做查询
                {
                    // The signed-in wallet's ID is used directly, and queryParam.OutAccount plays
                    // no part.
                    getResult = WalletManageHelper.QueryBillSummary(Wallet.ID, queryParam.Time, queryParam.SummaryType);
                    // GetResponse builds a new Response from the list, which replaces the preset
                    // 400 object.
                    responseModel = this.GetResponse(getResult);
                }
                else
                {
                    // OutAccount must convert to an integer company id; if Convert.ToInt32 throws,
                    // the catch keeps the preset 400. That id is mapped together with BizType to
                    // an out-account, and the out-account is then looked up to get the wallet's
                    // ID.
                    string outAccount = GetWalletOutAccountByCompanyId(Convert.ToInt32(queryParam.OutAccount), queryParam.BizType);
                    var walletResult = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(outAccount, new MWalletOperation());
                    if (!walletResult.IsSuccessed)
                    {
                        // A failed wallet lookup returns its own message with the preset 400.
                        responseModel.Mesg = walletResult.Message; return responseModel;
                    }
                    getResult = WalletManageHelper.QueryBillSummary(walletResult.Result.ID, queryParam.Time, queryParam.SummaryType);
                    responseModel = this.GetResponse(getResult);
                }
            }
            catch (Exception ex)
            {
                // No Mesg is set here, so an exception returns 400 with an empty message.
                Log.LogManager.Exception(ex, $"查询账单统计异常，信息：{request.SerializeObject()}");
            }
            finally
            {
                // Logs on every exit. Both values are null when parsing failed, and getResult is
                // null when the wallet lookup failed.
                Log.LogManager.Info("QueryBillSummary", queryParam, getResult);
            }
            return responseModel;
        }

        /// <summary>
        /// 根据入参查询账单详情
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Models.Response QueryBillDetailNTotal([FromBody] Models.Request request)
        {
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;
            try
            {
                if (request == null || request.Data == null)
                {
                    responseModel.Mesg = "入参异常";
                    return responseModel;
                }
                // Data must be a paging wrapper whose Params carry the bill filter. The wrapper's
                // PageNo and PageSize are moved into Params.Paging below.
                var pageRequest = request.Data.DeserializeObject<PagingCondition<BillDetailRequest>>();
                if (pageRequest == null || pageRequest.Params == null)
                {
                    responseModel.Mesg = "入参转换异常";
                    return responseModel;
                }
                var queryParam = pageRequest.Params;
                // Row counting is requested. RowsCount and PageCount start at zero and are
                // replaced by the figures in billResult.Paging afterwards.
                queryParam.Paging = new Go.Wallet.Model.Response.Paging() { GetRowsCount = true, PageSize = pageRequest.PageSize, PageIndex = pageRequest.PageNo, PageCount = 0, RowsCount = 0 };
                //查询钱包的outaccount
                var outAccount = GetWalletOutAccountByCompanyId(Convert.ToInt32(queryParam.WalletId), queryParam.BizType);
                // In this handler WalletId always arrives as a company id. It is mapped to an
                // out-account and resolved to the real wallet ID, which overwrites WalletId before
                // the query runs.
                var walletResult = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(outAccount, new MWalletOperation());
                if (!walletResult.IsSuccessed)
                {
                    responseModel.Mesg = walletResult.Message; return responseModel;
                }
                queryParam.WalletId = walletResult.Result.ID;
                // The round-trip copies the properties with matching names, such as the resolved
                // WalletId, into the condition type that the query takes.
                var detailCondition = queryParam.SerializeObject().DeserializeObject<BillDetailCondition>();
                var billResult = WalletManageHelper.QueryBillDetail(detailCondition);
                // The result keeps the backend's paging figures but starts with an empty list,
                // which the loop below fills with converted rows.
                var qResult = new QueryResult<QueryBillDetailModel>(new Paging()
                {
                    GetRowsCount = billResult.Paging.GetRowsCount,
                    PageCount = billResult.Paging.PageCount,
                    PageIndex = billResult.Paging.PageIndex,
                    PageSize = billResult.Paging.PageSize,
                    RowsCount = billResult.Paging.RowsCount
                }, new List<QueryBillDetailModel>());
                // The business-name dictionary is read once before the loop, not once for every
                // row.
                var busdic = GetBussins("钱包_wallet_busins", Go.Wallet.Api.Common.RedisConfig.redisDictionConfiguration);

                if (billResult.Data != null && billResult.Data.Any())
                {
                    foreach (var cm in billResult.Data)
                    {
                        // A row whose conversion yields null is skipped. Data can then hold fewer
                        // items than the page's row count suggests.
                        var bill = cm.CopyToModel<MBillDetailView, QueryBillDetailModel>();
                        if (null != bill)
                        {
                            bill.BusinessStr = QueryBussinsName(busdic, bill.BusinessCode);
                            qResult.Data.Add(bill);
                        }
                    }
                }

                // The response carries both the paging result and a view that pairs the converted
                // rows with the backend's totals.
                var result = new DetailTotalView() { MBillDetailListView = qResult.Data, TotalView = billResult.TotalView };
                responseModel = this.GetResponse(qResult, result);
            }
            catch (Exception ex)
            {
                // No Mesg is set here, so an exception returns 400 with an empty message.
                Log.LogManager.Exception(ex, "查询账单详细异常", request.SerializeObject());
            }
            return responseModel;
        }

        /// <summary>
        /// 分页查询账单详情(条件：时间,账户，业务码)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Models.Response QueryBillDetailByReptImpl([FromBody] Models.Request request)
        {
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;
            try
            {
                // There is no null check here. A missing request, Data or Params throws, and the
                // catch returns the preset 400.
                var pageRequest = request.Data.DeserializeObject<PagingCondition<BillDetailRequest>>();
                var queryParam = pageRequest.Params;
                queryParam.Paging = new Go.Wallet.Model.Response.Paging() { GetRowsCount = true, PageSize = pageRequest.PageSize, PageIndex = pageRequest.PageNo, PageCount = 0, RowsCount = 0 };
                //获取登录钱包信息
                if (IsWalletKeyOperator())
                {
                    // For a wallet-key caller, the signed-in wallet replaces whatever WalletId the
                    // request carried.
                    queryParam.WalletId = Wallet.ID;
                }
                else
                {
                    //查询钱包的outaccount
                    var outAccount = GetWalletOutAccountByCompanyId(Convert.ToInt32(queryParam.WalletId), queryParam.BizType);
                    // Other callers send a company id, which is resolved to a wallet ID in the
                    // same way as in QueryBillDetailNTotal.
                    var walletResult = WalletManageHelper.QueryWalletBaseInfoByOutAccountId(outAccount, new MWalletOperation());
                    if (!walletResult.IsSuccessed)
                    {
                        responseModel.Mesg = walletResult.Message; return responseModel;
                    }
                    queryParam.WalletId = walletResult.Result.ID;
                }
                var detailCondition = queryParam.SerializeObject().DeserializeObject<BillDetailCondition>();
                // The rest of the flow matches QueryBillDetailNTotal, except that the data comes
                // from QueryBillDetailByRept.
                var billResult = WalletManageHelper.QueryBillDetailByRept(detailCondition);
                var qResult = new QueryResult<QueryBillDetailModel>(new Paging()
                {
                    GetRowsCount = billResult.Paging.GetRowsCount,
                    PageCount = billResult.Paging.PageCount,
                    PageIndex = billResult.Paging.PageIndex,
                    PageSize = billResult.Paging.PageSize,
                    RowsCount = billResult.Paging.RowsCount
                }, new List<QueryBillDetailModel>());
                var busdic = GetBussins("钱包_wallet_busins", Common.RedisConfig.redisDictionConfiguration);
                // Rows are converted and labelled exactly as in QueryBillDetailNTotal, and rows
                // that convert to null are dropped.
                if (billResult.Data != null && billResult.Data.Any())
                {
                    foreach (var cm in billResult.Data)
                    {
                        var bill = cm.CopyToModel<MBillDetailView, QueryBillDetailModel>();
                        if (null != bill)
                        {
                            bill.BusinessStr = QueryBussinsName(busdic, bill.BusinessCode);
                            qResult.Data.Add(bill);
                        }
                    }
                }
                var result = new DetailTotalView() { MBillDetailListView = qResult.Data, TotalView = billResult.TotalView };
                responseModel = this.GetResponse(qResult, result);
            }
            catch (Exception ex)
            {
                Log.LogManager.Exception(ex, "查询账单详细异常", request.SerializeObject());
            }
            return responseModel;
        }

        /// <summary>
        /// 分页查询账单详情(条件：时间,账户，业务码)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Models.Response QueryBillDetailByMobile([FromBody] Models.Request request)
        {
            var responseModel = new Models.Response();
            responseModel.Code = (int)HttpStatusCode.BadRequest;
            try
            {
                var pageRequest = request.Data.DeserializeObject<PagingCondition<BillDetailRequest>>();
                var queryParam = pageRequest.Params;
                queryParam.Paging = new Go.Wallet.Model.Response.Paging() { GetRowsCount = true, PageSize = pageRequest.PageSize, PageIndex = pageRequest.PageNo, PageCount = 0, RowsCount = 0 };
                //获取登录钱包信息
                if (IsWalletKeyOperator())
                {
                    // A wallet-key caller again gets the signed-in wallet's ID.
                    queryParam.WalletId = Wallet.ID;
                }
                else
                {
                    queryParam.WalletId = queryParam.WalletId;
                }
                var detailCondition = queryParam.SerializeObject().DeserializeObject<BillDetailCondition>();
                // For any other caller, WalletId goes to QueryBillDetailByRept without company-id
                // mapping, so it must already be a wallet ID.
                var billResult = WalletManageHelper.QueryBillDetailByRept(detailCondition);
                var qResult = new QueryResult<QueryBillDetailModel>(new Paging()
                {
                    GetRowsCount = billResult.Paging.GetRowsCount,
                    PageCount = billResult.Paging.PageCount,
                    PageIndex = billResult.Paging.PageIndex,
                    PageSize = billResult.Paging.PageSize,
                    RowsCount = billResult.Paging.RowsCount
                }, new List<QueryBillDetailModel>());
                var busdic = GetBussins("钱包_wallet_busins", Go.Wallet.Api.Common.RedisConfig.redisDictionConfiguration);
                if (billResult.Data != null && billResult.Data.Any())
                {
                    foreach (var cm in billResult.Data)
                    {
                        var bill = cm.CopyToModel<MBillDetailView, QueryBillDetailModel>();
                        if (null != bill)
                        {
                            bill.BusinessStr = QueryBussinsName(busdic, bill.BusinessCode);
                            qResult.Data.Add(bill);
                        }
                    }
                }
                var result = new DetailTotalView() { MBillDetailListView = qResult.Data, TotalView = billResult.TotalView };
                // GetResponse replaces the preset Response. An exception before this point leaves
                // 400 with an empty message.
                responseModel = this.GetResponse(qResult, result);
            }
            catch (Exception ex)
            {
                Log.LogManager.Exception(ex, "查询账单详细异常", request.SerializeObject());
            }
            return responseModel;
        }

        #endregion
    }
}
