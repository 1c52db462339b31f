/*
 * Categories of Cloudflare request failure carried by CloudflareApiException.
 */
namespace CloudflareZoneImporter.Cloudflare
{
    internal enum CloudflareFailureKind
    {
        Authentication,
        Api,
        Network,
        Timeout,
        InvalidResponse
    }
}
