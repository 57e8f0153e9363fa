/*
 * Talks to a BLE device through the shared BleService client and exchanges protocol packets over
 * one GATT characteristic. CreateClient starts a background task that scans for a device matching
 * the configured id and name and connects to it; it returns before the scan ends. Connect resets
 * the receive buffer indices and starts listening right away. ListenPort copies each package from
 * the protocol characteristic into the base-class buffer via ReadData and hands it to ParseBuffer
 * and CheckBufferConsistency. Write frames outgoing packets and writes them to the same
 * characteristic.
 */
using BleProvider;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace TalvaBex.DataSource.DataSourceInterface
{
    public class BleDataSource : ADataSource
    {
        const string ForceBallService = "{0000fe40-0000-1000-8000-00805f9b34fb}";
        const string ForceBallBatteryCharacteristic = "{0000fe41-0000-1000-8000-00805f9b34fb}";
        const string ForceBallProtocolDataCharacteristic = "{0000fe42-0000-1000-8000-00805f9b34fb}";

        /// <summary>
        /// Set by the scan task: null while scanning, the matched device id after a match, or "-1"
        /// when the scan finished without one.
        /// </summary>
        string currentDeviceId = null;

        /// <summary>
        /// Resolved on every access, so it reflects whatever provider the BLE service holds at that
        /// moment and may be null.
        /// </summary>
        public BLE BleClient => TalvaBex.Services.BleService.Instance.BleProvider;

        public override bool IsConnected => BleClient != null && BleClient.IsConnected;

        public BleDataSource(Settings.ConnectionSettings settings, string clientName) : base(settings, clientName)
        {

        }

        /// <summary>
        /// Listening stops before the client is closed; errors in either step are ignored.
        /// </summary>
        public override void Disconnect()
        {
            if (IsConnected)
            {
                try
                {
                    StopListen();

                    BleClient?.Close();
                }
                catch
                {
                }
            }
        }

        public override void Connect(bool exception = false)
        {
            if (BleClient == null)
            {
                CreateClient();
                // Without a started BLE service there is no client to connect with.
                return;
            }

            // The buffer indices are reset so that data left from an earlier connection is not
            // parsed again. Listening starts while the scan task may still be running, and
            // ListenPort skips reads until IsConnected becomes true.
            if (!BleClient.IsConnected)
            {
                try
                {
                    CreateClient();

                    bufferDataReadIndex = bufferDataWriteIndex = 0;
                    protocolPreambleStartIndex = -1;

                    StartListen();
                }
                catch (System.IO.IOException)
                {
                    // An IO failure is retried once: the recursive call passes true, so a second
                    // failure is swallowed instead of recursing again.
                    if (!exception)
                    {
                        StopListen();
                        CreateClient();

                        Connect(true);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("BLE client exception in Connect method " + e.Message);

                    // Any other failure is logged and an open connection is closed.
                    if (BleClient != null)
                    {
                        if (BleClient.IsConnected)
                        {
                            BleClient.Close();
                        }
                    }
                }
            }
        }

        protected override void ListenPort()
        {
            // Loops until listening is disabled. An InvalidOperationException ends the loop for
            // good, while any other exception is logged and the loop continues.
            while (IsListeningEnabled)
            {
                try
                {
                    // Reading pauses while the base class checks buffer consistency, so the buffer
                    // is not written during the check.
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
                }
                catch (System.InvalidOperationException e)
                {
                    Console.WriteLine("BLE data source exception " + e.Message);
                    return;
                }
                catch (Exception e)
                {
                    Console.WriteLine("BLE data source exception " + e.Message);
                }
            }
        }

        /// <summary>
        /// Packages from other characteristics, such as the battery one, are dropped and count as 0
        /// bytes read. Data is appended at bufferDataWriteIndex and BytesReceived grows by its
        /// size; any failure also reports 0.
        /// </summary>
        protected override int ReadData()
        {
            int bytesTransferred = 0;

            try
            {

                BleData? data;
                BleClient.ReadPackage(out data, false);

                if (data == null) return 0;

                if (data.Value.CharacteristicUuid != ForceBallProtocolDataCharacteristic) return 0;

                bytesTransferred = data.Value.Size;

                if (bytesTransferred != 0)
                {
                    Array.Copy(data.Value.Buffer, 0, Buffer, bufferDataWriteIndex, bytesTransferred);
                    BytesReceived += bytesTransferred;
                    bufferDataWriteIndex += bytesTransferred;
                }


            }
            catch
            {
                bytesTransferred = 0;
            }

            return bytesTransferred;
        }

        public override bool Write(byte[] package)
        {
            if (IsConnected)
            {
                try
                {
                    var transportPackage = TalvaBex.Helpers.ProtocolHelper.PackageToTransport(package);
                    // The payload is framed by PackageToTransport before sending. BytesSent counts
                    // the unframed length, and a non-"Ok" error status is logged and fails the write.
                    BleClient.WritePackage(currentDeviceId, ForceBallService, ForceBallProtocolDataCharacteristic, transportPackage, false);
                    var description = BleClient.GetError();
                    if (description != "Ok")
                    {
                        Console.WriteLine(description);
                        return false;
                    }

                    BytesSent += package.Length;

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Nothing happens when no device id is configured. When the BLE service has no client, the
        /// thrown exception is caught at once, so callers get no error either way.
        /// </summary>
        void CreateClient()
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.AppSettings.Default.Connection.BleDeviceId)) return;

                if (BleClient == null) throw new ArgumentNullException("BLE service not started");

                Task.Factory.StartNew(() =>
                {
                    // The pattern takes the last 24 hex digits of an id, after spaces, colons and
                    // dashes are removed, as two 12-digit groups. Only the first group of the
                    // found and configured ids is compared, together with an exact name match, and
                    // the first matching device wins.
                    Regex reg = new Regex("([a-fA-F0-9]{12})([a-fA-F0-9]{12})$", RegexOptions.IgnoreCase);

                    currentDeviceId = null;

                    var scanner = BleClient.ScanDevices();
                    scanner.DeviceFound = (deviceId, deviceName) =>
                    {
                        Console.WriteLine("Found device with name: " + deviceName);


                        Match m = reg.Match(deviceId.Replace(" ", "").Replace(":", "").Replace("-", ""));

                        if (m.Success)
                        {
                            Match m2 = reg.Match(Settings.AppSettings.Default.Connection.BleDeviceId.Replace(" ", "").Replace(":", "").Replace("-", ""));

                            try
                            {
                                if (m.Groups[1].ToString() == m2.Groups[1].ToString() && deviceName == Settings.AppSettings.Default.Connection.BleDeviceName)
                                {
                                    if (currentDeviceId == null)
                                    {
                                        currentDeviceId = deviceId;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    };

                    // The "-1" marker releases the polling loop below when the scan ends with no
                    // match.
                    scanner.ScanFinished = () =>
                    {
                        if (currentDeviceId == null) currentDeviceId = "-1";
                    };

                    // Polls every 300 ms until a scan callback sets an id; the scan is then
                    // cancelled and its callbacks detached.
                    while (currentDeviceId == null)
                    {
                        System.Threading.Thread.Sleep(300);
                    }

                    scanner.Cancel();

                    scanner.DeviceFound = null;
                    scanner.ScanFinished = null;

                    if (currentDeviceId == "-1")
                    {
                        Console.WriteLine("No device found!");
                    }
                    else
                    {
                        try
                        {
                            // Connection failures are swallowed; IsConnected then stays false and
                            // ListenPort keeps skipping reads.
                            BleClient.Connect(currentDeviceId, ForceBallService, new[] { ForceBallBatteryCharacteristic, ForceBallProtocolDataCharacteristic });
                        }
                        catch
                        {
                        }
                    }
                });
            }
            catch
            {
            }
        }
    }
}
