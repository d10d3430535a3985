/*
 * Loads and shows the member's rebate declaration: whether the membership is registered for the
 * rebate, the rebate applicant, the Medicare details, the current income tier and related text
 * content. Initialize fetches the membership first. It loads the detail data and content only when
 * the membership reports a registration. The two update commands open editor screens and await
 * their result. On a non-null result they store it and turn on a success banner with matching
 * text. Two private-set flags drive which call to action the view offers, through the computed
 * ShowRegisterForRebate and ShowContactUs properties.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationDetailsViewModel : BaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public override string Title => Resources.RebateDeclaration;
        public override string Subtitle => Resources.YourRebateDetails;
        public override string ScreenName => "rebate_declaration_details";

        private bool _isRebateRegistered;
        /// <summary>
        /// Its setter also notifies ShowRegisterForRebate and ShowContactUs, because both are
        /// computed from this value and would otherwise stay stale in the view.
        /// </summary>
        public bool IsRebateRegistered
        {
            get => _isRebateRegistered;
            private set
            {
                if (_isRebateRegistered == value)
                    return;
                _isRebateRegistered = value;
                RaisePropertyChanged(() => ShowRegisterForRebate);
                RaisePropertyChanged(() => ShowContactUs);
                RaisePropertyChanged(() => IsRebateRegistered);
            }
        }

        private bool _canUpdateRebateDetails;
        public bool CanUpdateRebateDetails
        {
            get => _canUpdateRebateDetails;
            private set
            {
                if (_canUpdateRebateDetails == value)
                    return;
                _canUpdateRebateDetails = value;
                RaisePropertyChanged(() => ShowRegisterForRebate);
                RaisePropertyChanged(() => ShowContactUs);
                RaisePropertyChanged(() => CanUpdateRebateDetails);
            }
        }

        /// <summary>
        /// This and ShowContactUs split the unregistered state and are never both true. A
        /// registered member hides both. An unregistered member sees register when
        /// CanUpdateRebateDetails is true and contact us when it is false. Initialize ends by
        /// setting CanUpdateRebateDetails to false, so an unregistered member ends up with
        /// ShowContactUs true.
        /// </summary>
        public bool ShowRegisterForRebate => !IsRebateRegistered && CanUpdateRebateDetails;

        public bool ShowContactUs => !IsRebateRegistered && !CanUpdateRebateDetails;

        private bool _showUpdateSuccessMessage;
        public bool ShowUpdateSuccessMessage
        {
            get => _showUpdateSuccessMessage;
            private set
            {
                if (_showUpdateSuccessMessage == value)
                    return;
                _showUpdateSuccessMessage = value;
                RaisePropertyChanged(() => ShowUpdateSuccessMessage);
            }
        }

        private Person _rebatePerson;
        public Person RebatePerson
        {
            get => _rebatePerson;
            private set
            {
                if (Equals(_rebatePerson, value))
                    return;
                _rebatePerson = value;
                RaisePropertyChanged(() => RebatePerson);
            }
        }

        private MedicareDetails _medicareDetails;
        public MedicareDetails MedicareDetails
        {
            get => _medicareDetails;
            private set
            {
                if (Equals(_medicareDetails, value))
                    return;
                _medicareDetails = value;
                RaisePropertyChanged(() => MedicareDetails);
            }
        }

        private RebateIncomeDetails _rebateIncomeDetails;
        /// <summary>
        /// This is private: it is passed to the income editor and is the source of
        /// CurrentIncomeTier. Its setter therefore notifies CurrentIncomeTier as well.
        /// </summary>
        private RebateIncomeDetails RebateIncomeDetails
        {
            get => _rebateIncomeDetails;
            set
            {
                if (Equals(_rebateIncomeDetails, value))
                    return;
                _rebateIncomeDetails = value;
                RaisePropertyChanged(() => CurrentIncomeTier);
                RaisePropertyChanged(() => RebateIncomeDetails);
            }
        }

        private string _updatedSuccessText;
        public string UpdatedSuccessText
        {
            get => _updatedSuccessText;
            private set
            {
                if (string.Equals(_updatedSuccessText, value, System.StringComparison.Ordinal))
                    return;
                _updatedSuccessText = value;
                RaisePropertyChanged(() => UpdatedSuccessText);
            }
        }

        private TextContent _rebateDeclarationIncomeDetailsContent;
        public TextContent RebateDeclarationIncomeDetailsContent
        {
            get => _rebateDeclarationIncomeDetailsContent;
            private set
            {
                if (Equals(_rebateDeclarationIncomeDetailsContent, value))
                    return;
                _rebateDeclarationIncomeDetailsContent = value;
                RaisePropertyChanged(() => RebateDeclarationIncomeDetailsContent);
            }
        }

        /// <summary>
        /// Looks up the tier whose TierId equals CurrentTier. Example: CurrentTier 2 with tiers of
        /// ids 0, 1 and 2 returns the tier with id 2. A missing details object, CurrentTier, tier
        /// list or matching id yields null.
        /// </summary>
        public RebateIncomeTier CurrentIncomeTier
        {
            get
            {
                if (RebateIncomeDetails?.CurrentTier == null || RebateIncomeDetails?.Tiers == null)
                    return null;
                return RebateIncomeDetails.Tiers.FirstOrDefault(t =>
                    t.TierId == RebateIncomeDetails.CurrentTier.Value);
            }
        }

        public IMvxAsyncCommand RegisterCommand => new MvxAsyncCommand(Register);
        public IMvxAsyncCommand UpdateMedicareDetailsCommand => new MvxAsyncCommand(UpdateMedicareDetails);
        public IMvxAsyncCommand UpdateIncomeTierCommand => new MvxAsyncCommand(UpdateIncomeTier);

        public RebateDeclarationDetailsViewModel(IMvxNavigationService navigationService, IBvmConstructor bvmConstructor) :
            base(bvmConstructor)
        {
            _navigationService = navigationService;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The membership call passes no callbacks, and its result is read directly. Detail
            // data is fetched only for a registered membership, so unregistered members never load
            // Medicare or income data.
            var membership = await DataCall(DataService.GetMembership, null, null);
            IsRebateRegistered = membership.IsRebateRegistered;

            if (membership.IsRebateRegistered)
            {
                // This is null when no person is flagged as the rebate applicant.
                RebatePerson = membership.People.FirstOrDefault(p => p.IsRebateApplicant);
                await DataCall(GetData, null, null);
                await DataCall(ct => DataService.GetAppContent(ContentType.RebateDeclarationIncomeDetails, ct),
                    ContentSuccess, ContentError);
            }

            await UserSettings.GetPersonId();
            CanUpdateRebateDetails = false;
        }

        /// <summary>
        /// Both requests are started before either is awaited, so they run concurrently. After
        /// Task.WhenAll completes, reading Result does not block. If either request faults, WhenAll
        /// throws and neither property is assigned.
        /// </summary>
        private async Task GetData(CancellationToken cancellationToken)
        {
            var medicareDetailsTask = DataService.GetRebateMedicareDetails(cancellationToken);
            var incomeDetailsTask = DataService.GetRebateIncomeDetails(cancellationToken);

            await Task.WhenAll(medicareDetailsTask, incomeDetailsTask);

            MedicareDetails = medicareDetailsTask.Result;
            RebateIncomeDetails = incomeDetailsTask.Result;

            await RaisePropertyChanged(() => CurrentIncomeTier);
        }

        private Task ContentSuccess(TextContent content)
        {
            RebateDeclarationIncomeDetailsContent = content;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A failure to load the text content is ignored here, so
        /// RebateDeclarationIncomeDetailsContent keeps its previous value.
        /// </summary>
        private Task ContentError(System.Exception e)
        {
            return Task.CompletedTask;
        }

        private async Task Register()
        {
            await _navigationService.Navigate<RebateDeclarationIntroViewModel>();
        }

        private async Task UpdateMedicareDetails()
        {
            // The editor receives the current details and returns the edited ones. A null response
            // leaves the details and the banner untouched.
            var response = await _navigationService
                .Navigate<RebateUpdateMedicareViewModel, MedicareDetails, MedicareDetails>(MedicareDetails);
            if (response != null)
            {
                MedicareDetails = response;
                UpdatedSuccessText = Resources.RebateMedicareSuccessfullyUpdated;
                ShowUpdateSuccessMessage = true;
            }
        }

        private async Task UpdateIncomeTier()
        {
            // The editor gets the whole income details, including the tier list, and returns the
            // chosen tier plus optional contribution data.
            var response = await _navigationService
                .Navigate<RebateUpdateIncomeViewModel, RebateIncomeDetails, UpdateRebateIncomeTierResponse>(
                    RebateIncomeDetails);
            if (response != null)
            {
                // CurrentTier is changed in place, so the RebateIncomeDetails setter never runs.
                // CurrentIncomeTier must be notified by hand, or the view would keep the old tier.
                RebateIncomeDetails.CurrentTier = response.IncomeTier.TierId;
                await RaisePropertyChanged(() => CurrentIncomeTier);

                if (response.ContributionAmount.HasValue && response.ContributionFrequency.HasValue)
                {
                    // Both amount and frequency must be present to mention the premium. Example:
                    // amount 123.4 with a frequency whose description is "Monthly" gives "$123.40
                    // monthly".
                    var frequencyText = response.ContributionFrequency.Value.GetDescription().ToLower();
                    var paymentText = $"${response.ContributionAmount:0.00} {frequencyText}";
                    UpdatedSuccessText = string.Format(Resources.RebateIncomeSuccessfullyUpdatedWithPremium, paymentText);
                }
                else
                {
                    UpdatedSuccessText = Resources.RebateIncomeSuccessfullyUpdated;
                }

                ShowUpdateSuccessMessage = true;
            }
        }
    }
}
