// Stand-in for the maker's wallet back end (Go.Wallet.WcfHelper, a remote service not available here):
// credit accounts, the wallet lists, repayment-notice groups, adjustments and their SMS codes, withdrawal fee
// rates, credit bills, repayment records and the bill-detail report, over the shared in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Newtonsoft.Json;
using SoltaLin.NetFrameWork.Common.Code;
using Stubs;
using Paging = Go.Wallet.Model.Response.Paging;

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletManageHelper
    {
        public static Result AddCreditAccount(MCreditOpening model)
        {
            lock (Store.Lock)
            {
                if (Store.Wallet(model.WalletId) == null) return new Result(false, "钱包不存在");
                if (CreditStore.Account(model.WalletId) != null) return new Result(false, "该钱包已开通授信");
                if (model.CreditLimit < 0) return new Result(false, "授信额度不能小于0");
                var account = Clone(model);
                account.CreditAccountId = Store.NewNumber("C");
                account.Status = 1;
                account.CreateTime = account.UpdateTime = DateTime.Now;
                Store.Data.CreditAccounts.Add(account);
                LogFile.Write("WALLET", "AddCreditAccount", account);
                return new Result(true, "开通成功");
            }
        }

        public static Result UpdateCreditAccount(MCreditOpening model)
        {
            lock (Store.Lock)
            {
                var account = Store.Data.CreditAccounts.FirstOrDefault(a => a.WalletId == model.WalletId && a.CreditAccountId == model.CreditAccountId);
                if (account == null) return new Result(false, "授信账户不存在");
                if (model.CreditLimit < CreditStore.Used(account.WalletId, DateTime.Now)) return new Result(false, "授信额度不能小于已用额度");
                account.CreditLimit = model.CreditLimit;
                account.CreateBillType = model.CreateBillType;
                account.RepaymentDays = model.RepaymentDays;
                account.LateFeeRate = model.LateFeeRate;
                account.BizTypes = model.BizTypes;
                account.Remark = model.Remark;
                account.Operation = model.Operation;
                account.UpdateTime = DateTime.Now;
                return new Result(true, "修改成功");
            }
        }

        public static Result UpdateFreezeStatus(MFreezeStatus model)
        {
            lock (Store.Lock)
            {
                var account = Store.Data.CreditAccounts.FirstOrDefault(a => a.WalletId == model.WalletId && a.CreditAccountId == model.CreditAccountId);
                if (account == null) return new Result(false, "授信账户不存在");
                account.Status = model.IsFreeze ? 2 : 1;
                account.Operation = model.Operation;
                account.UpdateTime = DateTime.Now;
                return new Result(true, model.IsFreeze ? "冻结成功" : "解冻成功");
            }
        }

        public static MCreditOpening QueryCreditOpeningById(string walletId, string creditAccountId)
        {
            lock (Store.Lock)
            {
                var account = Store.Data.CreditAccounts.FirstOrDefault(a => a.WalletId == walletId && a.CreditAccountId == creditAccountId);
                if (account == null) return null;
                var view = Clone(account);
                view.OutAccount = Store.Wallet(walletId)?.OutAccount;
                view.UseCreditLimit = CreditStore.Used(walletId, DateTime.Now);
                return view;
            }
        }

        public static MWalletPagedResult<MWalletListView> QueryMWalletListViews(QueryWalletCondition condition) => WalletList<MWalletListView>(condition);

        public static MWalletPagedResult<MWalletListViewV2> QueryMWalletListViewsV2(QueryWalletConditionV2 condition) => WalletList<MWalletListViewV2>(condition);

        /// <summary>Every wallet (or those of the given accounts) with its credit account; OutAccountName is the owner's login.</summary>
        static MWalletPagedResult<T> WalletList<T>(QueryWalletConditionV2 condition) where T : MWalletListView, new()
        {
            lock (Store.Lock)
            {
                var rows = Store.Data.Wallets.Where(w => condition.OutAccounts == null || condition.OutAccounts.Contains(w.OutAccount)).Select(w =>
                {
                    var account = CreditStore.Account(w.ID);
                    return new T
                    {
                        WalletId = w.ID, OutAccount = w.OutAccount, OutAccountName = CreditStore.Owner(w)?.LoginID, LinkMan = w.LinkMan,
                        Balance = w.AvailableBalance, FreezeBalance = w.FreezeBalance, CreditAccountId = account?.CreditAccountId,
                        CreditAccountStatus = account?.Status ?? 0, CreditLimit = account?.CreditLimit ?? 0,
                        UseCreditLimit = account == null ? 0 : CreditStore.Used(w.ID, DateTime.Now), Remark = account?.Remark
                    };
                });
                return new MWalletPagedResult<T> { IsSuccessed = true, Message = "查询成功", Data = Page(rows, condition.Paging), Paging = condition.Paging };
            }
        }

        public static List<MCreditOutAccount> GetOutAcountList()
        {
            lock (Store.Lock)
                return Store.Data.CreditAccounts.Select(a => Store.Wallet(a.WalletId)).Where(w => w != null)
                    .Select(w => new MCreditOutAccount { WalletId = w.ID, OutAccount = w.OutAccount }).ToList();
        }

        /// <summary>All groups, or (walletIds given) those holding any of these wallets.</summary>
        public static List<EditorRepaymentNotify> GetRepaymentNotifyGroupList(List<string> walletIds)
        {
            lock (Store.Lock)
                return Store.Data.RepaymentNotifies.Where(g => walletIds == null || g.WalletIds.Intersect(walletIds).Any()).Select(Clone).ToList();
        }

        public static Result CreateRepayment(EditorRepaymentNotify model)
        {
            lock (Store.Lock)
            {
                if (string.IsNullOrWhiteSpace(model.GroupName)) return new Result(false, "分组名称不能为空");
                var group = Clone(model);
                group.GroupId = Store.NewNumber("G");
                group.WalletIds = group.WalletIds ?? new List<string>();
                group.OperateTime = DateTime.Now;
                Store.Data.RepaymentNotifies.Add(group);
                return new Result(true, "添加成功");
            }
        }

        public static Result UpdateRepayment(EditorRepaymentNotify model)
        {
            lock (Store.Lock)
            {
                var index = Store.Data.RepaymentNotifies.FindIndex(g => g.GroupId == model.GroupId);
                if (index < 0) return new Result(false, "分组不存在");
                if (string.IsNullOrWhiteSpace(model.GroupName)) return new Result(false, "分组名称不能为空");
                var group = Clone(model);
                group.WalletIds = group.WalletIds ?? new List<string>();
                group.OperateTime = DateTime.Now;
                Store.Data.RepaymentNotifies[index] = group;
                return new Result(true, "修改成功");
            }
        }

        public static Result DeleteRepayment(string groupId)
        {
            lock (Store.Lock)
                return Store.Data.RepaymentNotifies.RemoveAll(g => g.GroupId == groupId) > 0 ? new Result(true, "删除成功") : new Result(false, "分组不存在");
        }

        public static EditorRepaymentNotify GetRepaymentNotifyDetails(string groupId)
        {
            lock (Store.Lock) return Clone(Store.Data.RepaymentNotifies.FirstOrDefault(g => g.GroupId == groupId));
        }

        public static Result<CreditAccountView> GetCreditInfoByWalletId(string walletId)
        {
            lock (Store.Lock)
            {
                var account = CreditStore.Account(walletId);
                if (account == null) return new Result<CreditAccountView>(false, "未开通授信");
                var unpaid = CreditStore.Bills(account).Where(b => b.BillLeftAmount > 0).ToList();
                var used = CreditStore.Used(walletId, DateTime.Now);
                return new Result<CreditAccountView>(true, "查询成功", new CreditAccountView
                {
                    WalletId = walletId, CreditAccountId = account.CreditAccountId, Status = account.Status, CreditLimit = account.CreditLimit,
                    UseCreditLimit = used, AvailableCredit = account.CreditLimit - used, UnpaidAmount = unpaid.Sum(b => b.BillLeftAmount),
                    NextRepaymentDate = unpaid.Select(b => (DateTime?)b.LastRepaymentDate).Min(), IsOverdue = unpaid.Any(b => b.OverdueDay > 0)
                });
            }
        }

        /// <summary>Sends a code to the phone for this wallet and purpose (the outbox holds it).</summary>
        public static MWalletResult SendSmsCode(string walletId, string phone, SmsType type, MWalletOperation operation, string amount)
        {
            if (string.IsNullOrEmpty(phone)) return new MWalletResult { IsSuccessed = false, Message = "手机号不能为空" };
            if (Store.Wallet(walletId) == null) return new MWalletResult { IsSuccessed = false, Message = "钱包不存在" };
            SmsOutbox.Send(phone, type + ":" + walletId);
            LogFile.Write("SMS", "SendSmsCode", walletId, phone, type, amount);
            return new MWalletResult { IsSuccessed = true, Message = "发送成功" };
        }

        public static MWalletResult GetPhoneVerify(string walletId, string phone, string code, MWalletOperation operation, int type) =>
            SmsOutbox.Check(phone, (SmsType)type + ":" + walletId, code)
                ? new MWalletResult { IsSuccessed = true, Message = "验证成功" }
                : new MWalletResult { IsSuccessed = false, Message = "验证码错误" };

        /// <summary>Adjusts a wallet's cash: up moves money in from outside, down moves it out (business code 5, 调账).</summary>
        public static MWalletResult Adjust(MAdjustInfo model)
        {
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(model.WalletId);
                if (wallet == null) return new MWalletResult { IsSuccessed = false, Message = "钱包不存在" };
                if (wallet.Status == WalletStatus.Forbidden) return new MWalletResult { IsSuccessed = false, Message = "钱包已停用" };
                if (model.Amount == 0) return new MWalletResult { IsSuccessed = false, Message = "调账金额不能为0" };
                var trade = model.Amount > 0 ? Store.Move(null, wallet.ID, model.Amount, 5, model.Remark) : Store.Move(wallet.ID, null, -model.Amount, 5, model.Remark);
                if (trade == null) return new MWalletResult { IsSuccessed = false, Message = "余额不足" };
                trade.SubBusinessCode = model.SubBusinessCode;
                trade.BusinessDescription = model.BusinessDescription;
                trade.Operator = model.Operation?.OperatorLoginId;
                return new MWalletResult { IsSuccessed = true, Message = "调账成功" };
            }
        }

        public static MWalletPagedResult<QueAdustsMod> QueAdjusts(QueAdustsParam param)
        {
            lock (Store.Lock)
            {
                var rows = Store.Data.Trades.AsEnumerable().Reverse().Where(t => t.BusinessCode == 5).Select(t =>
                {
                    var wallet = Store.Wallet(t.PayeeWalletId ?? t.PayWalletId);
                    return new QueAdustsMod
                    {
                        TradeDateTime = t.TradeTime, TradeNo = t.TradeNo, WalletID = wallet?.ID, OutAccountName = CreditStore.Owner(wallet)?.LoginID,
                        LinkMan = wallet?.LinkMan, Amount = t.PayeeWalletId != null ? t.Amount : -t.Amount, Remark = t.Remark
                    };
                }).Where(r => (string.IsNullOrEmpty(param.WalletId) || r.WalletID == param.WalletId)
                    && (param.StartTime == null || r.TradeDateTime >= param.StartTime) && (param.EndTime == null || r.TradeDateTime <= param.EndTime))
                  .OrderByDescending(r => r.TradeDateTime);
                return new MWalletPagedResult<QueAdustsMod> { IsSuccessed = true, Message = "查询成功", Data = Page(rows, param.PageInfo), Paging = param.PageInfo };
            }
        }

        public static Result SetWithdrawExtraRate(string walletId, decimal rate, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(walletId);
                if (wallet == null) return new Result(false, "钱包不存在");
                if (rate < 0 || rate >= 1) return new Result(false, "费率须在0到1之间");
                wallet.WithdrawExtraRate = rate;
                LogFile.Write("WALLET", "SetWithdrawExtraRate", walletId, rate, operation);
                return new Result(true, "设置成功");
            }
        }

        public static MWalletPagedResult<CreditBillQueMod> CreditBillList2(string json)
        {
            var filter = JsonConvert.DeserializeObject<CreditBillQueParam>(json);
            lock (Store.Lock)
                return new MWalletPagedResult<CreditBillQueMod> { IsSuccessed = true, Message = "查询成功", Data = Page(Bills(filter), filter.PageInfo), Paging = filter.PageInfo };
        }

        public static MWalletResult<PageCreditBillView> CreditBillList(PageCreditBillView view)
        {
            lock (Store.Lock)
            {
                var result = Clone(view);
                result.Data = Page(Bills(view), result.PageInfo = result.PageInfo ?? new Paging());
                return new MWalletResult<PageCreditBillView> { IsSuccessed = true, Message = "查询成功", Result = result };
            }
        }

        /// <summary>Bills of every credit account, filtered by wallet (when given), owner, status and bill date; newest first.</summary>
        static IEnumerable<CreditBillQueMod> Bills(CreditBillView filter) =>
            Store.Data.CreditAccounts.Where(a => string.IsNullOrEmpty(filter.WalletId) || a.WalletId == filter.WalletId).SelectMany(CreditStore.Bills)
                .Where(b => (string.IsNullOrEmpty(filter.UserName) || (b.UserName ?? "").Contains(filter.UserName))
                    && (string.IsNullOrEmpty(filter.LoginID) || b.LoginID == filter.LoginID) && (filter.BillStatus == null || b.BillStatus == filter.BillStatus)
                    && (filter.CreateTimeBegin == null || b.BillCreateTime >= filter.CreateTimeBegin) && (filter.CreateTimeEnd == null || b.BillCreateTime <= filter.CreateTimeEnd))
                .OrderByDescending(b => b.BillCreateTime).ToList();

        public static MWalletResult<PageCreditRepaymentRecordView> CreditRefundRecord(PageCreditRepaymentRecordView view)
        {
            lock (Store.Lock)
            {
                var result = Clone(view);
                var rows = Store.Data.CreditRepayments.Where(r => (string.IsNullOrEmpty(view.WalletId) || r.WalletId == view.WalletId) && (string.IsNullOrEmpty(view.BillNo) || r.BillNo == view.BillNo))
                    .OrderByDescending(r => r.RepaymentTime);
                result.Data = Page(rows, result.PageInfo = result.PageInfo ?? new Paging());
                return new MWalletResult<PageCreditRepaymentRecordView> { IsSuccessed = true, Message = "查询成功", Result = result };
            }
        }

        /// <summary>One row per wallet side of each trade (+ received, − paid), with cash and available credit after it, and totals.</summary>
        public static MWalletPagedResult<MBillDetailView2> QueryUserBillDetail(string json)
        {
            var filter = JsonConvert.DeserializeObject<BillDetailCondition2>(json);
            lock (Store.Lock)
            {
                var rows = Store.Data.Trades.AsEnumerable().Reverse().Where(t => (filter.StartTime == null || t.TradeTime >= filter.StartTime) && (filter.EndTime == null || t.TradeTime <= filter.EndTime)
                        && (filter.BusinessCode == null || t.BusinessCode == filter.BusinessCode) && (string.IsNullOrEmpty(filter.TradeNo) || t.TradeNo == filter.TradeNo))
                    .SelectMany(t => new[] { t.PayWalletId, t.PayeeWalletId }.Where(id => id != null && (string.IsNullOrEmpty(filter.WalletId) || id == filter.WalletId)).Select(id => BillRow(t, Store.Wallet(id))))
                    .Where(r => r != null).OrderByDescending(r => r.TradeTime).ToList();
                var total = new MBillDetailTotalView { Count = rows.Count, InCome = rows.Where(r => r.TradeAmount > 0).Sum(r => r.TradeAmount), Expenditure = -rows.Where(r => r.TradeAmount < 0).Sum(r => r.TradeAmount) };
                return new MWalletPagedResult<MBillDetailView2> { IsSuccessed = true, Message = "查询成功", Data = Page(rows, filter.Paging), Paging = filter.Paging, TotalView = total };
            }
        }

        static MBillDetailView2 BillRow(TradeRow trade, MWallet wallet)
        {
            if (wallet == null) return null;
            var income = trade.PayeeWalletId == wallet.ID;
            return new MBillDetailView2
            {
                BusinessCode = trade.BusinessCode, TradeTime = trade.TradeTime, TradeType = income ? "收入" : "支出", TradeNo = trade.TradeNo,
                TradeAmount = income ? trade.Amount : -trade.Amount, PayWalletBalance = CreditStore.BalanceAt(wallet, trade.TradeTime),
                CreditBalance = CreditStore.CreditBalance(wallet.ID, trade.TradeTime),
                PayChannel = !income && trade.CreditAmount > 0 ? "授信" : "余额", BusinessDescription = trade.BusinessDescription, Remark = trade.Remark,
                PayWalletId = wallet.ID, UserId = CreditStore.Owner(wallet)?.LoginID, UserName = wallet.Name
            };
        }

        /// <summary>One page (PageIndex from 1; 0 is the first page), filling the paging's row and page counts.</summary>
        static List<T> Page<T>(IEnumerable<T> rows, Paging paging)
        {
            var page = Store.Page(rows, Math.Max(1, paging?.PageIndex ?? 1), paging?.PageSize ?? 0, out var total);
            if (paging != null)
            {
                paging.RowsCount = total;
                paging.PageCount = paging.PageSize > 0 ? (total + paging.PageSize - 1) / paging.PageSize : 1;
            }
            return page;
        }

        static T Clone<T>(T value) where T : class => value == null ? null : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
    }
}
