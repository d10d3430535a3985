/*
 * Records a submitted claim photo: its reference number and text, and the UTC time it was
 * submitted.
 */
using System;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class ClaimPhotoSubmitted
    {
        public string ReferenceNumber { get; set; }
        
        public string ReferenceText { get; set; }

        public DateTime DateSubmittedUtc { get; set; }
    }
}
