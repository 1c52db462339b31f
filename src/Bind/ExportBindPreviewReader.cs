/*
 * Decodes a byte array as strict UTF-8 and turns each line of a narrow zone-file export into
 * preview records, or fails with a BindPreviewException that carries a displayable reason and,
 * where one applies, a line number. Read wraps the bytes in a stream, and ReadStream tokenizes
 * line by line. Lines starting with "$" go to ReadDirective, and the rest go to ReadRecord, with
 * the origin and default TTL passed by ref so later lines see them. Owners read before any $ORIGIN
 * are kept as evidence, and when the file ends without $ORIGIN they are used to infer the zone
 * name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CloudflareZoneImporter.Bind
{
    /// <summary>
    /// SourceLineNumber is 1-based and null when the failure is not tied to one line, as with
    /// missing content, zone inference, or an encoding error whose position could not be found
    /// again.
    /// </summary>
    internal sealed class BindPreviewException : Exception
    {
        public BindPreviewException(string safeReason, int? sourceLineNumber)
            : base(safeReason)
        {
            SafeReason = safeReason;
            SourceLineNumber = sourceLineNumber;
        }

        public string SafeReason { get; private set; }
        public int? SourceLineNumber { get; private set; }
    }

    /// <summary>
    /// Ttl holds the digit text exactly as written in the file. Data is the unparsed rest of the
    /// line after the type, with a trailing comment and trailing whitespace removed.
    /// </summary>
    internal sealed class BindPreviewRecord
    {
        public BindPreviewRecord(string name, string ttl, string recordType, string data)
        {
            Name = name;
            Ttl = ttl;
            RecordType = recordType;
            Data = data;
        }

        public string Name { get; private set; }
        public string Ttl { get; private set; }
        public string RecordType { get; private set; }
        public string Data { get; private set; }
    }

    /// <summary>
    /// ZoneName is either the $ORIGIN value without its trailing dot or a name inferred from
    /// absolute owners. Records are in file order.
    /// </summary>
    internal sealed class ExportBindPreviewResult
    {
        public ExportBindPreviewResult(string zoneName, IList<BindPreviewRecord> records)
        {
            ZoneName = zoneName;
            Records = records;
        }

        public string ZoneName { get; private set; }
        public IList<BindPreviewRecord> Records { get; private set; }
    }

    // Reads only the narrow generated DNS-export shape for a local preview. This is not a
    // general BIND parser and does not read $INCLUDE, files, network content, or secret values.
    internal sealed class ExportBindPreviewReader
    {
        /// <summary>
        /// ReadRecord upper-cases the type before the lookup, and any type outside this set fails
        /// the whole read rather than skipping the line.
        /// </summary>
        private static readonly HashSet<string> SupportedRecordTypes =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "A", "AAAA", "CNAME", "MX", "NS", "TXT", "SRV", "CAA"
            };

        public ExportBindPreviewResult Read(byte[] sourceFileBytes)
        {
            if (sourceFileBytes == null)
            {
                throw new BindPreviewException("No file content was provided.", null);
            }

            // The array is wrapped as a non-writable stream. ReadStream calls ToArray on it only
            // to search the bytes again after a decoding failure.
            using (MemoryStream stream = new MemoryStream(sourceFileBytes, false))
            {
                return ReadStream(stream);
            }
        }

        private static ExportBindPreviewResult ReadStream(MemoryStream stream)
        {
            string origin = null;
            string defaultTtl = null;
            List<BindPreviewRecord> records = new List<BindPreviewRecord>();
            // Filled only while no origin is known. It serves both to reject a late $ORIGIN and to
            // infer the zone at the end.
            List<OwnerEvidence> ownerEvidence = new List<OwnerEvidence>();
            int lineNumber = 0;

            try
            {
                // Passing true as the second UTF8Encoding argument makes invalid byte sequences
                // throw instead of being replaced. The final true lets a byte-order mark at the
                // start be detected and consumed.
                using (StreamReader reader = new StreamReader(stream, new UTF8Encoding(false, true), true))
                {
                    string sourceLine;
                    while ((sourceLine = reader.ReadLine()) != null)
                    {
                        // Blank and comment-only lines are counted too, so reported numbers match
                        // the file as a person would count it.
                        lineNumber++;
                        TokenizedLine tokenizedLine = TokenizeLine(sourceLine, lineNumber);
                        IList<BindToken> tokens = tokenizedLine.Tokens;
                        if (tokens.Count == 0)
                        {
                            continue;
                        }

                        string firstToken = tokens[0].Text;
                        if (firstToken.StartsWith("$", StringComparison.Ordinal))
                        {
                            // $ORIGIN must precede every record. The error points at the first
                            // record already read, not at the directive.
                            if (string.Equals(firstToken, "$ORIGIN", StringComparison.OrdinalIgnoreCase)
                                && ownerEvidence.Count > 0)
                            {
                                throw CreateLineException(
                                    ownerEvidence[0].LineNumber,
                                    "A resource record was found before the $ORIGIN directive.");
                            }

                            ReadDirective(tokens, lineNumber, ref origin, ref defaultTtl);
                            continue;
                        }

                        BindPreviewRecord record = ReadRecord(tokenizedLine, defaultTtl, lineNumber);
                        records.Add(record);
                        // Owners are not collected once the origin is known, because they are
                        // needed only for inference.
                        if (origin == null)
                        {
                            ownerEvidence.Add(new OwnerEvidence(record.Name, lineNumber));
                        }
                    }
                }
            }
            catch (BindPreviewException)
            {
                throw;
            }
            catch (DecoderFallbackException)
            {
                // The reader decodes ahead of the line it returns, so the line that failed is
                // found again from the start of the file.
                throw new BindPreviewException(
                    "The file encoding could not be read safely.",
                    FindUndecodableLineNumber(stream.ToArray()));
            }

            // Inference runs only after the whole file has been read.
            if (origin == null)
            {
                origin = InferZoneFromAbsoluteOwners(ownerEvidence);
            }

            return new ExportBindPreviewResult(origin, records);
        }

        private static int? FindUndecodableLineNumber(byte[] sourceFileBytes)
        {
            try
            {
                new UTF8Encoding(false, true).GetCharCount(sourceFileBytes);
                return null;
            }
            catch (DecoderFallbackException exception)
            {
                string readablePrefix = Encoding.UTF8.GetString(sourceFileBytes, 0, exception.Index);
                return readablePrefix.Replace("\r\n", "\n").Split('\r', '\n').Length;
            }
        }

        private static string InferZoneFromAbsoluteOwners(IList<OwnerEvidence> owners)
        {
            if (owners.Count == 0)
            {
                throw new BindPreviewException(
                    "No $ORIGIN directive or resource-record owner was available to determine the zone.",
                    null);
            }

            // Keys are case-insensitive, so owners that differ only in case count once. The line
            // number of the first occurrence is kept.
            Dictionary<string, OwnerEvidence> distinctOwners = new Dictionary<string, OwnerEvidence>(StringComparer.OrdinalIgnoreCase);
            foreach (OwnerEvidence owner in owners)
            {
                string normalizedOwner = NormalizeAbsoluteOwner(owner);
                if (!distinctOwners.ContainsKey(normalizedOwner))
                {
                    distinctOwners.Add(normalizedOwner, new OwnerEvidence(normalizedOwner, owner.LineNumber));
                }
            }

            // A single distinct name can never have a child below it, so at least two are
            // required.
            if (distinctOwners.Count < 2)
            {
                throw new BindPreviewException(
                    "The absolute record owners do not provide enough information to determine one zone safely.",
                    null);
            }

            string determinedZone = null;
            foreach (KeyValuePair<string, OwnerEvidence> candidate in distinctOwners)
            {
                // Wildcard owners are never accepted as the zone.
                if (candidate.Key.IndexOf('*') >= 0)
                {
                    continue;
                }

                bool everyOwnerMatchesCandidate = true;
                bool hasChild = false;
                foreach (string ownerName in distinctOwners.Keys)
                {
                    if (!IsSameNameOrSubdomain(ownerName, candidate.Key))
                    {
                        everyOwnerMatchesCandidate = false;
                        break;
                    }

                    if (!string.Equals(ownerName, candidate.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        hasChild = true;
                    }
                }

                if (!everyOwnerMatchesCandidate || !hasChild)
                {
                    continue;
                }

                if (determinedZone != null)
                {
                    throw new BindPreviewException(
                        "The absolute record owners do not identify one unambiguous zone.",
                        null);
                }

                determinedZone = candidate.Key;
            }

            if (determinedZone == null)
            {
                throw new BindPreviewException(
                    "The absolute record owners do not identify one supported-export zone safely.",
                    null);
            }

            return determinedZone;
        }

        private static string NormalizeAbsoluteOwner(OwnerEvidence owner)
        {
            string name = owner.Name;
            if (!name.EndsWith(".", StringComparison.Ordinal)
                || name.Length < 2
                || name[0] == '.'
                || name.IndexOf("..", StringComparison.Ordinal) >= 0
                || name.IndexOf('\\') >= 0)
            {
                throw CreateLineException(
                    owner.LineNumber,
                    "Without $ORIGIN, every record owner must be an absolute name that can be compared safely.");
            }

            return name.Substring(0, name.Length - 1);
        }

        /// <summary>
        /// Prefixing the dot stops "badexample.com" from counting as a subdomain of "example.com".
        /// </summary>
        private static bool IsSameNameOrSubdomain(string ownerName, string candidateZone)
        {
            return string.Equals(ownerName, candidateZone, StringComparison.OrdinalIgnoreCase)
                || ownerName.EndsWith("." + candidateZone, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only $ORIGIN and $TTL are accepted. Each must take exactly one argument and may appear
        /// at most once, and any other directive fails.
        /// </summary>
        private static void ReadDirective(
            IList<BindToken> tokens,
            int lineNumber,
            ref string origin,
            ref string defaultTtl)
        {
            string directive = tokens[0].Text;
            if (string.Equals(directive, "$ORIGIN", StringComparison.OrdinalIgnoreCase))
            {
                if (tokens.Count != 2 || tokens[1].ContainsQuotedText)
                {
                    throw CreateLineException(lineNumber, "The $ORIGIN directive does not match the expected export format.");
                }
                if (origin != null)
                {
                    throw CreateLineException(lineNumber, "More than one $ORIGIN directive was found.");
                }

                string parsedOrigin = tokens[1].Text;
                // Only the trailing dot is removed, and no validation beyond that is done. A bare
                // "." becomes empty and is rejected below.
                if (parsedOrigin.EndsWith(".", StringComparison.Ordinal))
                {
                    parsedOrigin = parsedOrigin.Substring(0, parsedOrigin.Length - 1);
                }
                if (parsedOrigin.Length == 0)
                {
                    throw CreateLineException(lineNumber, "The $ORIGIN directive does not contain a displayable zone name.");
                }

                origin = parsedOrigin;
                return;
            }

            if (string.Equals(directive, "$TTL", StringComparison.OrdinalIgnoreCase))
            {
                // A second $TTL gets the same format message as a wrong argument count. Records
                // that come before $TTL must carry their own TTL.
                if (tokens.Count != 2 || defaultTtl != null)
                {
                    throw CreateLineException(lineNumber, "The $TTL directive does not match the expected export format.");
                }
                defaultTtl = ReadTtl(tokens[1], lineNumber);
                return;
            }

            throw CreateLineException(lineNumber, "An unsupported directive was found in the expected export file.");
        }

        private static BindPreviewRecord ReadRecord(
            TokenizedLine tokenizedLine,
            string defaultTtl,
            int lineNumber)
        {
            IList<BindToken> tokens = tokenizedLine.Tokens;
            BindToken ownerToken = tokens[0];
            if (ownerToken.ContainsQuotedText)
            {
                throw CreateLineException(lineNumber, "The record owner does not match the expected export format.");
            }

            int index = 1;
            string ttl = defaultTtl;
            // A TTL is recognised only as an all-digit token. A unit form such as "1h" would be
            // read as the record type and then fail the supported-type check. A class other than
            // IN is likewise read as the type.
            if (index < tokens.Count && IsUnsignedNumber(tokens[index].Text))
            {
                ttl = ReadTtl(tokens[index], lineNumber);
                index++;
            }

            if (ttl == null)
            {
                throw CreateLineException(lineNumber, "The record has no TTL and no preceding $TTL directive.");
            }

            if (index < tokens.Count
                && string.Equals(tokens[index].Text, "IN", StringComparison.OrdinalIgnoreCase))
            {
                index++;
            }

            if (index >= tokens.Count || tokens[index].ContainsQuotedText)
            {
                throw CreateLineException(lineNumber, "The record type could not be read in the expected export format.");
            }

            string recordType = tokens[index].Text.ToUpperInvariant();
            if (!SupportedRecordTypes.Contains(recordType))
            {
                throw CreateLineException(lineNumber, "The record type is not supported by this export preview reader.");
            }
            index++;

            if (index >= tokens.Count)
            {
                throw CreateLineException(lineNumber, "The record data is missing in the expected export format.");
            }

            // The data is sliced from the original line, not joined from tokens, so inner spacing
            // and quotes are kept verbatim. The slice ends where a comment starts, if the line has
            // one.
            int dataStart = tokens[index].StartIndex;
            string data = tokenizedLine.SourceLine
                .Substring(dataStart, tokenizedLine.ContentEndIndex - dataStart)
                .TrimEnd();
            if (data.Length == 0)
            {
                throw CreateLineException(lineNumber, "The record data is missing in the expected export format.");
            }

            return new BindPreviewRecord(ownerToken.Text, ttl, recordType, data);
        }

        /// <summary>
        /// NumberStyles.None allows digits only, with no sign or whitespace, and the value must fit
        /// a uint, so 4294967296 fails. The original text is returned, so "0300" stays "0300".
        /// </summary>
        private static string ReadTtl(BindToken token, int lineNumber)
        {
            uint ttlValue;
            if (token.ContainsQuotedText
                || !uint.TryParse(
                    token.Text,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out ttlValue))
            {
                throw CreateLineException(lineNumber, "The TTL does not match the numeric form used by the supported exporter.");
            }

            return token.Text;
        }

        /// <summary>
        /// Checks ASCII digits only, with no range limit, and an empty string is false. ReadTtl
        /// enforces the numeric range afterwards.
        /// </summary>
        private static bool IsUnsignedNumber(string value)
        {
            if (value.Length == 0)
            {
                return false;
            }

            for (int characterIndex = 0; characterIndex < value.Length; characterIndex++)
            {
                if (value[characterIndex] < '0' || value[characterIndex] > '9')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Splits the line on unquoted whitespace. Quotes and backslash escapes stay inside the
        /// token text. For example, www 300 TXT "a b" ; c gives the tokens www, 300, TXT and "a b",
        /// and ContentEndIndex is set at the semicolon.
        /// </summary>
        private static TokenizedLine TokenizeLine(string line, int lineNumber)
        {
            List<BindToken> tokens = new List<BindToken>();
            int tokenStart = -1;
            bool tokenHasQuotedText = false;
            bool inQuotedString = false;
            bool escapeNext = false;
            int contentEndIndex = line.Length;

            for (int charIndex = 0; charIndex < line.Length; charIndex++)
            {
                char current = line[charIndex];
                // The escaped character is skipped, so \" and \; neither toggle quoting nor start
                // a comment, even inside quotes.
                if (escapeNext)
                {
                    escapeNext = false;
                    continue;
                }

                if (current == '\\')
                {
                    if (tokenStart < 0)
                    {
                        tokenStart = charIndex;
                    }
                    escapeNext = true;
                    continue;
                }

                // Once any quote appears in a token, the token is marked as quoted. The mark is
                // cleared only at unquoted whitespace.
                if (current == '"')
                {
                    if (tokenStart < 0)
                    {
                        tokenStart = charIndex;
                    }
                    tokenHasQuotedText = true;
                    inQuotedString = !inQuotedString;
                    continue;
                }

                // A semicolon inside quotes is data. Outside quotes it ends the token in progress
                // and everything after it on the line.
                if (!inQuotedString && current == ';')
                {
                    AddTokenIfPresent(line, tokenStart, charIndex, tokenHasQuotedText, tokens);
                    contentEndIndex = charIndex;
                    tokenStart = -1;
                    break;
                }

                if (!inQuotedString && (current == '(' || current == ')'))
                {
                    throw CreateLineException(lineNumber, "Parenthesized or multiline records are outside the supported export format.");
                }

                if (!inQuotedString && char.IsWhiteSpace(current))
                {
                    AddTokenIfPresent(line, tokenStart, charIndex, tokenHasQuotedText, tokens);
                    tokenStart = -1;
                    tokenHasQuotedText = false;
                    continue;
                }

                if (tokenStart < 0)
                {
                    tokenStart = charIndex;
                }
            }

            // A line that ends in a lone backslash has nothing to escape.
            if (escapeNext)
            {
                throw CreateLineException(lineNumber, "A trailing escape character could not be interpreted safely.");
            }
            if (inQuotedString)
            {
                throw CreateLineException(lineNumber, "A quoted value was not closed on the same record line.");
            }

            // Flushes the last token when the line has no comment. After a semicolon, tokenStart
            // is already -1.
            if (tokenStart >= 0)
            {
                AddTokenIfPresent(line, tokenStart, contentEndIndex, tokenHasQuotedText, tokens);
            }

            return new TokenizedLine(line, contentEndIndex, tokens);
        }

        private static void AddTokenIfPresent(
            string line,
            int tokenStart,
            int tokenEnd,
            bool containsQuotedText,
            IList<BindToken> tokens)
        {
            if (tokenStart < 0 || tokenEnd <= tokenStart)
            {
                return;
            }

            tokens.Add(new BindToken(line.Substring(tokenStart, tokenEnd - tokenStart), tokenStart, containsQuotedText));
        }

        private static BindPreviewException CreateLineException(int lineNumber, string safeReason)
        {
            return new BindPreviewException(safeReason, lineNumber);
        }

        /// <summary>
        /// StartIndex is the token's offset in the source line, which ReadRecord uses to slice the
        /// data. ContainsQuotedText lets quoted owners, types, TTLs and origins be rejected.
        /// </summary>
        private sealed class BindToken
        {
            public BindToken(string text, int startIndex, bool containsQuotedText)
            {
                Text = text;
                StartIndex = startIndex;
                ContainsQuotedText = containsQuotedText;
            }

            public string Text { get; private set; }
            public int StartIndex { get; private set; }
            public bool ContainsQuotedText { get; private set; }
        }

        /// <summary>
        /// Inference replaces Name with the normalized form but keeps the line number of the first
        /// occurrence.
        /// </summary>
        private sealed class OwnerEvidence
        {
            public OwnerEvidence(string name, int lineNumber)
            {
                Name = name;
                LineNumber = lineNumber;
            }

            public string Name { get; private set; }
            public int LineNumber { get; private set; }
        }

        /// <summary>
        /// ContentEndIndex is the position of the first unquoted semicolon, or the line length when
        /// there is none.
        /// </summary>
        private sealed class TokenizedLine
        {
            public TokenizedLine(string sourceLine, int contentEndIndex, IList<BindToken> tokens)
            {
                SourceLine = sourceLine;
                ContentEndIndex = contentEndIndex;
                Tokens = tokens;
            }

            public string SourceLine { get; private set; }
            public int ContentEndIndex { get; private set; }
            public IList<BindToken> Tokens { get; private set; }
        }
    }
}
