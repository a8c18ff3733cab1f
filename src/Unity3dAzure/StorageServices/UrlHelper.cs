/*
 * Builds request URLs from a base URL, path segments and optional query parameters, with one slash
 * between parts.
 */
using System.Collections.Generic;
using System.Text;

namespace Unity3dAzure.StorageServices
{
    public class UrlHelper
    {
        public static string BuildQuery(
            string baseUrl, 
            Dictionary<string, string> queryParams = null, 
            params string[] paths) 
        {
            var queryString = new StringBuilder();

            // A null dictionary and an empty one both end up with an empty query string.
            if (queryParams == null)
            {
                return BuildQuery(baseUrl, string.Empty, paths);
            }

            foreach (var queryParam in queryParams)
            {
                if (queryString.Length == 0)
                {
                    queryString.Append("?");
                }
                else
                {
                    queryString.Append("&");
                }
                // Keys and values are appended as given, without encoding, in dictionary order;
                // {a:1, b:2} yields ?a=1&b=2.
                queryString.Append(queryParam.Key + "=" + queryParam.Value);
            }

            return BuildQuery(baseUrl, queryString.ToString(), paths);
        }
        public static string BuildQuery(string baseUrl, string queryString, params string[] paths)
        {
            var builder = new StringBuilder();

            builder.Append(baseUrl);

            // Makes sure the builder ends with a slash, so the check below always has a character
            // to read, even for an empty base.
            if (!baseUrl.EndsWith("/"))
            {
                builder.Append("/");

            }

            // Segments are joined by one slash each; the last one keeps its own ending.
            foreach (var path in paths)
            {
                if (builder[builder.Length - 1] != '/')
                {
                    builder.Append("/");
                }
                builder.Append(path);
            }
            builder.Append(queryString);

            return builder.ToString();
        }
    }
}
