/*
 * Holds a search keyword alongside a list of search terms.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class CoverSearchResult
    {
        public string Keyword { get; set; }

        public IList<SearchTerm> SeachTerms { get; set; }
    }
}
