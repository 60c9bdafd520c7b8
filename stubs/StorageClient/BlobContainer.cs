// Stand-in for the storage client library (Microsoft.Samples.ServiceHosting.StorageClient) that no
// registry serves: a container and its blobs, handed on to Azure.Storage.Blobs.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace Microsoft.Samples.ServiceHosting.StorageClient
{
    public enum ContainerAccessControl
    {
        Private,
        Public
    }

    public class BlobContainer
    {
        private readonly BlobStorage storage;

        internal BlobContainer(BlobStorage storage, string containerName)
        {
            this.storage = storage;
            this.ContainerName = containerName;
        }

        public string ContainerName { get; private set; }

        private BlobContainerClient Client
        {
            get { return this.storage.Client.GetBlobContainerClient(this.ContainerName); }
        }

        /// <summary>
        /// A public container lets anyone read its blobs by their URI. False when the container
        /// exists already.
        /// </summary>
        public bool CreateContainer(NameValueCollection metadata, ContainerAccessControl accessControl)
        {
            PublicAccessType access = accessControl == ContainerAccessControl.Public ? PublicAccessType.Blob : PublicAccessType.None;
            try
            {
                this.Client.Create(access, ToDictionary(metadata));
                return true;
            }
            catch (RequestFailedException e) when (e.ErrorCode == BlobErrorCode.ContainerAlreadyExists)
            {
                return false;
            }
        }

        public void DeleteContainer()
        {
            this.Client.Delete();
        }

        public ContainerAccessControl GetContainerAccessControl()
        {
            PublicAccessType access = this.Client.GetAccessPolicy().Value.BlobPublicAccess;
            return access == PublicAccessType.None ? ContainerAccessControl.Private : ContainerAccessControl.Public;
        }

        /// <summary>
        /// Reads the whole listing before it returns: a BlobProperties a blob under the prefix and,
        /// with combineCommonPrefixes, a string a common prefix up to the next '/'.
        /// </summary>
        public IEnumerable<object> ListBlobs(string prefix, bool combineCommonPrefixes)
        {
            List<object> items = new List<object>();
            if (combineCommonPrefixes)
            {
                foreach (BlobHierarchyItem item in this.Client.GetBlobsByHierarchy(BlobTraits.None, BlobStates.None, "/", prefix, CancellationToken.None))
                {
                    items.Add(item.IsPrefix ? (object)item.Prefix : this.ToProperties(item.Blob));
                }
            }
            else
            {
                foreach (BlobItem item in this.Client.GetBlobs(BlobTraits.None, BlobStates.None, prefix, CancellationToken.None))
                {
                    items.Add(this.ToProperties(item));
                }
            }
            return items;
        }

        public BlobProperties GetBlobProperties(string name)
        {
            BlobClient blob = this.Client.GetBlobClient(name);
            Azure.Storage.Blobs.Models.BlobProperties answer = blob.GetProperties().Value;
            BlobProperties props = new BlobProperties(name);
            props.Uri = blob.Uri;
            props.ContentType = answer.ContentType;
            props.ContentLength = answer.ContentLength;
            props.LastModifiedTime = answer.LastModified.UtcDateTime;
            props.Metadata = new NameValueCollection();
            foreach (KeyValuePair<string, string> pair in answer.Metadata)
            {
                props.Metadata.Add(pair.Key, pair.Value);
            }
            return props;
        }

        public void GetBlob(string name, BlobContents contents, bool transferAsChunks)
        {
            // This stub ignores transferAsChunks and hands the whole download to the Azure client,
            // whereas the library uses that flag to read the blob in several ranged requests
            // rather than one.
            this.Client.GetBlobClient(name).DownloadTo(contents.Stream);
        }

        /// <summary>
        /// Uploads the contents' stream with the properties' content type and metadata. False when
        /// the blob exists and overwrite is false.
        /// </summary>
        public bool CreateBlob(BlobProperties properties, BlobContents contents, bool overwrite)
        {
            BlobUploadOptions options = new BlobUploadOptions();
            options.HttpHeaders = new BlobHttpHeaders { ContentType = properties.ContentType };
            options.Metadata = ToDictionary(properties.Metadata);
            if (!overwrite)
            {
                options.Conditions = new BlobRequestConditions { IfNoneMatch = ETag.All };
            }
            try
            {
                this.Client.GetBlobClient(properties.Name).Upload(contents.Stream, options);
                return true;
            }
            catch (RequestFailedException e) when (e.ErrorCode == BlobErrorCode.BlobAlreadyExists)
            {
                return false;
            }
        }

        public void DeleteBlob(string name)
        {
            this.Client.GetBlobClient(name).Delete();
        }

        private BlobProperties ToProperties(BlobItem item)
        {
            BlobProperties props = new BlobProperties(item.Name);
            props.Uri = this.Client.GetBlobClient(item.Name).Uri;
            props.ContentType = item.Properties.ContentType;
            props.ContentLength = item.Properties.ContentLength ?? 0;
            props.LastModifiedTime = item.Properties.LastModified.GetValueOrDefault().UtcDateTime;
            return props;
        }

        private static IDictionary<string, string> ToDictionary(NameValueCollection metadata)
        {
            if (metadata == null)
            {
                return null;
            }
            return metadata.AllKeys.ToDictionary(key => key, key => metadata[key]);
        }
    }
}
