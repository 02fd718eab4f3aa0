/*
 * Contract for handlers that act on a received message and its optional socket acknowledgement.
 */
using Quobject.SocketIoClientDotNet.Client;

namespace peldavik.windows.dzfp.Net.IM
{
    public interface IMessageHandler
    {
        void Execute(object message, IAck ack);
    }

    public delegate void MessageReceivedHandler(string message, IAck ack = null);
}
