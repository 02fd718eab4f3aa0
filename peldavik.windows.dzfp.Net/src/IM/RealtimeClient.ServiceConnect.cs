/*
 * Opens the socket.io channel for a RealtimeClient. It closes any earlier socket, builds
 * WebSocket-only options with near-unlimited reconnection, and wires lifecycle events to
 * IsConnected and to the OnConnected and OnReConnected callbacks. It then attaches a
 * MessageListener for the given event name, connects, and blocks until the connect event signals
 * resetEvent. When IsServiceChecked is false, the socket is disconnected and closed as soon as it
 * connects or reconnects.
 */
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Quobject.SocketIoClientDotNet.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace peldavik.windows.dzfp.Net.IM
{
    using com.peldavik.fp.BreakLib.Client;
    using NLog;
    using System.Diagnostics;
    using System.Runtime.Remoting.Messaging;

    public partial class RealtimeClient
    {
        /// <summary>
        /// Static, so it is shared by every client; it is set by the connect handler and waited on
        /// at the end of Connect.
        /// </summary>
        public static ManualResetEvent resetEvent = new ManualResetEvent(false);

        public bool IsServiceChecked { get; set; }
        public void Connect(EnvironmentConfig config, string querystring, string messageType, bool isCacheQueue)
        {
            if (InstantSocket != null)
            {
                InstantSocket.Close();
                InstantSocket = null;
            }
            string version = SharedContext.Instance.ClientVersion;

            Quobject.SocketIoClientDotNet.Client.IO.Options options = new Quobject.SocketIoClientDotNet.Client.IO.Options();
            options.Path = config.Path;
            // AutoConnect is off so that every handler, including the message listener, is
            // attached before Connect is called at the end.
            options.AutoConnect = false;
            options.Transports = System.Collections.Immutable.ImmutableList.Create(Quobject.EngineIoClientDotNet.Client.Transports.WebSocket.NAME);

            options.QueryString = querystring;
            logger.Info("连接参数字符串:" + options.QueryString);
            options.ReconnectionDelay = 2000;
            // Combined with the 2000 ms delay, int.MaxValue - 10 attempts means retrying
            // indefinitely in practice.
            options.ReconnectionAttempts = int.MaxValue - 10;
            options.Timeout = 3000;
            options.Reconnection = true;
            logger.Info("开始创建实时通道");
            // ToLower makes the scheme check case-insensitive, so a URL starting with "HTTPS" also
            // sets Secure.
            if (config.BaseUrl.ToLower().StartsWith("https"))
            {
                logger.Trace("[HTTPS] 设置安全性连接.");
                options.Secure = true;
            }

            this.InstantSocket = Quobject.SocketIoClientDotNet.Client.IO.Socket(config.BaseUrl, options);
            this.InstantSocket.On(Socket.EVENT_CONNECT, () =>
            {
                logger.Trace(config.BaseUrl + "销项[EVENT_CONNECT] 消息通道已经连接成功" + querystring);
                IsConnected = true;
                // Callbacks run on a new thread so subscriber work does not hold up the socket's
                // event handling.
                new Thread(() => OnConnected?.Invoke()).Start();
                // Set before the service check, so Connect returns normally even when the socket
                // is closed right after.
                resetEvent.Set();
                if (!IsServiceChecked)
                {
                    logger.Info("服务已经停止，开始自动断开socketio");
                    this.InstantSocket.Disconnect();
                    this.InstantSocket.Close();
                }
            });

            this.InstantSocket.On(Socket.EVENT_DISCONNECT, (msg) =>
            {
                IsConnected = false;
                logger.Trace(config.BaseUrl + string.Format("销项[EVENT_DISCONNECT] 消息通道已经断开！,{0}。", msg));
            });

            this.InstantSocket.On(Socket.EVENT_RECONNECT, (attemptNumber) =>
            {
                logger.Trace(config.BaseUrl + "销项[EVENT_RECONNECT] 消息通道再次连接成功！");
                IsConnected = true;
                new Thread(() => OnReConnected?.Invoke()).Start();
                if (!IsServiceChecked)
                {
                    logger.Info("服务已经停止，开始自动断开socketio");
                    this.InstantSocket.Disconnect();
                    this.InstantSocket.Close();
                }
            });
            this.InstantSocket.On(Socket.EVENT_RECONNECTING, (attemptNumber) =>
            {
                logger.Info("[EVENT_RECONNECTING] 消息通道正在重新连接...");
            });


            this.InstantSocket.On(Socket.EVENT_RECONNECT_ATTEMPT, (attemptNumber) =>
            {
                logger.Trace("[EVENT_RECONNECT_ATTEMPT] 消息通道尝试重新连接");

            });
            this.InstantSocket.On(Socket.EVENT_CONNECT_ERROR, data =>
            {
                
                logger.Trace(string.Format("销项{0}[EVENT_CONNECT_ERROR] 消息通道连接失败: {1}", config.BaseUrl, data));
            });
            this.InstantSocket.On(Socket.EVENT_ERROR, data =>
            {
                
                logger.Trace(string.Format("销项 {1} [EVENT_ERROR] 消息通道连接失败: {0}", data, config.BaseUrl));
            });
            var listener = new MessageListener(this, isCacheQueue);
            // Every event with this name goes to the listener, which queues or processes it
            // according to isCacheQueue.
            this.InstantSocket.On(messageType, listener);

            this.InstantSocket.Connect();

            // Waits up to 20 seconds for a connect event; a timeout throws without closing
            // InstantSocket.
            if (!resetEvent.WaitOne(20000))
            {
                
                throw new Exception("SocketIO队列连接失败");
            }
        }
    }
}
