/*
 * Drives IndexerCore against a fresh temporary rule folder for each test, checking that added
 * folders outlive the instance, that paths already in scope are refused, and that a removed folder
 * leaves both the live and the reloaded lists.
 */
using System;
using System.IO;
using System.Linq;

using Xunit;

namespace IndexedFolders.Tests
{
    /// <summary>
    /// The list, Add and Remove jobs through IndexerCore, as Window1 drives it. SEARCH_STANDIN_DIR
    /// is process-wide, so these tests share one class, which xunit runs one test at a time.
    /// </summary>
    public class IndexerCoreTests : IDisposable
    {
        private string _folder;

        public IndexerCoreTests()
        {
            // A random name under the temp path gives each test an empty store; Dispose checks
            // Exists because a test may never write there.
            this._folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("SEARCH_STANDIN_DIR", this._folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SEARCH_STANDIN_DIR", null);
            if (Directory.Exists(this._folder))
                Directory.Delete(this._folder, true);
        }

        private static string[] Listed(IndexerCore core)
        {
            return core.FolderItems.Select(f => f.DisplayName).ToArray();
        }

        [Fact]
        public void StartListsTheFoldersAddedBefore()
        {
            new IndexerCore().AddPath(@"C:\Data");

            IndexedFolder folder = Assert.Single(new IndexerCore().FolderItems);
            Assert.Equal(@"C:\Data\", folder.DisplayName);
            Assert.Equal("Local Disk (C:)", folder.Drive);
        }

        [Fact]
        public void AddTakesANewFolderAndRefusesOneAlreadyInTheScope()
        {
            IndexerCore core = new IndexerCore();

            Assert.True(core.AddPath(@"C:\Data"));
            Assert.Equal(new[] { @"C:\Data\" }, Listed(core));

            // Matching ignores case and a trailing backslash, and a subfolder of a listed folder
            // counts as already in scope, so both adds return false.
            Assert.False(core.AddPath(@"c:\data\"));
            Assert.False(core.AddPath(@"C:\Data\Music"));
            Assert.Equal(new[] { @"C:\Data\" }, Listed(core));
        }

        [Fact]
        public void RemoveDropsTheSelectedFolderUntilItIsAddedAgain()
        {
            IndexerCore core = new IndexerCore();
            core.AddPath(@"C:\Data");
            core.AddPath(@"D:\Photos");

            // The first item is C:\Data\, so RemovePath receives its display name with the
            // trailing backslash.
            core.RemovePath(core.FolderItems[0].DisplayName);

            Assert.Equal(new[] { @"D:\Photos\" }, Listed(core));
            Assert.Equal(new[] { @"D:\Photos\" }, Listed(new IndexerCore()));

            // The expected list puts C:\Data\ before D:\Photos\ even though it was added last.
            Assert.True(core.AddPath(@"C:\Data"));
            Assert.Equal(new[] { @"C:\Data\", @"D:\Photos\" }, Listed(core));
        }
    }
}
