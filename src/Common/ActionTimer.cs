/*
 * Runs an Action on a System.Timers timer whose Elapsed handler fires on a thread-pool thread.
 * Each tick invokes the action only when its signal time matches every configured hour, minute and
 * second. Exceptions from the action are logged and swallowed, and with AutoReset off the handler
 * restarts the timer so ticks keep coming.
 */
using System;
using Timers = System.Timers;

namespace Go.Wallet.Api.Common
{
    public sealed class ActionTimer
    {
        private readonly Timers.Timer _timer;
        /// <summary>
        /// Each of these three is null to match any value; a set value must equal the matching part
        /// of the tick's local signal time.
        /// </summary>
        private readonly int? _hour;
        private readonly int? _minute;
        private readonly int? _second;
        private readonly Action _action;
        private readonly bool _isAutoReset;

        /// <summary>
        /// isAutoReset maps to Timer.AutoReset; when it is false, the handler restarts the timer
        /// itself after each tick.
        /// </summary>
        internal ActionTimer(Action action, double interval, bool isAutoReset, int? hour, int? minute, int? second)
        {
            _action = action;
            _hour = hour;
            _minute = minute;
            _second = second;
            _isAutoReset = isAutoReset;
            //使用System.Timers计时器创建一个定时器
            _timer = new Timers.Timer
            {
                Interval = interval, //设置计时器事件间隔执行时间
                AutoReset = isAutoReset,//是否重复执行
                Enabled = true
            };
            _timer.Start();
            //到达时间的时候执行事件；
            _timer.Elapsed += Timer_Elapsed;
        }

        private void Timer_Elapsed(object sender, Timers.ElapsedEventArgs e)
        {
            try
            {
                if (IsStartTask(e))
                {
                    // With AutoReset on, ticks keep firing on schedule, so an action slower than
                    // the interval can run on several threads at once.
                    _action.Invoke();
                }
            }
            catch (Exception ex)
            {
                SoltaLin.NetFrameWork.Common.Write.LogService.WriteLog(ex, "定时任务执行异常");
            }
            finally
            {
                // With AutoReset off the timer stops after each tick, so restarting it in finally
                // keeps the schedule going even when the action throws; the next tick comes one
                // interval after the action ends.
                if (!_isAutoReset)
                {
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Example: hour 2, minute 30, second null matches every tick from 02:30:00 to 02:30:59;
        /// with all three null every tick matches.
        /// </summary>
        private bool IsStartTask(Timers.ElapsedEventArgs e)
        {
            var hour = e.SignalTime.Hour;
            var minute = e.SignalTime.Minute;
            var second = e.SignalTime.Second;
            if (_hour != hour && _hour != null)
            {
                return false;
            }
            if (_minute != minute && _minute != null)
            {
                return false;
            }
            if (_second != second && _second != null)
            {
                return false;
            }

            return true;
        }
    }
}
