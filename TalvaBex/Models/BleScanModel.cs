using System.Collections.Concurrent;

namespace TalvaBex.Models;

/// <summary>
/// Class that holds information about Scan device
/// </summary>
public class BleScanModel
{
    /// <summary>
    /// Id of the scanned device.
    /// This id is used to connect to the device.
    /// </summary>
    /// <example>Ed:ed:ed:ed:ed:ed</example>
    public string? DeviceId { get; set; }

    /// <summary>
    /// Name of the scanned device
    /// </summary>
    /// <example>Matrix2020</example>
    public string? DeviceName { get; set; }
}

/// <summary>
/// Endpoint of a device found by a UDP scan.
/// </summary>
public class UdpScanModel
{
    public string Address { get; set; }

    public int Port { get; set; }
}
