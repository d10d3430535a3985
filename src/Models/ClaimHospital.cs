/*
 * Holds the admission and discharge dates of a hospital claim.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    using System;

	public class ClaimHospital
    {		
		public DateTime AdmissionDate { get; set; }

		public DateTime DischargeDate { get; set; }
    }
}
