/*
 * Holds the storage account name, the access key decoded from Base64 into raw bytes, and a fixed
 * service version string, for callers that build and sign requests.
 */
using System;

namespace Unity3dAzure.StorageServices
{
    public class StorageServiceClient
    {
        private string account;
        private byte[] key;
        private string version = "2016-05-31";

        public string Account
        {
            get
            { return account; }
        }

        public byte[] Key
        {
            get
            { return key; }
        }

        public string Version
        {
            get { return version; }
        }

        public StorageServiceClient(string account, string accessKey)
        {
            this.account = account;
            // Convert.FromBase64String throws FormatException if the key is not valid Base64.
            this.key = Convert.FromBase64String(accessKey);
        }
    }
}
