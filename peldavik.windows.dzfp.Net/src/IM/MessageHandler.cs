/*
 * Adapts typed socket message handlers to the untyped IMessageHandler. The explicit implementation
 * casts the object to T and calls the typed Execute. Any exception, a failed cast included, is
 * logged instead of being passed on.
 */
using Quobject.SocketIoClientDotNet.Client;
using System;
using peldavik.windows.dzfp.Common;

namespace peldavik.windows.dzfp.Net.IM
{
    /// <summary>
    /// Socket消息回调接口、指定类型包装
    /// </summary>
    public abstract class MessageHandler<T> : IMessageHandler
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public abstract void Execute(T message, IAck ack);

        void IMessageHandler.Execute(object message, IAck ack)
        {
            try
            {
                Execute((T)message, ack);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }

    public class DefaultMessageHandler : MessageHandler<Object>
    {
        /// <summary>
        /// Called through the interface, this throw ends up only as a log entry.
        /// </summary>
        public override void Execute(Object message, IAck ack)
        {
            throw new NotImplementedException("没有找到对应的消息处理类：DefaultMessageHandler");
        }
    }
}
