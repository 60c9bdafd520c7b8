// Stand-in for the storage client library (Microsoft.Samples.ServiceHosting.StorageClient) that no
// registry serves: a blob's properties, and the stream of its contents.
using System;
using System.Collections.Specialized;
using System.IO;

namespace Microsoft.Samples.ServiceHosting.StorageClient
{
    public class BlobProperties
    {
        public BlobProperties(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public string ContentType { get; set; }

        public NameValueCollection Metadata { get; set; }

        public Uri Uri { get; internal set; }

        public long ContentLength { get; internal set; }

        public DateTime LastModifiedTime { get; internal set; }
    }

    public class BlobContents
    {
        public BlobContents(Stream stream)
        {
            this.Stream = stream;
        }

        internal Stream Stream { get; private set; }
    }
}
