// Stand-in for the maker's wallet trading back end (Go.Wallet.WcfHelper.WalletHelper, a remote service
// not available here): refund applications against the trades of the shared store (Stubs.Store).
using System;
using System.Linq;
using Go.Wallet.Model.View;
using Newtonsoft.Json;
using SoltaLin.NetFrameWork.Common.Code;
using Stubs;

namespace Go.Wallet.WcfHelper
{
    public static partial class WalletHelper
    {
        public static Result RefundApplyingByJsonStr(string json) => ApplyRefund(JsonConvert.DeserializeObject<MRefundApplyingParam>(json), false);

        public static Result ProfitRefundApplyingByJsonStr(string json) => ApplyRefund(JsonConvert.DeserializeObject<MProfitRefundApplyParam>(json), true);

        static Result ApplyRefund(MRefundApplyingParam param, bool profit)
        {
            lock (Store.Lock)
            {
                // The applying wallet must be a side of the trade.
                var trade = Store.Data.Trades.FirstOrDefault(t => t.TradeNo == param.TradeNo && (t.PayWalletId == param.WalletId || t.PayeeWalletId == param.WalletId));
                if (trade == null) return new Result(false, "交易不存在");
                if (param.Amount <= 0) return new Result(false, "退款金额必须大于0");
                var pending = Store.Data.Refunds.Where(r => r.TradeNo == trade.TradeNo && r.Status == 0).Sum(r => r.Amount);
                if (param.Amount > trade.Amount - trade.Refunded - pending) return new Result(false, "退款金额超过可退金额");
                var refund = new RefundRow { RefundNo = Store.NewNumber("RF"), TradeNo = trade.TradeNo, Amount = param.Amount, Reason = param.Reason, Profit = profit, ApplyTime = DateTime.Now };
                Store.Data.Refunds.Add(refund);
                return new Result(true, "申请成功") { ErrorCode = 0 };
            }
        }
    }
}
