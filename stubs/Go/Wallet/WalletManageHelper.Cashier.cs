// Stand-in for the maker's wallet back end (Go.Wallet.WcfHelper, a remote service not available here):
// wallet keys, bills and pay records read from the trades of the store, the wallet's assets view,
// payment accounts and the pay password (the last two as the withdraw area keeps them).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Newtonsoft.Json;
using SoltaLin.NetFrameWork.Common.Code;
using RSA = SoltaLin.NetFrameWork.Common.Encrypt.RSA;
using SoltaLin.NetFrameWork.Enum;
using Stubs;
using Paging = Go.Wallet.Model.Response.Paging;

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletManageHelper
    {
        /// <summary>
        /// Checks the signed {AppId, IsPartner, WalletId, Sign}, then opens a wallet session: a new key whose
        /// hash {WalletId, CompanyID, Type, IsPartner, Source} is written to the wallet store (redisWalletConfiguration)
        /// for the minutes of WebchatBusiness_Wallet_WebUrlExpirationTime. Returns the front end's URL holding the key.
        /// </summary>
        public static Result<MWalletUrl> GetWalletUrl(string json)
        {
            var param = JsonConvert.DeserializeObject<MUrlParam>(json ?? "");
            if (param == null) return new Result<MWalletUrl>(false, "参数错误");
            var sign = param.Sign;
            param.Sign = "";
            if (sign != RSA.RSASign(param, ConfigurationManager.AppSettings["WxShopAppPriKey"])) return new Result<MWalletUrl>(false, "签名错误");
            MWallet wallet;
            lock (Store.Lock) wallet = Store.Wallet(param.WalletId);
            if (wallet == null) return new Result<MWalletUrl>(false, "钱包不存在");
            if (wallet.Status == WalletStatus.Forbidden) return new Result<MWalletUrl>(false, "您的钱包已被停用，请联系您的上级");
            var minutes = double.Parse((string)RedisConnections.Database("redisStringConfiguration").StringGet("WebchatBusiness_Wallet_WebUrlExpirationTime") ?? "30");
            var key = Guid.NewGuid().ToString("N");
            var db = RedisConnections.Database("redisWalletConfiguration");
            db.HashSet(key, new[]
            {
                new StackExchange.Redis.HashEntry("WalletId", wallet.ID), new StackExchange.Redis.HashEntry("CompanyID", wallet.CompanyID),
                new StackExchange.Redis.HashEntry("Type", wallet.UserID > 0 ? 1 : 0), new StackExchange.Redis.HashEntry("IsPartner", param.IsPartner),
                new StackExchange.Redis.HashEntry("Source", param.AppId)
            });
            db.KeyExpire(key, TimeSpan.FromMinutes(minutes));
            LogFile.Write("WALLET", "GetWalletUrl", wallet.ID, key);
            return new Result<MWalletUrl>(true, "获取成功", new MWalletUrl { Url = "/wallet/#/index?key=" + key });
        }

        /// <summary>The trade of a trade number, or of an order (its key or order number).</summary>
        public static MWalletResult<object> QueryBaseTradeInfo(string data, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                var order = Store.Data.PreOrders.FirstOrDefault(o => o.Key == data || o.OrderNo == data);
                var trade = Store.Data.Trades.FirstOrDefault(t => t.TradeNo == data || (order != null && t.TradeNo == order.TradeNo));
                if (trade == null && order == null) return new MWalletResult<object> { IsSuccessed = false, Message = "交易不存在" };
                return new MWalletResult<object>
                {
                    IsSuccessed = true, Message = "查询成功",
                    Result = new { TradeNo = trade?.TradeNo, OrderNo = order?.OrderNo ?? trade?.OutOrderNo, Amount = trade?.Amount ?? order.Amount, trade?.PayChannel, TradeTime = trade?.TradeTime, Status = trade == null ? "待支付" : "已支付" }
                };
            }
        }

        static IEnumerable<TradeRow> TradesOf(string walletId) => Store.Data.Trades.Where(t => walletId != null && (t.PayWalletId == walletId || t.PayeeWalletId == walletId));

        static List<MBillSummaryView> Summary(string walletId, DateTime from, DateTime to, int summaryType)
        {
            lock (Store.Lock)
                return TradesOf(walletId).Where(t => t.TradeTime >= from && t.TradeTime < to)
                    .GroupBy(t => summaryType == 1 ? new DateTime(t.TradeTime.Year, t.TradeTime.Month, 1) : t.TradeTime.Date)
                    .OrderBy(g => g.Key)
                    .Select(g => new MBillSummaryView { Date = g.Key, InCome = g.Where(t => t.PayeeWalletId == walletId).Sum(t => t.Amount), Expenditure = g.Where(t => t.PayWalletId == walletId).Sum(t => t.Amount) })
                    .ToList();
        }

        /// <summary>Per day of the month of time (summary type 0) or per month of its year (1).</summary>
        public static List<MBillSummaryView> QueryBillSummary(string walletId, DateTime time, int summaryType)
        {
            var from = summaryType == 1 ? new DateTime(time.Year, 1, 1) : new DateTime(time.Year, time.Month, 1);
            return Summary(walletId, from, summaryType == 1 ? from.AddYears(1) : from.AddMonths(1), summaryType);
        }

        /// <summary>Per day (summary type 0) or month (1) from the day of start to the end of the day of end.</summary>
        public static List<MBillSummaryView> QueryBillSummaryV3(string walletId, DateTime start, DateTime end, int summaryType) =>
            Summary(walletId, start.Date, end.Date.AddDays(1), summaryType);

        public static MWalletPagedResult<MBillDetailView> QueryBillDetail(BillDetailCondition condition)
        {
            lock (Store.Lock)
            {
                var walletId = condition?.WalletId;
                var wallet = Store.Wallet(walletId);
                if (wallet == null) return new MWalletPagedResult<MBillDetailView> { IsSuccessed = false, Message = "钱包不存在", Paging = condition?.Paging ?? new Paging(), Data = new List<MBillDetailView>() };
                var rows = TradesOf(walletId).Where(t => (condition.StartTime == null || t.TradeTime >= condition.StartTime) && (condition.EndTime == null || t.TradeTime < condition.EndTime.Value.Date.AddDays(1))
                        && (condition.BusinessCode == null || condition.BusinessCode <= 0 || t.BusinessCode == condition.BusinessCode) && (string.IsNullOrEmpty(condition.TradeNo) || t.TradeNo == condition.TradeNo))
                    .OrderByDescending(t => t.TradeTime).ToList();
                var views = rows.Select(t => new MBillDetailView
                {
                    BusinessCode = t.BusinessCode, TradeTime = t.TradeTime, TradeType = t.PayeeWalletId == walletId ? "收入" : "支出", OutOrderNo = t.OutOrderNo, TradeNo = t.TradeNo,
                    TradeAmount = t.Amount, PayWalletBalance = CreditStore.BalanceAt(wallet, t.TradeTime), CreditBalance = CreditStore.CreditBalance(walletId, t.TradeTime),
                    PayChannel = t.PayChannel, BusinessDescription = t.Remark, Remark = t.Remark
                });
                var paging = condition.Paging ?? new Paging();
                return new MWalletPagedResult<MBillDetailView>
                {
                    IsSuccessed = true, Message = "查询成功", Data = Page(views, paging), Paging = paging,
                    TotalView = new MBillDetailTotalView { InCome = rows.Where(t => t.PayeeWalletId == walletId).Sum(t => t.Amount), Expenditure = rows.Where(t => t.PayWalletId == walletId).Sum(t => t.Amount), Count = rows.Count }
                };
            }
        }

        /// <summary>The bill by batch: the trades carry no batch here, so the same rows as QueryBillDetail.</summary>
        public static MWalletPagedResult<MBillDetailView> QueryBillDetailByRept(BillDetailCondition condition) => QueryBillDetail(condition);

        static List<MainOfficePayRecordView> PayRecords(MainOfficePayRecordCondition c, out Paging paging)
        {
            lock (Store.Lock)
            {
                var rows = Store.Data.Trades.Where(t => (c.IsPlatform || t.PayWalletId == c.PaymentOwnWalletId || t.PayeeWalletId == c.PaymentOwnWalletId)
                        && (c.PayeeOutAccountList == null || c.PayeeOutAccountList.Contains(Store.Wallet(t.PayeeWalletId)?.OutAccount))
                        && (c.PayBeginTime == null || t.TradeTime >= c.PayBeginTime) && (c.PayEndTime == null || t.TradeTime < c.PayEndTime.Value.Date.AddDays(1)))
                    .OrderByDescending(t => t.TradeTime)
                    .Select(t => new MainOfficePayRecordView
                    {
                        TradeTime = t.TradeTime, BusinessCode = t.BusinessCode, TradeNo = t.TradeNo, OutOrderNo = t.OutOrderNo, PayWalletId = t.PayWalletId, PayeeWalletId = t.PayeeWalletId,
                        PayeeOtherAccountName = Store.Wallet(t.PayeeWalletId)?.Name, PayeeOtherOutAccount = Store.Wallet(t.PayeeWalletId)?.OutAccount,
                        OutLoginId = Store.Data.Users.FirstOrDefault(u => u.UserID == Store.Wallet(t.PayWalletId)?.UserID && u.UserID > 0)?.LoginID,
                        TradeAmount = t.Amount, PayChannel = t.PayChannel, TradeType = t.PayeeWalletId == c.PaymentOwnWalletId ? TradeType.收入 : TradeType.支出, TradeStatus = "成功", Remark = t.Remark
                    });
                paging = c.Paging ?? new Paging();
                return Page(rows, paging);
            }
        }

        /// <summary>The trades the wallet PaymentOwnWalletId paid or received (all of them for the platform), by payee account and pay time.</summary>
        public static MWalletPagedResult<MainOfficePayRecordView> QueryMainOfficePayRecordByCondition(MainOfficePayRecordCondition condition)
        {
            if (condition == null) return new MWalletPagedResult<MainOfficePayRecordView> { IsSuccessed = false, Message = "参数错误" };
            var data = PayRecords(condition, out var paging);
            return new MWalletPagedResult<MainOfficePayRecordView> { IsSuccessed = true, Message = "查询成功", Data = data, Paging = paging };
        }

        /// <summary>The same records as an .xls workbook (NPOI): a header row, then one row a trade.</summary>
        public static Stream ExclePayRecord(MainOfficePayRecordCondition condition)
        {
            condition.Paging = new Paging { PageIndex = 1, PageSize = 0 };
            var rows = new List<string[]> { new[] { "交易日期", "钱包订单号", "业务订单号", "交易类型", "金额（元）", "支付方式", "备注" } };
            rows.AddRange(PayRecords(condition, out _).Select(r => new[] { r.TradeTime.ToString("yyyy-MM-dd HH:mm:ss"), r.TradeNo, r.OutOrderNo, r.TradeType.ToString(), r.TradeAmount.ToString("0.##"), r.PayChannel, r.Remark }));
            var workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheet = workbook.CreateSheet("交易记录");
            for (var i = 0; i < rows.Count; i++)
            {
                var row = sheet.CreateRow(i);
                for (var c = 0; c < rows[i].Length; c++) row.CreateCell(c).SetCellValue(rows[i][c]);
            }
            var stream = new MemoryStream();
            workbook.Write(stream);
            return new MemoryStream(stream.ToArray());
        }

        public static Result<AssetsView> QueryAssetsView(string walletId)
        {
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(walletId);
                if (wallet == null) return new Result<AssetsView>(false, "钱包不存在");
                return new Result<AssetsView>(true, "查询成功", new AssetsView { WalletID = wallet.ID, Phone = string.IsNullOrEmpty(wallet.Cellphone) ? null : wallet.Cellphone, Status = wallet.Status, AvailableBalance = wallet.AvailableBalance, FreezeBalance = wallet.FreezeBalance });
            }
        }

        /// <summary>Fails when the password is wrong; an empty password passes a wallet that has none yet.</summary>
        public static MWalletResult VerifyWalletPaymentPassword(string payPassword, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                var wallet = WalletByIdOrOutAccount(operation?.WalletId);
                if (wallet == null) return new MWalletResult { IsSuccessed = false, Message = "钱包不存在" };
                var ok = Store.Data.PayPasswords.TryGetValue(wallet.ID, out var hash) ? hash == PasswordHash(wallet.ID, payPassword) : string.IsNullOrEmpty(payPassword);
                return new MWalletResult { IsSuccessed = ok, Message = ok ? "支付密码正确" : "支付密码错误" };
            }
        }

        /// <summary>Resets the pay password with a code sent to the wallet's phone for SetPayPassword.</summary>
        public static MWalletResult SetWalletPaymentPassword(string walletId, string phone, string newPassword, string validateCode, MWalletOperation operation)
        {
            var wallet = WalletByIdOrOutAccount(walletId);
            if (wallet == null) return new MWalletResult { IsSuccessed = false, Message = "钱包不存在" };
            if (string.IsNullOrEmpty(phone) || phone != wallet.Cellphone) return new MWalletResult { IsSuccessed = false, Message = "手机号与钱包绑定手机号不一致" };
            if (!SmsOutbox.Check(phone, SoltaLin.NetFrameWork.Enum.SmsType.SetPayPassword.ToString(), validateCode)) return new MWalletResult { IsSuccessed = false, Message = "短信验证码错误" };
            var set = SetWalletPayPassword(wallet.ID, newPassword);
            return new MWalletResult { IsSuccessed = set.IsSucceed, Message = set.IsSucceed ? "重置成功" : set.Message };
        }

        static MPaymentAccount ToAccount(MPaymentAccountView a) => new MPaymentAccount
        {
            ID = a.Id, WalletID = a.WalletId, PaymentAccount = a.Account, AccountName = a.AccountName, BankName = a.BankName, CardType = (int)a.PaymentType,
            InOrOut = a.InOrOut, IsWithdrawAccount = a.IsWithdrawAccount, SignStatus = SignStatus.Success
        };

        /// <summary>The wallet's accounts of the card type (0 all).</summary>
        public static MWalletResult<List<MPaymentAccount>> NewQueryPaymentAccountList(MPaymentAccount filter, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                if (Store.Wallet(filter?.WalletID) == null) return new MWalletResult<List<MPaymentAccount>> { IsSuccessed = false, Message = "钱包不存在" };
                var rows = Store.Data.PaymentAccounts.Where(a => a.WalletId == filter.WalletID && (filter.CardType <= 0 || (int)a.PaymentType == filter.CardType)).Select(ToAccount).ToList();
                return new MWalletResult<List<MPaymentAccount>> { IsSuccessed = true, Message = "查询成功", Result = rows };
            }
        }

        public static MWalletResult<string> NewBindPaymentAccount(MPaymentAccount account, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                if (Store.Wallet(account?.WalletID) == null) return new MWalletResult<string> { IsSuccessed = false, Message = "钱包不存在" };
                if (string.IsNullOrWhiteSpace(account.PaymentAccount)) return new MWalletResult<string> { IsSuccessed = false, Message = "账号不能为空" };
                if (Store.Data.PaymentAccounts.Any(a => a.WalletId == account.WalletID && a.Account == account.PaymentAccount && (int)a.PaymentType == account.CardType))
                    return new MWalletResult<string> { IsSuccessed = false, Message = "该账号已绑定" };
                var row = new MPaymentAccountView { Id = Store.NewNumber("PA"), WalletId = account.WalletID, PaymentType = (PaymentType)account.CardType, Account = account.PaymentAccount, AccountName = account.AccountName, BankName = account.BankName, InOrOut = account.InOrOut };
                Store.Data.PaymentAccounts.Add(row);
                LogFile.Write("WALLET", "NewBindPaymentAccount", row, operation);
                return new MWalletResult<string> { IsSuccessed = true, Message = "绑定成功", Result = row.Id };
            }
        }

        /// <summary>Changes an account of the wallet: its number, name and bank, and makes it the withdraw account when asked.</summary>
        public static MWalletResult<string> SetPaymentAccount(MPaymentAccount account, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                var row = Store.Data.PaymentAccounts.FirstOrDefault(a => a.Id == account?.ID && a.WalletId == (account.WalletID ?? operation?.WalletId));
                if (row == null) return new MWalletResult<string> { IsSuccessed = false, Message = "支付账号不存在" };
                if (!string.IsNullOrWhiteSpace(account.PaymentAccount)) row.Account = account.PaymentAccount;
                if (!string.IsNullOrWhiteSpace(account.AccountName)) row.AccountName = account.AccountName;
                if (!string.IsNullOrWhiteSpace(account.BankName)) row.BankName = account.BankName;
                if (account.IsWithdrawAccount)
                    foreach (var other in Store.Data.PaymentAccounts.Where(a => a.WalletId == row.WalletId && a.PaymentType == row.PaymentType)) other.IsWithdrawAccount = other == row;
                LogFile.Write("WALLET", "SetPaymentAccount", row, operation);
                return new MWalletResult<string> { IsSuccessed = true, Message = "设置成功", Result = row.Id };
            }
        }

        public static MWalletResult NewSetPaymentAccount(MPaymentAccount account, MWalletOperation operation)
        {
            if (account != null) account.WalletID = operation?.WalletId;
            return SetPaymentAccount(account, operation);
        }

        public static MWalletResult DeletePaymentAccount(MPaymentAccount account, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                var removed = Store.Data.PaymentAccounts.RemoveAll(a => a.Id == account?.ID && a.WalletId == account.WalletID);
                LogFile.Write("WALLET", "DeletePaymentAccount", account?.ID, operation);
                return new MWalletResult { IsSuccessed = removed > 0, Message = removed > 0 ? "删除成功" : "支付账号不存在" };
            }
        }
    }
}
