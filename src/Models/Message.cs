using SoltaLin.NetFrameWork.Common.Code;

namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// Abstract contract for a message store: Add stores content and reports a Result, and Get
    /// returns the current message.
    /// </summary>
    public abstract class Message
    {
        /// <summary>
        /// 添加消息
        /// </summary>
        /// <param name="content">消息内容</param>
        public abstract Result Add(string content);

        /// <summary>
        /// 获取消息
        /// </summary>
        /// <returns></returns>
        public abstract string Get();
    }
}
