using System.Collections.Generic;

namespace CloudflareZoneImporter.Models
{
    /// <summary>
    /// One page of zones with the paging values reported by the server.
    /// </summary>
    internal sealed class PagedZoneResult
    {
        /// <summary>
        /// Nothing is checked here; the values stay as the server reported them, so the last page
        /// can hold fewer than PerPage items, e.g. 2 of 52 zones at 50 per page.
        /// </summary>
        public PagedZoneResult(IList<CloudflareZoneSummary> items, int page, int perPage, int totalCount, int totalPages)
        {
            this.Items = items;
            this.Page = page;
            this.PerPage = perPage;
            this.TotalCount = totalCount;
            this.TotalPages = totalPages;
        }

        public IList<CloudflareZoneSummary> Items { get; private set; }
        public int Page { get; private set; }
        public int PerPage { get; private set; }
        public int TotalCount { get; private set; }
        public int TotalPages { get; private set; }
    }
}
