// Stand-in for Microsoft.Search.Interop, the COM interop assembly of Windows Search, which no
// package registry serves and whose service does not run off Windows. It keeps the crawl-scope
// rules of each catalog in memory and saves them to a plain text file named after the catalog,
// in the folder that SEARCH_STANDIN_DIR names, else in the user's local application data folder.
// Nothing is crawled or indexed.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Search.Interop
{
    public class CSearchManager
    {
        public CSearchCatalogManager GetCatalog(string pszCatalog)
        {
            return new CSearchCatalogManager(pszCatalog);
        }
    }

    public class CSearchCatalogManager
    {
        private CSearchCrawlScopeManager _crawlScopeManager;

        internal CSearchCatalogManager(string catalog)
        {
            this._crawlScopeManager = new CSearchCrawlScopeManager(catalog);
        }

        public CSearchCrawlScopeManager GetCrawlScopeManager()
        {
            return this._crawlScopeManager;
        }

        /// <summary>
        /// There is nothing to crawl here.
        /// </summary>
        public void Reindex()
        {
        }
    }

    public class CSearchCrawlScopeManager
    {
        private string _file;
        private List<CSearchScopeRule> _rules = new List<CSearchScopeRule>();

        /// <summary>
        /// Reads the rules that SaveAll last wrote for the catalog, one a line as "1" (include) or
        /// "0" (exclude), a tab and the URL or pattern.
        /// </summary>
        internal CSearchCrawlScopeManager(string catalog)
        {
            string folder = Environment.GetEnvironmentVariable("SEARCH_STANDIN_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            this._file = Path.Combine(folder, catalog + ".txt");
            if (File.Exists(this._file))
            {
                foreach (string line in File.ReadAllLines(this._file))
                {
                    string[] parts = line.Split('\t', 2);
                    this._rules.Add(new CSearchScopeRule(parts[1], parts[0] == "1" ? 1 : 0));
                }
            }
        }

        public CEnumSearchScopeRules EnumerateScopeRules()
        {
            return new CEnumSearchScopeRules(this._rules.ToArray());
        }

        /// <summary>
        /// 1 when the longest rule whose scope begins the URL includes, else 0.
        /// </summary>
        public int IncludedInCrawlScope(string url)
        {
            CSearchScopeRule longest = null;
            foreach (CSearchScopeRule rule in this._rules)
            {
                string scope = Scope(rule.PatternOrURL);
                if (url.StartsWith(scope, StringComparison.OrdinalIgnoreCase)
                    && (longest == null || scope.Length > Scope(longest.PatternOrURL).Length))
                    longest = rule;
            }

            return longest != null && longest.IsIncluded == 1 ? 1 : 0;
        }

        /// <summary>
        /// Replaces the rule of the same scope, else appends the rule.
        /// </summary>
        public void AddUserScopeRule(string url, int fInclude, int fOverrideChildren, uint fFollowFlags)
        {
            CSearchScopeRule rule = new CSearchScopeRule(url, fInclude);
            int index = this._rules.FindIndex(r => SameScope(r.PatternOrURL, url));

            if (index >= 0)
                this._rules[index] = rule;
            else
                this._rules.Add(rule);
        }

        public void RemoveRoot(string url)
        {
            this._rules.RemoveAll(r => SameScope(r.PatternOrURL, url));
        }

        public void SaveAll()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this._file));
            File.WriteAllLines(this._file, this._rules.ConvertAll(r => r.IsIncluded + "\t" + r.PatternOrURL));
        }

        /// <summary>
        /// A rule's scope is its URL or pattern without a trailing "*".
        /// </summary>
        private static string Scope(string patternOrURL)
        {
            return patternOrURL.TrimEnd('*');
        }

        private static bool SameScope(string a, string b)
        {
            return string.Equals(Scope(a), Scope(b), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class CEnumSearchScopeRules
    {
        private CSearchScopeRule[] _rules;
        private int _next;

        internal CEnumSearchScopeRules(CSearchScopeRule[] rules)
        {
            this._rules = rules;
        }

        /// <summary>
        /// Hands out the next rule and sets fetched to 1, or sets it to 0 past the last one.
        /// </summary>
        public void Next(uint celt, out CSearchScopeRule rule, ref uint fetched)
        {
            rule = this._next < this._rules.Length ? this._rules[this._next++] : null;
            fetched = rule != null ? 1u : 0u;
        }
    }

    public class CSearchScopeRule
    {
        internal CSearchScopeRule(string patternOrURL, int isIncluded)
        {
            this.PatternOrURL = patternOrURL;
            this.IsIncluded = isIncluded;
        }

        public string PatternOrURL { get; }

        public int IsIncluded { get; }
    }
}
