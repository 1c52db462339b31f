/*
 * States of the connection to Cloudflare, including a failed connection attempt.
 */
namespace CloudflareZoneImporter.Cloudflare
{
    internal enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectionFailed
    }
}
