// Stand-in for the cloud blob storage that src/RENNOVIA/Services/CrossPromotion/AzureBundleLoader.cs
// reads through src/Unity3dAzure/StorageServices/*: blobs are the files at /<container>/<path> under the
// root folder, served only to requests signed with the account's shared key (Shared Key for the Blob
// service, version 2015-02-21 and later).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace StandInServers
{
    public class BlobServer : ContentServer
    {
        private const string SchemePrefix = "SharedKey ";

        private static readonly string[] _signedHeaders =
        {
            "Content-Encoding", "Content-Language", "Content-Length", "Content-MD5", "Content-Type", "Date",
            "If-Modified-Since", "If-Match", "If-None-Match", "If-Unmodified-Since", "Range"
        };

        private readonly string _account;
        private readonly byte[] _key;

        public BlobServer(string rootFolder, string account, string base64Key) : base(rootFolder)
        {
            _account = account;
            _key = Convert.FromBase64String(base64Key);
        }

        protected override bool Authorize(HttpListenerRequest request)
        {
            string authorization = request.Headers["Authorization"];
            // Requires x-ms-date: Azure Storage also accepts a request that carries only a
            // standard Date header, which this stub refuses. The stub never checks the date's age,
            // while Azure refuses requests whose date is more than 15 minutes off.
            if (string.IsNullOrEmpty(request.Headers["x-ms-date"])
                || authorization == null || !authorization.StartsWith(SchemePrefix, StringComparison.Ordinal))
            {
                return false;
            }
            string credentials = authorization.Substring(SchemePrefix.Length).Trim();
            int colon = credentials.IndexOf(':');
            if (colon < 0 || credentials.Substring(0, colon) != _account)
            {
                return false;
            }
            byte[] expected = Encoding.ASCII.GetBytes(Sign(StringToSign(request)));
            byte[] received = Encoding.ASCII.GetBytes(credentials.Substring(colon + 1));
            return CryptographicOperations.FixedTimeEquals(expected, received);
        }

        private string Sign(string stringToSign)
        {
            using (HMACSHA256 hmac = new HMACSHA256(_key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }
        }

        private string StringToSign(HttpListenerRequest request)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(request.HttpMethod).Append('\n');
            foreach (string name in _signedHeaders)
            {
                string value = request.Headers[name] ?? string.Empty;
                if (name == "Content-Length" && value == "0")
                {
                    value = string.Empty;
                }
                sb.Append(value).Append('\n');
            }

            // CanonicalizedHeaders: the x-ms- headers, lower-cased and sorted by name.
            SortedDictionary<string, string> msHeaders = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string name in request.Headers.AllKeys)
            {
                if (name != null && name.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase))
                {
                    msHeaders[name.ToLowerInvariant()] = (request.Headers[name] ?? string.Empty).Trim();
                }
            }
            foreach (KeyValuePair<string, string> header in msHeaders)
            {
                sb.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            }

            // CanonicalizedResource: the path as received, then the query parameters by name.
            string rawUrl = request.RawUrl ?? string.Empty;
            int queryStart = rawUrl.IndexOf('?');
            string rawPath = queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart);
            sb.Append('/').Append(_account).Append(rawPath);
            if (queryStart >= 0)
            {
                // A parameter that appears twice gives two lines here, whereas Azure joins the
                // sorted values of a repeated parameter with commas on one line.
                foreach (string pair in rawUrl.Substring(queryStart + 1).Split('&').OrderBy(p => p.Split('=')[0].ToLowerInvariant(), StringComparer.Ordinal))
                {
                    int equals = pair.IndexOf('=');
                    sb.Append('\n').Append(Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals)).ToLowerInvariant())
                        .Append(':').Append(equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1)));
                }
            }
            return sb.ToString();
        }
    }
}
