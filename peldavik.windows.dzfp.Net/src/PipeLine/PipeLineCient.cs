/*
 * Opens a client connection to a named pipe on the local machine and sends text requests over it,
 * returning each text reply. Connect must run before SendMsg or IsConnected, since both use the
 * pipe it creates; a failed connect is only logged. SendMsg writes one encoded message, waits
 * until the server has read it, then blocks on a single read for the reply.
 */
using System;
using System.IO.Pipes;
using System.Text;

namespace peldavik.windows.dzfp.Net.PipeLine
{
    public class PipeLineCient
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private NamedPipeClientStream _pipe;
        private string PipeName = "PipeSample";
        Encoding encoding = Encoding.UTF8;
        private bool _starting;
        public bool IsConnected {
            get {
                return _pipe.IsConnected;
            }
        }
        public PipeLineCient(string pipeName,Encoding encoding) {
            PipeName = pipeName;
            this.encoding = encoding;
        }

        public void Connect()
        {
            try
            {
                _pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous | PipeOptions.WriteThrough);
                _pipe.Connect();

                // Message read mode can only be set once the pipe is connected, so this follows
                // Connect.
                _pipe.ReadMode = PipeTransmissionMode.Message;
                _starting = true;
            }
            catch (Exception ex)
            {
                logger.Error("Connect NamePipe Message: " +
                                           ex.Message + Environment.NewLine + "StackTrace: " +
                                           ex.StackTrace + Environment.NewLine + "InnerException: " +
                                           ex.InnerException?.ToString());
            }
        }


        public string SendMsg(string text)
        {
            var bytes = encoding.GetBytes(text);
            _pipe.Write(bytes, 0, bytes.Length);
            _pipe.Flush();
            _pipe.WaitForPipeDrain();

            string recvMessage = null;
            // Only one Read is issued, so at most 1,048,576 bytes of a reply are decoded.
            byte[] recvBuffer = new byte[1048576];
            int recvCount = _pipe.Read(recvBuffer, 0, recvBuffer.Length);
            // A zero-byte read, as when the server closes the pipe, makes SendMsg return null.
            if(recvCount > 0)
            { 
            recvMessage = encoding.GetString(recvBuffer, 0, recvCount);
            }
            return recvMessage;
        }
    }
}
