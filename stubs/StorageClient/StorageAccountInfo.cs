// Stand-in for the storage client library (Microsoft.Samples.ServiceHosting.StorageClient) that no
// registry serves: the account settings that BlobStorage.Create takes.
using System;

namespace Microsoft.Samples.ServiceHosting.StorageClient
{
    public class StorageAccountInfo
    {
        private bool? usePathStyleUris;

        public StorageAccountInfo(Uri baseUri, bool? usePathStyleUris, string accountName, string base64Key, bool allowIncompleteSettings)
        {
            this.BaseUri = baseUri;
            this.usePathStyleUris = usePathStyleUris;
            this.AccountName = accountName;
            this.Base64Key = base64Key;
            if (!allowIncompleteSettings && !this.IsCompleteSetting())
            {
                throw new ArgumentException("The base URI, the account name and the key are all needed.");
            }
        }

        public Uri BaseUri { get; set; }

        public string AccountName { get; set; }

        public string Base64Key { get; set; }

        public bool IsCompleteSetting()
        {
            return this.BaseUri != null && !string.IsNullOrEmpty(this.AccountName) && !string.IsNullOrEmpty(this.Base64Key);
        }

        /// <summary>
        /// The account's service URI: http://host:port/account when path-style URIs are used (by
        /// default when the host is an IP address), http://account.host otherwise.
        /// </summary>
        internal Uri GetServiceUri()
        {
            bool pathStyle = this.usePathStyleUris ?? (this.BaseUri.HostNameType == UriHostNameType.IPv4 || this.BaseUri.HostNameType == UriHostNameType.IPv6);
            UriBuilder builder = new UriBuilder(this.BaseUri);
            if (pathStyle)
            {
                builder.Path = builder.Path.TrimEnd('/') + "/" + this.AccountName;
            }
            else
            {
                builder.Host = this.AccountName + "." + builder.Host;
            }
            return builder.Uri;
        }
    }
}
