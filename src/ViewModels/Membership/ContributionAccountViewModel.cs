/*
 * Shows the member's contribution account and plan, and lets eligible members edit the account on
 * a separate screen. Initialize awaits LoadData through DataCall, which fills Plan and
 * ContributionAccount and works out CanEdit from the member's role and the account's flags. It
 * then starts a background fetch of the benefit account. EditContributionAccountDetails opens the
 * update screen with the current account and waits for its result. That result drives the account
 * shown, the success text and the information banner.
 */
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Fusion.MobileHealthFund.Core.Models;
using Fusion.MobileHealthFund.Core.Models.PaymentDetail;
using Fusion.MobileHealthFund.Core.Services;

namespace Fusion.MobileHealthFund.Core.ViewModels.Membership
{
    /// <summary>
    /// Bindable properties use private setters that return early on equal values, so the view is
    /// notified only on a real change.
    /// </summary>
    public class ContributionAccountViewModel : BaseViewModel
    {
        readonly IMvxNavigationService _navigationService;
        readonly IAnalyticsService _analyticsService;

        public ContributionAccountViewModel(IBvmConstructor bvmConstructor) : base(bvmConstructor)
        {
            _navigationService = bvmConstructor.NavigationService;
            _analyticsService = bvmConstructor.AnalyticsService;
        }

        public override string Title => Resources.ContributionAccount;

        public override string Subtitle => Resources.AccountDetails;

        public override string ScreenName => "contribution_account";

        ContributionAccount contributionAccount;
        public ContributionAccount ContributionAccount
        {
            get => contributionAccount;
            private set
            {
                if (Equals(contributionAccount, value)) return;
                contributionAccount = value;
                RaisePropertyChanged(() => ContributionAccount);
            }
        }

        Plan plan;
        public Plan Plan
        {
            get => plan;
            private set
            {
                if (Equals(plan, value)) return;
                plan = value;
                RaisePropertyChanged(() => Plan);
            }
        }

        bool canEdit;
        public bool CanEdit
        {
            get => canEdit;
            private set
            {
                if (canEdit == value) return;
                canEdit = value;
                RaisePropertyChanged(() => CanEdit);
            }
        }

        bool showTopDescription;
        public bool ShowTopDescription
        {
            get => showTopDescription;
            private set
            {
                if (showTopDescription == value) return;
                showTopDescription = value;
                RaisePropertyChanged(() => ShowTopDescription);
            }
        }

        /// <summary>
        /// Starts true and no shown code changes it, so the details section is visible by default.
        /// </summary>
        bool showContributionDetails = true;
        public bool ShowContributionDetails
        {
            get => showContributionDetails;
            private set
            {
                if (showContributionDetails == value) return;
                showContributionDetails = value;
                RaisePropertyChanged(() => ShowContributionDetails);
            }
        }

        string informationTitle;

        public string InformationTitle
        {
            get => informationTitle;
            private set
            {
                if (string.Equals(informationTitle, value, StringComparison.Ordinal)) return;
                informationTitle = value;
                RaisePropertyChanged(() => InformationTitle);
            }
        }

        string informationMessage;

        public string InformationMessage
        {
            get => informationMessage;
            private set
            {
                if (string.Equals(informationMessage, value, StringComparison.Ordinal)) return;
                informationMessage = value;
                RaisePropertyChanged(() => InformationMessage);
            }
        }


        /// <summary>
        /// DateTime.Now is read on every get, so the date in the text is the current date at the
        /// moment of binding, formatted with the date-of-birth entry format.
        /// </summary>
        public string ContributionAccountDescriptionBelow => string.Format(Resources.ContributionAccountDescriptionBelow, DateTime.Now.ToString(Resources.DateOfBirthEntryFormat));

        /// <summary>
        /// A new command object is built on each read of the property.
        /// </summary>
        public IMvxAsyncCommand EditPaymentDetailsCommand => new MvxAsyncCommand(EditContributionAccountDetails);

