/*
 * Serves one named-pipe client in message mode. StartService creates the pipe, blocks until a
 * client connects, then runs ReadMsg on the calling thread without end, raising ReceivedMsg once
 * per complete message. When the client leaves, the same pipe waits for the next one. SendMsg
 * writes replies through the pipe that StartService stored.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace peldavik.windows.dzfp.Net.PipeLine
{
    public class PipeLineServer
    {
        public delegate void Receivedmsg(string message);

        /// <summary>
        /// Subscribe before StartService, because ReadMsg invokes this directly for every message
        /// it decodes.
        /// </summary>
        public event Receivedmsg ReceivedMsg;

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The pipe this instance's StartService opened, which SendMsg writes to.
        /// </summary>
        private NamedPipeServerStream _pipe;
        private string PipeName = "PipeSample";
        private int PipeInBufferSize = 4096;
        private int PipeOutBufferSize = 65535;

        private System.Text.Encoding encoding = System.Text.Encoding.UTF8;

        public PipeLineServer(string pipename, int inBuffersize, int outBuffersize, System.Text.Encoding encoding)
        {
            PipeName = pipename;
            PipeInBufferSize = inBuffersize;
            PipeOutBufferSize = outBuffersize;
            this.encoding = encoding;
        }

        public void StartService()
        {

            // At most one server instance may use this name. Reads and writes here are synchronous
            // despite the Asynchronous option.
            _pipe = new NamedPipeServerStream(PipeName,
                                                PipeDirection.InOut,
                                                1,
                                                PipeTransmissionMode.Message,
                                                PipeOptions.WriteThrough | PipeOptions.Asynchronous,
                                                PipeInBufferSize,
                                                PipeOutBufferSize);
            _pipe.WaitForConnection();
            logger.Info("已与client建立连接");
            ReadMsg(_pipe);
        }

        public void ReadMsg(NamedPipeServerStream pipeServer)
        {
            while (true)
            {
                // A fresh buffer and stream for each message keep one message's bytes out of the
                // next.
                var buffer = new byte[PipeInBufferSize];
                var received = new MemoryStream();
                int count;

                // Each read returns at most PipeInBufferSize bytes, so a longer message is read on
                // until it is complete, and decoded whole.
                do
                {
                    count = pipeServer.Read(buffer, 0, PipeInBufferSize); // waits for context
                    received.Write(buffer, 0, count);
                } while (count > 0 && !pipeServer.IsMessageComplete);

                // An empty read while the client is still connected just starts the loop again.
                if (received.Length > 0)
                {
                    var text = encoding.GetString(received.ToArray());
                    ReceivedMsg(text);
                }
                else if (!pipeServer.IsConnected)
                {
                    // The client has gone: the pipe waits for the next one.
                    pipeServer.Disconnect();
                    // Blocks the read loop until a new client connects.
                    pipeServer.WaitForConnection();
                }

            }
        }

        /// <summary>
        /// Needs StartService to have run first, since _pipe is set there. While no client is
        /// connected, the message is dropped without notice.
        /// </summary>
        public void SendMsg(string message)
        {
            if (_pipe.IsConnected)
            {
                try
                {
                    var sendBuffer = encoding.GetBytes(message);

                    _pipe.Write(sendBuffer, 0, sendBuffer.Length);

                    _pipe.Flush();

                    // Blocks until the client has read every byte written.
                    _pipe.WaitForPipeDrain();

                }
                catch (Exception ex)
                {
                    logger.Error("SendMsg Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
                }
            }
        }
    }
}
