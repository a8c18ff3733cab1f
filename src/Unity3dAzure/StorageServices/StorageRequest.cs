/*
 * Builds a UnityWebRequest for a storage resource and signs it with the account's shared key. The
 * constructor creates the request for a URL and verb, then AuthorizeRequest adds the headers and
 * the Authorization header computed from them. AuthorizeRequest therefore has to run on the
 * constructed request before it is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace Unity3dAzure.StorageServices
{
    public enum Method
    {
        GET
    }

    public class StorageRequest
    {
        /// <summary>
        /// Order is part of the signature: each name gives one line of the string to sign, empty
        /// when absent, so the server must sign the same list in the same order.
        /// </summary>
        private static readonly string[] standardHeaders = { "Content-Encoding", "Content-Language", "Content-Length", "Content-MD5", "Content-Type", "Date", "If-Modified-Since", "If-Match", "If-None-Match", "If-Unmodified-Since", "Range" };

        public UnityWebRequest request;

        public StorageRequest(string url, Method method)
        {
            request = new UnityWebRequest(url, method.ToString());
        }

        /// <summary>
        /// Sets x-ms-date, x-ms-version and the given headers, and the Shared Key Authorization header: an
        /// HMAC-SHA256 with the account key of the verb, the standard headers, the canonicalized x-ms- headers
        /// and the canonicalized resource /account/resourcePath with the query parameters.
        /// </summary>
        public void AuthorizeRequest(StorageServiceClient client, Method method, string resourcePath = "", Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            // Case-insensitive keys, so a caller's header replaces a default whatever its case:
            // passing "X-MS-Version" overrides client.Version in both the signature and the
            // request.
            var allHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            allHeaders["x-ms-date"] = DateTime.UtcNow.ToString("R");
            allHeaders["x-ms-version"] = client.Version;
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    allHeaders[header.Key] = header.Value;
                }
            }

            var stringToSign = new StringBuilder(method.ToString()).Append('\n');
            foreach (var name in standardHeaders)
            {
                string value;
                // Content-Length is signed from the argument, not from the headers, and a length
                // of 0 signs as an empty line; any other absent header leaves value null, which
                // appends nothing.
                if (name == "Content-Length") value = contentLength > 0 ? contentLength.ToString() : string.Empty;
                else allHeaders.TryGetValue(name, out value);
                stringToSign.Append(value).Append('\n');
            }
            // Canonicalized headers: x-ms- names lower-cased and sorted ordinally, so x-ms-date
            // comes before x-ms-version, each with its value trimmed.
            foreach (var header in allHeaders.Where(h => h.Key.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase)).OrderBy(h => h.Key.ToLowerInvariant(), StringComparer.Ordinal))
            {
                stringToSign.Append(header.Key.ToLowerInvariant()).Append(':').Append(header.Value.Trim()).Append('\n');
            }
            stringToSign.Append('/').Append(client.Account).Append('/').Append(resourcePath);
            if (queryParams != null)
            {
                // Each parameter adds a "name:value" line after the resource, with names
                // lower-cased and sorted and values appended as given.
                foreach (var param in queryParams.OrderBy(p => p.Key.ToLowerInvariant(), StringComparer.Ordinal))
                {
                    stringToSign.Append('\n').Append(param.Key.ToLowerInvariant()).Append(':').Append(param.Value);
                }
            }

            // The signed headers are also sent, so the server can rebuild the same string from
            // them.
            foreach (var header in allHeaders)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            request.SetRequestHeader("Authorization", "SharedKey " + client.Account + ":" + SignatureHelper.Sign(client.Key, stringToSign.ToString()));
        }
    }
}
