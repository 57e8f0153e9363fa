namespace TalvaBex.DataSource
{
    /// <summary>
    ///     Data source package received event delegate
    /// </summary>
    /// <param name="data">Received data</param>
    public delegate void PackageReceivedEventHandler(byte[] data);
}
