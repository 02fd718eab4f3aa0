/*
 * Routes commands that arrive on a real-time client connection to handlers chosen by message type.
 * The constructor fills a HandlerRegistry with one handler per request message class. Start
 * subscribes to the client's events and connects. After that, each command string is deserialized
 * through MessageJsonConverter into a concrete IMessageObj, and the handler registered for that
 * object's runtime type executes it with the ack callback. Connect and reconnect notifications are
 * passed on through this class's own events, and Stop disconnects and drops the client
 * subscriptions.
 */
using NLog;
using Quobject.SocketIoClientDotNet.Client;
using System;
using Newtonsoft.Json;
using peldavik.windows.dzfp.Net.IM;
using peldavik.windows.dzfp.Net.IM.Message;
using peldavik.windows.dzfp.Net.IM.MessageData;
using peldavik.windows.dzfp.Business.MessageHandler;
using peldavik.windows.dzfp.Business.IM.MessageHandler;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.Business.IM
{
    public class MessageDispatchServer
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public delegate void OnServerConnectedEvent();
        public event OnServerConnectedEvent OnConnected;
        public delegate void OnServerReConnectedEvent();
        public event OnServerReConnectedEvent OnReConnected;

        /// <summary>
        /// Returns the underlying client's live connection state, not whether Start has been
        /// called.
        /// </summary>
        public bool IsRunning {
            get {
                return client.IsConnected;
            }
        }

        private RealtimeClient client = new RealtimeClient();

        private HandlerRegistry handlerRegistry = new HandlerRegistry();

        public MessageDispatchServer()
        {
            // Handlers are registered in the constructor, before Start can connect, so they are in
            // place when the first command arrives.
            RegisterMessageHandlers(handlerRegistry);
        }

        /// <summary>
        /// Maps each request message class to one handler instance. Client_OnCommandReceived looks
        /// handlers up by the deserialized object's runtime type, so a message class missing here
        /// has no handler to run it.
        /// </summary>
        public void RegisterMessageHandlers(HandlerRegistry handlerRegistry)
        {
            handlerRegistry.RegisterInstance<HTTPFormRequestMsg>(new HTTPFormRequestMsgHandler());

            handlerRegistry.RegisterInstance<TaxDeviceOpSignRequestMsg>(new TaxDeviceOpSignRequestMsgHandler());
            handlerRegistry.RegisterInstance<VatAuthRequestMsg>(new VatAuthRequestMsgHandler());
            handlerRegistry.RegisterInstance<GetTokenRequestMsg>(new GetTokenRequestMsgHandler());
            handlerRegistry.RegisterInstance<OutPutRequestMessage>(new OutPutRequestMsgHandler());
            handlerRegistry.RegisterInstance<OutPutExceptionRequestMsg>(new ExceptionMsgHandler());

        }
      
        /// <summary>
        /// Lets code outside this class attach a handler for another message type to the same
        /// registry the dispatcher resolves from.
        /// </summary>
        public void RegisterMsgHandler<MsgType>(IMessageHandler handler)
        {
            if (handlerRegistry != null)
            {
                handlerRegistry.RegisterInstance<MsgType>(handler);
            }
        }

        /// <summary>
        /// Event handlers are attached before Connect so that notifications raised while connecting
        /// reach them. The static resetEvent and IsServiceChecked are state that RealtimeClient
        /// reads, and Stop sets IsServiceChecked back to false.
        /// </summary>
        public void Start(EnvironmentConfig config , string querystring, string messageType, bool isCacheQueue)
        {
            client.OnCommandReceived += Client_OnCommandReceived;
            client.OnConnected += Client_OnConnected;
            client.OnReConnected += Client_OnReConnected;
            RealtimeClient.resetEvent.Reset();
            client.IsServiceChecked = true;
            client.Connect(config, querystring, messageType, isCacheQueue);
        }

        private void Client_OnReConnected()
        {
            if (OnReConnected != null)
            {
                OnReConnected();
            }
        }

        private void Client_OnConnected()
        {
            if (OnConnected != null)
            {
                OnConnected();
            }
        }

        /// <summary>
        /// The converter picks the concrete class, and that class selects the handler. A failure in
        /// parsing, in lookup or escaping a handler is logged, and the original request string is
        /// sent back through the ack so the sender still gets a reply.
        /// </summary>
        public void Client_OnCommandReceived(string request, IAck ack)
        {
            try
            {
                IMessageObj message = JsonConvert.DeserializeObject<IMessageObj>(request, new JsonSerializerSettings
                {
                    Converters = { new MessageJsonConverter() }
                });

                handlerRegistry.ResolveInstance(message.GetType()).Execute(message, ack);
            }
            catch (Exception ex)
            {
                logger.Error("Client_OnCommandReceived ex:{0},{1},{2}", ex.Message, ex.StackTrace, ex.InnerException);
                //Ack回复
                ack?.Call(new object[] { request });
            }
        }

        /// <summary>
        /// Removes every command handler on the client, not only this one, plus the two connection
        /// subscriptions, so a later Start attaches fresh ones. Subscribers to this class's own
        /// OnConnected and OnReConnected are left in place.
        /// </summary>
        public void Stop()
        {
            client.Disconnect();
            client.RemoveAllCommandReceivedEvents();
            client.OnConnected -= Client_OnConnected;
            client.OnReConnected -= Client_OnReConnected;
            client.IsServiceChecked = false;
        }
    }

    /// <summary>
    /// Writes a TextMsg to the console; Execute sends no ack reply.
    /// </summary>
    class TextMsgHandler : MessageHandler<TextMsg>
    {
        private RealtimeClient client;

        public TextMsgHandler(RealtimeClient client)
        {
            this.client = client;
        }

        public override void Execute(TextMsg message, IAck ack)
        {
            Console.WriteLine(message.ToString());
        }
    }
}
