/*
 * Switches for dependant management: student checks and study periods, end ages for children and
 * students, options for the transfer and extended family flows, and a web form link.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class DependantManagementSettings
    {
        public bool EnsureFullTimeStudent { get; set; }

        public bool CaptureStudentStudyPeriod { get; set; }

        public bool CaptureYearOfStudyConcludes { get; set; }

        /// <summary>
        /// Both end ages are plain ints, with no bounds enforced in this class.
        /// </summary>
        public int ChildEndAge { get; set; }

        public int StudentEndAge { get; set; }

        public bool ShowTransferDependantConsent { get; set; }

        public bool PrefillAddressForTransferDependant { get; set; }

        public bool AutoDismissAlertsAfterCallbackRequested { get; set; }

        public IDictionary<string, string> StudyPeriods { get; set; }

        public string WebFormForExtendedCoverUrl { get; set; }

        public bool FamilyExtendedRestrictedToHospitalCover { get; set; }

        public bool RemoveExtendedFamilyFlow { get; set; }

        public bool TransferCoverFlowRequiresContactFund { get; set; }

        public bool ShowExtendedFamilyFlow { get; set; }
    }
}
