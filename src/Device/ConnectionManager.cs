/*
 * Owns the TCP client socket to the device, sends command bytes over it, and turns incoming bytes
 * into response objects. Received text is turned back into bytes and appended to a shared byte
 * queue. For each newline byte in the queue, the bytes up to that newline are drained, stripped of
 * zero bytes, decoded as UTF-8 and dispatched by ProcessCommand according to the response's
 * command and signal types. ConnectToDevice must run before SendCommand does anything, because
 * sending is skipped while not connected.
 */
namespace AmpMonitor.Device
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using AmpMonitor.Infrastructure;
    using AmpMonitor.Device.Commands;
    using AmpMonitor.Device.Responses;

    public class ConnectionManager : IConnectionManager
    {
        // Store our data
        private ConcurrentQueue<byte> mDataQueue = new ConcurrentQueue<byte>();

        // Socket to handle Talking to the AP4100
        private CClientSocket mClientSocket;

        // Used to sync the Socket
        private object mSocketLock = new object();

        // Used to wait for data to parse into mDataQueue
        private AutoResetEvent mWait = new AutoResetEvent(false);

        public ConnectionManager()
        {
            Initialize();
        }

        public void ConnectToDevice(string host, int port)
        {
            // A fresh queue drops any partial line from an earlier connection, so old bytes never
            // prefix the first response of the new one.
            this.mDataQueue = new ConcurrentQueue<byte>();
            if (this.mClientSocket != null)
            {
                // Events are unhooked before the old socket is dropped so it can no longer feed
                // OnRead into this manager.
                this.UnWireEvents();
                this.mClientSocket.Disconnect();
                this.mClientSocket = null;
            }
            this.mClientSocket = new CClientSocket(host, port);
            // Handlers are attached before Connect runs so notifications raised during connection
            // are received.
            this.WireEvents();
            this.mClientSocket.Connect();
        }

        public Boolean IsConnected
        {
            get
            {
                return this.mClientSocket != null && this.mClientSocket.Connected;
            }
        }

        public void DisconnectFromDevice()
        {
            if (this.mClientSocket == null) return;
            // Sent before Disconnect, while IsConnected still holds, because SendCommand skips
            // sending otherwise.
            this.SendCommand(new DisconnectCommand());
            this.mClientSocket.Disconnect();
            this.UnWireEvents();
        }

        public void SendCommand(IDeviceCommand commandToSend)
        {
            if (commandToSend == null)
            {
                return;
            }

            if (!this.IsConnected)
            {
                return;
            }

            // Retries every 5 ms until SendBytes reports success or the socket stops being
            // connected; the loop has no count limit, so the caller waits as long as sends keep
            // failing on a live connection.
            while (!this.mClientSocket.SendBytes(commandToSend.CommandData.ToArray())
                   && this.mClientSocket != null
                   && this.mClientSocket.Connected)
            {
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Static, so it touches only application-wide wait settings through App, not this
        /// instance.
        /// </summary>
        private static void Initialize()
        {
            SetDefaultWait();
        }

        private void WireEvents()
        {
            this.mClientSocket.OnConnect += OnConnected;
            this.mClientSocket.OnDisconnect += OnDisconnected;
            this.mClientSocket.OnError += OnError;
            this.mClientSocket.OnRead += this.OnRead;
            this.mClientSocket.OnWrite += OnWrite;
        }

        private void UnWireEvents()
        {
            this.mClientSocket.OnConnect -= OnConnected;
            this.mClientSocket.OnDisconnect -= OnDisconnected;
            this.mClientSocket.OnError -= OnError;
            this.mClientSocket.OnRead -= this.OnRead;
            this.mClientSocket.OnWrite -= OnWrite;
        }

        /// <summary>
        /// The connect, disconnect, error and write handlers ignore their arguments; only OnRead
        /// drives any work.
        /// </summary>
        private static void OnConnected(Socket soc)
        {
        }

        private static void OnDisconnected(Socket soc)
        {
        }

        private static void OnError(String errorMessage, Socket soc, int errorCode)
        {
        }

        private void OnRead(Socket soc)
        {
            // Uses the socket's ReceivedText rather than the Socket argument and turns it back
            // into UTF-8 bytes for reassembly.
            this.SocketRead(Encoding.UTF8.GetBytes(this.mClientSocket.ReceivedText));
        }

        private static void OnWrite(Socket soc)
        {
        }

        private static void SetDefaultWait()
        {
            App.SetDefaultWaitTime();
        }

        /// <param name="socketData">
        /// </param>
        private void SocketRead(IEnumerable<byte> socketData)
        {
            // Bytes are queued first so a line split across several reads is completed by a later
            // read.
            foreach (var b in socketData)
            {
                this.mDataQueue.Enqueue(b);
            }

            var decodeData = new List<byte>();
            byte dequeuedByte;
            // Runs only while a newline byte is queued, so a trailing partial line stays for the
            // next read; for example, queued "A\nB" yields "A\n" and leaves "B".
            while (this.mDataQueue.Any(b => b == 0x0a))
            {
                if (!this.mDataQueue.TryDequeue(out dequeuedByte))
                {
                    // A failed dequeue just repeats the newline check.
                    continue;
                }
                decodeData.Add(dequeuedByte);
                if (dequeuedByte != 0x0a)
                {
                    continue;
                }
                // Zero bytes are removed before decoding; the newline itself is kept so
                // ParseDecodedData can find the end of the line.
                var decodedData = DecodeData(decodeData.Where(x => x != 0x00));
                ParseDecodedData(decodedData);
                // Cleared so the next line starts with no leftover bytes.
                decodeData.Clear();
            }
        }

        private static string DecodeData(IEnumerable<byte> dataToDecode)
        {
            return Encoding.UTF8.GetString(dataToDecode.ToArray(), 0, dataToDecode.Count());
        }

        /// <param name="decodedData">
        /// </param>
        private static void ParseDecodedData(string decodedData)
        {
            // The loop needs lineEnd above 0, so a text with no newline, or an empty line starting
            // with one, produces no response; "ab\n" gives lineEnd 2 and processes "ab".
            var lineEnd = decodedData.IndexOf('\n');

            while (0 < lineEnd)
            {
                var result = decodedData.Substring(0, lineEnd);
                // Removes the line and its newline so the next search starts at the following
                // line.
                decodedData = decodedData.Remove(0, lineEnd + 1);

                ProcessCommand(new ResponseData(result));

                if (decodedData != string.Empty)
                {
                    lineEnd = decodedData.IndexOf('\n');
                }
                else
                {
                    lineEnd = -1;
                }
            }
        }

        /// <param name="dataToProcess">
        /// </param>
        private static void ProcessCommand(ResponseData dataToProcess)
        {
            // Response objects are built only for their constructors' effects, and no reference is
            // kept. Command type "8" builds nothing here; the signal-type switch below runs for
            // every line.
            switch (dataToProcess.CommandType)
            {
                case "8":
                    break;
                case "1":
                    new HmiResponse(dataToProcess);
                    break;
                case "4":
                    new DspResponse(dataToProcess);
                    break;
                case "9":
                    new AuxillaryResponse(dataToProcess);
                    break;
            }

            switch (dataToProcess.SignalType)
            {
                case "8 1":
                    // RawData must hold at least six characters here; a space at index 5 means no
                    // signal response is built.
                    if (dataToProcess.RawData[5] != ' ')
                    {
                        new SignalResponse(dataToProcess);
                    }
                    break;
                case "8 2":
                    // Same rule at index 3: a space there suppresses the status response.
                    if (dataToProcess.RawData[3] != ' ')
                    {
                        new DeviceStatusResponse(dataToProcess);
                    }
                    break;
                case "8 3":
                    new AttenuationResponse(dataToProcess);
                    break;
                case "8 9":
                    new NullResponse(dataToProcess);
                    break;
            }
        }

        /// <param name="dataToWrite">
        /// </param>
        private void WriteStream(IEnumerable<byte> dataToWrite)
        {
            try
            {
                // Same 5 ms retry loop as SendCommand, but any exception from sending is
                // swallowed.
                while (!this.mClientSocket.SendBytes(dataToWrite.ToArray()) && this.mClientSocket != null && this.mClientSocket.Connected)
                {
                    Thread.Sleep(5);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
