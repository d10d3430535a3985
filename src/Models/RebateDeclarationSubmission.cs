/*
 * Gathers one rebate declaration for submission: income tier, addresses, phone, the policy holder
 * and other people, Medicare details and the commencement date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Fusion.MobileHealthFund.Core.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class RebateDeclarationSubmission
    {
        public int IncomeTier { get; set; }
        public Address HomeAddress { get; set; }
        public Address PostalAddress { get; set; }
        public PhoneNumber PhoneNumber { get; set; }
        public RebateDeclarationPerson PolicyHolder { get; set; }
        public IList<RebateDeclarationPerson> OtherPeople { get; set; }
        public MedicareDetails MedicareDetails { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so it stays DateTime.MinValue if never set.
        /// </summary>
        public DateTime DatePremiumReductionToCommence { get; set; }
    }
}
