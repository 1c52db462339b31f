/*
 * Immutable holder for one DNS record as given to its constructor, with no checks or changes. TTL
 * and proxied are nullable, so a missing value stays distinct from zero or false.
 */
namespace CloudflareZoneImporter.Models
{
    internal sealed class CloudflareDnsRecordSummary
    {
        public CloudflareDnsRecordSummary(string id, string recordType, string name, string content, int? ttl, bool? proxied)
        {
            this.Id = id;
            this.RecordType = recordType;
            this.Name = name;
            this.Content = content;
            this.Ttl = ttl;
            this.Proxied = proxied;
        }

        /// <summary>
        /// Private setters mean every value is fixed at construction and can't be changed from
        /// outside this class.
        /// </summary>
        public string Id { get; private set; }
        public string RecordType { get; private set; }
        public string Name { get; private set; }
        public string Content { get; private set; }
        public int? Ttl { get; private set; }
        public bool? Proxied { get; private set; }
    }
}
