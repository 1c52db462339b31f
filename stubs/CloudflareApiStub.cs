// Stand-in of the Cloudflare v4 API, for machines that cannot reach the real one. It serves only
// the calls CloudflareApiClient makes, on 127.0.0.1, keeps its state in memory seeded from a data
// file (seed.json), and computes every answer from that state and the request.
namespace CloudflareApiStub
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web.Script.Serialization;

    internal static class Program
    {
        private const string PathPrefix = "/client/v4/";

        /// <summary>
        /// Arguments: the port to listen on, then the seed file. Requests are answered one at a
        /// time until the process is stopped.
        /// </summary>
        private static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: CloudflareApiStub.exe PORT SEED.json");
                Environment.Exit(2);
            }

            StubApi api = new StubApi(File.ReadAllText(args[1]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + Program.PathPrefix);
            listener.Start();
            Console.WriteLine("Cloudflare API stand-in listening on http://127.0.0.1:{0}{1}", args[0], Program.PathPrefix);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                api.Handle(context, context.Request.Url.AbsolutePath.Substring(Program.PathPrefix.Length));
            }
        }
    }

    internal sealed class StubApi
    {
        private static readonly Regex RecordLine = new Regex(
            @"^(?<owner>\S+)(?:\s+(?<ttl>\d+))?(?:\s+IN)?\s+(?<type>[A-Za-z][A-Za-z0-9]*)\s+(?<content>.+)$",
            RegexOptions.IgnoreCase);

        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly SeedData state;

        public StubApi(string seedJson)
        {
            this.state = this.serializer.Deserialize<SeedData>(seedJson);
            foreach (Zone zone in this.state.zones)
            {
                zone.id = StubApi.NewId();
                zone.records = zone.records ?? new List<DnsRecord>();
                foreach (DnsRecord record in zone.records)
                {
                    record.id = StubApi.NewId();
                }
            }
        }

        public void Handle(HttpListenerContext context, string path)
        {
            Reply reply;
            try
            {
                reply = this.Route(context.Request, path);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                reply = StubApi.Failure(500, 10001, "Internal error");
            }

            byte[] body = Encoding.UTF8.GetBytes(this.serializer.Serialize(reply.Body));
            try
            {
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
                // The client went away; nothing is left to answer.
            }
            catch (IOException)
            {
            }
        }

        private Reply Route(HttpListenerRequest request, string path)
        {
            // Only a Bearer token is checked here, while Cloudflare also accepts an account email
            // with a global API key in the X-Auth-Email and X-Auth-Key headers.
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            Token token = this.state.tokens.FirstOrDefault(
                candidate => authorization == "Bearer " + candidate.token);
            if (token == null)
            {
                return StubApi.Failure(401, 10000, "Authentication error");
            }

            string[] segments = path.Trim('/').Split('/');
            bool get = request.HttpMethod == "GET";
            bool post = request.HttpMethod == "POST";

            if (get && path == "user/tokens/verify")
            {
                return StubApi.Success(new Dictionary<string, object> { { "status", "active" } }, null);
            }

            if (get && path == "memberships")
            {
                return this.ListMemberships(token, request.QueryString);
            }

            if (get && path == "zones")
            {
                return this.ListZones(token, request.QueryString);
            }

            if (post && path == "zones")
            {
                return this.CreateZone(token, StubApi.ReadBody(request));
            }

            if (segments.Length >= 3 && segments[0] == "zones" && segments[2] == "dns_records")
            {
                Zone zone = this.state.zones.FirstOrDefault(
                    candidate => candidate.id == segments[1] && StubApi.HoldsAccount(token, candidate.account));
                if (zone == null)
                {
                    return StubApi.Failure(404, 7003, "Could not route to the zone");
                }

                if (get && segments.Length == 3)
                {
                    return StubApi.Page(zone.records, request.QueryString, 5000, record => record);
                }

                if (post && segments.Length == 4 && segments[3] == "import")
                {
                    return this.ImportRecords(zone, request);
                }
            }

            return StubApi.Failure(404, 7000, "No route for that URI");
        }

        private Reply ListMemberships(Token token, NameValueCollection query)
        {
            string status = query["status"];
            List<Membership> memberships = token.memberships
                .Where(membership => string.IsNullOrEmpty(status) || membership.status == status)
                .ToList();
            StubApi.Sort(memberships, membership => this.FindAccount(membership.account).name, query["direction"]);

            return StubApi.Page(memberships, query, 50, membership => new Dictionary<string, object>
            {
                { "status", membership.status },
                { "account", this.AccountView(membership.account) },
            });
        }

        private Reply ListZones(Token token, NameValueCollection query)
        {
            string accountId = query["account.id"];
            if (accountId != null && !StubApi.HoldsAccount(token, accountId))
            {
                return StubApi.Failure(403, 9109, "Unauthorized to access requested resource");
            }

            // Of Cloudflare's name filter operators only contains: is handled here; any other
            // prefix is compared as a whole zone name.
            string name = query["name"] ?? string.Empty;
            List<Zone> zones = this.state.zones
                .Where(zone => accountId == null ? StubApi.HoldsAccount(token, zone.account) : zone.account == accountId)
                .Where(zone => name.Length == 0 ||
                               (name.StartsWith("contains:", StringComparison.Ordinal)
                                   ? zone.name.IndexOf(name.Substring(9), StringComparison.OrdinalIgnoreCase) >= 0
                                   : string.Equals(zone.name, name, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            StubApi.Sort(zones, zone => zone.name, query["direction"]);

            return StubApi.Page(zones, query, 50, this.ZoneView);
        }

        private Reply CreateZone(Token token, string body)
        {
            Dictionary<string, object> request;
            try
            {
                request = this.serializer.Deserialize<Dictionary<string, object>>(body);
            }
            catch (ArgumentException)
            {
                return StubApi.Failure(400, 1000, "Invalid request body");
            }

            Dictionary<string, object> account = request.ContainsKey("account") ? request["account"] as Dictionary<string, object> : null;
            string accountId = account != null && account.ContainsKey("id") ? account["id"] as string : null;
            string name = request.ContainsKey("name") ? request["name"] as string : null;
            if (accountId == null || !StubApi.HoldsAccount(token, accountId))
            {
                return StubApi.Failure(403, 9109, "Unauthorized to access requested resource");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return StubApi.Failure(400, 1000, "Invalid request body");
            }

            if (this.state.zones.Any(zone => string.Equals(zone.name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return StubApi.Failure(400, 1061, "A zone with this name already exists");
            }

            // The requested zone type is ignored and every zone reports type full, while
            // Cloudflare also creates partial and secondary zones.
            Zone created = new Zone();
            created.id = StubApi.NewId();
            created.account = accountId;
            created.name = name.ToLowerInvariant();
            created.status = "pending";
            created.records = new List<DnsRecord>();
            this.state.zones.Add(created);
            return StubApi.Success(this.ZoneView(created), null);
        }

        /// <summary>
        /// Reads the multipart "file" part as BIND text and adds its records only when every line
        /// parses; A and AAAA content must be an IPv4 and an IPv6 address.
        /// </summary>
        private Reply ImportRecords(Zone zone, HttpListenerRequest request)
        {
            Dictionary<string, string> parts = StubApi.ReadMultipart(request);
            if (parts == null || !parts.ContainsKey("file"))
            {
                return StubApi.Failure(400, 1000, "The file part is missing");
            }

            bool proxied = parts.ContainsKey("proxied") && parts["proxied"].Trim() == "true";
            string origin = zone.name;
            int? defaultTtl = null;
            List<DnsRecord> parsed = new List<DnsRecord>();
            string[] lines = parts["file"].Split('\n');
            for (int index = 0; index < lines.Length; index++)
            {
                string line = StubApi.StripComment(lines[index]).Trim();
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                if (words[0].StartsWith("$", StringComparison.Ordinal))
                {
                    if (words.Length == 2 && words[0].Equals("$ORIGIN", StringComparison.OrdinalIgnoreCase))
                    {
                        origin = words[1].TrimEnd('.');
                        continue;
                    }

                    int directiveTtl;
                    if (words.Length == 2 && words[0].Equals("$TTL", StringComparison.OrdinalIgnoreCase) &&
                        int.TryParse(words[1], NumberStyles.None, CultureInfo.InvariantCulture, out directiveTtl))
                    {
                        defaultTtl = directiveTtl;
                        continue;
                    }

                    return StubApi.ImportFailure(index);
                }

                // A record without a TTL of its own takes $TTL, else 1 (automatic).
                Match match = StubApi.RecordLine.Match(line);
                int ttl = defaultTtl ?? 1;
                if (!match.Success ||
                    (match.Groups["ttl"].Success && !int.TryParse(match.Groups["ttl"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out ttl)))
                {
                    return StubApi.ImportFailure(index);
                }

                DnsRecord record = new DnsRecord();
                record.id = StubApi.NewId();
                record.type = match.Groups["type"].Value.ToUpperInvariant();
                record.content = match.Groups["content"].Value;
                record.ttl = ttl;
                // Every imported record gets the proxied flag here, while Cloudflare proxies only
                // A, AAAA and CNAME records.
                record.proxied = proxied;
                string owner = match.Groups["owner"].Value;
                record.name = owner == "@" ? origin : owner.EndsWith(".", StringComparison.Ordinal) ? owner.TrimEnd('.') : owner + "." + origin;

                IPAddress address;
                if ((record.type == "A" || record.type == "AAAA") &&
                    (!IPAddress.TryParse(record.content, out address) ||
                     address.AddressFamily != (record.type == "A" ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6) ||
                     (record.type == "A" && record.content.Split('.').Length != 4)))
                {
                    return StubApi.ImportFailure(index);
                }

                parsed.Add(record);
            }

            zone.records.AddRange(parsed);
            return StubApi.Success(
                new Dictionary<string, object> { { "recs_added", parsed.Count }, { "total_records_parsed", parsed.Count } },
                null);
        }

        private Dictionary<string, object> ZoneView(Zone zone)
        {
            return new Dictionary<string, object>
            {
                { "id", zone.id },
                { "name", zone.name },
                { "status", zone.status },
                { "type", "full" },
                { "name_servers", this.state.name_servers },
                { "account", this.AccountView(zone.account) },
            };
        }

        private Dictionary<string, object> AccountView(string accountId)
        {
            return new Dictionary<string, object> { { "id", accountId }, { "name", this.FindAccount(accountId).name } };
        }

        private Account FindAccount(string accountId)
        {
            return this.state.accounts.First(account => account.id == accountId);
        }

        private static bool HoldsAccount(Token token, string accountId)
        {
            return token.memberships.Any(membership => membership.account == accountId && membership.status == "accepted");
        }

        private static void Sort<T>(List<T> items, Func<T, string> key, string direction)
        {
            items.Sort((left, right) => StringComparer.OrdinalIgnoreCase.Compare(key(left), key(right)));
            if (direction == "desc")
            {
                items.Reverse();
            }
        }

        /// <summary>
        /// Answers one page of the items, with page and per_page echoed and the totals computed;
        /// per_page is capped at the endpoint's maximum.
        /// </summary>
        private static Reply Page<T>(List<T> items, NameValueCollection query, int maximumPerPage, Func<T, object> view)
        {
            int page = StubApi.ReadPositive(query["page"], 1);
            int perPage = Math.Min(StubApi.ReadPositive(query["per_page"], 20), maximumPerPage);
            List<object> result = items.Skip((page - 1) * perPage).Take(perPage).Select(view).ToList();
            Dictionary<string, object> resultInfo = new Dictionary<string, object>
            {
                { "page", page },
                { "per_page", perPage },
                { "count", result.Count },
                { "total_count", items.Count },
                { "total_pages", (items.Count + perPage - 1) / perPage },
            };
            return StubApi.Success(result, resultInfo);
        }

        private static int ReadPositive(string value, int fallback)
        {
            int number;
            return int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number > 0 ? number : fallback;
        }

        private static Reply Success(object result, Dictionary<string, object> resultInfo)
        {
            Dictionary<string, object> body = new Dictionary<string, object>
            {
                { "success", true },
                { "errors", new object[0] },
                { "messages", new object[0] },
                { "result", result },
            };
            if (resultInfo != null)
            {
                body["result_info"] = resultInfo;
            }

            return new Reply(200, body);
        }

        private static Reply Failure(int status, int code, string message)
        {
            return new Reply(status, new Dictionary<string, object>
            {
                { "success", false },
                { "errors", new object[] { new Dictionary<string, object> { { "code", code }, { "message", message } } } },
                { "messages", new object[0] },
                { "result", null },
            });
        }

        private static Reply ImportFailure(int lineIndex)
        {
            return StubApi.Failure(400, 1004, "DNS Validation Error: the file could not be imported (line " + (lineIndex + 1).ToString(CultureInfo.InvariantCulture) + ")");
        }

        private static string StripComment(string line)
        {
            bool quoted = false;
            for (int index = 0; index < line.Length; index++)
            {
                if (line[index] == '"')
                {
                    quoted = !quoted;
                }
                else if (line[index] == ';' && !quoted)
                {
                    return line.Substring(0, index);
                }
            }

            return line;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Splits a multipart/form-data body into its named parts, as text.
        /// </summary>
        private static Dictionary<string, string> ReadMultipart(HttpListenerRequest request)
        {
            Match boundary = Regex.Match(request.ContentType ?? string.Empty, "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success)
            {
                return null;
            }

            Dictionary<string, string> parts = new Dictionary<string, string>();
            foreach (string part in StubApi.ReadBody(request).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                Match name = Regex.Match(headerEnd < 0 ? string.Empty : part.Substring(0, headerEnd), "[;\\s]name=\"?([^\";\\r\\n]+)\"?");
                if (name.Success)
                {
                    string value = part.Substring(headerEnd + 4);
                    parts[name.Groups[1].Value] = value.EndsWith("\r\n", StringComparison.Ordinal) ? value.Substring(0, value.Length - 2) : value;
                }
            }

            return parts;
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private sealed class Reply
        {
            public Reply(int status, object body)
            {
                this.Status = status;
                this.Body = body;
            }

            public int Status { get; private set; }
            public object Body { get; private set; }
        }
    }

    /// <summary>
    /// The seed file's shape, which is also the stand-in's state; property names match the JSON
    /// keys, since the serializer binds by name.
    /// </summary>
    internal sealed class SeedData
    {
        public List<string> name_servers { get; set; }
        public List<Account> accounts { get; set; }
        public List<Token> tokens { get; set; }
        public List<Zone> zones { get; set; }
    }

    internal sealed class Account
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    internal sealed class Token
    {
        public string token { get; set; }
        public List<Membership> memberships { get; set; }
    }

    internal sealed class Membership
    {
        public string account { get; set; }
        public string status { get; set; }
    }

    internal sealed class Zone
    {
        public string id { get; set; }
        public string account { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        public List<DnsRecord> records { get; set; }
    }

    internal sealed class DnsRecord
    {
        public string id { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        public string content { get; set; }
        public int ttl { get; set; }
        public bool? proxied { get; set; }
    }
}
