/*
 * Factory for the two timer kinds. By default ActionTimer repeats automatically and neither timer
 * applies an hour, minute or second filter, so every tick runs the callback.
 */
using System;

namespace Go.Wallet.Api.Common
{
    public class TimerHelper
    {
        public static ActionTimer CreateActionTimer(Action action, double interval, bool isAutoReset = true, int? hour = null, int? minute = null, int? second = null)
        {
            return new ActionTimer(action, interval, isAutoReset, hour, minute, second);
        }

        public static FunctionTimer CreateFunctionTimer(Func<bool> func, double interval, int? hour = null, int? minute = null, int? second = null)
        {
            return new FunctionTimer(func, interval, hour, minute, second);
        }
    }
}