        public override async Task Initialize()
        {
            await base.Initialize();

            // LoadData runs to completion before the background call starts, so Plan,
            // ContributionAccount and CanEdit are set first.
            await DataCall(LoadData);

            // This call is not awaited and gets no cancellation token, so Initialize returns
            // without waiting for it; its result is not stored here.
            BackgroundDataCall(DataService.GetMembershipBenefitAccount, CancellationToken.None);
        }

        /// <summary>
        /// Plan and the contribution account are fetched only while they are null, so a second run
        /// keeps the loaded objects; membership and person id are fetched on every run.
        /// </summary>
        async Task LoadData(CancellationToken cancellationToken)
        {
            if (Plan == null)
            {
                Plan = await DataService.GetPlan(cancellationToken);
            }

            if (ContributionAccount == null)
            {
                ContributionAccount = await DataService.GetMembershipContributionAccount(cancellationToken);
            }

            var membership = await DataService.GetMembership(cancellationToken);
            var personId = await UserSettings.GetPersonId();
            var userPerson = membership?.People?.FirstOrDefault(p => p.PersonId == personId);
            // Only the signed-in person's record counts: a policy holder, or anyone not flagged as
            // a dependant, qualifies. A dependant who is not the policy holder, or a person id not
            // found in the membership, gives false.
            var isPolicyHolderOrIndividual = userPerson != null && (userPerson.IsPolicyHolder || !userPerson.IsDependant);
            // If ContributionAccount is null, the null-conditional yields false and the && stops
            // before AccountType is read. An account of type Unknown is never editable, even when
            // CanUpdate is true.
            CanEdit = (ContributionAccount?.CanUpdate ?? false) && isPolicyHolderOrIndividual && ContributionAccount.AccountType != AccountType.Unknown;

            ShowTopDescription = CanEdit;
        }

        async Task EditContributionAccountDetails()
        {
            // The current account goes to the update screen, and the call waits until that screen
            // closes; a null result means nothing was returned.
            var updatedContributionAccount = await _navigationService.Navigate<UpdateContributionAccountViewModel, ContributionAccount, ContributionAccount>(ContributionAccount);

            if (updatedContributionAccount != null)
            {
                // For an immediate update, the existing instance is updated in place through
                // UpdateFromAccount, so the property setter does not run; a new object is assigned
                // only when none was loaded.
                if (!updatedContributionAccount.DelayedUpdate)
                {
                    if (ContributionAccount != null)
                    {
                        ContributionAccount.UpdateFromAccount(updatedContributionAccount);
                    }
                    else
                        ContributionAccount = updatedContributionAccount;
                }
                else
                    ContributionAccount.Description = string.Empty;

                if (updatedContributionAccount.ReceiptSentTo != null && updatedContributionAccount.ReceiptSentTo.Count > 0)
                {
                    // When receipts were sent, only the first recipient is put into the message,
                    // and the wording depends on whether the update is delayed.
                    SuccessText = string.Format(updatedContributionAccount.DelayedUpdate ? Resources.ContributionAccountDetailsDelayedUpdatePlusReceipt : Resources.ContributionAccountDetailsUpdatedPlusRecepit, updatedContributionAccount.ReceiptSentTo.First());
                }
                else
                {
                    SuccessText = updatedContributionAccount.DelayedUpdate ? Resources.ContributionAccountDetailsDelayedUpdate : Resources.ContributionAccountDetailsUpdatedSuccessfully;
                }
            }
            else
            {
                SuccessText = String.Empty;
            }

            // This check also covers a null result, which clears the banner. A non-blank message
            // sets the banner and clears the user cache, so later data calls do not reuse cached
            // user data.
            if (!string.IsNullOrWhiteSpace(updatedContributionAccount?.Information?.Message))
            {
                InformationTitle = updatedContributionAccount.Information.Title;
                InformationMessage = updatedContributionAccount.Information.Message;

                DataService.ClearUserCache();
            }
            else
            {
                InformationTitle = string.Empty;
                InformationMessage = string.Empty;
            }
        }
    }
}
