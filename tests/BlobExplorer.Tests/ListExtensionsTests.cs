using System.Collections.Generic;
using Xunit;

namespace BlobExplorer.Tests
{
    public class ListExtensionsTests
    {
        /// <summary>
        /// The status line lists the blobs being moved, e.g. "Downloading: a,b : Uploading: c".
        /// </summary>
        [Fact]
        public void GetDelimitedListJoinsNamesWithCommas()
        {
            Assert.Equal("a,b,c", new List<string> { "a", "b", "c" }.GetDelimitedList());
            Assert.Equal("a", new List<string> { "a" }.GetDelimitedList());
            Assert.Equal("", new List<string>().GetDelimitedList());
        }
    }
}
