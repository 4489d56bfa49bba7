/*
 * Runs a Func<bool> on a one-shot System.Timers timer and re-arms it after every tick until the
 * function returns true on a tick whose signal time matches the configured hour, minute and
 * second. Because AutoReset is off and each restart comes after the handler's work, ticks never
 * overlap.
 */
using System;
using Timers = System.Timers;
namespace Go.Wallet.Api.Common
{
    public sealed class FunctionTimer
    {
        private readonly Timers.Timer _timer;
        /// <summary>
        /// null means any value; see IsStartTask.
        /// </summary>
        private readonly int? _hour;
        private readonly int? _minute;
        private readonly int? _second;
        private readonly Func<bool> _func;

        internal FunctionTimer(Func<bool> func, double interval, int? hour, int? minute, int? second)
        {
            _func = func;
            _hour = hour;
            _minute = minute;
            _second = second;
            //使用System.Timers计时器创建一个定时器
            _timer = new Timers.Timer
            {
                Interval = interval, //设置计时器事件间隔执行时间
                AutoReset = false,//是否重复执行
                Enabled = true
            };
            _timer.Start();
            //到达时间的时候执行事件；
            _timer.Elapsed += Timer_Elapsed;
        }

        internal void Timer_Elapsed(object sender, Timers.ElapsedEventArgs e)
        {
            try
            {
                if (IsStartTask(e))
                {
                    bool isDone = _func.Invoke();
                    // false means not finished yet, so the timer waits another interval; true
                    // detaches the handler, stops and closes the timer, ending the schedule for
                    // good.
                    if (!isDone)
                    {
                        _timer.Start();
                    }
                    else
                    {
                        _timer.Elapsed -= Timer_Elapsed;
                        _timer.Stop();
                        _timer.Close();
                    }
                    
                }
                else
                {
                    _timer.Start();
                }
            }
            catch (Exception)
            {
                // An exception from the function is swallowed and treated like an unfinished run,
                // so it is tried again next interval.
                _timer.Start();
            }
            
        }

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
