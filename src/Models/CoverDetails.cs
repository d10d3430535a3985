/*
 * Bindable summary of a member's cover, split into hospital and extras halves. Each half has a
 * held flag, an active flag, a set code, a cover code and a name, alongside a product rate code
 * and a full cover name. Each setter returns early on an unchanged value, then stores it and
 * raises a change event for only its own property. No property is computed from another, so a
 * consumer that changes one half must set each related field itself.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
	public class CoverDetails : BaseModel
    {
        /// <summary>
        /// Product Rate Code.
        /// </summary>
        private string _productRateCode;
		public string ProductRateCode
        {
			get => _productRateCode;
			set
            {
				// Ordinal comparison: "abc" and "ABC" count as different, so a change of case
				// alone still raises a notification.
				if (string.Equals(_productRateCode, value, System.StringComparison.Ordinal))
					return;

				// The field is stored before the event is raised, so handlers that read the
				// property see the new value.
				_productRateCode = value;
				RaisePropertyChanged(() => ProductRateCode);
			}
		}

        /// <summary>
        /// Has Hospitae Cover.
        /// </summary>
        private bool _hasHospitaCover;
		/// <summary>
		/// Whether hospital cover is held; it is independent of IsHospitalCoverActive, and setting
		/// one never changes the other.
		/// </summary>
		public bool HasHospitaCover
        {
			get => _hasHospitaCover;
			set
            {
				// Setting the same bool twice raises one event, not two.
				if (_hasHospitaCover == value)
					return;

				_hasHospitaCover = value;
				RaisePropertyChanged(() => HasHospitaCover);
			}
		}

        /// <summary>
        /// Has Extras Cover.
        /// </summary>
        private bool _hasExtrasCover;
		/// <summary>
		/// Whether extras cover is held; it is independent of IsExtrasCoverActive.
		/// </summary>
		public bool HasExtrasCover
        {
			get => _hasExtrasCover;
			set
            {
				if (_hasExtrasCover == value)
					return;

				_hasExtrasCover = value;
				RaisePropertyChanged(() => HasExtrasCover);
			}
		}

        /// <summary>
        /// Hospital Set Code.
        /// </summary>
        private string _hospitalSetCode;
		/// <summary>
		/// Stored as given, with no check against HospitalCoverCode or HasHospitaCover.
		/// </summary>
		public string HospitalSetCode
        {
			get => _hospitalSetCode;
			set
            {
				if (string.Equals(_hospitalSetCode, value, System.StringComparison.Ordinal))
					return;

				_hospitalSetCode = value;
				RaisePropertyChanged(() => HospitalSetCode);
			}
		}

        /// <summary>
        /// Ancillary Set Code.
        /// </summary>
        private string _ancillarySetCode;
		/// <summary>
		/// Stored as given, with no check against ExtrasCoverCode or HasExtrasCover.
		/// </summary>
		public string AncillarySetCode
        {
			get => _ancillarySetCode;
			set
            {
				if (string.Equals(_ancillarySetCode, value, System.StringComparison.Ordinal))
					return;

				_ancillarySetCode = value;
				RaisePropertyChanged(() => AncillarySetCode);
			}
		}

        /// <summary>
        /// Hospital Cover Name.
        /// </summary>
        private string _hospitalCoverName;
		public string HospitalCoverName
        {
			get => _hospitalCoverName;
			set
            {
				if (string.Equals(_hospitalCoverName, value, System.StringComparison.Ordinal))
					return;

				_hospitalCoverName = value;
				RaisePropertyChanged(() => HospitalCoverName);
			}
		}

        /// <summary>
        /// Extras Cover Name.
        /// </summary>
        private string _extrasCoverName;
		public string ExtrasCoverName
        {
			get => _extrasCoverName;
			set
            {
				if (string.Equals(_extrasCoverName, value, System.StringComparison.Ordinal))
					return;

				_extrasCoverName = value;
				RaisePropertyChanged(() => ExtrasCoverName);
			}
		}

        /// <summary>
        /// Hospital Cover Code.
        /// </summary>
        private string _hospitalCoverCode;
		public string HospitalCoverCode
        {
			get => _hospitalCoverCode;
			set
            {
				if (string.Equals(_hospitalCoverCode, value, System.StringComparison.Ordinal))
					return;

				_hospitalCoverCode = value;
				RaisePropertyChanged(() => HospitalCoverCode);
			}
		}

        /// <summary>
        /// Extras Cover Code.
        /// </summary>
        private string _extrasCoverCode;
		public string ExtrasCoverCode
        {
			get => _extrasCoverCode;
			set
            {
				if (string.Equals(_extrasCoverCode, value, System.StringComparison.Ordinal))
					return;

				_extrasCoverCode = value;
				RaisePropertyChanged(() => ExtrasCoverCode);
			}
		}

        /// <summary>
        /// Cover Full Name.
        /// </summary>
        private string _coverFullName;
		/// <summary>
		/// Set on its own and not built from HospitalCoverName and ExtrasCoverName, so changing
		/// either name leaves it as it was.
		/// </summary>
		public string CoverFullName
        {
			get => _coverFullName;
			set
            {
				if (string.Equals(_coverFullName, value, System.StringComparison.Ordinal))
					return;

				_coverFullName = value;
				RaisePropertyChanged(() => CoverFullName);
			}
		}

        /// <summary>
        /// Is Hospital Cover Active.
        /// </summary>
        private bool _isHospitalCoverActive;
		/// <summary>
		/// Nothing here derives this from HasHospitaCover, so a held cover still reads false here
		/// until this flag is set.
		/// </summary>
		public bool IsHospitalCoverActive
        {
			get => _isHospitalCoverActive;
			set
            {
				if (_isHospitalCoverActive == value)
					return;

				_isHospitalCoverActive = value;
				RaisePropertyChanged(() => IsHospitalCoverActive);
			}
		}

        /// <summary>
        /// Is Extras Cover Active.
        /// </summary>
        private bool _isExtrasCoverActive;
		public bool IsExtrasCoverActive
        {
			get => _isExtrasCoverActive;
			set
            {
				if (_isExtrasCoverActive == value)
					return;

				_isExtrasCoverActive = value;
				RaisePropertyChanged(() => IsExtrasCoverActive);
			}
		}
    }
}
