/*
 * Maintains Socket.IO connections to the message server and hands received commands to a single
 * registered handler. Connect replaces the primary InstantSocket, tracks its state in IsConnected,
 * and raises OnConnected and OnReConnected on new threads. OutPutConnect adds further sockets to
 * OutPutSocketsList whose handlers only log. Every socket listens for message events through
 * MessageListener objects bound to this client. OnCommand runs the one OnCommandReceived handler
 * asynchronously, and EndAsyncEvent collects its outcome. Send writes only through InstantSocket,
 * so Connect must have run first.
 */
using NLog;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Quobject.SocketIoClientDotNet.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.Net.IM
{
    #region [异步消息通信框架]
    /// <summary>
    /// SocketIO的消息监听类
    /// 引用自Socket.IO C#/.Net客户端开源项目 https://github.com/Quobject/SocketIoClientDotNet.git
    /// </summary>
    public partial class RealtimeClient
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// RealtimeClient单实例
        /// </summary>
        public static RealtimeClient Instance { get { return Nested.instance; } }


        public static RealtimeClient OutPutInstance { get { return Nested.outPutInstance; } }


        /// <summary>
        /// Both instances live in the same nested class, so its type initializer creates them
        /// together. Each instance keeps its own sockets, handler and IsConnected flag.
        /// </summary>
        class Nested
        {
            internal static readonly RealtimeClient instance = new RealtimeClient();
            internal static readonly RealtimeClient outPutInstance = new RealtimeClient();
        }

        /// <summary>
        /// Besides Instance and OutPutInstance, each command channel service creates its own client.
        /// </summary>
        public RealtimeClient()
        {
        }

        /// <summary>
        /// 与MQ消息服务器连接时
        /// </summary>
        public delegate void OnConnectedEvent();
        /// <summary>
        /// 处理消息连接时的事件
        /// </summary>
        public event OnConnectedEvent OnConnected;
        /// <summary>
        ///  与MQ消息服务器重连时
        /// </summary>
        public delegate void OnReConnectedEvent();
        /// <summary>
        /// 处理消息重连时的事件
        /// </summary>
        public event OnReConnectedEvent OnReConnected;

        /// <summary>
        /// 已经监听的指令消息列表
        /// </summary>
       private List<MessageReceivedHandler> OnCommandReceivedList = new List<MessageReceivedHandler>();

       /// <summary>
       /// 处理指令消息的事件
       /// </summary>
       public event MessageReceivedHandler _OnCommandReceived;

       /// <summary>
       /// Keeps at most one handler. An add is accepted only while none is attached, and later adds
       /// are dropped silently until that handler is removed. OnCommand relies on this, because
       /// delegate BeginInvoke needs a single-target delegate.
       /// </summary>
       public event MessageReceivedHandler OnCommandReceived
       {
           add
           {
               if (this._OnCommandReceived == null || this._OnCommandReceived.GetInvocationList().Count() == 0) {
                   this._OnCommandReceived += value;
                   OnCommandReceivedList.Add(value);
               }
           }
           // Removing a handler that is not attached changes neither the event nor the tracking
           // list.
           remove
           {
               this._OnCommandReceived -= value;
               OnCommandReceivedList.Remove(value);
           }
       }

       /// <summary>
       /// Detaches every handler that was added through OnCommandReceived and empties the list,
       /// which opens the event for a new add.
       /// </summary>
       public void RemoveAllCommandReceivedEvents()
       {
           foreach (var command in OnCommandReceivedList)
               _OnCommandReceived -= command;
           OnCommandReceivedList.Clear();
       }

        /// <summary>
        /// 消息通信的核心类
        /// </summary>
        public Quobject.SocketIoClientDotNet.Client.Socket InstantSocket { get; set; }

        public void Connect(global::peldavik.windows.dzfp.Common.Models.EnvironmentConfig config, string token,string nsrsbh,string skpbh="")
        {

            // The previous primary socket is closed and dropped before a new one is built, so
            // repeated calls replace the connection rather than add one.
            if (InstantSocket != null)
            {
                InstantSocket.Close();
                InstantSocket = null;
            }

            var clientVersion = com.peldavik.fp.BreakLib.Client.SharedContext.Instance.ClientVersion;

            var options = new Quobject.SocketIoClientDotNet.Client.IO.Options();

            options.Path = config.Path;

            //手动连接，方便重连
            options.AutoConnect = false;
            //websocket连接
            options.Transports = System.Collections.Immutable.ImmutableList.Create(Quobject.EngineIoClientDotNet.Client.Transports.WebSocket.NAME);
            // The server receives token, nsrsbh, skpbh and version as query parameters. An empty
            // skpbh or a null published version goes out as an empty value, for example
            // "...&skpbh=&version=".
            options.QueryString = String.Format("token={0}&nsrsbh={1}&skpbh={2}&version={3}",token,nsrsbh,skpbh, ProgramHelper.GetPublishedVersion()?.ToString());
            // Allows up to 10 reconnection attempts with a 3000 ms connection timeout. No
            // reconnection delay is set here, unlike in OutPutConnect, so the library default
            // applies.
            options.ReconnectionAttempts = 10;
            options.Timeout = 3000;
            options.Reconnection = true;
            logger.Info("开始创建实时通道");
            if (config.BaseUrl.ToLower().StartsWith("https"))
            {
                logger.Trace("[HTTPS] 设置安全性连接.");
                options.Secure = true;
            }
            //创建普通消息
            InstantSocket = Quobject.SocketIoClientDotNet.Client.IO.Socket(config.BaseUrl, options);

            #region 消息通信事件监听
            /// <summary>
            /// 连接成功
            /// </summary>
            InstantSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT, () =>
            {
                // IsConnected is written only from this socket's event callbacks: true on connect
                // and reconnect, false on disconnect, reconnecting, reconnect attempts and errors.
                IsConnected = true;

                logger.Trace(String.Format("{0}[EVENT_CONNECT] 消息通道已经连接成功", config.BaseUrl));

                // OnConnected runs on its own thread, so subscribers do not block the socket's
                // event callback. They may also run after later socket events have already fired.
                var thread = new Thread(() =>
                {
                    if (OnConnected != null)
                        OnConnected();
                });
                thread.Start();
            });


            /// <summary>
            ///  连接断开
            /// </summary>
            InstantSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_DISCONNECT, () =>
            {
                IsConnected = false;
                logger.Trace(String.Format("{0}[EVENT_DISCONNECT] 消息通道已经断开！", config.BaseUrl));
            });

            /// <summary>
            ///  连接再次成功时
            /// </summary>
            InstantSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_RECONNECT, (attemptNumber) =>
            {
                IsConnected = true;
                logger.Trace(String.Format("{0}[EVENT_RECONNECT] 消息通道再次连接成功！", config.BaseUrl));

                var thread = new Thread(() =>
                {
                    if (OnReConnected != null)
                        OnReConnected();
                });
                thread.Start();
            });

            /// <summary>
            ///  连接重连中
            /// </summary>
            InstantSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_RECONNECTING, (attemptNumber) =>
            {
                IsConnected = false;
                logger.Info("[EVENT_RECONNECTING] 消息通道正在重新连接...");
            });
            /// <summary>
            ///  连接重连试图时
            /// </summary>
            InstantSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_RECONNECT_ATTEMPT, (attemptNumber) =>
            {
                IsConnected = false;
                logger.Trace("[EVENT_RECONNECT_ATTEMPT] 消息通道尝试重新连接");
            });

            /// <summary>
            ///  处理失败时
            /// </summary>
            InstantSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT_ERROR, (data) =>
            {
                IsConnected = false;
                logger.Trace(String.Format("[EVENT_CONNECT_ERROR] 消息通道连接失败: {0}", data));
            });
            /// <summary>
            ///  处理出错时OnErrorHappen
            /// </summary>
            InstantSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_ERROR, (data) =>
            {
                IsConnected = false;
                logger.Trace(String.Format("{1} [EVENT_ERROR] 消息通道连接失败: {0}", data,config.BaseUrl));
            });

            /// <summary>
            /// 处理MQ过来的消息
            /// </summary>
            InstantSocket.On("vat-message", new MessageListener(this, false));
            // The primary socket handles both vat-message and output-message, each through its own
            // listener created with the same arguments.
            InstantSocket.On("output-message", new MessageListener(this, false));
            #endregion

            // Connecting happens only after every handler is attached. AutoConnect is off, so no
            // event can fire before registration.
            InstantSocket.Connect();
        }

        /// <summary>
        /// 多销项时，构造多个socket，用来区分发送消息
        /// </summary>
        public List<Quobject.SocketIoClientDotNet.Client.Socket> OutPutSocketsList { get; set; } = new List<Quobject.SocketIoClientDotNet.Client.Socket>();

        /// <summary>
        /// 关闭重新建立连接时需要关闭之前构造的Socket
        /// </summary>
        public void StopAllSocket() {

            // Closes each extra output socket and empties the list. The primary InstantSocket is
            // left as it is.
            foreach (var socket in OutPutSocketsList)
            {
                if (socket != null)
                    socket.Close();
            }
            OutPutSocketsList.Clear();
        }
        

        //使用税控设备的销项类型，与防伪税控系统客户端类似，每个税号可能对应多个销项设备（销项类型单开测试）
        public void OutPutConnect(global::peldavik.windows.dzfp.Common.Models.EnvironmentConfig config, string token, string nsrsbh,  string skpbh = "")
        {
            var clientVersion = com.peldavik.fp.BreakLib.Client.SharedContext.Instance.ClientVersion;

            var options = new Quobject.SocketIoClientDotNet.Client.IO.Options();

            options.Path = config.Path;

            //手动连接，方便重连
            options.AutoConnect = false;
            //websocket连接
            options.Transports = System.Collections.Immutable.ImmutableList.Create(Quobject.EngineIoClientDotNet.Client.Transports.WebSocket.NAME);
            options.QueryString = String.Format("token={0}&nsrsbh={1}&skpbh={2}&version={3}", token, nsrsbh, skpbh, ProgramHelper.GetPublishedVersion()?.ToString());
            // Extra sockets wait 2000 ms between reconnect attempts, for up to 10 tries.
            options.ReconnectionDelay = 2000;
            options.ReconnectionAttempts = 10;
            options.Timeout = 3000;
            options.Reconnection = true;

            logger.Info("开始创建实时通道");
            if (config.BaseUrl.ToLower().StartsWith("https"))
            {
                logger.Trace("[HTTPS] 设置安全性连接.");
                options.Secure = true;
            }
            // Unlike Connect, nothing is closed first. Every call adds another socket, and
            // StopAllSocket is what closes them.
            var outPutSocket = Quobject.SocketIoClientDotNet.Client.IO.Socket(config.BaseUrl, options);

            OutPutSocketsList.Add(outPutSocket);

            #region 消息通信事件监听
            /// <summary>
            /// 连接成功
            /// </summary>
            outPutSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT, () =>
            {
                // The handlers on output sockets only log. They leave IsConnected, OnConnected and
                // OnReConnected untouched.
                logger.Trace(String.Format("{0}[EVENT_CONNECT] 消息通道已经连接成功{1}", config.BaseUrl, skpbh));
            });


            /// <summary>
            ///  连接断开
            /// </summary>
            outPutSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_DISCONNECT, () =>
            {
                logger.Trace(String.Format("{0}[EVENT_DISCONNECT] 消息通道已经断开！", config.BaseUrl));
            });

            /// <summary>
            ///  连接再次成功时
            /// </summary>
            outPutSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_RECONNECT, (attemptNumber) =>
            {
                logger.Trace(String.Format("{0}[EVENT_RECONNECT] 消息通道再次连接成功！", config.BaseUrl));
            });

            /// <summary>
            ///  连接重连中
            /// </summary>
            outPutSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_RECONNECTING, (attemptNumber) =>
            {
                logger.Info("[EVENT_RECONNECTING] 消息通道正在重新连接...");

            });
            /// <summary>
            ///  连接重连试图时
            /// </summary>
            outPutSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_RECONNECT_ATTEMPT, (attemptNumber) =>
            {
                logger.Trace("[EVENT_RECONNECT_ATTEMPT] 消息通道尝试重新连接");
            });

            /// <summary>
            ///  处理失败时
            /// </summary>
            outPutSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT_ERROR, (data) =>
            {
                logger.Trace(String.Format("销项[EVENT_CONNECT_ERROR] 消息通道连接失败: {0}", data));
            });
            /// <summary>
            ///  处理出错时OnErrorHappen
            /// </summary>
            outPutSocket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_ERROR, (data) =>
            {
                logger.Trace(String.Format("销项 {1} [EVENT_ERROR] 消息通道连接失败: {0}", data, config.BaseUrl));
            });

            /// <summary>
            /// 处理MQ过来的消息
            /// </summary>
            outPutSocket.On("output-message", new MessageListener(this, false));
            #endregion

            // Output sockets listen only for output-message, not vat-message, and they connect
            // only after their handlers are attached.
            outPutSocket.Connect();
        }

        /// <summary>
        /// 连接标识
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// 断开
        /// </summary>
        public void Disconnect()
        {
            // Closes the socket but keeps the reference. Send still checks that socket's manager
            // state, and a later Connect closes it again before replacing it.
            if (InstantSocket != null)
                InstantSocket.Close();
        }

        /// <summary>
        /// 发送消息到MQ服务器
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="jsonMsg"></param>
        public void Send(string eventName, string jsonMsg)
        {
            // Requires Connect to have set InstantSocket. When the manager is not OPEN, for
            // example while reconnecting, this method drops the message without an error or a
            // retry.
            if (InstantSocket.Io().ReadyState == Quobject.SocketIoClientDotNet.Client.Manager.ReadyStateEnum.OPEN)
                InstantSocket.Emit(eventName, jsonMsg);
        }

        /// <summary>
        /// 处理指令消息方法
        /// </summary>
        /// <param name="cmdMsg"></param>
        public void OnCommand(string cmdMsg,IAck ack=null)
        {
            

            // Logs the attached handler's method, or an empty value when no handler is attached.
            logger.Info(String.Format("_OnCommandReceived:{0}", _OnCommandReceived?.Method));
            if (this._OnCommandReceived!= null)
            {
                // Runs the handler on a thread-pool thread and returns at once, with EndAsyncEvent
                // as the completion callback. Delegate BeginInvoke needs a single target, which
                // the OnCommandReceived guard keeps, and it is available on .NET Framework only.
                _OnCommandReceived.BeginInvoke(cmdMsg, ack, this.EndAsyncEvent, this);
            }
        }
        private void EndAsyncEvent(IAsyncResult asyncResult)
        {
            // The remoting AsyncResult carries the delegate that was started, which is needed to
            // call EndInvoke on it.
            var remotingResult = (System.Runtime.Remoting.Messaging.AsyncResult)asyncResult;
            var invokedMethod = (MessageReceivedHandler)remotingResult.AsyncDelegate;
            try
            {
                // EndInvoke rethrows any exception the handler raised. It is caught here and only
                // its stack trace is logged, so a failing handler does not escape the callback
                // thread.
                invokedMethod.EndInvoke(asyncResult);
            }
            catch(Exception ex)
            {
                logger.Error(ex.StackTrace);
            }
        }
    }
    #endregion
}
