/*
 * Pushes recharge messages to browsers through SignalR. Add appends content to a Redis list. A
 * single, lazily built RechargeMessage runs a timer that reads that list through Get and, when the
 * text is not blank, calls getMessage on every connected client. RechargeMessageHub gives SignalR
 * a hub context to resolve, and creating a hub forces the singleton and its timer into being.
 */
using SoltaLin.NetFrameWork.Common.Code;
using Go.Wallet.Api.Common;
using Go.Log.Core.Log;
using System;
using Go.Log.Core.AOP;

namespace Go.Wallet.Api.Models
{
    using Microsoft.AspNet.SignalR;
    using Microsoft.AspNet.SignalR.Hubs;

    [HubName("rechargeMessageHub")]
    public class RechargeMessageHub : Hub
    {
        private readonly RechargeMessage message;

        /// <summary>
        /// SignalR uses this constructor, and reading Instance.Value here starts the timer the
        /// first time any hub is created.
        /// </summary>
        public RechargeMessageHub()
            : this(RechargeMessage.Instance.Value)
        {
        }

        public RechargeMessageHub(RechargeMessage message)
        {
            this.message = message;
        }
    }

    /// <summary>
    /// 充值消息
    /// </summary>
    public class RechargeMessage
    {
        /// <summary>
        /// redis 中使用的key
        /// </summary>
        const string Key = "RechargeMessage";

        /// <summary>
        /// 键，从redis获取消息的更新周期
        /// </summary>
        const string Interval = "Go_Wallet_RechargeMsg_NotifyInterval";
        /// <summary>
        /// 缓存的消息
        /// </summary>
        string message;

        /// <summary>
        /// 客户端连接
        /// </summary>
        IHubConnectionContext<dynamic> Clients { get; set; }

        /// <summary>
        /// 更新锁
        /// </summary>
        readonly object updateLocker = new object();

        /// <summary>
        /// 是否正在更新
        /// </summary>
        volatile bool isUpdating = false;

        /// <summary>
        /// Lazy's default thread-safe mode builds only one instance, so only one timer is ever
        /// created.
        /// </summary>
        public static readonly Lazy<RechargeMessage> Instance = new Lazy<RechargeMessage>(
                () => new RechargeMessage(GlobalHost.ConnectionManager.GetHubContext<RechargeMessageHub>().Clients));

        private RechargeMessage(IHubConnectionContext<dynamic> clients)
        {
            Clients = clients;
            // The period is the minutes from GetInterval times 60000 ms. For example, a stored
            // value of 2 gives 120000, and the fallback of 1 gives 60000.
            TimerHelper.CreateActionTimer(Update, 60000*GetInterval(), false);
        }

        private void Update()
        {
            // The lock stops overlapping timer ticks from reading and broadcasting at the same
            // time.
            lock (updateLocker)
            {
                if (!isUpdating)
                {
                    isUpdating = true;

                    message = Get();

                    if(!string.IsNullOrWhiteSpace(message))
                    {
                        Broadcast(message);
                    }

                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// 高速数据到前端
        /// </summary>
        /// <param name="msg"></param>
        private void Broadcast(string msg)
        {
            // This dynamic call invokes the client-side handler named getMessage on every
            // connection of this hub.
            Clients.All.getMessage(msg);
        }

        /// <summary>
        /// 添加充值信息
        /// </summary>
        /// <param name="content">充值信息</param>
        [RunningLog]
        public Result Add(string content)
        {
            var result = new Result();

            try
            {
                //存储消息到redis
                var redisHelper = new RedisHelper();
                redisHelper.AddItemToListBottom(Key, content, RedisConfig.redisWalletConfiguration);
                // IsSucceed is set only after the push succeeds; on an exception the Result is
                // returned as constructed.
                result.IsSucceed = true;
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex, "记录充值信息到redis失败");
            }

            return result;
        }

        /// <summary>
        /// 获取消息
        /// </summary>
        /// <returns></returns>
        [RunningLog]
        private string Get()
        {
            // Starts empty, so a Redis failure returns an empty string and Update skips the
            // broadcast.
            string message = string.Empty;
            try
            {
                var redisHelper = new RedisHelper();
                message = redisHelper.GetListItem(Key, RedisConfig.redisWalletConfiguration);
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex, "从redis获取充值消息失败");
            }

            return message;
        }

        /// <summary>
        /// 获取刷新间隔
        /// </summary>
        /// <returns></returns>
        [RunningLog]
        private double GetInterval()
        {
            //默认1分钟
            double ret = 1;
            try
            {
                var redisHelper = new RedisHelper();
                var str = redisHelper.GetParmRedis<string>(Interval, RedisConfig.redisStringConfiguration);
                if (string.IsNullOrWhiteSpace(str))
                    return ret;

                ret = Convert.ToDouble(str);
                return ret;
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex, "从redis获取充值消息失败");
            }

            return ret;
        }
    }
}
