// Stand-in for the maker's wallet back end (Go.Wallet.WcfHelper, a remote service not available here):
// wallets, banks, settings and the holiday calendar over the shared in-memory store (Stubs.Store).
using System;
using System.Linq;
using Go.Wallet.Model;
using Go.Wallet.Model.Assist;
using Go.Wallet.Model.Response;
using Go.Wallet.Model.View;
using Newtonsoft.Json;
using SoltaLin.NetFrameWork.Common.Code;
using Stubs;

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletManageHelper
    {
        public static MWallet GetWalletInfoById(string walletId)
        {
            lock (Store.Lock) return Copy(Store.Wallet(walletId));
        }

        public static MWalletResult<MWallet> QueryWalletBaseInfoByOutAccountId(string outAccountId, MWalletOperation operation)
        {
            lock (Store.Lock)
                return new MWalletResult<MWallet> { IsSuccessed = true, Result = Copy(Store.Data.Wallets.FirstOrDefault(w => w.OutAccount == outAccountId)) ?? new MWallet() };
        }

        public static MWalletResult<string> QueryCellphone(string walletId, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(walletId);
                return wallet == null
                    ? new MWalletResult<string> { IsSuccessed = false, Message = "钱包不存在" }
                    : new MWalletResult<string> { IsSuccessed = true, Message = "查询成功", Result = wallet.Cellphone };
            }
        }

        public static MWalletResult<bool> SetWalletCellphone(string walletId, string oldPhoneCode, string newPhoneCode, string phone, MWalletOperation operation)
        {
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(walletId);
                if (wallet == null) return new MWalletResult<bool> { IsSuccessed = false, Message = "钱包不存在" };
                wallet.Cellphone = phone;
                LogFile.Write("WALLET", "SetWalletCellphone", walletId, phone, operation);
                return new MWalletResult<bool> { IsSuccessed = true, Message = "设置成功", Result = true };
            }
        }

        public static Result<QueryResult<BankInfo>> GetBankInfo(int bankType, string bankName, int pageNo, int pageSize)
        {
            var rows = Store.Data.Banks.Where(b => (bankType <= 0 || b.BankType == bankType) && (string.IsNullOrEmpty(bankName) || b.BankName.Contains(bankName)));
            return new Result<QueryResult<BankInfo>>(true, "查询成功", Paged(rows, pageNo, pageSize));
        }

        public static Result<QueryResult<BranchBankInfo>> GetBranchbankInfo(int bankId, string branchName, int pageNo, int pageSize)
        {
            var rows = Store.Data.Branches.Where(b => (bankId <= 0 || b.BankId == bankId) && (string.IsNullOrEmpty(branchName) || b.BranchName.Contains(branchName)));
            return new Result<QueryResult<BranchBankInfo>>(true, "查询成功", Paged(rows, pageNo, pageSize));
        }

        public static Result InsertOrUpdate(InsertUpdateWalletExtendParam param)
        {
            lock (Store.Lock)
            {
                if (Store.Wallet(param.WalletId) == null) return new Result(false, "钱包不存在");
                Store.Data.WalletExtends.RemoveAll(e => e.WalletId == param.WalletId);
                Store.Data.WalletExtends.Add(param);
                return new Result(true, "操作成功");
            }
        }

        public static Result<InsertUpdateWalletExtendParam> QueWalletExtend(string walletId)
        {
            lock (Store.Lock)
            {
                if (Store.Wallet(walletId) == null) return new Result<InsertUpdateWalletExtendParam>(false, "钱包不存在");
                return new Result<InsertUpdateWalletExtendParam>(true, "查询成功", Store.Data.WalletExtends.FirstOrDefault(e => e.WalletId == walletId));
            }
        }

        public static Result UpdateLinkMan(string json)
        {
            var param = JsonConvert.DeserializeAnonymousType(json, new { ID = "", LinkMan = "", OldLinkMan = "", Operation = (MWalletOperation)null });
            lock (Store.Lock)
            {
                var wallet = Store.Wallet(param.ID);
                if (wallet == null) return new Result(false, "钱包不存在");
                if (!string.IsNullOrEmpty(param.OldLinkMan) && param.OldLinkMan != wallet.LinkMan) return new Result(false, "原联系人不正确");
                wallet.LinkMan = param.LinkMan;
                LogFile.Write("WALLET", "UpdateLinkMan", param);
                return new Result(true, "修改成功");
            }
        }

        public static Result<bool> JudgeVacation()
        {
            var today = DateTime.Today;
            var holiday = Store.Data.Holidays.Contains(today) || ((today.DayOfWeek == DayOfWeek.Saturday || today.DayOfWeek == DayOfWeek.Sunday) && !Store.Data.Workdays.Contains(today));
            return new Result<bool>(true, holiday ? "节假日" : "工作日", holiday);
        }

        static QueryResult<T> Paged<T>(System.Collections.Generic.IEnumerable<T> rows, int pageNo, int pageSize)
        {
            var page = Store.Page(rows, pageNo, pageSize, out var total);
            return new QueryResult<T>(new SoltaLin.NetFrameWork.Common.Code.Paging { PageIndex = pageNo, PageSize = pageSize, RowsCount = total, PageCount = pageSize > 0 ? (total + pageSize - 1) / pageSize : 1 }, page);
        }

        /// <summary>A copy, so that a caller's change reaches the store only through a helper.</summary>
        static MWallet Copy(MWallet wallet) => wallet == null ? null : JsonConvert.DeserializeObject<MWallet>(JsonConvert.SerializeObject(wallet));
    }
}
