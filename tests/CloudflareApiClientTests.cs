using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CloudflareZoneImporter.Cloudflare;
using CloudflareZoneImporter.Models;
using Xunit;

namespace CloudflareZoneImporter.Tests
{
    /// <summary>
    /// Each test answers the client through a lambda and keeps every request, so it can check both
    /// what was sent and what the client made of the reply.
    /// </summary>
    public class CloudflareApiClientTests
    {
        private static object Membership(string status, string id, string name)
        {
            return new { status = status, account = id == null ? null : new { id = id, name = name } };
        }

        private static object Zone(string id, string name)
        {
            return new { id = id, name = name, status = "active" };
        }

        [Fact]
        public async Task ConnectVerifiesTheTokenThenLoadsTheAccounts()
        {
            using (FakeCloudflareServer server = new FakeCloudflareServer(request => request.Path == "user/tokens/verify"
                ? FakeCloudflareServer.Ok(new { status = "active" })
                : FakeCloudflareServer.Ok(
                    new[] { Membership("accepted", "b", "Beta"), Membership("accepted", "a", "Alfa") },
                    FakeCloudflareServer.Paging(1, 50, 2, 2, 1))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                await client.VerifyTokenAsync("secret-token");
                IList<CloudflareAccountSummary> accounts = await client.GetAccessibleAccountsAsync();

                Assert.Equal("Bearer secret-token", server.Requests[0].Authorization);
                Assert.Equal("memberships", server.Requests[1].Path);
                Assert.Equal("Bearer secret-token", server.Requests[1].Authorization);
                // The client asks only for accepted memberships, 50 at a time.
                Assert.Equal("accepted", server.Requests[1].Query["status"]);
                Assert.Equal("50", server.Requests[1].Query["per_page"]);
                // The server listed Beta before Alfa; the accounts come back ordered by name.
                Assert.Equal(new[] { "a", "b" }, accounts.Select(account => account.Id));
                Assert.Equal(new[] { "Alfa", "Beta" }, accounts.Select(account => account.Name));
            }
        }

        [Fact]
        public async Task ZonesPageIsRequestedForTheAccountWithTheServerPaging()
        {
            using (FakeCloudflareServer server = new FakeCloudflareServer(request => FakeCloudflareServer.Ok(
                new[] { Zone("z51", "cliente51.example"), Zone("z52", "cliente52.example") },
                FakeCloudflareServer.Paging(2, 50, 2, 52, 2))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                PagedZoneResult result = await client.GetZonesAsync("acc-1", "", 2, 50);

                Assert.Equal("zones", server.Requests[0].Path);
                Assert.Equal("acc-1", server.Requests[0].Query["account.id"]);
                Assert.Equal("2", server.Requests[0].Query["page"]);
                // An empty filter sends no name parameter at all.
                Assert.Null(server.Requests[0].Query["name"]);
                Assert.Equal(2, result.Page);
                Assert.Equal(2, result.TotalPages);
                Assert.Equal(52, result.TotalCount);
                // Page 2 of 52 zones at 50 per page holds the last two, and the server's page,
                // total_pages and total_count are kept as sent.
                Assert.Equal("cliente52.example", result.Items[1].DomainName);
                Assert.Equal("z52", result.Items[1].Id);
            }
        }

        [Fact]
        public async Task ZoneFilterIsSentAsAContainsMatch()
        {
            using (FakeCloudflareServer server = new FakeCloudflareServer(request => FakeCloudflareServer.Ok(
                new object[0], FakeCloudflareServer.Paging(1, 50, 0, 0, 0))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                await client.GetZonesAsync("acc-1", "  rossi & co ", 1, 50);

                // The filter is trimmed and prefixed with contains:. The ampersand comes back
                // inside the value, so the client escaped it instead of letting it split the
                // query.
                Assert.Equal("contains:rossi & co", server.Requests[0].Query["name"]);
            }
        }

        [Fact]
        public async Task DnsRecordsOfTheZoneAreMapped()
        {
            using (FakeCloudflareServer server = new FakeCloudflareServer(request => FakeCloudflareServer.Ok(
                new object[]
                {
                    new { id = "r1", type = "A", name = "example.com", content = "192.0.2.1", ttl = 1, proxied = true },
                    new { id = "r2", type = "MX", name = "example.com", content = new { priority = 10 } },
                },
                FakeCloudflareServer.Paging(1, 1000, 2, 2, 1))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                DnsRecordViewResult result = await client.GetDnsRecordsAsync("zone/1", 1000);

                // The slash in the zone id is escaped, so the id stays one path segment.
                Assert.Equal("zones/zone%2F1/dns_records", server.Requests[0].Path);
                Assert.Equal("1000", server.Requests[0].Query["per_page"]);
                // Both records fit in the 1000 asked for, so the result is not truncated.
                Assert.Equal(2, result.TotalCount);
                Assert.False(result.IsTruncated);
                Assert.Equal("192.0.2.1", result.Records[0].Content);
                Assert.Equal(1, result.Records[0].Ttl);
                Assert.True(result.Records[0].Proxied);
                // Content that is not a string, an MX object here, is kept as its JSON text; a
                // missing ttl or proxied stays null rather than 0 or false.
                Assert.Equal("{\"priority\":10}", result.Records[1].Content);
                Assert.Null(result.Records[1].Ttl);
                Assert.Null(result.Records[1].Proxied);
            }
        }

        [Fact]
        public async Task CreationChecksTheExactNameThenCreatesAFullZone()
        {
            using (FakeCloudflareServer server = new FakeCloudflareServer(request => request.Method == "GET"
                ? FakeCloudflareServer.Ok(new object[0], FakeCloudflareServer.Paging(1, 5, 0, 0, 0))
                : FakeCloudflareServer.Ok(new
                {
                    id = "new-zone",
                    name = "example.com",
                    status = "pending",
                    name_servers = new[] { "ada.ns.test", " ", "bob.ns.test" },
                    account = new { id = "acc-1" },
                })))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                bool exists = await client.ZoneExistsByExactNameAsync("acc-1", "example.com");
                CreatedZoneContext created = await client.CreateZoneAsync("acc-1", "example.com");

                Assert.False(exists);
                Assert.Equal("example.com", server.Requests[0].Query["name"]);
                Assert.Equal("acc-1", server.Requests[0].Query["account.id"]);
                Assert.Equal("POST", server.Requests[1].Method);
                Assert.Equal("zones", server.Requests[1].Path);
                // The body must match exactly, key order included: account, name, then the zone
                // type full.
                Assert.Equal("{\"account\":{\"id\":\"acc-1\"},\"name\":\"example.com\",\"type\":\"full\"}", server.Requests[1].Body);
                Assert.Equal("new-zone", created.ZoneId);
                Assert.Equal("acc-1", created.AccountId);
                Assert.Equal("pending", created.Status);
                // The blank name server entry is dropped.
                Assert.Equal(new[] { "ada.ns.test", "bob.ns.test" }, created.AssignedNameServers);
            }
        }

        [Fact]
        public async Task ImportUploadsTheFileAsMultipartWithProxiedFalse()
        {
            using (FakeCloudflareServer server = new FakeCloudflareServer(request => FakeCloudflareServer.Ok(
                new { recs_added = 2, total_records_parsed = 3 })))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                DnsImportResult result = await client.ImportDnsRecordsAsync(
                    "zone-1", "example.zone", Encoding.UTF8.GetBytes("@ IN A 192.0.2.1\n"));

                FakeRequest request = server.Requests[0];
                Assert.Equal("POST", request.Method);
                Assert.Equal("zones/zone-1/dns_records/import", request.Path);
                Assert.StartsWith("multipart/form-data", request.ContentType);
                Assert.Contains("name=file; filename=example.zone", request.Body);
                Assert.Contains("@ IN A 192.0.2.1\n", request.Body);
                // proxied is sent as false for this import.
                Assert.Matches("name=proxied\\r\\n\\r\\nfalse\\r\\n", request.Body);
                Assert.Equal(2, result.RecordsAdded);
                // The counts come from the reply as sent, 2 added of 3 parsed, and are not
                // recomputed.
                Assert.Equal(3, result.TotalRecordsParsed);
            }
        }

        /// <summary>
        /// 401 and 403 give Authentication whatever the body; other failing statuses, and a 200
        /// with success false, give Api with the first error code; an unreadable 200 gives
        /// InvalidResponse, the only kind without an HTTP status.
        /// </summary>
        [Theory]
        [InlineData(401, "{\"success\":false,\"errors\":[{\"code\":10000}]}", "Authentication", 10000)]
        [InlineData(403, "not json", "Authentication", null)]
        [InlineData(400, "{\"success\":false,\"errors\":[{\"code\":1061},{\"code\":7}]}", "Api", 1061)]
        [InlineData(502, "<html>", "Api", null)]
        [InlineData(200, "{\"success\":false,\"errors\":[{\"code\":9}]}", "Api", 9)]
        [InlineData(200, "<html>", "InvalidResponse", null)]
        public async Task FailedRepliesGiveTheirFailureKind(int status, string body, string kind, int? code)
        {
            using (new FakeCloudflareServer(request => new FakeReply(status, body)))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                CloudflareApiException exception = await Assert.ThrowsAsync<CloudflareApiException>(() => client.VerifyTokenAsync("t"));

                Assert.Equal(kind, exception.FailureKind.ToString());
                Assert.Equal(code, exception.ApiErrorCode);
                Assert.Equal(kind == "InvalidResponse" ? (HttpStatusCode?)null : (HttpStatusCode)status, exception.HttpStatusCode);
            }
        }

        /// <summary>
        /// Each row breaks the paging of a request for page 1 at 50 once: no total_pages, per_page
        /// 51 echoed, count 2 for one item, and total_pages 0 though one zone exists.
        /// </summary>
        [Theory]
        [InlineData(1, 50, 1, 1, null)]
        [InlineData(1, 51, 1, 1, 1)]
        [InlineData(1, 50, 2, 2, 1)]
        [InlineData(1, 50, 1, 1, 0)]
        public async Task ZonePagesWithIncompleteOrInconsistentPagingAreRefused(int page, int perPage, int count, int totalCount, int? totalPages)
        {
            using (new FakeCloudflareServer(request => FakeCloudflareServer.Ok(
                new[] { Zone("z1", "example.com") },
                FakeCloudflareServer.Paging(page, perPage, count, totalCount, totalPages))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                CloudflareApiException exception = await Assert.ThrowsAsync<CloudflareApiException>(() => client.GetZonesAsync("acc-1", null, 1, 50));

                Assert.Equal(CloudflareFailureKind.InvalidResponse, exception.FailureKind);
            }
        }

        [Fact]
        public async Task MembershipsArePagedFilteredDeduplicatedAndSorted()
        {
            List<object> firstPage = new List<object>();
            firstPage.Add(Membership("pending", null, null));
            firstPage.Add(Membership("accepted", "dup", " "));
            for (int index = 0; index < 48; index++)
            {
                firstPage.Add(Membership("accepted", "same", "Zeta"));
            }

            object[] secondPage = { Membership("accepted", "DUP", "Delta"), Membership("accepted", "dup", "Other"), Membership("accepted", "b", "alfa") };
            using (FakeCloudflareServer server = new FakeCloudflareServer(request => request.Query["page"] == "1"
                ? FakeCloudflareServer.Ok(firstPage, FakeCloudflareServer.Paging(1, 50, 50, 53, 2))
                : FakeCloudflareServer.Ok(secondPage, FakeCloudflareServer.Paging(2, 50, 3, 53, 2))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                IList<CloudflareAccountSummary> accounts = await client.GetAccessibleAccountsAsync();

                Assert.Equal(2, server.Requests.Count);
                // 53 memberships at 50 per page take two requests. The pending membership without
                // an account and the blank-named entry give no account, the 48 copies of same give
                // one Zeta, and of the dup ids only Delta remains; names sort ignoring case, alfa
                // before Delta.
                Assert.Equal(new[] { "alfa", "Delta", "Zeta" }, accounts.Select(account => account.Name));
            }
        }

        [Fact]
        public async Task MembershipPageThatDoesNotEchoThePagingIsRefused()
        {
            // 50 per page is requested, but the reply echoes 20.
            using (new FakeCloudflareServer(request => FakeCloudflareServer.Ok(
                new object[0], FakeCloudflareServer.Paging(1, 20, 0, 0, 0))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                CloudflareApiException exception = await Assert.ThrowsAsync<CloudflareApiException>(() => client.GetAccessibleAccountsAsync());

                Assert.Equal(CloudflareFailureKind.InvalidResponse, exception.FailureKind);
            }
        }

        [Fact]
        public async Task ExistenceCheckCountsOnlyTheExactName()
        {
            // Names that only contain example.com do not count; the second check shows that the
            // comparison ignores case.
            object[] zones = { Zone("z1", "www.example.com"), Zone("z2", "example.com.au") };
            using (new FakeCloudflareServer(request => FakeCloudflareServer.Ok(zones, FakeCloudflareServer.Paging(1, 5, zones.Length, zones.Length, 1))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                Assert.False(await client.ZoneExistsByExactNameAsync("acc-1", "example.com"));
                // The lambda reads the array on each request, so this swap changes the next reply.
                zones[1] = Zone("z3", "EXAMPLE.com");
                Assert.True(await client.ZoneExistsByExactNameAsync("acc-1", "example.com"));
            }
        }

        [Theory]
        [InlineData("other.com", "acc-1")]
        [InlineData("example.com", "acc-2")]
        public async Task CreatedZoneWithAnotherNameOrAccountIsRefused(string name, string accountId)
        {
            // The created zone comes back with another name or account than was requested.
            using (new FakeCloudflareServer(request => FakeCloudflareServer.Ok(new { id = "z", name = name, account = new { id = accountId } })))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                CloudflareApiException exception = await Assert.ThrowsAsync<CloudflareApiException>(() => client.CreateZoneAsync("acc-1", "example.com"));

                Assert.Equal(CloudflareFailureKind.InvalidResponse, exception.FailureKind);
            }
        }

        [Fact]
        public async Task RecordsBeyondTheLimitAreCutAndTheTotalIsKept()
        {
            object[] records =
            {
                new { id = "r1", type = "A", name = "a", content = "192.0.2.1" },
                new { id = "r2", type = "A", name = "b", content = "192.0.2.2" },
                new { id = "r3", type = "A", name = "c", content = "192.0.2.3" },
            };
            // The server sends 3 records though 2 were asked for, and reports 10 in all.
            using (new FakeCloudflareServer(request => FakeCloudflareServer.Ok(records, FakeCloudflareServer.Paging(1, 2, 3, 10, 5))))
            using (CloudflareApiClient client = new CloudflareApiClient())
            {
                DnsRecordViewResult result = await client.GetDnsRecordsAsync("zone-1", 2);

                Assert.Equal(new[] { "r1", "r2" }, result.Records.Select(record => record.Id));
                Assert.Equal(10, result.TotalCount);
                // Only the first 2 are kept; the total of 10 stays, which marks the result as
                // truncated.
                Assert.True(result.IsTruncated);
            }
        }
    }
}
