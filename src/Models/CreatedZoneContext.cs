/*
 * Holds the result of creating a zone. It stores its own read-only snapshot of the assigned
 * nameservers, so callers can't alter it and later changes to their list don't show through.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CloudflareZoneImporter.Models
{
    internal sealed class CreatedZoneContext
    {
        public CreatedZoneContext(string zoneId, string zoneName, string accountId, string status, IList<string> assignedNameServers)
        {
            this.ZoneId = zoneId;
            this.ZoneName = zoneName;
            this.AccountId = accountId;
            // A null status becomes an empty string, so readers never see null here.
            this.Status = status ?? string.Empty;
            // A null list becomes an empty one. The copy is then wrapped read-only, and a write
            // through the IList throws NotSupportedException.
            this.AssignedNameServers = new ReadOnlyCollection<string>(new List<string>(assignedNameServers ?? new List<string>()));
        }

        public string ZoneId { get; private set; }
        public string ZoneName { get; private set; }
        public string AccountId { get; private set; }
        public string Status { get; private set; }
        public IList<string> AssignedNameServers { get; private set; }
    }
}
