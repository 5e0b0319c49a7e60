using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AmpMonitor.Infrastructure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AmpMonitor.Tests
{
    /// <summary>
    /// Plays the amplifier for the tests: a listener on a free loopback port that the program
    /// connects to through BootStrapper's ConnectionManager, recording each line the program sends
    /// and writing the replies a test gives it.
    /// </summary>
    public sealed class AmplifierLink : IDisposable
    {
        private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<string> mLines = new BlockingCollection<string>();
        private TcpClient mClient;

        public AmplifierLink()
        {
            mListener.Start();
            BootStrapper.Initialize();
            Connect();
        }

        public int Port
        {
            get { return ((IPEndPoint)mListener.LocalEndpoint).Port; }
        }

        public void Connect()
        {
            var accept = mListener.AcceptTcpClientAsync();
            CommandBus.SetConnection("127.0.0.1", Port);
            mClient = accept.Result;
            var reader = new StreamReader(mClient.GetStream(), Encoding.UTF8);
            new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null) mLines.Add(line);
                }
                catch (IOException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Reply(string line)
        {
            var data = Encoding.UTF8.GetBytes(line + "\n");
            mClient.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// Drops what the program has sent so far.
        /// </summary>
        public void Clear()
        {
            string line;
            while (mLines.TryTake(out line)) { }
        }

        /// <summary>
        /// The next line the program sends that starts with the prefix; fails after two seconds.
        /// </summary>
        public string Expect(string prefix)
        {
            string line;
            while (mLines.TryTake(out line, 2000))
            {
                if (line.StartsWith(prefix)) return line;
            }
            throw new Xunit.Sdk.XunitException("The program sent no line starting with " + prefix);
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
            Assert.True(condition());
        }

        /// <summary>
        /// An HMI reply as HmiResponse reads it: name to column 25, argument count, two 10-column
        /// arguments, the end of the data at 46, the data from 50.
        /// </summary>
        public static string HmiReply(string name, string data, params string[] arguments)
        {
            var line = "1" + name.PadRight(24) + arguments.Length;
            foreach (var argument in arguments) line += argument.PadRight(10);
            line = line.PadRight(46) + (50 + data.Length).ToString("000") + " " + data;
            return line;
        }

        public void Dispose()
        {
            mListener.Stop();
        }
    }

    [CollectionDefinition("amplifier")]
    public class AmplifierCollection : ICollectionFixture<AmplifierLink>
    {
    }
}
