/*
 * Shows the rebate declaration review screen and submits it. Prepare stores the passed
 * RebateDeclarationData in _model and copies its parts into bindable properties. Initialize then
 * loads the membership ID and two text blocks. Each Update command passes the same _model
 * reference to an edit screen, discards the returned value, and re-reads fields from _model, so
 * edits only appear if that screen changed this instance. SubmitCommand checks that the
 * declaration was accepted, builds a submission mostly from _model, and navigates to the success
 * or error screen depending on which DataCall callback runs.
 */
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationReviewViewModel : BaseViewModel<RebateDeclarationData>
    {
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Null until Prepare runs. Steps, CurrentStep and ShowMedicareCoveredAcceptance
        /// dereference it, so reading them earlier throws NullReferenceException. The same
        /// reference is handed to every edit screen, which makes this object the shared state of
        /// the flow.
        /// </summary>
        private RebateDeclarationData _model;

        public override string Title => Resources.RebateDeclaration;

        public override string Subtitle => Resources.ReviewYouApplicationToClaimRebate;

        public override string ScreenName => "rebate_declaration_review";

        /// <summary>
        /// Step labels depend on the single flag and two settings. CurrentStep must point at this
        /// screen's index in that list.
        /// </summary>
        public override string[] Steps => StepsHelper.RebateDeclaration(
            _model.IsSingle,
            GlobalSettings.RebateSettings.ShowPolicyDetailsStep,
            GlobalSettings.RebateSettings.ShowMedicareDetailsBeforeIncomeTier
        );

        /// <summary>
        /// Starts at 5 for a single declaration, adds one when the declaration is not single, and
        /// adds one more when the policy details step is shown. For example, a couple with the
        /// policy details step gives 7. ShowMedicareDetailsBeforeIncomeTier changes the order of
        /// Steps but not this count.
        /// </summary>
        public override int CurrentStep
        {
            get
            {
                if (_model.IsSingle)
                {
                    if (GlobalSettings.RebateSettings.ShowPolicyDetailsStep)
                    {
                        return 6;
                    }
                    else
                    {
                        return 5;
                    }                        
                }
                else
                {
                    if (GlobalSettings.RebateSettings.ShowPolicyDetailsStep)
                    {
                        return 7;
                    }
                    else
                    {
                        return 6;
                    }

                }
            }
        }

        /// <summary>
        /// The setter is public, unlike most setters here. It raises PropertyChanged only when the
        /// text actually changes, using an ordinal comparison.
        /// </summary>
        private string _nextButtonText = Resources.Submit;
        public override string NextButtonText
        {
            get => _nextButtonText;
            set
            {
                if (string.Equals(_nextButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _nextButtonText = value;

                RaisePropertyChanged(() => NextButtonText);
            }
        }

        private TextContent _rebateDeclarationSummaryContent;
        public TextContent RebateDeclarationSummaryContent
        {
            get => _rebateDeclarationSummaryContent;
            private set
            {
                if (Equals(_rebateDeclarationSummaryContent, value))
                {
                    return;
                }
                _rebateDeclarationSummaryContent = value;

                RaisePropertyChanged(() => RebateDeclarationSummaryContent);
            }
        }

        private TextContent _rebateDeclarationPrivacyContent;
        public TextContent RebateDeclarationPrivacyContent
        {
            get => _rebateDeclarationPrivacyContent;
            private set
            {
                if (Equals(_rebateDeclarationPrivacyContent, value))
                {
                    return;
                }
                _rebateDeclarationPrivacyContent = value;

                RaisePropertyChanged(() => RebateDeclarationPrivacyContent);
            }
        }

        private string _fundName;
        public string FundName
        {
            get => _fundName;
            private set
            {
                if (string.Equals(_fundName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fundName = value;

                RaisePropertyChanged(() => FundName);
            }
        }

        /// <summary>
        /// Defaults to today and is replaced only when the model carries a date. Because of this,
        /// Submit sends today's date if no date was ever chosen.
        /// </summary>
        private DateTime _datePremiumReductionToCommence = DateTime.Today;
        public DateTime DatePremiumReductionToCommence
        {
            get => _datePremiumReductionToCommence;
            private set
            {
                if (DateTime.Equals(_datePremiumReductionToCommence, value))
                {
                    return;
                }
                _datePremiumReductionToCommence = value;

                RaisePropertyChanged(() => DatePremiumReductionToCommence);
            }
        }

        /// <summary>
        /// Treats missing rebate settings as false, so the date can't be edited when settings are
        /// absent.
        /// </summary>
        public bool AllowUpdateDatePremiumReductionToCommence => GlobalSettings.RebateSettings?.AllowUpdateDatePremiumReductionToCommence ?? false;

        /// <summary>
        /// Only declarations that aren't single show the Medicare covered acceptance.
        /// </summary>
        public bool ShowMedicareCoveredAcceptance => !_model.IsSingle;

        private DateTime? _joinDate;
        public DateTime? JoinDate
        {
            get => _joinDate;
            private set
            {
                if (Nullable.Equals(_joinDate, value))
                {
                    return;
                }
                _joinDate = value;

                RaisePropertyChanged(() => JoinDate);
            }
        }

        private int _membershipId;
        public int MembershipId
        {
            get => _membershipId;
            private set
            {
                if (_membershipId == value)
                {
                    return;
                }
                _membershipId = value;

                RaisePropertyChanged(() => MembershipId);
            }
        }

        private RebateDeclarationPerson _policyHolder;
        public RebateDeclarationPerson PolicyHolder
        {
            get => _policyHolder;
            private set
            {
                // The static Equals returns true for the same reference. If an edit screen mutated
                // this object in place and the same instance is assigned again, no notification is
                // raised.
                if (Equals(_policyHolder, value))
                {
                    return;
                }
                _policyHolder = value;

                RaisePropertyChanged(() => PolicyHolder);
            }
        }

        private Address _homeAddress;
        public Address HomeAddress
        {
            get => _homeAddress;
            private set
            {
                if (Equals(_homeAddress, value))
                {
                    return;
                }
                _homeAddress = value;

                RaisePropertyChanged(() => HomeAddress);
            }
        }

        private Address _postalAddress;
        public Address PostalAddress
        {
            get => _postalAddress;
            private set
            {
                if (Equals(_postalAddress, value))
                {
                    return;
                }
                _postalAddress = value;

                // PostalAddressAsHomeAddress is computed from PostalAddress, so it is announced
                // alongside it. Setting the field without these raises would leave that flag stale
                // in the view.
                RaisePropertyChanged(() => PostalAddressAsHomeAddress);
                RaisePropertyChanged(() => PostalAddress);
            }
        }

        /// <summary>
        /// True when there is no postal address or its Formatted text is empty or whitespace. For
        /// example, Formatted "  " yields true.
        /// </summary>
        public bool PostalAddressAsHomeAddress => PostalAddress == null || string.IsNullOrWhiteSpace(PostalAddress.Formatted);

        private PhoneNumber _phoneNumber;
        public PhoneNumber PhoneNumber
        {
            get => _phoneNumber;
            private set
            {
                if (Equals(_phoneNumber, value))
                {
                    return;
                }
                _phoneNumber = value;

                RaisePropertyChanged(() => PhoneNumber);
            }
        }

        private IList<RebateDeclarationPerson> _otherPeople;
        public IList<RebateDeclarationPerson> OtherPeople
        {
            get => _otherPeople;
            private set
            {
                if (Equals(_otherPeople, value))
                {
                    return;
                }
                _otherPeople = value;

                // HasOtherPeople is computed from this list, so it is raised here too. Adding to
                // the same list instance without reassigning it triggers neither notification.
                RaisePropertyChanged(() => HasOtherPeople);
                RaisePropertyChanged(() => OtherPeople);
            }
        }

        /// <summary>
        /// False for both a null list and an empty one.
        /// </summary>
        public bool HasOtherPeople => OtherPeople != null && OtherPeople.Any();

        private MedicareDetails _medicareDetails;
        public MedicareDetails MedicareDetails
        {
            get => _medicareDetails;
            private set
            {
                if (Equals(_medicareDetails, value))
                {
                    return;
                }
                _medicareDetails = value;

                RaisePropertyChanged(() => MedicareDetails);
            }
        }

        private RebateIncomeTier _incomeTier;
        public RebateIncomeTier IncomeTier
        {
            get => _incomeTier;
            private set
            {
                if (Equals(_incomeTier, value))
                {
                    return;
                }
                _incomeTier = value;

                RaisePropertyChanged(() => IncomeTier);
            }
        }

        private RebateIncomeDetails _rebateIncomeDetails;
        public RebateIncomeDetails RebateIncomeDetails
        {
            get => _rebateIncomeDetails;
            private set
            {
                if (Equals(_rebateIncomeDetails, value))
                {
                    return;
                }
                _rebateIncomeDetails = value;

                RaisePropertyChanged(() => RebateIncomeDetails);
            }
        }

        private bool _rebateDeclarationAccepted;
        public bool RebateDeclarationAccepted
        {
            get => _rebateDeclarationAccepted;
            set
            {
                if (_rebateDeclarationAccepted == value)
                {
                    return;
                }
                _rebateDeclarationAccepted = value;
                // Runs before the property notification. It clears any earlier validation message
                // whenever the box is toggled, in either direction.
                OnRebateDeclarationAcceptedChanged();

                RaisePropertyChanged(() => RebateDeclarationAccepted);
            }
        }

        private string _rebateDeclarationAcceptedErrorMessage;
        public string RebateDeclarationAcceptedErrorMessage
        {
            get => _rebateDeclarationAcceptedErrorMessage;
            private set
            {
                if (string.Equals(_rebateDeclarationAcceptedErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _rebateDeclarationAcceptedErrorMessage = value;

                RaisePropertyChanged(() => RebateDeclarationAcceptedErrorMessage);
            }
        }

        /// <summary>
        /// Missing rebate settings hide the card colour.
        /// </summary>
        public bool ShowMedicareCardColour => GlobalSettings.RebateSettings?.CaptureMedicareCardColour ?? false;

        public RebateDeclarationReviewViewModel(
            IMvxNavigationService navigationService,
            IBvmConstructor bvmConstructor
        ) : base(
            bvmConstructor
        )
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Must run before any member that reads _model. FundName and JoinDate become null when
        /// RebateDeclarationDetails is null.
        /// </summary>
        public override void Prepare(RebateDeclarationData parameter)
        {
            _model = parameter;

            FundName = _model.RebateDeclarationDetails?.FundName;
            JoinDate = _model.RebateDeclarationDetails?.PolicyJoinDate;
            PolicyHolder = _model.PolicyHolder;
            HomeAddress = _model.HomeAddress;
            PostalAddress = _model.PostalAddress;
            PhoneNumber = _model.PhoneNumber;
            OtherPeople = _model.OtherPeople;
            MedicareDetails = _model.MedicareDetails;
            RebateIncomeDetails = _model.IncomeDetails;

            // Needs IncomeDetails to be non-null whenever a tier is selected. If no tier has a
            // matching TierId, IncomeTier stays null. For example, SelectedIncomeTier 3 with tiers
            // 1, 2 and 3 picks tier 3.
            if (_model.SelectedIncomeTier.HasValue)
            {
                IncomeTier = _model.IncomeDetails.Tiers.FirstOrDefault(t => t.TierId == _model.SelectedIncomeTier.Value);
            }

            // Without a date in the model, the default of today set at field initialisation stays.
            if (_model.DatePremiumReductionToCommence.HasValue)
            {
                DatePremiumReductionToCommence = _model.DatePremiumReductionToCommence.Value;
            }
        }

        public override async Task Initialize()
        {
            // The base initialisation is awaited first. The three loads then run one after
            // another, each awaited before the next starts.
            await base.Initialize();

            MembershipId = await UserSettings.GetMembershipId();

            // DataCall supplies the cancellation token. Its result is assigned as returned, even
            // if it is null.
            var summaryContent = await DataCall(ct => DataService.GetAppContent(ContentType.RebateDeclarationSummary, ct));
            RebateDeclarationSummaryContent = summaryContent;

            var privacyContent = await DataCall(ct => DataService.GetAppContent(ContentType.RebateDeclarationPrivacy, ct));
            RebateDeclarationPrivacyContent = privacyContent;
        }

        /// <summary>
        /// A new command instance is created on every read of this property.
        /// </summary>
        public IMvxAsyncCommand SubmitCommand => new MvxAsyncCommand(Submit);
        private async Task Submit()
        {
            // When validation fails, nothing is sent; the only visible effect is the error message
            // set in Validate.
            if (Validate())
            {
                // Every field comes from _model except the date, which comes from the view model
                // property and so may be today's default. An unselected tier becomes 0 through
                // GetValueOrDefault.
                var submission = new RebateDeclarationSubmission()
                {
                    PolicyHolder = _model.PolicyHolder,
                    HomeAddress = _model.HomeAddress,
                    PostalAddress = _model.PostalAddress,
                    PhoneNumber = _model.PhoneNumber,
                    OtherPeople = _model.OtherPeople,
                    MedicareDetails = _model.MedicareDetails,
                    IncomeTier = _model.SelectedIncomeTier.GetValueOrDefault(),
                    DatePremiumReductionToCommence = DatePremiumReductionToCommence
                };

                // The second argument handles a successful response and the third handles a thrown
                // exception. Each of them navigates away from this screen.
                await DataCall(
                    ct => DataService.SubmitRebateDeclaration(submission, ct),
                    RebateSubmissionSuccessful,
                    RebateSubmissionFailed
                );
            }
        }

        private async Task RebateSubmissionSuccessful(RebateDeclarationResponse response)
        {
            await _navigationService.Navigate<RebateDeclarationSuccessViewModel, RebateDeclarationResponse>(response);
        }
        private async Task RebateSubmissionFailed(Exception e)
        {
            // The exception is not passed on; the error screen opens without a parameter.
            await _navigationService.Navigate<RebateDeclarationErrorViewModel>();
        }

        private bool Validate()
        {
            // Acceptance of the declaration is the only rule checked. The message it sets is
            // cleared again when the checkbox changes.
            bool pass = true;

            if (!RebateDeclarationAccepted)
            {
                RebateDeclarationAcceptedErrorMessage = Resources.DeclarationMustBeAcceptedBeforeSubmitting;

                pass = false;
            }

            return pass;
        }

        public IMvxAsyncCommand UpdateIncomeCommand => new MvxAsyncCommand(UpdateIncome);
        private async Task UpdateIncome()
        {
            // Requires SelectedIncomeTier to have a value after the edit screen returns, because
            // .Value throws InvalidOperationException otherwise. The tier is looked up again from
            // _model rather than taken from the navigation result.
            await _navigationService.Navigate<RebateDeclarationUpdateIncomeViewModel, RebateDeclarationData, RebateDeclarationData>(_model);

            IncomeTier = _model.IncomeDetails.Tiers.FirstOrDefault(t => t.TierId == _model.SelectedIncomeTier.Value);
        }

        public IMvxAsyncCommand UpdateMedicareDetailsCommand => new MvxAsyncCommand(UpdateMedicareDetails);
        private async Task UpdateMedicareDetails()
        {
            await _navigationService.Navigate<RebateDeclarationUpdateMedicareViewModel, RebateDeclarationData, RebateDeclarationData>(_model);

            // Picks up changes that the edit screen made to _model.
            MedicareDetails = _model.MedicareDetails;
        }

        public IMvxAsyncCommand UpdateYourDetailsCommand => new MvxAsyncCommand(UpdateYourDetails);
        private async Task UpdateYourDetails()
        {
            await _navigationService.Navigate<RebateDeclarationUpdateYourDetailsViewModel, RebateDeclarationData, RebateDeclarationData>(_model);

            // These may be the same instances, mutated in place. In that case the setters' Equals
            // checks skip notification, so the explicit raises below force the bindings to
            // refresh.
            PolicyHolder = _model.PolicyHolder;
            HomeAddress = _model.HomeAddress;
            PostalAddress = _model.PostalAddress;
            await RaisePropertyChanged(() => PolicyHolder);
            await RaisePropertyChanged(() => HomeAddress);
            await RaisePropertyChanged(() => PostalAddressAsHomeAddress);
            await RaisePropertyChanged(() => PostalAddress);
            PhoneNumber = _model.PhoneNumber;
            await RaisePropertyChanged(() => PhoneNumber);
        }

        public IMvxAsyncCommand UpdateOtherPeopleCommand => new MvxAsyncCommand(UpdateOtherPeople);
        private async Task UpdateOtherPeople()
        {
            await _navigationService.Navigate<RebateDeclarationUpdateOtherPeopleViewModel, RebateDeclarationData, RebateDeclarationData>(_model);

            // Also updates HasOtherPeople through the setter, but only when a different list
            // instance is assigned.
            OtherPeople = _model.OtherPeople;
        }

        public IMvxAsyncCommand UpdatePolicyDetailsCommand => new MvxAsyncCommand(UpdatePolicyDetails);
        private async Task UpdatePolicyDetails()
        {
            await _navigationService.Navigate<RebateDeclarationUpdatePolicyDetailsViewModel, RebateDeclarationData, RebateDeclarationData>(_model);

            // If the policy details screen leaves the date unset, the previously shown date is
            // kept.
            if (_model.DatePremiumReductionToCommence.HasValue)
            {
                DatePremiumReductionToCommence = _model.DatePremiumReductionToCommence.Value;
            }
        }

        private void OnRebateDeclarationAcceptedChanged()
        {
            // Uses an empty string rather than null.
            RebateDeclarationAcceptedErrorMessage = string.Empty;
        }
    }
}
