// Stand-in for the maker's wallet trading back end (Go.Wallet.WcfHelper.WalletHelper, a remote service
// not available here): the cashier's pre-created orders (seeded in the store) and their payment. An
// order is paid once from the payer's wallet balance (pay type 1, pay password checked), moving the amount
// to the payee's wallet through Store.Move with business code 1. A channel payment (2 WeChat, 3 Alipay)
// waits for its payment channel, which is not here: the order stays unpaid and no money moves.
using System;
using System.Configuration;
using System.Linq;
using System.Collections.Generic;
using Go.Wallet.Model;
using Go.Wallet.Model.B2CDealing;
using Newtonsoft.Json;
using SoltaLin.NetFrameWork.Common.Code;
using SoltaLin.NetFrameWork.Common.Encrypt;
using Stubs;

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletHelper
    {
        const int BalancePay = 1;

        static PreOrderRow PreOrder(string keyOrOrderNo) => Store.Data.PreOrders.FirstOrDefault(o => o.Key == keyOrOrderNo || o.OrderNo == keyOrOrderNo);

        static object OrderView(PreOrderRow o) => new { o.Key, o.OrderNo, o.Subject, o.Amount, o.PayeeWalletId, PayeeName = Store.Wallet(o.PayeeWalletId)?.Name, o.ExpireTime, o.PayTypes, Status = o.Paid ? "已支付" : "待支付", o.TradeNo };

        public static Result<string> QueryPreCreateOrderInfo(string outOrderNo, string key)
        {
            lock (Store.Lock)
            {
                var order = PreOrder(string.IsNullOrEmpty(key) ? outOrderNo : key);
                if (order == null) return new Result<string>(false, "订单不存在");
                if (!order.Paid && order.ExpireTime < DateTime.Now) return new Result<string>(false, "订单已过期");
                return new Result<string>(true, "查询成功", JsonConvert.SerializeObject(OrderView(order)));
            }
        }

        public static Result<B2CCashierResult> GetB2CCashierInfo(GetB2CCashierParam param)
        {
            lock (Store.Lock)
            {
                var order = PreOrder(param?.Key);
                if (order == null) return new Result<B2CCashierResult>(false, "订单不存在") { ErrorCode = 404 };
                if (order.Paid) return new Result<B2CCashierResult>(false, "订单已支付") { ErrorCode = 409 };
                if (order.ExpireTime < DateTime.Now) return new Result<B2CCashierResult>(false, "订单已过期") { ErrorCode = 410 };
                return new Result<B2CCashierResult>(true, "查询成功", new B2CCashierResult
                {
                    OrderNo = order.OrderNo, Subject = order.Subject, Amount = order.Amount, MerchantName = Store.Wallet(order.PayeeWalletId)?.Name,
                    PayTypes = order.PayTypes.ToList(), Balance = Store.Wallet(order.PayerWalletId)?.AvailableBalance ?? 0, ExpireTime = order.ExpireTime
                });
            }
        }

        public static Result<List<int>> GetPayTypesForB2C(string businessNumber)
        {
            lock (Store.Lock)
            {
                var order = PreOrder(businessNumber);
                return order == null ? new Result<List<int>>(false, "订单不存在") : new Result<List<int>>(true, "查询成功", order.PayTypes.ToList());
            }
        }

        public static Result<object> PaymentByCashier(MPaymentByCashierInfo info) =>
            Pay(info?.Key, BalancePay, info?.WalletId, info?.PayPassword, "钱包余额", null);

        public static Result<object> PaymentByCashierForB2C(string key, int payType, string ip) =>
            payType == BalancePay ? new Result<object>(false, "余额支付请输入支付密码") : Pay(key, payType, null, null, Channel(payType), ip);

        public static Result<object> PaymentByCashierForB2C2(PaymentParam param) =>
            Pay(param?.Key, param?.PayType ?? 0, null, param?.InputPsd, Channel(param?.PayType ?? 0), param?.Ip);

        public static Result<object> PaymentByCashierForB2CV3(PaymentByCashierForB2CParam param) =>
            Pay(param?.Key, 2, null, null, "微信公众号:" + param?.ThirdAppId + ":" + param?.OpenId, param?.Ip);

        /// <summary>Mini-program payment; the request is signed by the shop side's key (setting WxShopAppPriKey).</summary>
        public static Result<object> PaymentByMiniProgram(string json)
        {
            var param = JsonConvert.DeserializeObject<PayByMiniProgramParam>(json ?? "");
            if (param == null) return new Result<object>(false, "参数错误");
            var sign = param.Sign;
            param.Sign = string.Empty;
            if (sign != RSA.RSASign(param, ConfigurationManager.AppSettings["WxShopAppPriKey"])) return new Result<object>(false, "签名错误");
            return Pay(param.Key, 2, null, null, "微信小程序:" + param.AccountType + ":" + param.OpenId, param.Ip);
        }

        static string Channel(int payType) => payType == BalancePay ? "钱包余额" : payType == 2 ? "微信" : payType == 3 ? "支付宝" : null;

        static Result<object> Pay(string key, int payType, string payerWalletId, string payPassword, string channel, string ip)
        {
            lock (Store.Lock)
            {
                var order = PreOrder(key);
                if (order == null) return new Result<object>(false, "订单不存在");
                if (order.Paid) return new Result<object>(false, "订单已支付，请勿重复支付");
                if (order.ExpireTime < DateTime.Now) return new Result<object>(false, "订单已过期");
                if (channel == null || !order.PayTypes.Contains(payType)) return new Result<object>(false, "不支持的支付方式");
                if (payType != BalancePay)
                {
                    LogFile.Write("WALLET", "PayByChannel", order.OrderNo, channel, ip);
                    return new Result<object>(true, "已提交支付渠道，等待支付结果", new { order.OrderNo, order.Amount, PayType = payType, PayChannel = channel, Status = "待支付" });
                }
                var payer = string.IsNullOrEmpty(payerWalletId) ? order.PayerWalletId : payerWalletId;
                var check = WalletManageHelper.ValidatePayPassword(payer ?? "", payPassword ?? "");
                if (!check.IsSucceed) return new Result<object>(false, check.Message);
                if (!check.Data) return new Result<object>(false, "支付密码错误");
                if (Store.Wallet(payer).AvailableBalance < order.Amount) return new Result<object>(false, "余额不足");
                var trade = Store.Move(payer, order.PayeeWalletId, order.Amount, 1, order.Subject);
                if (trade == null) return new Result<object>(false, "支付失败");
                trade.OutOrderNo = order.OrderNo;
                trade.PayChannel = channel;
                order.Paid = true;
                order.TradeNo = trade.TradeNo;
                LogFile.Write("WALLET", "Pay", order.OrderNo, trade.TradeNo, channel, ip);
                return new Result<object>(true, "支付成功", new { trade.TradeNo, order.OrderNo, order.Amount, PayType = payType, PayChannel = channel, Status = "已支付" });
            }
        }
    }
}
