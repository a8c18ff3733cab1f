using System.Collections.Generic;

namespace Unity3dAzure.StorageServices
{
    public static class Auth
    {
        /// <summary>
        /// The storage account's base URL, a setting.
        /// </summary>
        public static string baseUrl = "https://exampleaccount.example/";

        /// <summary>
        /// Builds the URL from baseUrl plus resourcePath and query. It signs with the same
        /// resourcePath, query and headers.
        /// </summary>
        public static StorageRequest CreateAuthorizedStorageRequest(StorageServiceClient client, Method method, string resourcePath = "", Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            // With no queryParams the URL is just the base followed by resourcePath.
            var url = UrlHelper.BuildQuery(baseUrl, queryParams, resourcePath);

            var request = new StorageRequest(url, method);
            request.AuthorizeRequest(client, method, resourcePath, queryParams, headers, contentLength);

            return request;
        }
    }
}
