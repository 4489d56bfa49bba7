/*
 * Checks a recharge request and returns a Result whose IsSucceed is true only when every check
 * passes. The checks run in a fixed order, and the first failure returns at once with its message.
 */
using SoltaLin.NetFrameWork.Common.Code;
using Go.Wallet.Api.Models;
using Newtonsoft.Json.Linq;
using System.Web;

namespace Go.Wallet.Api.Common
{
    /// <summary>
    /// 充值操作数据验证
    /// </summary>
    public class Validate
    {
        internal static Result CheckMRechargeInfoParam(RechargeParam param)
        {
            Result result = new Result();
            // Starts as failed, so each early return reports failure and only the end sets
            // success.
            result.IsSucceed = false;

            if (param == null)
            {
                result.Message = "参数错误";
                return result;
            }
            else if (param.Amount <= 0)
            {
                // Zero or negative Amount fails here; with Amount 0 and empty account fields, only
                // this message is returned.
                result.Message = "充值金额必须大于0！";
                return result;
            }
            else if (string.IsNullOrWhiteSpace(param.PaymentAccount))
            {
                result.Message = "付款账号不能为空！";
                return result;
            }
            else if (string.IsNullOrWhiteSpace(param.PaymentAccountName))
            {
                result.Message = "付款账号姓名不能为空！";
                return result;
            }
            else if (string.IsNullOrWhiteSpace(param.ReceivablesId))
            {
                result.Message = "收款账号不能为空！";
                return result;
            }

            result.IsSucceed = true;
            return result;
        }
    }
}
