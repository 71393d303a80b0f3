/*
 * Checks how IndexedFolder derives its display name, drive label and URL from a path and a URL,
 * including inputs where either one is null or empty.
 */
using Xunit;

namespace IndexedFolders.Tests
{
    public class IndexedFolderTests
    {
        [Fact]
        public void DisplayNameIsCapitalizedAndNamesTheDrive()
        {
            IndexedFolder folder = new IndexedFolder(@"c:\Data\", @"file:///c:\Data\");

            // The path's drive letter comes back upper-case, "c:\Data\" becoming "C:\Data\", while
            // the URL below keeps its lower-case "c:".
            Assert.Equal(@"C:\Data\", folder.DisplayName);
            Assert.Equal("Local Disk (C:)", folder.Drive);
            Assert.Equal(@"file:///c:\Data\", folder.URL);
        }

        [Fact]
        public void NullOrEmptyValuesLeaveTheirPropertiesNull()
        {
            IndexedFolder empty = new IndexedFolder("", null);
            IndexedFolder none = new IndexedFolder(null, "");

            Assert.Null(empty.DisplayName);
            Assert.Null(empty.Drive);
            Assert.Null(empty.URL);
            Assert.Null(none.DisplayName);
            Assert.Null(none.Drive);
            Assert.Null(none.URL);
        }
    }
}
