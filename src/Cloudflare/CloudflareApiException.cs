/*
 * Signals a failed Cloudflare request whose message is always the same fixed text. Callers branch
 * on the failure kind, the optional API error code and the optional HTTP status instead of the
 * message.
 */
using System;
using System.Net;

namespace CloudflareZoneImporter.Cloudflare
{
    internal sealed class CloudflareApiException : Exception
    {
        public CloudflareApiException(
            CloudflareFailureKind failureKind,
            int? apiErrorCode = null,
            HttpStatusCode? httpStatusCode = null)
            : base("The Cloudflare request failed.")
        {
            FailureKind = failureKind;
            ApiErrorCode = apiErrorCode;
            HttpStatusCode = httpStatusCode;
        }

        public CloudflareFailureKind FailureKind { get; private set; }
        public int? ApiErrorCode { get; private set; }
        public HttpStatusCode? HttpStatusCode { get; private set; }
    }
}
