/*
 * Wraps an IAck so that the first argument of each reply is serialized to a JSON string before it
 * reaches the inner ack. That replaces args[0] in the caller's array, and a failing reply is
 * logged instead of thrown.
 */
using NLog;
using Quobject.SocketIoClientDotNet.Client;
using System;
using Newtonsoft.Json;

namespace  peldavik.windows.dzfp.Business.IM.MessageHandler
{
    public class AckProxy : IAck
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private IAck innerAck;
        public AckProxy(IAck ack)
        {
            innerAck = ack;
        }
        public void Call(params object[] args)
        {
            try
            {
                if (args.Length >= 1)
                {
                    args[0] = JsonConvert.SerializeObject(args[0]);
                }
                innerAck.Call(args);
            }
            catch(Exception ex)
            {
                logger.Error("Call失败"+ex.Message);
            }
        }
    }
}
