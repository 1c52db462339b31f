/*
 * Immutable holder for a zone's id, domain name and status, stored exactly as passed, null
 * included.
 */
namespace CloudflareZoneImporter.Models
{
    internal sealed class CloudflareZoneSummary
    {
        public CloudflareZoneSummary(string id, string domainName, string status)
        {
            this.Id = id;
            this.DomainName = domainName;
            this.Status = status;
        }

        public string Id { get; private set; }
        public string DomainName { get; private set; }
        public string Status { get; private set; }
    }
}
