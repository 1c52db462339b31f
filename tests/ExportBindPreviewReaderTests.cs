/*
 * Tests that ExportBindPreviewReader turns the UTF-8 bytes of a BIND-style export into a zone name
 * and a list of records, and that it refuses anything outside that narrow format with a
 * BindPreviewException. When the error points at a line, the exception carries that line's number.
 * Most cases build the text as a string and pass it through the Read helper.
 */
using System.Text;
using CloudflareZoneImporter.Bind;
using Xunit;

namespace CloudflareZoneImporter.Tests
{
    public class ExportBindPreviewReaderTests
    {
        /// <summary>
        /// A fresh reader is made for each call, so no state carries over between cases, and the
        /// text is always encoded as UTF-8.
        /// </summary>
        private static ExportBindPreviewResult Read(string text)
        {
            return new ExportBindPreviewReader().Read(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void ValidExportGivesZoneAndRecords()
        {
            // The comment line yields no record, so three records are expected, in file order.
            ExportBindPreviewResult result = Read(
                "$ORIGIN example.com.\n" +
                "$TTL 3600\n" +
                "; generated export\n" +
                "@ IN A 192.0.2.1\n" +
                "www 300 IN CNAME example.com.\n" +
                "@ IN MX 10 mail.example.com.\n");

            // The zone name is expected without the trailing dot of the $ORIGIN value.
            Assert.Equal("example.com", result.ZoneName);
            Assert.Equal(3, result.Records.Count);
            Assert.Equal("@", result.Records[0].Name);
            // The first record has no TTL of its own, so it takes the $TTL value, kept as text;
            // the CNAME keeps its own 300.
            Assert.Equal("3600", result.Records[0].Ttl);
            Assert.Equal("A", result.Records[0].RecordType);
            Assert.Equal("192.0.2.1", result.Records[0].Data);
            Assert.Equal("300", result.Records[1].Ttl);
            // MX data keeps priority and target together as one string.
            Assert.Equal("10 mail.example.com.", result.Records[2].Data);
        }

        [Fact]
        public void ZoneIsInferredFromAbsoluteOwnersOnlyWhenOneZoneFits()
        {
            // There is no $ORIGIN here, so the zone must come from the absolute owners;
            // example.com is the one name that covers all three.
            ExportBindPreviewResult result = Read(
                "example.com. 3600 IN A 192.0.2.1\n" +
                "www.example.com. 3600 IN A 192.0.2.2\n" +
                "*.example.com. 3600 IN A 192.0.2.3\n");
            Assert.Equal("example.com", result.ZoneName);

            // With only one distinct owner, no zone is inferred, and the error concerns the whole
            // file, so it has no line number.
            BindPreviewException oneOwner = Assert.Throws<BindPreviewException>(() => Read(
                "www.example.com. 3600 IN A 192.0.2.1\n" +
                "www.example.com. 3600 IN A 192.0.2.2\n"));
            Assert.Null(oneOwner.SourceLineNumber);

            // Owners under two different domains share no zone, so the input is refused.
            Assert.Throws<BindPreviewException>(() => Read(
                "a.example.com. 3600 IN A 192.0.2.1\n" +
                "b.example.org. 3600 IN A 192.0.2.2\n"));

            // A relative owner with no $ORIGIN is refused at its own line, the second.
            BindPreviewException relative = Assert.Throws<BindPreviewException>(() => Read(
                "example.com. 3600 IN A 192.0.2.1\n" +
                "www 3600 IN A 192.0.2.2\n"));
            Assert.Equal(2, relative.SourceLineNumber);
        }

        [Fact]
        public void DataIsCutFromTheRawLineKeepingQuotingAndStoppingAtComment()
        {
            ExportBindPreviewResult result = Read(
                "$ORIGIN example.com.\n" +
                "$TTL 300\n" +
                "@ IN TXT \"v=spf1  a; -all\" \"second \\\" part\" ; comment\n");

            // The quotes, the double space, the inner semicolon and the escaped quote are all
            // kept, while the trailing comment and the space before it are not.
            Assert.Equal("\"v=spf1  a; -all\" \"second \\\" part\"", result.Records[0].Data);
        }

        /// <summary>
        /// Each case pairs the text with the 1-based line expected in the exception, such as the
        /// unsupported HINFO type, $INCLUDE, a second $ORIGIN or $TTL, a relative owner before
        /// $ORIGIN, parentheses, an unclosed quote, or a record with no TTL when there is no $TTL.
        /// </summary>
        [Theory]
        [InlineData("$ORIGIN example.com.\n$TTL 300\n@ IN HINFO cpu os\n", 3)]
        [InlineData("$ORIGIN example.com.\n$INCLUDE other.zone\n", 2)]
        [InlineData("$ORIGIN example.com.\n$TTL 300\n$ORIGIN example.org.\n", 3)]
        [InlineData("$ORIGIN example.com.\n$TTL 300\n$TTL 600\n", 3)]
        [InlineData("$TTL 300\nwww IN A 192.0.2.1\n$ORIGIN example.com.\n", 2)]
        [InlineData("$ORIGIN example.com.\n$TTL 300\n@ IN MX ( 10 mail )\n", 3)]
        [InlineData("$ORIGIN example.com.\n$TTL 300\n@ IN TXT \"open\n", 3)]
        [InlineData("$ORIGIN example.com.\n@ IN A 192.0.2.1\n", 2)]
        public void LinesOutsideTheExportFormatAreRefusedWithTheirLine(string text, int line)
        {
            BindPreviewException exception = Assert.Throws<BindPreviewException>(() => Read(text));
            Assert.Equal(line, exception.SourceLineNumber);
        }

        [Fact]
        public void InvalidUtf8IsRefused()
        {
            // Three bytes from the end is the x inside the quotes; 0xC3 opens a two-byte UTF-8
            // sequence, but the next byte is a quote, so the sequence is invalid.
            byte[] bytes = Encoding.ASCII.GetBytes("$ORIGIN example.com.\n$TTL 300\n@ IN TXT \"x\"\n");
            bytes[bytes.Length - 3] = 0xC3;

            // The bytes go straight to the reader because the Read helper would re-encode a string
            // and always produce valid UTF-8.
            Assert.Throws<BindPreviewException>(() => new ExportBindPreviewReader().Read(bytes));
        }
    }
}
