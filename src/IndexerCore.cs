/*
 * Lists Windows Search system index folders and adds them to or excludes them from its crawl
 * scope. IndexerCore opens the SystemIndex catalog and its crawl scope manager once, in the
 * constructor. Each add or remove goes through that manager, is saved with SaveAll, and then
 * rebuilds the folder list from the current scope rules. The list is cleared and refilled in
 * place, so a view bound to FolderItems sees every refresh without rebinding.
 */
using System;
using System.Collections.ObjectModel;

using Microsoft.Search.Interop;

namespace IndexedFolders
{
    public class IndexedFolder
    {
        private string _url;
        private string _displayname;
        private string _drive;

        /// <summary>
        /// Capitalises the first character of the display name and builds Drive from that letter,
        /// e.g. "c:\Music\" gives DisplayName "C:\Music\" and Drive "&lt;hard drive text&gt; (C:)".
        /// A null or empty argument leaves its matching fields null.
        /// </summary>
        public IndexedFolder(string displayname, string url)
        {
            if (displayname != null && displayname.Length > 0)
            {
                this._displayname = displayname.Substring(0, 1).ToUpper() + displayname.Substring(1);
                this._drive = String.Format("{0} ({1}:)", ALE.Resources.UIStrings.txtHardDrive, this._displayname.Substring(0, 1).ToUpper());
            }

            if (url != null && url.Length > 0)
            {
                this._url = url;
            }
        }

        public string Drive
        {
            get { return this._drive; }
            set { this._drive = value; }
        }

        public string URL
        {
            get { return this._url; }
            set { this._url = value; }
        }

        public string DisplayName
        {
            get { return this._displayname; }
            set { this._displayname = value; }
        }
    }

    public class IndexerCore
    {
        private CSearchManager _SearchManager;
        private CSearchCatalogManager _CatalogManager;
        private CSearchCrawlScopeManager _CrawlScopeManager;
        private ObservableCollection<IndexedFolder> _Folders;

        public IndexerCore()
		{
            this._SearchManager = new CSearchManager();
            this._CatalogManager = this._SearchManager.GetCatalog("SystemIndex");
            this._CrawlScopeManager = this._CatalogManager.GetCrawlScopeManager();
            this._Folders = new ObservableCollection<IndexedFolder>();

            this.UpdateCollection();
		}

        private void UpdateCollection()
        {
            this._Folders.Clear();

            CEnumSearchScopeRules ruleEnum = this._CrawlScopeManager.EnumerateScopeRules();

            Microsoft.Search.Interop.CSearchScopeRule rule;
            uint count = 0;

            ruleEnum.Next(1, out rule, ref count);
            while (count > 0)
            {
                string patternOrURL = rule.PatternOrURL;

                if (patternOrURL.StartsWith("file://") && rule.IsIncluded == 1)
                {
                    string displayname = patternOrURL.Replace("file://", "").TrimStart('/');

                    this._Folders.Add(new IndexedFolder(displayname, patternOrURL));
                }

                ruleEnum.Next(1, out rule, ref count);
            }
        }

        private string formatPath(string path) { return this.formatPath(path, false); }
        private string formatPath(string path, bool forExclusion)
        {
            string fixedPath = "file:///" + path;

            if (path[path.Length - 1] != '\\')
                fixedPath += "\\";

            if (forExclusion)
                fixedPath += "*";

            return fixedPath;
        }

        public bool AddPath(string path)
        {
            path = this.formatPath(path);

            // A path already in the crawl scope returns false, and no rule is added.
            if (this._CrawlScopeManager.IncludedInCrawlScope(path) == 1)
                return false;

            this._CrawlScopeManager.AddUserScopeRule(path, 1, 1, 0);
            this.Reindex();
            this._CrawlScopeManager.SaveAll();
            this.UpdateCollection();

            return true;
        }

        public void RemovePath(string path)
        {
            path = this.formatPath(path, true);

            // Removal adds an excluding rule ending in * rather than deleting the including rule.
            this._CrawlScopeManager.AddUserScopeRule(path, 0, 0, 0);
            this._CrawlScopeManager.SaveAll();
            this.UpdateCollection();
        }

        private void Reindex()
        {
            this._CatalogManager.Reindex();
        }

        private void RemoveRoot(string path)
        {
            path = this.formatPath(path);

        	this._CrawlScopeManager.RemoveRoot(path);
            this._CrawlScopeManager.SaveAll();
        }
        
        public ObservableCollection<IndexedFolder> FolderItems
        {
            get { return this._Folders; }
        }
    }
}
