namespace LorsaLio
{
    /// <summary>
    /// Keep-alive description of a device for a desktop (WPF) host. The mobile framework sends no
    /// pings; a device view model returns null for it.
    /// </summary>
    public class PingInfo
    {
    }
}
