// Stand-in for the maker's wallet back end (Go.Wallet.WcfHelper, a remote service not available here):
// payment (withdraw) accounts, the pay password, and withdrawals over the shared store (Stubs.Store).
// A withdrawal freezes the amount and its fee (the amount × the wallet's WithdrawExtraRate); an approved one
// is paid out and the fee taken through Store.Move (business code 3), a rejected one is unfrozen.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Enums;
using Go.Wallet.Model.Query;
using Go.Wallet.Model.Request;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using SoltaLin.NetFrameWork.Common.Code;
using Stubs;
using Paging = Go.Wallet.Model.Response.Paging;

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletManageHelper
    {
        public static MWithdrawAccountsView QueryWithdrawAccounts(string outAccountId)
        {
            lock (Store.Lock) return WithdrawAccounts(Store.Data.Wallets.FirstOrDefault(w => w.OutAccount == outAccountId));
        }

        public static MWithdrawAccountsView QueryWithdrawAccounts2(string walletId)
        {
            lock (Store.Lock) return WithdrawAccounts(Store.Wallet(walletId));
        }

        static MWithdrawAccountsView WithdrawAccounts(MWallet wallet) => wallet == null ? null : new MWithdrawAccountsView
        {
            WalletId = wallet.ID,
            OutAccount = wallet.OutAccount,
            AvailableBalance = wallet.AvailableBalance,
            FreezeBalance = wallet.FreezeBalance,
            Phone = wallet.Cellphone,
            Accounts = Store.Data.PaymentAccounts.Where(a => a.WalletId == wallet.ID && a.InOrOut == InOrOut.Out).ToList()
        };

        public static MWalletResult<string> BindPaymentAccount(string walletId, PaymentType type, string account, string accountName, InOrOut inOrOut, MWalletOperation operation, int branchBankInfoId = 0)
        {
            lock (Store.Lock)
            {
                if (Store.Wallet(walletId) == null) return new MWalletResult<string> { IsSuccessed = false, Message = "钱包不存在" };
                var row = Store.Data.PaymentAccounts.FirstOrDefault(a => a.WalletId == walletId && a.PaymentType == type && a.Account == account && a.InOrOut == inOrOut);
                if (row == null)
                {
                    row = new MPaymentAccountView { Id = Store.NewNumber("PA"), WalletId = walletId, PaymentType = type, Account = account, InOrOut = inOrOut };
                    Store.Data.PaymentAccounts.Add(row);
                }
                row.AccountName = accountName;
                SetBranch(row, branchBankInfoId);
                if (inOrOut == InOrOut.Out) MarkWithdrawAccount(row);
                LogFile.Write("WALLET", "BindPaymentAccount", row, operation);
                return new MWalletResult<string> { IsSuccessed = true, Message = "绑定成功", Result = row.Id };
            }
        }

        public static MWalletResult<string> SetPaymentAccount(string walletId, string paymentAccountId, string account, string accountName, bool isWithdrawAccount, MWalletOperation operation, int branchBankInfoId = 0)
        {
            lock (Store.Lock)
            {
                var row = Store.Data.PaymentAccounts.FirstOrDefault(a => a.Id == paymentAccountId && a.WalletId == walletId);
                if (row == null) return new MWalletResult<string> { IsSuccessed = false, Message = "支付账号不存在" };
                row.Account = account;
                row.AccountName = accountName;
                SetBranch(row, branchBankInfoId);
                if (isWithdrawAccount) MarkWithdrawAccount(row);
                LogFile.Write("WALLET", "SetPaymentAccount", row, operation);
                return new MWalletResult<string> { IsSuccessed = true, Message = "设置成功", Result = row.Id };
            }
        }

        static void SetBranch(MPaymentAccountView row, int branchBankInfoId)
        {
            var branch = Store.Data.Branches.FirstOrDefault(b => b.BranchId == branchBankInfoId);
            if (branch == null) return;
            row.BranchBankInfoId = branch.BranchId;
            row.BankName = Store.Data.Banks.FirstOrDefault(b => b.BankId == branch.BankId)?.BankName;
        }

        /// <summary>One withdraw account a wallet and payment type.</summary>
        static void MarkWithdrawAccount(MPaymentAccountView row)
        {
            foreach (var other in Store.Data.PaymentAccounts.Where(a => a.WalletId == row.WalletId && a.PaymentType == row.PaymentType))
                other.IsWithdrawAccount = other == row;
        }

        /// <summary>By the 18-character wallet id or by the account code ("S42").</summary>
        static MWallet WalletByIdOrOutAccount(string id) => Store.Wallet(id) ?? Store.Data.Wallets.FirstOrDefault(w => w.OutAccount == id);

        static string PasswordHash(string walletId, string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(walletId + ":" + password)));
        }

        public static Result SetWalletPayPassword(string walletIdOrOutAccount, string payPassword)
        {
            lock (Store.Lock)
            {
                var wallet = WalletByIdOrOutAccount(walletIdOrOutAccount);
                if (wallet == null) return new Result(false, "钱包不存在");
                if (string.IsNullOrEmpty(payPassword) || payPassword.Length < 4 || payPassword.Length > 6) return new Result(false, "支付密码须为4-6位");
                Store.Data.PayPasswords[wallet.ID] = PasswordHash(wallet.ID, payPassword);
                LogFile.Write("WALLET", "SetWalletPayPassword", wallet.ID);
                return new Result(true, "设置成功");
            }
        }

        public static Result<bool> ValidatePayPassword(string walletIdOrOutAccount, string payPassword)
        {
            lock (Store.Lock)
            {
                var wallet = WalletByIdOrOutAccount(walletIdOrOutAccount);
                if (wallet == null) return new Result<bool>(false, "钱包不存在");
                if (!Store.Data.PayPasswords.TryGetValue(wallet.ID, out var hash)) return new Result<bool>(false, "未设置支付密码");
                return new Result<bool>(true, "校验完成", hash == PasswordHash(wallet.ID, payPassword));
            }
        }

        public static MWalletResult<string> WithdrawCash(MWithdrawCashInfo info)
        {
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(info.WalletId);
                var fee = wallet == null ? 0 : Math.Round(info.Amount * wallet.WithdrawExtraRate, 2);
                string fail = wallet == null ? "钱包不存在"
                    : wallet.Status == WalletStatus.Forbidden ? "您的钱包已被停用，请联系您的上级"
                    : !Store.Data.PayPasswords.TryGetValue(wallet.ID, out var hash) ? "未设置支付密码"
                    : hash != PasswordHash(wallet.ID, info.PaymentPassword) ? "支付密码错误"
                    : info.Amount <= 0 ? "提现金额必须大于0"
                    : wallet.AvailableBalance < info.Amount + fee ? "可用余额不足"
                    : string.IsNullOrEmpty(info.PayeeAccount) ? "收款账号不能为空" : null;
                if (fail != null) return new MWalletResult<string> { IsSuccessed = false, Message = fail };
                wallet.AvailableBalance -= info.Amount + fee;
                wallet.FreezeBalance += info.Amount + fee;
                var owner = wallet.UserID > 0 ? Store.User(wallet.UserID) : Store.Data.Users.FirstOrDefault(u => u.CompanyID == wallet.CompanyID && u.IsAdmin);
                var order = new WithdrawCashListView
                {
                    TradeNo = Store.NewNumber("W"), WalletId = wallet.ID, OutAccount = wallet.OutAccount, ApplyDateTime = DateTime.Now,
                    PayeeType = info.PaymentType == PaymentType.ChannelAlipayUser ? PaymentType.Alipay : info.PaymentType == PaymentType.WeiXinWithdraw ? PaymentType.Weixin : PaymentType.BankCard, WithDrawChannel = info.WithDrawChannel, PayeeAccount = info.PayeeAccount, PayeeAccountName = info.PayeeAccountName,
                    PaymentAccountId = info.PaymentAccountId, Amount = info.Amount, SubBusinessCode = info.SubBusinessCode, Images = info.Images,
                    Status = ApplyStatus.Waiting, Remark = info.Remark, ApplicantsName = owner?.UserName ?? wallet.Name, OutLoginId = owner?.LoginID ?? wallet.OutAccount
                };
                Store.Data.Withdraws.Add(order);
                Store.Data.WithdrawFees[order.TradeNo] = fee;
                LogFile.Write("WALLET", "WithdrawCash", order.TradeNo, wallet.ID, info.Amount);
                return new MWalletResult<string> { IsSuccessed = true, Message = "申请提现成功，等待审核处理", Result = order.TradeNo };
            }
        }

        public static MWalletPagedResult<WithdrawCashListView> QueryWithdrawCashList(QueryWithdrawCondition condition)
        {
            lock (Store.Lock)
            {
                var rows = Store.Data.Withdraws.Where(w => (condition.IsPlatform || w.WalletId == condition.WalletId)
                        && (condition.UserIdList == null || condition.UserIdList.Contains(w.OutAccount))
                        && (string.IsNullOrEmpty(condition.TradeNo) || w.TradeNo == condition.TradeNo)
                        && (condition.Status == null || w.Status == condition.Status)
                        && (condition.StartTime == null || w.ApplyDateTime >= condition.StartTime)
                        && (condition.EndTime == null || w.ApplyDateTime <= condition.EndTime))
                    .OrderByDescending(w => w.ApplyDateTime);
                var paging = condition.Paging ?? new Paging();
                return new MWalletPagedResult<WithdrawCashListView> { IsSuccessed = true, Message = "查询成功", Data = Page(rows, paging), Paging = paging };
            }
        }

        public static Result HandleWithdrawCash(MWithdrawCashAuditInfo audit)
        {
            lock (Store.Lock)
            {
                var order = Store.Data.Withdraws.FirstOrDefault(w => w.TradeNo == audit.TradeNo);
                if (order == null) return new Result(false, "提现申请不存在");
                if (order.Status != ApplyStatus.Waiting) return new Result(false, "该提现申请已处理");
                if (audit.Status != ApplyStatus.Approved && audit.Status != ApplyStatus.DisApproved) return new Result(false, "审核状态错误");
                var wallet = Store.Wallet(order.WalletId);
                var fee = Store.Data.WithdrawFees[order.TradeNo];
                wallet.FreezeBalance -= order.Amount + fee;
                wallet.AvailableBalance += order.Amount + fee;
                if (audit.Status == ApplyStatus.Approved)
                {
                    Store.Move(wallet.ID, null, order.Amount, 3, "提现", order.TradeNo);
                    Store.Move(wallet.ID, null, fee, 3, "提现手续费");
                    order.OuterTradeNo = Store.NewNumber("P");
                }
                order.Status = audit.Status;
                order.AuditRemark = audit.AuditRemark;
                order.AuditDateTime = DateTime.Now;
                order.OperatorName = audit.Operation?.OperatorName;
                LogFile.Write("WALLET", "HandleWithdrawCash", audit);
                return new Result(true, "审核成功");
            }
        }

        public static Result WithdrawCashRemark(string tradeNo, string remark)
        {
            lock (Store.Lock)
            {
                var order = Store.Data.Withdraws.FirstOrDefault(w => w.TradeNo == tradeNo);
                if (order == null) return new Result(false, "提现申请不存在");
                order.Remark = remark;
                return new Result(true, "备注成功");
            }
        }
    }
}
