/*
 * Reports success only when ReferenceId is non-blank and AcceptMessage is blank, so a reference id
 * together with any accept message counts as failure.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class UpdateCreditCardResponse
    {
        public bool IsSucccess => !string.IsNullOrWhiteSpace(ReferenceId) && string.IsNullOrWhiteSpace(AcceptMessage);

        public string ReferenceId { get; set; }

        public string AcceptMessage { get; set; }
    }
}
