/*
 * Calls the Cloudflare v4 REST API to verify an API token, list accessible accounts, list and look
 * up zones, create a zone, upload a zone file of DNS records and read records back. Every request
 * goes through one HttpClient, and VerifyTokenAsync sets its default bearer header, so it has to
 * run first for later calls to be authenticated. GET calls go through GetEnvelopeAsync, and all
 * responses go through ReadEnvelopeAsync, which parses the common envelope and turns timeout,
 * transport, parse and API failures into CloudflareApiException with a failure kind. Per-endpoint
 * validators check result_info before paging values are trusted, and private nested classes mirror
 * the JSON shapes.
 */
namespace CloudflareZoneImporter.Cloudflare
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Web.Script.Serialization;
    using CloudflareZoneImporter.Models;

    /// <summary>
    /// Authentication is state held on the HttpClient: once VerifyTokenAsync sets the bearer
    /// header, every later request from this instance carries it until ClearAuthentication or
    /// Dispose removes it.
    /// </summary>
    internal sealed class CloudflareApiClient : IDisposable
    {
        /// <summary>
        /// Default endpoint, used only when the CLOUDFLARE_API_BASE_URL environment variable is
        /// unset.
        /// </summary>
        private const string ApiBaseUrl = "https://api.cloudflare.com/client/v4/";
        /// <summary>
        /// Shared by every request, so its DefaultRequestHeaders affect all later calls on this
        /// instance.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Used both to parse response envelopes and to write the create-zone body and non-string
        /// DNS content as JSON text.
        /// </summary>
        private readonly JavaScriptSerializer jsonSerializer;

        public CloudflareApiClient()
        {
            this.httpClient = new HttpClient();
            // Request paths are relative and have no leading slash, so they resolve under the v4
            // prefix; the base address must keep its trailing slash for this.
            // CLOUDFLARE_API_BASE_URL, when set, points the client at another server.
            this.httpClient.BaseAddress = new Uri(Environment.GetEnvironmentVariable("CLOUDFLARE_API_BASE_URL") ?? CloudflareApiClient.ApiBaseUrl, UriKind.Absolute);
            // The limit covers sending the request and buffering the body, because
            // GetEnvelopeAsync asks for ResponseContentRead. When it elapses, HttpClient raises
            // TaskCanceledException, which the callers map to the Timeout kind.
            this.httpClient.Timeout = TimeSpan.FromSeconds(30);
            this.jsonSerializer = new JavaScriptSerializer();
        }

        /// <summary>
        /// Stores the token as the bearer header before calling the verify endpoint. The header
        /// stays set after this returns, so later calls reuse it.
        /// </summary>
        public async Task VerifyTokenAsync(string token)
        {
            this.SetAuthenticationToken(token);

            CloudflareEnvelope<CloudflareTokenVerification> envelope = await this.GetEnvelopeAsync<CloudflareTokenVerification>("user/tokens/verify").ConfigureAwait(false);
            // A successful envelope alone is not enough. The token counts as valid only when the
            // result reports status "active" (case ignored); a missing result or any other status
            // is an Authentication failure.
            if (envelope.result == null || !string.Equals(envelope.result.status, "active", StringComparison.OrdinalIgnoreCase))
            {
                throw new CloudflareApiException(CloudflareFailureKind.Authentication);
            }
        }

        /// <summary>
        /// Reads the membership list 50 at a time until the last page, keeps accepted memberships,
        /// merges them by account id and returns the accounts sorted by name, then by id.
        /// </summary>
        public async Task<IList<CloudflareAccountSummary>> GetAccessibleAccountsAsync()
        {
            // Ids are compared ignoring case, so ids that differ only in case count as one
            // account.
            Dictionary<string, CloudflareAccountSummary> accountsById = new Dictionary<string, CloudflareAccountSummary>(StringComparer.OrdinalIgnoreCase);

            int page = 1;
            while (true)
            {
                string requestPath = CloudflareApiClient.BuildMembershipListRequestPath(page, 50);
                CloudflareEnvelope<List<CloudflareMembershipResponse>> envelope =
                    await this.GetEnvelopeAsync<List<CloudflareMembershipResponse>>(requestPath).ConfigureAwait(false);

                // Rejects a page whose echoed page or per_page differs from the request, or whose
                // count disagrees with the result length. This lets the end-of-paging test below
                // rely on result.Count.
                CloudflareApiClient.ValidateMembershipResponse(envelope, page, 50);

                foreach (CloudflareMembershipResponse membership in envelope.result)
                {
                    if (membership == null)
                    {
                        throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
                    }

                    // The query already asks for accepted memberships, but this check still drops
                    // any other status the server returns.
                    if (!string.Equals(membership.status, "accepted", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (membership.account == null || string.IsNullOrWhiteSpace(membership.account.id))
                    {
                        throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
                    }

                    // An account with a blank name gets a fixed placeholder name; real names are
                    // trimmed.
                    string accountName = string.IsNullOrWhiteSpace(membership.account.name)
                        ? "Account Cloudflare senza nome"
                        : membership.account.name.Trim();

                    CloudflareAccountSummary existingAccount;
                    // A duplicate replaces an existing entry only when that entry holds the
                    // placeholder name. So a named account keeps its name, while an unnamed one is
                    // upgraded once a named duplicate appears.
                    if (!accountsById.TryGetValue(membership.account.id, out existingAccount) ||
                        string.Equals(existingAccount.Name, "Account Cloudflare senza nome", StringComparison.Ordinal))
                    {
                        accountsById[membership.account.id] = new CloudflareAccountSummary(membership.account.id, accountName);
                    }
                }

                // Paging stops on a short page or once the pages fetched cover total_count. With
                // total_count 120, pages 1 and 2 return 50 each (50 and 100 are below 120), and
                // page 3 returns 20 and ends the loop. With total_count 100, page 2 ends it
                // because 100 >= 100, so no request is made for an empty page 3. The long cast
                // keeps page * 50 from overflowing int.
                bool isLastPage = envelope.result.Count < 50 ||
                                  (envelope.result_info.total_count.HasValue && ((long)page * 50) >= envelope.result_info.total_count.Value);

                if (isLastPage)
                {
                    break;
                }

                // Guards page++ against int overflow. Reaching this page means the server kept
                // sending full pages, which is treated as an invalid response.
                if (page == int.MaxValue)
                {
                    throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
                }

                page++;
            }

            List<CloudflareAccountSummary> accounts = new List<CloudflareAccountSummary>(accountsById.Values);
            // Equal names ignoring case fall back to the id, so the order is fixed.
            accounts.Sort(CloudflareApiClient.CompareAccounts);
            return accounts;
        }

        /// <summary>
        /// Fetches one page of the account's zones, optionally filtered by a name substring. The
        /// paging numbers returned come from the server's result_info, not from the arguments.
        /// </summary>
        public async Task<PagedZoneResult> GetZonesAsync(string accountId, string domainFilter, int page, int perPage)
        {
            if (string.IsNullOrWhiteSpace(accountId))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            string requestPath = CloudflareApiClient.BuildZoneListRequestPath(accountId, domainFilter, page, perPage);
            CloudflareEnvelope<List<CloudflareZoneResponse>> envelope =
                await this.GetEnvelopeAsync<List<CloudflareZoneResponse>>(requestPath).ConfigureAwait(false);

            // ValidateZoneResponse requires every result_info field, which makes the .Value reads
            // in the return statement below safe to evaluate.
            CloudflareApiClient.ValidateZoneResponse(envelope);

            List<CloudflareZoneSummary> zones = new List<CloudflareZoneSummary>();
            foreach (CloudflareZoneResponse zone in envelope.result)
            {
                // A zone without an id or name fails the whole page rather than being skipped. A
                // missing status becomes an empty string.
                if (zone == null || string.IsNullOrWhiteSpace(zone.id) || string.IsNullOrWhiteSpace(zone.name))
                {
                    throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
                }

                zones.Add(new CloudflareZoneSummary(zone.id, zone.name, zone.status ?? string.Empty));
            }

            return new PagedZoneResult(
                zones,
                envelope.result_info.page.Value,
                envelope.result_info.per_page.Value,
                envelope.result_info.total_count.Value,
                envelope.result_info.total_pages.Value);
        }

        /// <summary>
        /// The server filters by exact name, and the loop confirms the match itself, ignoring case.
        /// It returns true on the first matching zone and false when none of the returned zones
        /// match.
        /// </summary>
        public async Task<bool> ZoneExistsByExactNameAsync(string accountId, string zoneName)
        {
            if (string.IsNullOrWhiteSpace(accountId) || string.IsNullOrWhiteSpace(zoneName))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            string requestPath = CloudflareApiClient.BuildExactZoneLookupRequestPath(accountId, zoneName);
            CloudflareEnvelope<List<CloudflareZoneResponse>> envelope =
                await this.GetEnvelopeAsync<List<CloudflareZoneResponse>>(requestPath).ConfigureAwait(false);

            CloudflareApiClient.ValidateZoneResponse(envelope);

            // Entries are checked in order, so a malformed entry before any match fails the call,
            // while one after a match is never reached.
            foreach (CloudflareZoneResponse zone in envelope.result)
            {
                if (zone == null || string.IsNullOrWhiteSpace(zone.id) || string.IsNullOrWhiteSpace(zone.name))
                {
                    throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
                }

                if (string.Equals(zone.name, zoneName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a full-type zone for the account and returns its id, status and name servers,
        /// after checking that the response refers to the requested zone and account.
        /// </summary>
        public async Task<CreatedZoneContext> CreateZoneAsync(string accountId, string zoneName)
        {
            if (string.IsNullOrWhiteSpace(accountId) || string.IsNullOrWhiteSpace(zoneName))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            CloudflareCreateZoneRequest request = new CloudflareCreateZoneRequest();
            request.account = new CloudflareCreateZoneAccountRequest();
            request.account.id = accountId;
            request.name = zoneName;
            request.type = "full";

            string requestBody;
            try
            {
                // With the nested request classes, the body is
                // {"account":{"id":...},"name":...,"type":"full"}. Serializer exceptions are
                // reported as InvalidResponse.
                requestBody = this.jsonSerializer.Serialize(request);
            }
            catch (InvalidOperationException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }
            catch (ArgumentException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            using (StringContent content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response;
                try
                {
                    // This POST does not go through GetEnvelopeAsync, so it repeats that method's
                    // mapping of timeouts and transport failures.
                    response = await this.httpClient.PostAsync("zones", content).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    throw new CloudflareApiException(CloudflareFailureKind.Timeout);
                }
                catch (HttpRequestException)
                {
                    throw new CloudflareApiException(CloudflareFailureKind.Network);
                }

                // ReadEnvelopeAsync throws for any failed status or envelope, so only successful
                // creations reach CreateZoneContextFromResponse.
                using (response)
                {
                    CloudflareEnvelope<CloudflareCreatedZoneResponse> envelope =
                        await this.ReadEnvelopeAsync<CloudflareCreatedZoneResponse>(response).ConfigureAwait(false);

                    return CloudflareApiClient.CreateZoneContextFromResponse(envelope.result, accountId, zoneName);
                }
            }
        }

        /// <summary>
        /// Uploads the given bytes unchanged as a multipart file to the zone's DNS import endpoint
        /// and returns the counts the server reports.
        /// </summary>
        public async Task<DnsImportResult> ImportDnsRecordsAsync(string zoneId, string originalFileName, byte[] verifiedBindBytes)
        {
            if (string.IsNullOrWhiteSpace(zoneId) || verifiedBindBytes == null)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            string requestPath = "zones/" + Uri.EscapeDataString(zoneId) + "/dns_records/import";
            // A blank name falls back to "zone.bind", so the file part always carries a file name.
            string normalizedFileName = string.IsNullOrWhiteSpace(originalFileName)
                ? "zone.bind"
                : originalFileName;

            using (MultipartFormDataContent multipartContent = new MultipartFormDataContent())
            {
                ByteArrayContent fileContent = new ByteArrayContent(verifiedBindBytes);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                multipartContent.Add(fileContent, "file", normalizedFileName);
                // The proxied form field is sent as the text "false" next to the file part.
                multipartContent.Add(new StringContent("false", System.Text.Encoding.UTF8), "proxied");

                HttpResponseMessage response;
                try
                {
                    response = await this.httpClient.PostAsync(requestPath, multipartContent).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    throw new CloudflareApiException(CloudflareFailureKind.Timeout);
                }
                catch (HttpRequestException)
                {
                    throw new CloudflareApiException(CloudflareFailureKind.Network);
                }

                using (response)
                {
                    CloudflareEnvelope<CloudflareDnsImportResponse> envelope =
                        await this.ReadEnvelopeAsync<CloudflareDnsImportResponse>(response).ConfigureAwait(false);

                    // A successful envelope without a result gives both counts as null, meaning
                    // unknown rather than zero.
                    if (envelope.result == null)
                    {
                        return new DnsImportResult(null, null);
                    }

                    return new DnsImportResult(envelope.result.recs_added, envelope.result.total_records_parsed);
                }
            }
        }

        /// <summary>
        /// Requests a single page sized to the display limit, maps at most that many records and
        /// reports whether more exist than were shown.
        /// </summary>
        public async Task<DnsRecordViewResult> GetDnsRecordsAsync(string zoneId, int maximumRecordsToDisplay)
        {
            if (string.IsNullOrWhiteSpace(zoneId) || maximumRecordsToDisplay < 1)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            string requestPath = CloudflareApiClient.BuildDnsRecordListRequestPath(zoneId, maximumRecordsToDisplay);
            CloudflareEnvelope<List<CloudflareDnsRecordResponse>> envelope =
                await this.GetEnvelopeAsync<List<CloudflareDnsRecordResponse>>(requestPath).ConfigureAwait(false);

            CloudflareApiClient.ValidateDnsRecordResponse(envelope);

            // Caps mapping at the limit even if the server returns more rows than per_page asked
            // for.
            int recordsToMap = Math.Min(envelope.result.Count, maximumRecordsToDisplay);
            List<CloudflareDnsRecordSummary> records = new List<CloudflareDnsRecordSummary>(recordsToMap);
            for (int i = 0; i < recordsToMap; i++)
            {
                CloudflareDnsRecordResponse recordResponse = envelope.result[i];
                if (recordResponse == null)
                {
                    throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
                }

                // Missing id, type or name become empty strings and content becomes text, so those
                // fields are never null; ttl and proxied stay nullable.
                records.Add(new CloudflareDnsRecordSummary(
                    recordResponse.id ?? string.Empty,
                    recordResponse.type ?? string.Empty,
                    recordResponse.name ?? string.Empty,
                    this.ConvertDnsContentToDisplayText(recordResponse.content),
                    recordResponse.ttl,
                    recordResponse.proxied));
            }

            int? totalCount = CloudflareApiClient.GetDnsTotalCount(envelope.result_info);
            // The view is truncated when the server sent extra rows or total_count exceeds what
            // was mapped. With a limit of 100, 100 rows returned and total_count 250, 100 records
            // are kept and the view is truncated. Without result_info, only the extra-rows test
            // applies.
            bool isTruncated =
                envelope.result.Count > recordsToMap ||
                (totalCount.HasValue && totalCount.Value > records.Count);

            return new DnsRecordViewResult(records, totalCount, isTruncated);
        }

        /// <summary>
        /// After this, requests go out without a token until VerifyTokenAsync runs again.
        /// </summary>
        public void ClearAuthentication()
        {
            this.httpClient.DefaultRequestHeaders.Authorization = null;
        }

        public void Dispose()
        {
            // The token is cleared before the client is disposed.
            this.ClearAuthentication();
            this.httpClient.Dispose();
        }

        /// <summary>
        /// A FormatException while building or assigning the header clears any earlier token and is
        /// reported as Authentication, so a previous token does not stay in use.
        /// </summary>
        private void SetAuthenticationToken(string token)
        {
            try
            {
                this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            catch (FormatException)
            {
                this.ClearAuthentication();
                throw new CloudflareApiException(CloudflareFailureKind.Authentication);
            }
        }

        /// <summary>
        /// Sends a GET for a path relative to the base address and returns the parsed envelope. It
        /// maps TaskCanceledException to Timeout and HttpRequestException to Network.
        /// </summary>
        private async Task<CloudflareEnvelope<T>> GetEnvelopeAsync<T>(string requestPath)
        {
            HttpResponseMessage response;
            try
            {
                response = await this.httpClient.GetAsync(requestPath, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.Timeout);
            }
            catch (HttpRequestException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.Network);
            }

            // The body is read inside this using block, before the response is disposed.
            using (response)
            {
                return await this.ReadEnvelopeAsync<T>(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Turns a response into a successful envelope or a CloudflareApiException. The body is
        /// parsed before the status is examined, so an error body can supply its first error code.
        /// A 401 or 403 status is reported as Authentication and any other failure as Api, both
        /// with the HTTP status.
        /// </summary>
        private async Task<CloudflareEnvelope<T>> ReadEnvelopeAsync<T>(HttpResponseMessage response)
        {
            string responseBody;
            try
            {
                responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.Timeout);
            }
            catch (HttpRequestException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.Network);
            }

            CloudflareEnvelope<T> envelope;
            try
            {
                envelope = this.DeserializeEnvelope<T>(responseBody);
            }
            catch (CloudflareApiException)
            {
                // The body is not a usable envelope. On an error status, the status alone decides
                // the kind and no error code is available; for example, a 403 with a non-JSON body
                // gives Authentication. On a success status, the InvalidResponse from parsing
                // propagates unchanged.
                if (!response.IsSuccessStatusCode)
                {
                    throw new CloudflareApiException(
                        response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden
                            ? CloudflareFailureKind.Authentication
                            : CloudflareFailureKind.Api,
                        null,
                        response.StatusCode);
                }

                throw;
            }

            // An envelope can fail even under a 2xx status: success false gives Api with the first
            // error code. A null envelope gives a failure with no code.
            if (!response.IsSuccessStatusCode || envelope == null || !envelope.success)
            {
                throw new CloudflareApiException(
                    response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden
                        ? CloudflareFailureKind.Authentication
                        : CloudflareFailureKind.Api,
                    CloudflareApiClient.GetFirstErrorCode(envelope),
                    response.StatusCode);
            }

            return envelope;
        }

        private CloudflareEnvelope<T> DeserializeEnvelope<T>(string responseBody)
        {
            // A blank body cannot hold an envelope, so it fails before parsing.
            if (string.IsNullOrWhiteSpace(responseBody))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            try
            {
                // ArgumentException and InvalidOperationException from the serializer both become
                // InvalidResponse. That is the exception type ReadEnvelopeAsync catches to choose
                // between a status-based failure and a parse failure.
                return this.jsonSerializer.Deserialize<CloudflareEnvelope<T>>(responseBody);
            }
            catch (ArgumentException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }
            catch (InvalidOperationException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }
        }

        /// <summary>
        /// Only the first error's code is kept. The result is null when the envelope is missing or
        /// lists no errors.
        /// </summary>
        private static int? GetFirstErrorCode<T>(CloudflareEnvelope<T> envelope)
        {
            if (envelope == null || envelope.errors == null || envelope.errors.Count == 0)
            {
                return null;
            }

            return envelope.errors[0].code;
        }

        /// <summary>
        /// An id is required, while a returned name or account id is compared, ignoring case, only
        /// when present. Any mismatch is InvalidResponse.
        /// </summary>
        private static CreatedZoneContext CreateZoneContextFromResponse(
            CloudflareCreatedZoneResponse result,
            string requestedAccountId,
            string requestedZoneName)
        {
            if (result == null || string.IsNullOrWhiteSpace(result.id))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            if (!string.IsNullOrWhiteSpace(result.name) &&
                !string.Equals(result.name, requestedZoneName, StringComparison.OrdinalIgnoreCase))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            if (result.account != null &&
                !string.IsNullOrWhiteSpace(result.account.id) &&
                !string.Equals(result.account.id, requestedAccountId, StringComparison.OrdinalIgnoreCase))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            // Blank name server entries are dropped, and a missing list gives an empty one.
            List<string> nameServers = new List<string>();
            if (result.name_servers != null)
            {
                foreach (string nameServer in result.name_servers)
                {
                    if (!string.IsNullOrWhiteSpace(nameServer))
                    {
                        nameServers.Add(nameServer);
                    }
                }
            }

            // The requested name and account id are used; the checks above showed the response
            // agrees with them wherever it supplied its own.
            return new CreatedZoneContext(
                result.id,
                requestedZoneName,
                requestedAccountId,
                result.status ?? string.Empty,
                nameServers);
        }

        /// <summary>
        /// For page 2 this builds
        /// memberships?status=accepted&amp;page=2&amp;per_page=50&amp;order=account.name&amp;direction=asc.
        /// Numbers use the invariant culture, so the text does not depend on the current culture.
        /// </summary>
        private static string BuildMembershipListRequestPath(int page, int perPage)
        {
            System.Text.StringBuilder query = new System.Text.StringBuilder("memberships?");
            CloudflareApiClient.AppendQueryParameter(query, "status", "accepted");
            CloudflareApiClient.AppendQueryParameter(query, "page", page.ToString(System.Globalization.CultureInfo.InvariantCulture));
            CloudflareApiClient.AppendQueryParameter(query, "per_page", perPage.ToString(System.Globalization.CultureInfo.InvariantCulture));
            CloudflareApiClient.AppendQueryParameter(query, "order", "account.name");
            CloudflareApiClient.AppendQueryParameter(query, "direction", "asc");
            return query.ToString();
        }

        /// <summary>
        /// Results are ordered by name, ascending. A non-blank filter is trimmed and sent as
        /// name=contains:&lt;filter&gt;; after escaping, " example " becomes
        /// name=contains%3Aexample.
        /// </summary>
        private static string BuildZoneListRequestPath(string accountId, string domainFilter, int page, int perPage)
        {
            System.Text.StringBuilder query = new System.Text.StringBuilder("zones?");
            CloudflareApiClient.AppendQueryParameter(query, "account.id", accountId);
            CloudflareApiClient.AppendQueryParameter(query, "per_page", perPage.ToString(System.Globalization.CultureInfo.InvariantCulture));
            CloudflareApiClient.AppendQueryParameter(query, "page", page.ToString(System.Globalization.CultureInfo.InvariantCulture));
            CloudflareApiClient.AppendQueryParameter(query, "order", "name");
            CloudflareApiClient.AppendQueryParameter(query, "direction", "asc");

            string normalizedFilter = domainFilter == null ? string.Empty : domainFilter.Trim();
            if (normalizedFilter.Length > 0)
            {
                CloudflareApiClient.AppendQueryParameter(query, "name", "contains:" + normalizedFilter);
            }

            return query.ToString();
        }

        /// <summary>
        /// Always asks for page 1 with per_page set to the display limit, and the zone id is
        /// escaped as a path segment.
        /// </summary>
        private static string BuildDnsRecordListRequestPath(string zoneId, int perPage)
        {
            System.Text.StringBuilder query = new System.Text.StringBuilder();
            query.Append("zones/");
            query.Append(Uri.EscapeDataString(zoneId));
            query.Append("/dns_records?");
            CloudflareApiClient.AppendQueryParameter(query, "page", "1");
            CloudflareApiClient.AppendQueryParameter(query, "per_page", perPage.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return query.ToString();
        }

        /// <summary>
        /// Filters by account and exact name and asks for up to five zones on page 1.
        /// </summary>
        private static string BuildExactZoneLookupRequestPath(string accountId, string zoneName)
        {
            System.Text.StringBuilder query = new System.Text.StringBuilder("zones?");
            CloudflareApiClient.AppendQueryParameter(query, "account.id", accountId);
            CloudflareApiClient.AppendQueryParameter(query, "name", zoneName);
            CloudflareApiClient.AppendQueryParameter(query, "page", "1");
            CloudflareApiClient.AppendQueryParameter(query, "per_page", "5");
            return query.ToString();
        }

        /// <summary>
        /// The builder must be non-empty and end with '?' before the first parameter, since its
        /// last character decides whether a '&amp;' separator is added. Names and values are
        /// percent-escaped, so a '&amp;' or ':' inside a value cannot split or alter the query,
        /// while '.' in account.id stays as is.
        /// </summary>
        private static void AppendQueryParameter(System.Text.StringBuilder query, string name, string value)
        {
            if (query[query.Length - 1] != '?')
            {
                query.Append('&');
            }

            query.Append(Uri.EscapeDataString(name));
            query.Append('=');
            query.Append(Uri.EscapeDataString(value));
        }

        /// <summary>
        /// All five result_info fields must be present and in range: per_page at most 50, and count
        /// no greater than per_page and equal to the number of results. A non-zero total_count
        /// needs at least one page. Any breach is InvalidResponse.
        /// </summary>
        private static void ValidateZoneResponse(CloudflareEnvelope<List<CloudflareZoneResponse>> envelope)
        {
            if (envelope.result == null ||
                envelope.result_info == null ||
                !envelope.result_info.page.HasValue ||
                !envelope.result_info.per_page.HasValue ||
                !envelope.result_info.total_count.HasValue ||
                !envelope.result_info.total_pages.HasValue ||
                !envelope.result_info.count.HasValue ||
                envelope.result_info.page.Value < 1 ||
                envelope.result_info.per_page.Value < 1 ||
                envelope.result_info.per_page.Value > 50 ||
                envelope.result_info.total_count.Value < 0 ||
                envelope.result_info.total_pages.Value < 0 ||
                envelope.result_info.count.Value < 0 ||
                envelope.result_info.count.Value > envelope.result_info.per_page.Value ||
                (envelope.result_info.total_count.Value > 0 && envelope.result_info.total_pages.Value < 1) ||
                envelope.result_info.count.Value != envelope.result.Count)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }
        }

        /// <summary>
        /// Unlike the zone check, the echoed page and per_page must equal the request. total_count
        /// is optional but may not be smaller than this page's result count.
        /// </summary>
        private static void ValidateMembershipResponse(CloudflareEnvelope<List<CloudflareMembershipResponse>> envelope, int requestedPage, int requestedPerPage)
        {
            if (envelope.result == null ||
                envelope.result_info == null ||
                !envelope.result_info.page.HasValue ||
                !envelope.result_info.per_page.HasValue ||
                !envelope.result_info.count.HasValue ||
                envelope.result_info.page.Value != requestedPage ||
                envelope.result_info.per_page.Value != requestedPerPage ||
                envelope.result_info.count.Value < 0 ||
                envelope.result_info.count.Value > requestedPerPage ||
                envelope.result_info.count.Value != envelope.result.Count ||
                (envelope.result_info.total_count.HasValue && envelope.result_info.total_count.Value < envelope.result.Count))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }
        }

        private static int CompareAccounts(CloudflareAccountSummary left, CloudflareAccountSummary right)
        {
            // Ordinal comparison ignoring case, so the order does not depend on the current
            // culture.
            int nameComparison = StringComparer.OrdinalIgnoreCase.Compare(left.Name, right.Name);
            if (nameComparison != 0)
            {
                return nameComparison;
            }

            return StringComparer.OrdinalIgnoreCase.Compare(left.Id, right.Id);
        }

        /// <summary>
        /// Only result is required. result_info may be absent, and each of its fields is checked
        /// only when present, so a response without paging data still passes.
        /// </summary>
        private static void ValidateDnsRecordResponse(CloudflareEnvelope<List<CloudflareDnsRecordResponse>> envelope)
        {
            if (envelope.result == null)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }

            CloudflareResultInfo resultInfo = envelope.result_info;
            if (resultInfo == null)
            {
                return;
            }

            if ((resultInfo.count.HasValue && resultInfo.count.Value < 0) ||
                (resultInfo.page.HasValue && resultInfo.page.Value < 1) ||
                (resultInfo.per_page.HasValue && resultInfo.per_page.Value < 1) ||
                (resultInfo.total_count.HasValue && resultInfo.total_count.Value < 0) ||
                (resultInfo.total_pages.HasValue && resultInfo.total_pages.Value < 0) ||
                (resultInfo.count.HasValue && resultInfo.count.Value != envelope.result.Count) ||
                (resultInfo.total_count.HasValue && resultInfo.total_count.Value < envelope.result.Count))
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }
        }

        /// <summary>
        /// Returns null when result_info or total_count is absent, which GetDnsRecordsAsync treats
        /// as an unknown total.
        /// </summary>
        private static int? GetDnsTotalCount(CloudflareResultInfo resultInfo)
        {
            if (resultInfo == null || !resultInfo.total_count.HasValue)
            {
                return null;
            }

            return resultInfo.total_count.Value;
        }

        /// <summary>
        /// String content is returned as is. Any other value the serializer produced for content is
        /// written back as JSON text so it can be displayed.
        /// </summary>
        private string ConvertDnsContentToDisplayText(object content)
        {
            if (content == null)
            {
                return string.Empty;
            }

            string textContent = content as string;
            if (textContent != null)
            {
                return textContent;
            }

            try
            {
                return this.jsonSerializer.Serialize(content);
            }
            catch (InvalidOperationException)
            {
                throw new CloudflareApiException(CloudflareFailureKind.InvalidResponse);
            }
        }

        /// <summary>
        /// Common shape of every response body; only result varies by endpoint. The lower-case
        /// property names match the JSON keys the serializer binds to.
        /// </summary>
        private sealed class CloudflareEnvelope<T>
        {
            public bool success { get; set; }
            public T result { get; set; }
            public List<CloudflareErrorResponse> errors { get; set; }
            public CloudflareResultInfo result_info { get; set; }
        }

        /// <summary>
        /// Only the numeric code of each error is read, by GetFirstErrorCode.
        /// </summary>
        private sealed class CloudflareErrorResponse
        {
            public int code { get; set; }
        }

        private sealed class CloudflareTokenVerification
        {
            public string status { get; set; }
        }

        private sealed class CloudflareZoneResponse
        {
            public string id { get; set; }
            public string name { get; set; }
            public string status { get; set; }
        }

        /// <summary>
        /// Serialized by CreateZoneAsync; the nested account object becomes the body's account
        /// field.
        /// </summary>
        private sealed class CloudflareCreateZoneRequest
        {
            public CloudflareCreateZoneAccountRequest account { get; set; }
            public string name { get; set; }
            public string type { get; set; }
        }

        private sealed class CloudflareCreateZoneAccountRequest
        {
            public string id { get; set; }
        }

        /// <summary>
        /// Name and account are optional in the check, so either may be absent without failing
        /// creation.
        /// </summary>
        private sealed class CloudflareCreatedZoneResponse
        {
            public string id { get; set; }
            public string name { get; set; }
            public string status { get; set; }
            public List<string> name_servers { get; set; }
            public CloudflareCreatedZoneAccountResponse account { get; set; }
        }

        private sealed class CloudflareCreatedZoneAccountResponse
        {
            public string id { get; set; }
        }

        /// <summary>
        /// The membership status is read to skip entries that are not accepted.
        /// </summary>
        private sealed class CloudflareMembershipResponse
        {
            public string status { get; set; }
            public CloudflareMembershipAccountResponse account { get; set; }
        }

        private sealed class CloudflareMembershipAccountResponse
        {
            public string id { get; set; }
            public string name { get; set; }
        }

        private sealed class CloudflareDnsRecordResponse
        {
            public string id { get; set; }
            public string type { get; set; }
            public string name { get; set; }
            /// <summary>
            /// Typed as object because content may not be a string; ConvertDnsContentToDisplayText
            /// turns it into text.
            /// </summary>
            public object content { get; set; }
            public int? ttl { get; set; }
            public bool? proxied { get; set; }
        }

        /// <summary>
        /// The counts are nullable, so missing values reach DnsImportResult as null.
        /// </summary>
        private sealed class CloudflareDnsImportResponse
        {
            public int? recs_added { get; set; }
            public int? total_records_parsed { get; set; }
        }

        /// <summary>
        /// Every field is nullable, so a missing key stays distinct from zero, and each validator
        /// decides which fields it requires.
        /// </summary>
        private sealed class CloudflareResultInfo
        {
            public int? count { get; set; }
            public int? page { get; set; }
            public int? per_page { get; set; }
            public int? total_count { get; set; }
            public int? total_pages { get; set; }
        }
    }
}
