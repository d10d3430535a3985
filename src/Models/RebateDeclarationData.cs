using System;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// State of one rebate declaration, shared by reference between the declaration steps and
    /// the review screen; it is what RebateDeclarationSubmission is built from.
    /// </summary>
    public class RebateDeclarationData
    {
        /// <summary>
        /// True when the membership has one person; decides the steps shown.
        /// </summary>
        public bool IsSingle { get; set; }
        public RebateDeclarationDetails RebateDeclarationDetails { get; set; }
        public RebateIncomeDetails IncomeDetails { get; set; }
        /// <summary>
        /// TierId of the chosen income tier; null until one is chosen.
        /// </summary>
        public int? SelectedIncomeTier { get; set; }
        public MedicareDetails MedicareDetails { get; set; }
        public RebateDeclarationPerson PolicyHolder { get; set; }
        public IList<RebateDeclarationPerson> OtherPeople { get; set; }
        public Address HomeAddress { get; set; }
        public Address PostalAddress { get; set; }
        /// <summary>
        /// Set once the postal address has been prefilled from the member's details.
        /// </summary>
        public bool PostalAddressPrefilled { get; set; }
        public PhoneNumber PhoneNumber { get; set; }
        public DateTime? DatePremiumReductionToCommence { get; set; }
    }
}
