/*
 * Optional paging and history options with a custom hash over all three values.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class NotificationsParams
    {
        public int? pageNumber { get; set; }
        public int? pageSize { get; set; }
        public bool? includeHistory { get; set; }

        /// <summary>
        /// Starts at 13 and, for each value, multiplies by 7 and adds that value's hash, with null
        /// adding 0. All three null gives 13*7*7*7 = 4459, and pageNumber 1 alone gives
        /// ((13*7+1)*7)*7 = 4508.
        /// </summary>
        public override int GetHashCode()
        {
            const int prime = 7;

            var result = 13;
            result = result * prime + (pageNumber != null ? pageNumber.GetHashCode() : 0);
            result = result * prime + (pageSize != null ? pageSize.GetHashCode() : 0);
            result = result * prime + (includeHistory != null ? includeHistory.GetHashCode() : 0);
            return result;
        }
    }
}
