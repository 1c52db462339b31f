namespace CloudflareZoneImporter.Models
{
    /// <summary>
    /// Immutable view of an account the token can use, holding its id and display name.
    /// </summary>
    internal sealed class CloudflareAccountSummary
    {
        public CloudflareAccountSummary(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
    }
}
