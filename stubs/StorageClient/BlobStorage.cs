// Stand-in for the storage client library (Microsoft.Samples.ServiceHosting.StorageClient) that no
// registry serves: the account's blob service, handed on to Azure.Storage.Blobs.
using System;
using System.Collections.Generic;
using System.Linq;
using Azure.Storage;
using Azure.Storage.Blobs;

namespace Microsoft.Samples.ServiceHosting.StorageClient
{
    public class BlobStorage
    {
        private readonly StorageAccountInfo info;
        private TimeSpan timeout = new BlobClientOptions().Retry.NetworkTimeout;
        private BlobServiceClient client;

        private BlobStorage(StorageAccountInfo info)
        {
            this.info = info;
        }

        /// <summary>
        /// Makes no call to the service: bad settings, a key that isn't base64 included, fail at the
        /// first call that uses them.
        /// </summary>
        public static BlobStorage Create(StorageAccountInfo info)
        {
            return new BlobStorage(info);
        }

        /// <summary>
        /// The time each later request may take.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return this.timeout; }
            set
            {
                this.timeout = value;
                this.client = null;
            }
        }

        internal BlobServiceClient Client
        {
            get
            {
                if (this.client == null)
                {
                    BlobClientOptions options = new BlobClientOptions();
                    options.Retry.NetworkTimeout = this.timeout;
                    StorageSharedKeyCredential credential = new StorageSharedKeyCredential(this.info.AccountName, this.info.Base64Key);
                    this.client = new BlobServiceClient(this.info.GetServiceUri(), credential, options);
                }
                return this.client;
            }
        }

        public IEnumerable<BlobContainer> ListBlobContainers()
        {
            return this.Client.GetBlobContainers().Select(item => new BlobContainer(this, item.Name)).ToList();
        }

        public BlobContainer GetBlobContainer(string containerName)
        {
            return new BlobContainer(this, containerName);
        }
    }
}
