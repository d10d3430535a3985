using System;
using Refit;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Refit query parameters; property names are lower case because they become the query keys.
    /// </summary>
    public class ClaimSearchParams
    {
        public string claimTypeCode { get; set; }

        public int? personId { get; set; }

        /// <summary>
        /// Only the date part is sent, so any time of day is dropped.
        /// </summary>
        [Query(Format = "yyyy-MM-dd")]
        public DateTime? dateFrom { get; set; }

        [Query(Format = "yyyy-MM-dd")]
        public DateTime? dateTo { get; set; }

        /// <summary>
        /// Page number (semantics deprecated)
        /// </summary>
        public int? pageNumber { get; set; }

        /// <summary>
        /// Number of records per page (semantics deprecated, use take instead)
        /// </summary>
        public int? pageSize { get; set; }

        /// <summary>
        /// Number of records to skip from the beginning
        /// </summary>
        public int? skip { get; set; }

        /// <summary>
        /// Number of records to return
        /// </summary>
        public int? take { get; set; }

        /// <summary>
        /// Set to true to include a 'Count' field in the returned result indicating the total number of records that matches the search criteria
        /// </summary>
        public bool? includeCount { get; set; }

        /// <summary>
        /// Claim status
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// Combines every query field, seed 13 and multiplier 7, so equal parameter sets give equal
        /// hashes; unchecked lets the arithmetic wrap instead of throwing on overflow. Equals is
        /// not overridden, so equality here is still by reference.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 13;
            unchecked
            {
                hashCode = (hashCode * 7) + (claimTypeCode != null ? claimTypeCode.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (personId != null ? personId.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (dateFrom != null ? dateFrom.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (dateTo != null ? dateTo.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (pageNumber != null ? pageNumber.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (pageSize != null ? pageSize.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (skip != null ? skip.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (take != null ? take.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (includeCount != null ? includeCount.GetHashCode() : 0);
                hashCode = (hashCode * 7) + (status != null ? status.GetHashCode() : 0);
            }
            return hashCode;
        }
    }
}
