using System;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Bindable claim lodged from photos of documents; each setter returns early on an unchanged
    /// value so no change notification is raised for a no-op assignment.
    /// </summary>
    public class ClaimAddPhoto : BaseModel
    {
        /// <summary>
        /// Membership ID.
        /// </summary>
        private int _membershipId;
        public int MembershipId
        {
            get => _membershipId;
            set
            {
                // Also notifies MembershipIdString because that property is derived from this one.
                if (_membershipId == value)
                    return;

                _membershipId = value;
                RaisePropertyChanged(() => MembershipIdString);
                RaisePropertyChanged(() => MembershipId);
            }
        }

        private string _membershipIdString;
        public string MembershipIdString
        {
            // Always rebuilt from MembershipId, so any text stored by the setter is replaced on
            // the next read; for example, setting "007" reads back as "7".
            get
            {
                _membershipIdString = MembershipId.ToString();
                return _membershipIdString;
            }
            set
            {
                // Compared against the last stored text, not the current number.
                if (string.Equals(_membershipIdString, value, StringComparison.Ordinal))
                    return;

                _membershipIdString = value;
                RaisePropertyChanged(() => MembershipIdString);
                // Blank or non-numeric text, as while the field is edited, gives no number (0),
                // which reads back as "0".
                MembershipId = int.TryParse(_membershipIdString, out var membershipId) ? membershipId : 0;
            }
        }

        /// <summary>
        /// Member's reference number.
        /// </summary>
        private string _reference;
        public string Reference
        {
            get => _reference;
            set
            {
                if (string.Equals(_reference, value, StringComparison.Ordinal))
                    return;

                _reference = value;
                RaisePropertyChanged(() => Reference);
            }
        }

        /// <summary>
        /// Treatment or medication description.
        /// </summary>
        private string _claimableItem;
        public string ClaimableItem
        {
            get => _claimableItem;
            set
            {
                if (string.Equals(_claimableItem, value, StringComparison.Ordinal))
                    return;

                _claimableItem = value;
                RaisePropertyChanged(() => ClaimableItem);
            }
        }

        /// <summary>
        /// First name of the person that incurred the expense.
        /// </summary>
        private string _givenName;
        public string GivenName
        {
            get => _givenName;
            set
            {
                if (string.Equals(_givenName, value, StringComparison.Ordinal))
                    return;

                _givenName = value;
                RaisePropertyChanged(() => GivenName);
            }
        }

        /// <summary>
        /// Last name of the person that incurred the expense.
        /// </summary>
        private string _surname;
        public string Surname
        {
            get => _surname;
            set
            {
                if (string.Equals(_surname, value, StringComparison.Ordinal))
                    return;

                _surname = value;
                RaisePropertyChanged(() => Surname);
            }
        }

        /// <summary>
        /// Copy of claim should be sent to this email address.
        /// </summary>
        private string _emailAddress;
        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (string.Equals(_emailAddress, value, StringComparison.Ordinal))
                    return;

                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        /// <summary>
        /// This is to identify if the claim was incurred by someone on the policy.
        /// </summary>
        private bool? _isThirdPartyClaim;
        /// <summary>
        /// Null means the question has not been answered yet, which is distinct from false.
        /// </summary>
        public bool? IsThirdPartyClaim
        {
            get => _isThirdPartyClaim;
            set
            {
                if (Equals(_isThirdPartyClaim, value))
                    return;

                _isThirdPartyClaim = value;
                RaisePropertyChanged(() => IsThirdPartyClaim);
            }
        }

        /// <summary>
        /// Photos of claim documents.
        /// </summary>
        private IList<FileModel> _files;
        public IList<FileModel> Files
        {
            get => _files;
            set
            {
                // Equals on lists compares references, so changing items inside the same list
                // raises no notification.
                if (Equals(_files, value))
                    return;

                _files = value;
                RaisePropertyChanged(() => Files);
            }
        }

        /// <summary>
        /// True if claim may be paid to primary benefit account. No additional banking information needs to be provided if none of the fields (Bank, AccountNumber, AccountName or BSB) are set.
        /// </summary>
        private bool _benefitAccountRequired;
        public bool BenefitAccountRequired
        {
            get => _benefitAccountRequired;
            set
            {
                if (_benefitAccountRequired == value)
                    return;

                _benefitAccountRequired = value;
                RaisePropertyChanged(() => BenefitAccountRequired);
            }
        }
    }
}
