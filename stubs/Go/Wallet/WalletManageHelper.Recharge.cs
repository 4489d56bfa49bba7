// Stand-in for the maker's wallet back end (Go.Wallet.WcfHelper, a remote service not available here):
// recharge applications, their audit with a lock, the platform's collection accounts, the H5 rate,
// the openid of a code of the simulated WeChat sign-in and the double-click guard, over the shared in-memory store (Stubs.Store).
// An online recharge waits for its payment channel, which is not here: it stays unpaid (Waiting) and credits nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.Response.ListPage;
using Go.Wallet.Model.View;
using Newtonsoft.Json;
using SoltaLin.NetFrameWork.Common.Code;
using Paging = Go.Wallet.Model.Response.Paging;
using StackExchange.Redis;
using Stubs;

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletManageHelper
    {
        public static MWalletResult<List<MPaymentAccountView>> QueryPaymentAccountList(string walletId, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                if (Store.Wallet(walletId) == null) return new MWalletResult<List<MPaymentAccountView>> { IsSuccessed = false, Message = "钱包不存在" };
                return new MWalletResult<List<MPaymentAccountView>> { IsSuccessed = true, Message = "查询成功", Result = Store.Data.PaymentAccounts.Where(a => a.WalletId == walletId).ToList() };
            }
        }

        public static MWalletResult<string> RechargeApplying(MRechargeInfo info)
        {
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(info.WalletId);
                if (wallet == null) return RechargeError<string>("钱包不存在");
                if (wallet.Status == WalletStatus.Forbidden) return RechargeError<string>("钱包已被停用");
                if (info.Amount <= 0) return RechargeError<string>("充值金额必须大于0");
                var payee = Store.Data.PaymentAccounts.FirstOrDefault(a => a.Id == info.PayeeAccountId && a.InOrOut == InOrOut.In);
                if (info.RechargeType == RechargeType.OffLine && payee == null) return RechargeError<string>("收款账号不存在");
                int.TryParse(info.PaymentType, out var paymentType);
                var order = new RechargeListView
                {
                    TradeNo = Store.NewNumber("CZ"), ApplyDateTime = DateTime.Now, WalletID = wallet.ID, OutAccount = wallet.OutAccount,
                    Amount = info.Amount, ArrivalAmount = info.ArrivalAmount > 0 ? info.ArrivalAmount : info.Amount, RechargeType = info.RechargeType,
                    PaymentType = info.PaymentType, PaymentAccount = info.PaymentAccount, PaymentAccountName = info.PaymentAccountName,
                    PayeeAccountId = info.PayeeAccountId, GatheringType = payee?.PaymentType ?? (PaymentType)paymentType,
                    GatheringPaymentName = payee?.AccountName ?? info.PayeeAccountName, GatheringPaymentAccount = payee?.Account ?? info.PaymentTradeNo,
                    VankVoucherUrl = info.VankVoucherUrl, Remark = info.Remark, BusinessCode = info.BusinessCode, SubBusinessCode = info.SubBusinessCode,
                    RechargeSystem = info.SubBusinessCode.ToString(), UserName = info.Operation?.OperatorName, UserID = info.Operation?.OperatorLoginId,
                    Status = ApplyStatus.Waiting
                };
                Store.Data.Recharges.Add(order);
                LogFile.Write("WALLET", "RechargeApplying", info);
                if (info.RechargeType == RechargeType.OffLine)
                    return new MWalletResult<string> { IsSuccessed = true, Message = "操作成功", Result = order.TradeNo };
                order.OuterTradeNo = Store.NewNumber("PAY");
                return new MWalletResult<string> { IsSuccessed = true, Message = "操作成功", Result = JsonConvert.SerializeObject(new { order.TradeNo, order.OuterTradeNo, order.ArrivalAmount, info.RedirectUrl }) };
            }
        }

        public static RechargeListView GetRechargeByTradeNo(string tradeNo)
        {
            lock (Store.Lock) return Copy(Store.Data.Recharges.FirstOrDefault(r => r.TradeNo == tradeNo));
        }

        public static MWalletPagedResult<RechargeListView> QueryRechargeList(QueryRechargeCondition condition)
        {
            lock (Store.Lock)
                return Paged(Filter(Store.Data.Recharges.Where(r => condition.IsPlatform || r.WalletID == condition.WalletID), condition.TradeNo, condition.Status, condition.StartTime, condition.EndTime)
                    .Where(r => condition.RechargeType == null || r.RechargeType == condition.RechargeType), condition.Paging);
        }

        /// <summary>The audit queue: every offline recharge, with who holds its lock.</summary>
        public static MWalletPagedResult<RechargeListView> GetRechargeList(GetRechargeCondition condition)
        {
            lock (Store.Lock)
                return Paged(Filter(Store.Data.Recharges.Where(r => r.RechargeType == RechargeType.OffLine), condition.TradeNo, condition.Status, condition.StartTime, condition.EndTime), condition.Paging);
        }

        public static MWalletResult LockHandleRechargeOffline(MRecharge recharge, MWalletOperation operation) => WithOrder(recharge.TradeNo, order =>
        {
            if (order.Status == ApplyStatus.Lock && order.LockUserId != recharge.LockUserId) return RechargeError($"该订单已被{order.LockUserName}锁定");
            if (order.Status != ApplyStatus.Waiting && order.Status != ApplyStatus.Lock) return RechargeError("该充值申请已处理");
            order.Status = ApplyStatus.Lock;
            order.LockUserId = recharge.LockUserId;
            order.LockUserName = recharge.LockUserName;
            return RechargeOk("锁定成功");
        });

        public static MWalletResult UnlockHandleRechargeOffline(MRecharge recharge, MWalletOperation operation) => WithOrder(recharge.TradeNo, order =>
        {
            if (order.Status != ApplyStatus.Lock) return RechargeError("该订单未锁定");
            if (order.LockUserId != recharge.LockUserId) return RechargeError($"该订单已被{order.LockUserName}锁定，只能由锁定人解锁");
            return Unlock(order);
        });

        public static MWalletResult ForceUnlockHandleRechargeOffline(MRecharge recharge, MWalletOperation operation) => WithOrder(recharge.TradeNo, order =>
            order.Status != ApplyStatus.Lock ? RechargeError("该订单未锁定") : Unlock(order));

        public static MWalletResult NewHandleRechargeOffline(MRecharge recharge, MWalletOperation operation) => WithOrder(recharge.TradeNo, order =>
        {
            if (order.Status == ApplyStatus.Waiting) return RechargeError("请先锁定订单");
            if (order.Status == ApplyStatus.Lock && order.LockUserId != recharge.LockUserId) return RechargeError($"该订单已被{order.LockUserName}锁定");
            return Decide(order, recharge.Status, recharge.AuditRemark, operation);
        });

        /// <summary>The older audit, without the lock: a waiting or locked order is approved or rejected.</summary>
        public static MWalletResult HandleRechargeOffline(string tradeNo, ApplyStatus status, string remark, MWalletOperation operation) =>
            WithOrder(tradeNo, order => Decide(order, status, remark, operation));

        public static Result<decimal> QueH5RechargeRate() => new Result<decimal>(true, "查询成功", Store.Data.H5RechargeRate);

        /// <summary>The openid of the WeChat user behind a code of the simulated sign-in (WeiXinShopUserHelper.IsAuthorize); the code is used up.</summary>
        public static Result GetOpenId(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return new Result(false, "code不能为空");
            var openIdInfo = Go.WeiXinShop.UserService.WcfHelper.WeiXinShopUserHelper.TakeCode(code);
            return openIdInfo == null ? new Result(false, "code无效") : new Result(true, openIdInfo.Split(',')[0]);
        }

        /// <summary>Data is true when the same key was seen within the last minute (a second click).</summary>
        public static Result<bool> RepeatVerifion(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return new Result<bool>(false, "参数错误");
            var first = RedisConnections.Database("redisWalletConfiguration").StringSet("RepeatVerifion:" + key, DateTime.Now.ToString("o"), TimeSpan.FromMinutes(1), When.NotExists);
            return new Result<bool>(true, "查询成功", !first);
        }

        static MWalletResult Decide(RechargeListView order, ApplyStatus status, string remark, MWalletOperation operation)
        {
            if (status == ApplyStatus.Approved)
            {
                if (Store.Move(null, order.WalletID, order.ArrivalAmount, 2, "充值", order.TradeNo) == null) return RechargeError("钱包不存在");
            }
            else if (status != ApplyStatus.DisApproved) return RechargeError("审核状态错误");
            order.Status = status;
            order.AuditRemark = remark;
            order.OperatorName = operation?.OperatorName;
            order.AuditDateTime = DateTime.Now;
            LogFile.Write("WALLET", "HandleRecharge", order.TradeNo, status.ToString(), operation);
            return RechargeOk(status == ApplyStatus.Approved ? "审核通过" : "审核拒绝");
        }

        static MWalletResult Unlock(RechargeListView order)
        {
            order.Status = ApplyStatus.Waiting;
            order.LockUserId = 0;
            order.LockUserName = null;
            return RechargeOk("解锁成功");
        }

        static MWalletResult WithOrder(string tradeNo, Func<RechargeListView, MWalletResult> change)
        {
            lock (Store.Lock)
            {
                var order = Store.Data.Recharges.FirstOrDefault(r => r.TradeNo == tradeNo);
                if (order == null) return RechargeError("充值申请不存在");
                if (order.RechargeType != RechargeType.OffLine) return RechargeError("线上充值不能线下审核");
                if (order.Status != ApplyStatus.Waiting && order.Status != ApplyStatus.Lock) return RechargeError("该充值申请已处理");
                return change(order);
            }
        }

        static IEnumerable<RechargeListView> Filter(IEnumerable<RechargeListView> rows, string tradeNo, ApplyStatus? status, DateTime? start, DateTime? end) =>
            rows.Where(r => (string.IsNullOrEmpty(tradeNo) || r.TradeNo == tradeNo) && (status == null || r.Status == status)
                && (start == null || r.ApplyDateTime >= start) && (end == null || r.ApplyDateTime <= end));

        static MWalletPagedResult<RechargeListView> Paged(IEnumerable<RechargeListView> rows, Paging paging)
        {
            paging = paging ?? new Paging();
            return new MWalletPagedResult<RechargeListView> { IsSuccessed = true, Message = "查询成功", Data = Page(rows.OrderByDescending(r => r.ApplyDateTime).Select(Copy), paging), Paging = paging };
        }

        static MWalletResult RechargeError(string message) => new MWalletResult { IsSuccessed = false, Message = message };

        static MWalletResult<T> RechargeError<T>(string message) => new MWalletResult<T> { IsSuccessed = false, Message = message };

        static MWalletResult RechargeOk(string message) => new MWalletResult { IsSuccessed = true, Message = message };

        static RechargeListView Copy(RechargeListView order) => order == null ? null : JsonConvert.DeserializeObject<RechargeListView>(JsonConvert.SerializeObject(order));
    }
}
