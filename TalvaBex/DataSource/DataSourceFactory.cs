/*
 * Creates the data source for the configured connection type: USB, TCP or Bluetooth, each named
 * "client". Any other type throws NotSupportedException.
 */
using TalvaBex.Enumerations;
using TalvaBex.Interfaces;
using TalvaBex.Settings;
using System;
using TalvaBex.DataSource.DataSourceInterface;

namespace TalvaBex.DataSource
{
    public class DataSourceFactory
    {
        public static IDataSource Get(ConnectionSettings settings)
        {
            switch (settings.ConnectionType)
            {
                case ConnectionType.Usb:    return new UsbDataSource(settings, "client");
                case ConnectionType.Tcp:    return new TcpDataSource(settings, "client");
                case ConnectionType.Bluetooth:  return new BleDataSource(settings, "client");
                default: throw new NotSupportedException();
            }
        }
    }
}
