/*
 * Two result holders for DNS work: import counts, and a page of record summaries with a total and
 * a truncation flag.
 */
using System.Collections.Generic;

namespace CloudflareZoneImporter.Models
{
    internal sealed class DnsImportResult
    {
        /// <summary>
        /// Either count may be null, which keeps an unknown count distinct from zero.
        /// </summary>
        public DnsImportResult(int? recordsAdded, int? totalRecordsParsed)
        {
            this.RecordsAdded = recordsAdded;
            this.TotalRecordsParsed = totalRecordsParsed;
        }

        public int? RecordsAdded { get; private set; }
        public int? TotalRecordsParsed { get; private set; }
    }

    internal sealed class DnsRecordViewResult
    {
        public DnsRecordViewResult(IList<CloudflareDnsRecordSummary> records, int? totalCount, bool isTruncated)
        {
            // The list reference is kept as given, with no copy and no null check. Later changes
            // to the caller's list therefore show through Records.
            this.Records = records;
            this.TotalCount = totalCount;
            this.IsTruncated = isTruncated;
        }

        public IList<CloudflareDnsRecordSummary> Records { get; private set; }
        public int? TotalCount { get; private set; }
        public bool IsTruncated { get; private set; }
    }
}
