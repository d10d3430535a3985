/*
 * A search key with its terms and a type held as a string. SearchTermTypeEnum turns that string
 * into the enum.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class SearchTerm
    {
        public string Key { get; set; }
        public IList<string> Terms { get; set; }
        public string SearchTermType { get; set; }

		/// <summary>
		/// Parses with the case-sensitive Enum.TryParse overload. A null, unmatched or wrongly
		/// cased name gives SearchTermType.Unknown. For example, "Foo" gives Unknown. A numeric
		/// string such as "3" parses even when no member has that value.
		/// </summary>
		public Core.Models.SearchTermType SearchTermTypeEnum
		{
			get 
			{
                if(System.Enum.TryParse<Core.Models.SearchTermType>(this.SearchTermType, out Core.Models.SearchTermType parsedType))
                {
                    return parsedType;
                }

				return Core.Models.SearchTermType.Unknown;
			}
		}
		
	}


}
