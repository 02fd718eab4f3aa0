/*
 * Receives socket events for one message name and does one of two things with each. It either
 * hands the event straight to the RealtimeClient's OnCommand, or it stores the raw argument array
 * in a shared bounded queue for later processing. GetRequestAndAck turns the event arguments into
 * a request string and an optional acknowledgement. It is public and static, so it can also be
 * applied to arrays taken from the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Quobject.SocketIoClientDotNet.Client;
using NLog;
using System.Web;
using Newtonsoft.Json;
using com.peldavik.fp.BreakLib.Client;
using peldavik.windows.dzfp.Net.IM.Message;


namespace peldavik.windows.dzfp.Net.IM
{
    public class MessageListener : IListener
    {
        private RealtimeClient client;

        public MessageListener(RealtimeClient client, bool isCacheQueue)
        {
            this.client = client;
            _isCacheQueue = isCacheQueue;
        }

        private static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private bool _isCacheQueue;
        /// <summary>
        /// Shared by every listener and holds at most 100 argument arrays. TryAdd without a timeout
        /// fails at once when the queue is full, so the event is dropped after being logged.
        /// </summary>
        public static BlockingCollection<object[]> message = new BlockingCollection<object[]>(100);
        public static ManualResetEvent ServiceStatus = new ManualResetEvent(false);

        private void DispatchMessage(params object[] args)
        {
            try
            {
                if (_isCacheQueue)
                {
                    logger.Info("接受到socketio消息");
                    if (message.TryAdd(args) == false)
                    {
                        logger.Info("消息存储失败：" + JsonConvert.SerializeObject(args));
                    }
                }
                else
                {
                    // In inline mode, OnCommand runs on the thread that invoked Call, not on a
                    // queue consumer.
                    ProcessMsg(args, client);
                }
            }
            catch (Exception e)
            {
                logger.Error("接收到SokcetIO框架信息出错" + e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public static void GetRequestAndAck(object[] args, out string request, out IAck ack)
        {
            try
            {
                // There are three layouts. One argument is the request alone. Two arguments are
                // the request then the ack. Three or more are the event name, the request, then
                // the ack. For example, ["cmd", "{...}", ackObj] gives request "{...}" and ack
                // ackObj. An ack slot holding anything that is not an IAck yields a null ack.
                if (args.Length < 2)
                {
                    request = args[0].ToString();
                    ack = null;
                }
                else
                {
                    logger.Info("ACK传过来参数个数为" + args.Length.ToString());
                    if (args.Length == 2)
                    {
                        if (args[1] is IAck)
                        {
                            ack = (IAck)args[1];
                        }
                        else
                        {
                            ack = null;
                        }

                        request = args[0].ToString();
                    }
                    else
                    {
                        //三个参数:第一个是事件名,第二个是JSON,第三个是ACK
                        if (args[2] is IAck)
                        {
                            ack = (IAck)args[2];
                        }
                        else
                        {
                            ack = null;
                        }
                        request = args[1].ToString();
                    }

                }
            }
            catch (Exception e)
            {
                // Any failure, such as a null element, produces an empty request and no ack
                // instead of propagating.
                request = string.Empty;
                ack = null;
                logger.Error(string.Format("处理消息发生异常：{0},stack:{1},inner:{2}",
                    e.Message, e.StackTrace, e.InnerException));
            }

        }

        private static void ProcessMsg(object[] args, RealtimeClient client)
        {
            string command;
            IAck ack;
            GetRequestAndAck(args, out command, out ack);
            client.OnCommand(command, ack);
        }

        public void Call(params object[] args)
        {
            // Null or empty argument lists are ignored here, so args[0] exists by the time
            // GetRequestAndAck runs on this path.
            if (args == null || args.Length < 1) return;
            try
            {
                DispatchMessage(args);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
        public int CompareTo(IListener other)
        {
            // Ordering and ids through IListener are not supported by this listener.
            throw new NotSupportedException();
        }

        public int GetId()
        {
            throw new NotSupportedException();
        }
    }
}
