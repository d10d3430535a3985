/*
 * Shows the result screen after a rebate declaration has been submitted successfully. Prepare
 * turns the RebateDeclarationResponse into a success description, and into a premium line when the
 * response carries both the amount and the frequency. Each time the view appears, it logs an
 * analytics event and sends a presentation hint listing eight declaration screen types.
 * ViewDashboardCommand navigates to RootViewModel.
 */
#nullable enable

using Fusion.MobileHealthFund.Core.Helpers;
using Fusion.MobileHealthFund.Core.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace Fusion.MobileHealthFund.Core.ViewModels.RebateDeclaration
{
    public class RebateDeclarationSuccessViewModel : BaseViewModel<RebateDeclarationResponse>
    {
        private readonly IMvxNavigationService _navigationService;

        public override string Title => Resources.RebateDeclaration;

        public override string ScreenName => "rebate_declaration_success";

        private string? _updatedSuccessText;
        public string? UpdatedSuccessText
        {
            get => _updatedSuccessText;
            private set
            {
                if (string.Equals(_updatedSuccessText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _updatedSuccessText = value;

                RaisePropertyChanged(() => UpdatedSuccessText);
            }
        }

        private string? _successDescription;
        public string? SuccessDescription
        {
            get => _successDescription;
            private set
            {
                if (string.Equals(_successDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _successDescription = value;

                RaisePropertyChanged(() => SuccessDescription);
            }
        }

        /// <summary>
        /// A new command instance is created on every read of this property.
        /// </summary>
        public IMvxAsyncCommand ViewDashboardCommand => new MvxAsyncCommand(ViewDashboard);
        private async Task ViewDashboard()
        {
            await _navigationService.Navigate<RootViewModel>();
        }

        public RebateDeclarationSuccessViewModel(
            IMvxNavigationService navigationService,
            IBvmConstructor bvmConstructor
        ) : base(
            bvmConstructor
        )
        {
            _navigationService = navigationService;
        }

        public override void ViewAppeared()
        {
            // This runs on every appearance, so the event is logged and the hint sent again if the
            // view reappears.
            base.ViewAppeared();

            AnalyticsService.LogEvent("rebate_declaration_successful");
            // The hint lists the eight earlier declaration view model types. What happens to those
            // screens depends on the presenter that handles the hint.
            var presentationHint = new CloseViewModelsPresentationHint();
            presentationHint.ViewModelTypes.Add(typeof(RebateDeclarationReviewViewModel));
            presentationHint.ViewModelTypes.Add(typeof(RebateDeclarationOtherPeopleViewModel));
            presentationHint.ViewModelTypes.Add(typeof(RebateDeclarationYourDetailsViewModel));
            presentationHint.ViewModelTypes.Add(typeof(RebateDeclarationMedicareViewModel));
            presentationHint.ViewModelTypes.Add(typeof(RebateDeclarationIncomeViewModel));
            presentationHint.ViewModelTypes.Add(typeof(RebateDeclarationPolicyDetailsViewModel));
            presentationHint.ViewModelTypes.Add(typeof(RebateDeclarationIntroViewModel));
            presentationHint.ViewModelTypes.Add(typeof(RebateDeclarationDetailsViewModel));
            _navigationService.ChangePresentation(presentationHint);
        }

        public override void Prepare(RebateDeclarationResponse parameter)
        {
            // Both values are needed to build the premium line. If either is missing,
            // UpdatedSuccessText stays null and the delayed description is shown instead.
            if (parameter.ContributionAmount != null && parameter.ContributionFrequency != null)
            {
                // The first $ marks interpolation and the second is a literal dollar sign. The
                // amount uses the current culture's "0.00" format. For example, amount 123.4 with
                // a frequency described as "Monthly" gives "$123.40 monthly".
                var premiumInfo = $"${parameter.ContributionAmount:0.00} {parameter.ContributionFrequency.Value.GetDescription().ToLower()}";
                UpdatedSuccessText = string.Format(Resources.RebateIncomeSuccessfullyUpdatedWithPremium, premiumInfo);
                SuccessDescription = Resources.RebateSuccessDescription;
            }
            else
            {
                SuccessDescription = Resources.RebateSuccessDelayedDescription;
            }
        }
    }
}
