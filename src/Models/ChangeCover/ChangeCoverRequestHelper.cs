/*
 * Carries the state of one change-of-cover flow: which current products are closed, inactive or
 * unavailable, the current and selected hospital and extras codes and names, the products on
 * offer, the effective date and the chosen change type. Callers set the flags and lists one by
 * one. ShowLegacyHospitalCoverWarning is then worked out from three of those flags.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Fusion.MobileHealthFund.Core.Models.ChangeCover
{
    public class ChangeCoverRequestHelper
    {
        public bool ShowOptingOutHospitalCoverWarning { get; set; }
        public bool UpdatingFromClosedHospitalProduct { get; set; }
        public bool UpdatingFromClosedExtrasProduct { get; set; }
        public bool ExistingInactiveProduct { get; set; }
        /// <summary>
        /// Read-only and true when any one of the three flags is set. For example, with only
        /// ExistingInactiveProduct true it returns true. Change it by setting those flags.
        /// </summary>
        public bool ShowLegacyHospitalCoverWarning => UpdatingFromClosedHospitalProduct || UpdatingFromClosedExtrasProduct || ExistingInactiveProduct;

        public string SelectedHospitalCode { get; set; }
        public string SelectedExtrasCode { get; set; }

        /// <summary>
        /// Starts as a new instance, so it is never null unless a caller assigns null.
        /// </summary>
        public EligibleHospitalProductRequest EligibleHospitalProductRequest { get; set; } = new EligibleHospitalProductRequest();

        public IList<HospitalProductGroup> HospitalProductGroups { get; set; }
        public IList<ExtrasProduct> ExtrasProducts { get; set; }

        public DateTime? EffectiveDate { get; set; }
        public ChangeCoverType SelectedChangeCoverType { get; set; }

        public string MemberShipClassDescription { get; set; }
        public bool CurrentHospitalCodeNotAvailable { get; set; }
        public bool CurrentExtrasCodeNotAvailable { get; set; }

        public string CurrentHospitalCode { get; set; }
        public string CurrentExtrasCode { get; set; }

        public string CurrentHospitalProductName { get; set; }
        public string CurrentExtrasProductName { get; set; }
    }
}
