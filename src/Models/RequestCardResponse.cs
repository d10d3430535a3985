/*
 * The per-person result of a card request: a person id and whether it succeeded.
 */
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class RequestCardResponse
    {
        public int PersonId { get; set; }
        public bool IsSuccess { get; set; }
    }

}
