/*
 * Keeps one IPv4 TCP link to the device. Connect waits up to three seconds; on success it raises
 * OnConnect and starts a background reader. The reader stores each chunk of up to 4096 bytes as
 * ReceivedText and raises OnRead, so read handlers run on the reader's thread. Failures reach
 * subscribers through OnError instead of exceptions. The reader stops on a zero-length read or a
 * socket error, clearing Connected and raising OnDisconnect.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AmpMonitor.Device
{
    /// <summary>
    /// TCP client for the device link: connects, receives on a background thread and reports
    /// each step through its events. Nothing here throws to the caller.
    /// </summary>
    public class CClientSocket
    {
        /// <summary>
        /// An address that does not answer within this many milliseconds counts as unreachable.
        /// </summary>
        private const int ConnectTimeout = 3000;

        /// <summary>
        /// Passed as OnError's code when the connect wait runs out, so a timeout carries a code as
        /// socket failures do.
        /// </summary>
        private const int WsaTimedOut = 10060;

        private readonly string mHost;
        private readonly int mPort;
        private Socket mSocket;

        public CClientSocket(string host, int port)
        {
            mHost = host;
            mPort = port;
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising one with no subscribers does not
        /// throw.
        /// </summary>
        public event Action<Socket> OnConnect = delegate { };
        public event Action<Socket> OnDisconnect = delegate { };
        public event Action<string, Socket, int> OnError = delegate { };
        public event Action<Socket> OnRead = delegate { };
        public event Action<Socket> OnWrite = delegate { };

        public bool Connected { get; private set; }

        /// <summary>
        /// The last chunk received, as UTF-8 text; set just before OnRead is raised.
        /// </summary>
        public string ReceivedText { get; private set; }

        public void Connect()
        {
            mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var result = mSocket.BeginConnect(mHost, mPort, null, null);
                if (!result.AsyncWaitHandle.WaitOne(ConnectTimeout))
                {
                    mSocket.Close();
                    // Handlers receive the socket already closed.
                    OnError("The device did not answer.", mSocket, WsaTimedOut);
                    return;
                }
                mSocket.EndConnect(result);
            }
            catch (SocketException e)
            {
                mSocket.Close();
                OnError(e.Message, mSocket, e.ErrorCode);
                return;
            }

            Connected = true;
            OnConnect(mSocket);
            // The thread keeps its own reference, so a later Connect that replaces mSocket does
            // not change which socket this reader drains.
            var socket = mSocket;
            new Thread(() => Receive(socket)) { IsBackground = true }.Start();
        }

        public bool SendBytes(byte[] data)
        {
            // Returns false instead of throwing when there is no link or the send fails; OnWrite
            // is raised only after a successful send.
            if (!Connected)
            {
                return false;
            }

            try
            {
                mSocket.Send(data);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return false;
            }

            OnWrite(mSocket);
            return true;
        }

        public void Disconnect()
        {
            Connected = false;
            // Closing makes the blocked Receive fail or return 0, which ends the reader and raises
            // OnDisconnect from the reader's thread.
            mSocket?.Close();
        }

        private void Receive(Socket socket)
        {
            var buffer = new byte[4096];
            while (true)
            {
                int count;
                try
                {
                    count = socket.Receive(buffer);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    count = 0;
                }

                if (count <= 0)
                {
                    break;
                }

                ReceivedText = Encoding.UTF8.GetString(buffer, 0, count);
                OnRead(socket);
            }

            Connected = false;
            OnDisconnect(socket);
        }
    }
}
