/*
 * Serial-port transport for ADataSource. Connect builds a SerialPort from the connection settings,
 * opens it, raises DTR, resets the shared buffer indices and starts the listener. ListenPort then
 * loops while listening is enabled: it copies whatever the port has already buffered into Buffer
 * at bufferDataWriteIndex, then runs ParseBuffer and CheckBufferConsistency. Between passes it
 * throttles itself against a running average of bytes read. Disconnect stops the listener and
 * closes the port but keeps the Port object, so a later Connect reopens that same object.
 */
using System;
using System.IO.Ports;
using System.Threading;
using TalvaBex.Helpers;
using TalvaBex.Settings;

namespace TalvaBex.DataSource
{
    public class UsbDataSource : ADataSource
    {
        private double packetRate = 0; // в байтах
        private DateTime lastReceiveTime;



        private SerialPort Port { get; set; }

        public override bool IsConnected => Port is { IsOpen: true };


        public UsbDataSource(ConnectionSettings settings, string clientName = "") : base(settings, clientName)
        {
        }


        public override void Connect(bool exception = false)
        {
            if (Port is null)
            {
                CreatePort();
            }

            if (Port is null)
            {
                return;
            }

            if (!Port.IsOpen)
            {
                try
                {
                    Port.Open();
                    Port.DtrEnable = true;

                    bufferDataReadIndex = bufferDataWriteIndex = 0;
                    protocolPreambleStartIndex = -1;

                    StartListen();
                }
                catch (System.IO.IOException)
                {
                    // The exception flag allows one retry with a fresh port; the retry passes
                    // true, so a second IOException is swallowed instead of recursing again.
                    if (!exception)
                    {
                        StopListen();
                        CreatePort();
                        Connect(true);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(@"Usb port exception in Connect method " + e.Message);

                    if (Port is { IsOpen: true })
                    {
                        Port.Close();
                    }
                }
            }
        }


        private void CreatePort()
        {
            // Failures are swallowed, so Port keeps its previous value. On the first connect that
            // is null, which the second null check in Connect returns on.
            try
            {
                Port = new SerialPort(ConnectionSettings.PortName, ConnectionSettings.BaudRate)
                {
                    ReadBufferSize = READ_BUFFER_LENGTH,
                    WriteBufferSize = READ_BUFFER_LENGTH,
                    WriteTimeout = WRITE_TIMEOUT
                };
            }
            catch
            {
                // ignored
            }
        }


        public int Recieve(byte[] bytes, int offset, int count)
        {
            int bytesReceived = 0;

            // With count 0 the port is not touched and 0 is returned.
            if (count > 0)
            {
                bytesReceived = Port.Read(bytes, offset, count);
            }

            return bytesReceived;
        }

        protected override void ListenPort()
        {
            while (IsListeningEnabled)
            {
                try
                {
                    // Measured before this pass's read, so it is the time since the previous pass
                    // finished.
                    TimeSpan delay = DateTime.Now - lastReceiveTime;

                    while (isBufferConsistencyChecking)
                    {
                        Thread.Sleep(READ_SLEEP);
                    }

                    if (!IsConnected)
                    {
                        continue;
                    }

                    int bytes = ReadData();

                    if (bytes > 0)
                    {
                        ParseBuffer();
                        CheckBufferConsistency();
                    }

                    // Running average that halves the old value each pass: with packetRate 100 and
                    // 40 bytes read, it becomes 70.
                    packetRate = (packetRate + bytes) / 2.0;
                    lastReceiveTime = DateTime.Now;

                    // Sleeps only when this read plus what is still pending, halved, does not
                    // exceed the average. For example, 40 bytes read with 0 pending gives 20 <=
                    // 70. The sleep uses the millisecond component of delay, capped at READ_SLEEP.
                    if ((bytes + Port.BytesToRead) / 2.0 <= packetRate)
                    {
                        if (delay.Milliseconds > 0) Thread.Sleep(delay.Milliseconds > READ_SLEEP ? READ_SLEEP : delay.Milliseconds);
                    }
                }
                catch (InvalidOperationException e)
                {
                    Console.WriteLine(@"USB data source exception " + e.Message);
                    return;
                }
                catch(Exception e)
                {
                    Console.WriteLine(@"USB data source exception " + e.Message);
                }
            }
        }


        protected override int ReadData()
        {
            // Reads only what is already in the port's input buffer, capped at READ_BUFFER_LENGTH.
            // It returns 0 when nothing is pending.
            int bytesToRead = Math.Min(READ_BUFFER_LENGTH, Port.BytesToRead);

            if (bytesToRead != 0)
            {
                Port.Read(Buffer, bufferDataWriteIndex, bytesToRead);
                BytesReceived += bytesToRead;
                bufferDataWriteIndex += bytesToRead;
            }

            return bytesToRead;
        }


        public override bool Write(byte[] package)
        {
            // Returns false when the port is closed or when sending throws for any reason.
            if (IsConnected)
            {
                try
                {
                    byte[] stuffedPackage = ProtocolHelper.PackageToTransport(package);
                    Port.Write(stuffedPackage, 0, stuffedPackage.Length);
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
                    StopListen();
                    Port?.Close();
                }
                catch
                {
                    // ignored
                }
            }
            else
            {
                // The port already closed, for example when the device was lost; the listener
                // still runs and is stopped here.
                StopListen();
            }
        }
    }
}
