using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalvaBex.Helpers;
using TalvaBex.Settings;

namespace TalvaBex.DataSource
{
    /// <summary>
    /// TCP transport for ADataSource. The socket is created on the first Connect and is recreated
    /// after a socket error or a timeout during connect, and after Disconnect.
    /// </summary>
    public class TcpDataSource : ADataSource
    {
        private const int CONNECT_TIMEOUT = 1000;

        private Socket Client { get; set; }

        private IPAddress Address => IPAddress.Parse(ConnectionSettings.HostAddress);

        private EndPoint EndPoint => new IPEndPoint(Address, ConnectionSettings.HostPort);

        public override bool IsConnected => Client is { Connected: true };


        public TcpDataSource(ConnectionSettings settings, string clientName) : base(settings, clientName)
        {
        }


        /// <summary>
        /// The exception flag marks the single retry. A socket failure disposes the client, builds
        /// a new one and calls Connect(true), so a second failure is swallowed without another
        /// attempt.
        /// </summary>
        public override void Connect(bool exception = false)
        {
            if (Client is null)
            {
                CreateClient();
            }

            if (Client is null)
            {
                return;
            }

            if (!Client.Connected)
            {
                try
                {
                    // This waits at most CONNECT_TIMEOUT ms. A failed connect arrives wrapped in
                    // an AggregateException, which is why the filter below also checks
                    // InnerException for SocketException. On a timeout the socket is dropped, so
                    // IsConnected stays false and no listener starts.
                    if (!Client.ConnectAsync(EndPoint).Wait(CONNECT_TIMEOUT))
                    {
                        Client.Dispose();
                        Client = null;
                        return;
                    }

                    // Each new connection starts parsing from an empty buffer, so bytes from a
                    // previous session are never parsed.
                    bufferDataReadIndex = bufferDataWriteIndex = 0;
                    protocolPreambleStartIndex = -1;

                    StartListen();
                }
                catch (Exception e) when (e is SocketException || e.InnerException is SocketException)
                {
                    if (!exception)
                    {
                        StopListen();
                        Client?.Dispose();
                        Client = null;
                        Connect(true);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(@"TCP data source exception " + e.Message);
                }
            }
        }


        private void CreateClient()
        {
            Client = new Socket(SocketType.Stream, ProtocolType.Tcp)
            {
                ReceiveBufferSize = READ_BUFFER_LENGTH,
                SendBufferSize = READ_BUFFER_LENGTH,
                SendTimeout = WRITE_TIMEOUT
            };
        }


        protected override void ListenPort()
        {
            while (IsListeningEnabled)
            {
                try
                {
                    // Reading waits while the consistency check runs, so the write index cannot
                    // move during the check.
                    while (isBufferConsistencyChecking)
                    {
                        Thread.Sleep(READ_SLEEP);
                    }

                    // Receive blocks until data arrives. A result of 0 means the peer closed the
                    // connection: the socket is closed, so IsConnected turns false, and listening
                    // ends.
                    int bytes = ReadData();

                    if (bytes != 0)
                    {
                        ParseBuffer();
                        CheckBufferConsistency();
                    }
                    else
                    {
                        Client.Close();
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Any receive error ends the listening thread. Only Connect starts it again.
                    Console.WriteLine(@"TCP data source exception " + e.Message);
                    return;
                }

                Thread.Sleep(READ_SLEEP);
            }
        }


        protected override int ReadData()
        {
            int bytes = Client.Receive(Buffer, bufferDataWriteIndex, READ_BUFFER_LENGTH, SocketFlags.None);
            BytesReceived += bytes;
            bufferDataWriteIndex += bytes;

            return bytes;
        }


        /// <summary>
        /// Returns false when not connected or when the send fails. No exception leaves this
        /// method.
        /// </summary>
        public override bool Write(byte[] package)
        {
            if (IsConnected)
            {
                try
                {
                    byte[] stuffedPackage = ProtocolHelper.PackageToTransport(package);
                    Client.Send(stuffedPackage, stuffedPackage.Length, SocketFlags.None);
                    // BytesSent counts the framed length, not the caller's package length.
                    BytesSent += stuffedPackage.Length;

                    return true;
                }
                catch (TimeoutException)
                {
                    return false;
                }
                catch (System.IO.IOException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }


        public override void Disconnect()
        {
            if (IsConnected)
            {
                try
                {
                    // Shutting down first lets a Receive that is blocked in the listener return
                    // before listening is stopped.
                    Client?.Shutdown(SocketShutdown.Both);
                    StopListen();
                    Client?.Close();
                }
                catch
                {
                    // ignored
                }
            }
            // A socket whose connection was lost is closed too, and a closed socket is not
            // reused: the next Connect creates a new one.
            Client?.Close();
            Client = null;
        }
    }
}
